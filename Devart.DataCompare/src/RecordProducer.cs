/*
 * Streams rows from an IDataReader through a RecordSerializer into a ring of four record buffers:
 * Run fills them while TryReadRecord drains them, each side blocking in WaitForEmpty or
 * WaitForData, and Start must reset positions before each run. When a record's values outgrow the
 * idle spare buffers, EnsureCapacity hands the partly filled buffer to the reader early and sets a
 * wait point, so WriteColumn holds the reader at the column still being written. RecordLayout
 * places columns behind a key bitmap, and RecordCopyPlan merges a source and a target record into
 * one interleaved layout.
 */
using System;
using Devart.DataCompare;
using System.Data;
using System.Collections.Generic;
using System.Threading;

internal sealed partial class RecordProducer : IDisposable
{
  /// <summary>
  /// Set only by Start; Run and TryReadRecord assume Start has been called first.
  /// </summary>
  System.Data.IDataReader dataReader;  
  RecordSerializer serializer;
  private int itemSize;
  private RecordBuffer[] items;
  private int writeItemIndex;
  private RecordBuffer nextWriteItem;
  private int writeCount;
  private int readItemIndex;
  private RecordBuffer readItem;
  private int readIndex;
  private bool finished;
  /// <summary>
  /// Volatile because Stop sets it while Run reads it inside its loop.
  /// </summary>
  private volatile bool terminated;
  private ManualResetEvent waitEvent;
  private ByteBuffer[] cacheItems;
  private int readCacheIndex;
  private int writeCacheIndex;
  /// <summary>
  /// Guards the three wait-point fields shared by SetWaitPoint and WriteColumn.
  /// </summary>
  private object critSect = new object();
  private int waitItemIndex = -1;
  private int waitRecordIndex = -1;
  private int waitColumn = -1;
  /// <summary>
  /// Four record buffers form a ring: Run fills them in order and TryReadRecord drains them in the
  /// same order.
  /// </summary>
  private readonly int itemCount = 4;
  private readonly int bufferSize = 32768;
  private readonly int cacheItemCount = 32;
  private readonly int cacheItemSize = 32768;

  public RecordProducer()
  {
    // Buffers get a placeholder size here; Start reconfigures them from the serializer's layout.
    this.InitItems(itemCount, bufferSize);
  }

  public void Dispose()
  {
    this.dataReader = null;
    this.serializer = null;

    if (items != null)
    {
      for (int i = 0; i < items.Length; i++)
        items[i].Dispose();

      items = null;
    }

    if (cacheItems != null)
    {
      for (int i = 0; i < cacheItems.Length; i++)
        cacheItems[i].Dispose();

      cacheItems = null;
    }

    if (waitEvent != null)
    {
      waitEvent.Close();
      waitEvent = null;
    }
  }

  internal RecordSerializer GetSerializer()
  {
    return serializer;
  }
  
  public void Start(IDataReader dataReader, RecordSerializer serializer)
  {
    if (dataReader == null)
      throw new ArgumentNullException("dataReader");

    if (serializer == null)
      throw new ArgumentNullException("serializer");

    this.terminated = false;
    this.dataReader = dataReader;
    this.serializer = serializer;
    this.serializer.buffer.owner = this;
    serializer.Initialize(dataReader);
    itemSize = serializer.layout.totalSize;
    ReinitItems(itemSize, serializer.recordSize);
    // Read positions start at -1 because TryReadRecord pre-increments them before first use.
    readItemIndex = -1;
    readItem = null;
    readIndex = -1;
    finished = false;
    writeItemIndex = 0;
    nextWriteItem = null;
    writeCount = 0;
    waitItemIndex = -1;
    waitRecordIndex = -1;
    waitColumn = -1;
    // Spare buffers are emptied and both spare indices reset to -1, since AcquireSpare and
    // ReleaseSpare also pre-increment.
    ClearCacheItems();
    readCacheIndex = -1;
    writeCacheIndex = -1;
  }

  public void Stop()
  {
    terminated = true;
    if (!finished && readItem != null)
    {
      readItem.Clear();
      readItem = null;
      finished = true;
    }
    // With nothing read yet, Run may wait for a full buffer to be emptied; all are emptied so it
    // wakes and sees the flag.
    else if (readItem == null)
    {
      for (int i = 0; i < items.Length; i++)
        items[i].Clear();
    }
  }

  public unsafe void Run()
  {
    nextWriteItem = items[0];
    int itemCount = items.Length;
    int bufferRecordCount = nextWriteItem.RecordCapacity;
    bool endOfData = false;
    RecordSerializer rs = this.serializer;
    SerializationWriter fs = rs.buffer;
    int recordsBufferSize = this.itemSize;
    int valueSize = serializer.layout.columns[0].offset;

    while (!endOfData)
    {
      // Each buffer is zeroed before reuse so no bytes from its previous batch remain.
      nextWriteItem.ZeroFill();

      fixed (byte* serializedRecords = nextWriteItem.Bytes)
      {
        fs.rowPointer = serializedRecords;
        fs.values = nextWriteItem.Values;
        fs.bytesWritten = 0;
        this.writeCount = 0;
        while (writeCount < bufferRecordCount)
        {
          try
          {
            // Both end of data and termination end the loop through endOfData, which also marks
            // the published buffer as last.
            if (!dataReader.Read() || terminated)
            {
              endOfData = true;
              break;
            }
          }
          catch (Exception exc)
          {
            // The partial buffer is published as last so a reader waiting in WaitForData ends
            // instead of blocking forever.
            nextWriteItem.Publish(writeCount, true);
            exc.Data[typeof(object)] = typeof(System.Data.IDataReader);
            throw;
          }
          try
          {
            fs.rowEnd = fs.rowPointer + valueSize;
            rs.WriteRecord();
          }
          catch
          {
            // A row already handed over by FreeRecordSet keeps its count; the wait point is then
            // cleared so a reader blocked in WriteColumn resumes.
            if (waitRecordIndex >= 0)
            {
              nextWriteItem.Publish(writeCount + 1, true);
              SetWaitPoint(-1, -1, -1);
            }
            else
              nextWriteItem.Publish(writeCount, true);
            throw;
          }
          // FreeRecordSet ran during this record and already published it with count writeCount +
          // 1, so the batch ends here without counting it again.
          if (waitRecordIndex >= 0)
            break;
          fs.rowPointer += recordsBufferSize;
          writeCount++;
        }
      }
      // A buffer published early by FreeRecordSet is not published twice; clearing the wait point
      // instead releases a reader held in WriteColumn.
      if (waitRecordIndex >= 0)
        SetWaitPoint(-1, -1, -1);
      else
        nextWriteItem.Publish(writeCount, endOfData);

      if (!endOfData)
      {
        // Moving on blocks until the reader has cleared the next buffer, so the writer cannot
        // overwrite records not yet read.
        writeItemIndex = (writeItemIndex + 1) % itemCount;
        nextWriteItem = items[writeItemIndex];
        nextWriteItem.WaitForEmpty();
      }
    }
    serializer.Rollback();
  }

  public unsafe bool TryReadRecord(byte* serializedRecords, object[] overflowData)
  {
    if (finished)
      return false;

    // readIndex is pre-incremented; reaching readItem.Position, the published count, means the
    // buffer is used up. Example: with 3 records published, calls return indexes 0, 1 and 2, and
    // the fourth call moves to the next buffer.
    bool nextItem = readItem == null;
    if (!nextItem)
    {
      readIndex++;
      if (readIndex == readItem.Position)
      {
        if (readItem.IsLast)
          finished = true;
        // Clearing hands the buffer back to Run, which may be waiting in WaitForEmpty for it.
        readItem.Clear();
        if (finished)
          return false;
        nextItem = true;
      }
    }
    if (nextItem)
    {
      readIndex = 0;
      if (++readItemIndex == items.Length)
        readItemIndex = 0;
      readItem = items[readItemIndex];
      readItem.WaitForData();
      // Run publishes a count of zero only when data ended, was stopped or failed before a
      // buffer's first record, so an empty buffer ends reading.
      if (readItem.Position == 0)
      {
        finished = true;
        readItem.Clear();
        return false;
      }
    }
    CopyRecord(serializedRecords, 0, itemSize, overflowData);
    return true;
  }

  private int RecordSetCacheSize()
  {
    // Before any spare exists, the full capacity counts as free: 32 × 32768 = 1,048,576 bytes.
    if (cacheItems == null)
      return cacheItemCount * cacheItemSize;
    else
    {
      int result = 0;
      for (int i = 0; i < cacheItems.Length; i++)
      {
        if (cacheItems[i].IsIdle)
          result += cacheItemSize;
      }
      return result;
    }
  }

  public void EnsureCapacity(long totalBufferSize)
  {
    if (cacheItems == null)
      InitCacheItems(cacheItemCount, cacheItemSize);
    // When the requested size exceeds the idle spare space, the current partial buffer, including
    // the record being written, goes to the reader; with 20 idle spares (655,360 bytes), a request
    // of 700,000 bytes triggers this.
    if (totalBufferSize > RecordSetCacheSize())
      FreeRecordSet();
  }

  private void FreeRecordSet()
  {
    if (waitEvent == null)
      waitEvent = new ManualResetEvent(false);
    // Marks the buffer, record and column being serialized; a reader reaching that column in
    // WriteColumn blocks until the wait point is cleared or moved.
    SetWaitPoint(writeItemIndex, writeCount, serializer.activeColumn);
    // Counts the unfinished record too, so the reader can begin on it while its later columns are
    // still being written.
    nextWriteItem.Publish(writeCount + 1, false);
  }

  private void SetWaitPoint(int itemIndex, int recordIndex, int column)
  {
    // The event is set before taking the lock because a reader blocked in WriteColumn holds
    // critSect while it waits; once it wakes and leaves, the new point is stored and the event
    // reset.
    if (waitRecordIndex >= 0)
      waitEvent.Set();
    lock (critSect)
    {
      waitItemIndex = itemIndex;
      waitRecordIndex = recordIndex;
      waitColumn = column;
      waitEvent.Reset();
    }
  }

  public unsafe void WriteColumn(int index, byte* serializedRecords, object[] overflowData)
  {
    lock (critSect)
    {
      // Blocks only when the reader is at exactly the buffer, record and column being written.
      if (waitItemIndex == readItemIndex && waitRecordIndex == readIndex && waitColumn == index)
        waitEvent.WaitOne();
    }
    // After column index is done, copies the rest of the record from the next column's offset to
    // the record end; after the last column nothing is copied.
    index++;
    if (index < serializer.columns.Length)
    {
      int size = serializer.layout.columns[serializer.columns[index].columnIndex].offset;
      CopyRecord(serializedRecords, size, itemSize - size, overflowData);
    }
  }
  
  public ByteBuffer AcquireSpare()
  {
    // AcquireSpare and ReleaseSpare walk the same 32-entry ring in step, so spares are released in
    // the order they were acquired; each blocks until its buffer is empty or filled.
    if (++writeCacheIndex == cacheItems.Length)
      writeCacheIndex = 0;
    ByteBuffer result = cacheItems[writeCacheIndex];
    result.WaitForEmpty();
    return result;
  }

  public ByteBuffer ReleaseSpare()
  {
    if (++readCacheIndex == cacheItems.Length)
      readCacheIndex = 0;
    ByteBuffer result = cacheItems[readCacheIndex];
    result.WaitForData();
    return result;
  }

  private void InitItems(int itemCount, int itemSize)
  {
    items = new RecordBuffer[itemCount];
    for (int i = 0; i < itemCount; i++)
      this.items[i] = new RecordBuffer(itemSize);
  }

  private void ReinitItems(int itemSize, int recordsInBuffer)
  {
    for (int i = 0; i < items.Length; i++)
    {
      items[i].Configure(itemSize, recordsInBuffer);
    }
  }

  private void InitCacheItems(int count, int size)
  {
    cacheItems = new ByteBuffer[count];
    for (int i = 0; i < count; i++)
      cacheItems[i] = new ByteBuffer(size);
  }

  private void ClearCacheItems()
  {
    if (cacheItems != null)
    {
      for (int i = 0; i < cacheItems.Length; i++)
        cacheItems[i].Clear();
    }
  }
}

    /// <summary>
    /// Places one bit per key column in a leading bitmap, then every column at consecutive offsets,
    /// then optional prefix bytes; the constructor writes index and offset into the descriptors it
    /// is given.
    /// </summary>
    internal sealed class RecordLayout
    {
        public readonly ColumnDescriptor[] columns;
        public readonly int nullableCount;
        public readonly int bitmapBytes;
        public readonly int prefixBytes;
        public readonly int dataEnd;
        public readonly int totalSize;
        public readonly int columnCount;

        public RecordLayout(ColumnDescriptor[] columns) : this(columns, 0)
        {
        }

        private RecordLayout(ColumnDescriptor[] columns, int prefixSize)
        {
            this.columns = columns;
            this.columnCount = columns.Length;
            int keyCount = 0;
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i].isKey)
                {
                    // Key columns are numbered in order, which gives each its bit in the bitmap;
                    // other columns get -1.
                    columns[i].index = keyCount;
                    keyCount++;
                }
                else
                    columns[i].index = -1;
            }
            nullableCount = keyCount;
            // Example: 10 key columns need (10 + 7) >> 3 = 2 bitmap bytes; columns of size 4 and 8
            // then get offsets 2 and 6, dataEnd is 14, and a prefix of 5 bits adds 1 byte for a
            // totalSize of 15.
            bitmapBytes = keyCount + 7 >> 3;
            prefixBytes = prefixSize + 7 >> 3;
            totalSize = bitmapBytes;
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i].offset = totalSize;
                totalSize += columns[i].size;
            }
            dataEnd = totalSize;
            totalSize += prefixBytes;
        }

        public RecordLayout WithPrefix(int prefixSize)
        {
            // Builds on copies because the constructor rewrites index and offset, which would
            // otherwise change this layout's columns.
            ColumnDescriptor[] columns = new ColumnDescriptor[columnCount];
            for (int i = 0; i < columns.Length; i++)
                columns[i] = this.columns[i].Copy();
            return new RecordLayout(columns, prefixSize);
        }
    }

    /// <summary>
    /// Builds a merged record layout and a list of copy steps: the target's leading columns first,
    /// then each remaining field as a source column followed by the matching target column.
    /// </summary>
    internal sealed class RecordCopyPlan
    {
        private RecordLayout targetLayout;
        private KeyBitRef[] indexRanges;
        private CopySegment[] blockCopies;

        public RecordCopyPlan(RecordSerializer sourceSerializer, RecordSerializer targetSerializer,
            int keyColumnCount)
        {
            if (sourceSerializer == null)
                throw new ArgumentNullException("sourceSerializer");
            if (targetSerializer == null)
                throw new ArgumentNullException("targetSerializer");
            if (sourceSerializer.columns.Length != targetSerializer.columns.Length)
                throw new ArgumentException("Both record serializers must have the same number of value serializers.");
            if (keyColumnCount <= 0)
                throw new ArgumentException("A number of key columns must be greater than zero.",
                    "keyColumnCount");

            RecordLayout sourceLayout = sourceSerializer.layout;
            RecordLayout targetLayout = targetSerializer.layout;
            int fieldCount = sourceSerializer.columns.Length;
            // The first non-key field's column index marks where the leading part ends; with only
            // key fields, the whole layout counts as leading.
            int overflows =
                keyColumnCount == fieldCount ? sourceLayout.columnCount : sourceSerializer.columns[keyColumnCount].columnIndex;
            int compatibles =
                keyColumnCount == fieldCount ? targetLayout.columnCount : targetSerializer.columns[keyColumnCount].columnIndex;
            int items = compatibles;
            int srcFooter = sourceLayout.columnCount - overflows;
            int trgFooter = targetLayout.columnCount - compatibles;
            int count = items + srcFooter + trgFooter;
            ColumnDescriptor[] result = new ColumnDescriptor[count];
            // Key bits are listed in the same order their columns enter result, so entry k of
            // indexRanges matches bit k of the merged bitmap.
            List<KeyBitRef> overflowRanges = new List<KeyBitRef>();
            List<CopySegment> blockCopyList = new List<CopySegment>();
            for (int i = 0; i < items; i++)
            {
                ColumnDescriptor info = targetLayout.columns[i];
                result[i] = info.Copy();
                if (info.isKey)
                    overflowRanges.Add(
                        new KeyBitRef()
                        {
                            isTarget = true,
                            bitIndex = info.index
                        });
            }
            // The first segment copies the target's leading column bytes, which lie after its
            // bitmap, to the start of the merged data area.
            ColumnDescriptor trgCompatible = targetLayout.columns[items - 1];
            int trgOffset = trgCompatible.offset + trgCompatible.size - targetLayout.bitmapBytes;
            CopySegment blockCopy = new CopySegment()
            {
                isTarget = true,
                sourceOffset = targetLayout.bitmapBytes,
                targetOffset = 0,
                length = trgOffset
            };
            blockCopyList.Add(blockCopy);
            // Each remaining field adds one source segment and one target segment, placed back to
            // back at trgOffset.
            for (int i = keyColumnCount; i < fieldCount; i++)
            {
                int j2 = sourceSerializer.columns[i].columnIndex;
                int span = 1;
                blockCopy = new CopySegment()
                {
                    isTarget = false
                };
                for (int j = 0; j < span; j++)
                {
                    ColumnDescriptor info = sourceLayout.columns[j2 + j];
                    result[items] = info.Copy();
                    if (info.isKey)
                        overflowRanges.Add(
                            new KeyBitRef()
                            {
                                isTarget = false,
                                bitIndex = info.index
                            });
                    if (j == 0)
                    {
                        blockCopy.sourceOffset = info.offset;
                        blockCopy.targetOffset = trgOffset;
                    }
                    blockCopy.length += info.size;
                    items++;
                }
                trgOffset += blockCopy.length;
                blockCopyList.Add(blockCopy);

                int targetIndex = targetSerializer.columns[i].columnIndex;
                int targetSpan = 1;
                CopySegment targetCopy = new CopySegment()
                {
                    isTarget = true
                };
                for (int j = 0; j < targetSpan; j++)
                {
                    ColumnDescriptor info = targetLayout.columns[targetIndex + j];
                    result[items] = info.Copy();
                    if (info.isKey)
                        overflowRanges.Add(
                            new KeyBitRef()
                            {
                                isTarget = true,
                                bitIndex = info.index
                            });
                    if (j == 0)
                    {
                        targetCopy.sourceOffset = info.offset;
                        targetCopy.targetOffset = trgOffset;
                    }
                    targetCopy.length += info.size;
                    items++;
                }
                trgOffset += targetCopy.length;
                blockCopyList.Add(targetCopy);
            }
            this.targetLayout = new RecordLayout(result);
            if (overflowRanges.Count > 0)
                this.indexRanges = overflowRanges.ToArray();
            this.blockCopies = blockCopyList.ToArray();
            // Offsets were computed from the start of the data area; the merged bitmap size is
            // added only now, once the merged layout exists.
            for (int i = 0; i < this.blockCopies.Length; i++)
            {
                CopySegment segment = this.blockCopies[i];
                segment.targetOffset += this.targetLayout.bitmapBytes;
                this.blockCopies[i] = segment;
            }
        }

        public RecordLayout GetLayout()
        {
            return this.targetLayout;
        }

        /// <summary>
        /// Writes the merged key bitmap to pOvfData, then every segment to pOvfData at its target
        /// offset, reading each from the source or the target record.
        /// </summary>
        public unsafe void Copy(byte* pSrcData, byte* pTrgData, byte* pOvfData)
        {
            if (this.indexRanges != null)
            {
                byte* ovfData = pOvfData;
                byte b = 1;
                byte ovf = 0;
                // Bits are packed low bit first; when b shifts out to 0 after eight bits, the byte
                // is stored and a new one begun. Example: 10 key bits fill one byte, and bits 8
                // and 9 go into a second byte stored after the loop.
                for (int i = 0; i < this.indexRanges.Length; i++)
                {
                    if (b == 0)
                    {
                        b = 1;
                        *ovfData = ovf;
                        ovf = 0;
                        ovfData += 1;
                    }
                    KeyBitRef range = this.indexRanges[i];
                    byte* placeData = range.isTarget ? pTrgData : pSrcData;
                    bool x = ((placeData[range.bitIndex >> 3] >> (range.bitIndex & 7)) & 1) != 0;
                    if (x)
                        ovf |= b;
                    b <<= 1;
                }
                *ovfData = ovf;
            }
            // Picks the copy routine by pointer size: the 64-bit block copy on 64-bit processes, the
            // 32-bit one otherwise.
            if (IntPtr.Size == 8)
            {
                for (int i = 0; i < this.blockCopies.Length; i++)
                {
                    CopySegment blockCopy = this.blockCopies[i];
                    byte* placeData = blockCopy.isTarget ? pTrgData : pSrcData;
                    MemoryCopy.CopyBlock64Bit(placeData + blockCopy.sourceOffset, pOvfData + blockCopy.targetOffset,
                        blockCopy.length);
                }
            }
            else
            {
                for (int i = 0; i < this.blockCopies.Length; i++)
                {
                    CopySegment blockCopy = this.blockCopies[i];
                    byte* placeData = blockCopy.isTarget ? pTrgData : pSrcData;
                    MemoryCopy.CopyBlock32Bit(placeData + blockCopy.sourceOffset, pOvfData + blockCopy.targetOffset,
                        blockCopy.length);
                }
            }
        }

        /// <summary>
        /// One key bit: which record holds it and its index in that record's bitmap.
        /// </summary>
        private struct KeyBitRef
        {
            public bool isTarget;
            public int bitIndex;
        }

        /// <summary>
        /// One byte range copied from the source or target record into the merged record.
        /// </summary>
        private struct CopySegment
        {
            public bool isTarget;
            public int sourceOffset;
            public int targetOffset;
            public int length;
        }
    }
