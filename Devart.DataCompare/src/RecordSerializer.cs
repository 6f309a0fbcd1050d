/*
 * Serializes rows read from an IDataReader column by column and keeps the running totals in a
 * shared ProgressInfo up to date. RecordSerializer builds a RecordLayout from the descriptors its
 * ValueSerializers create. Initialize must run before WriteRecord: it opens each serializer on the
 * reader, gives it its offsets and the shared SerializationWriter, and caches one ColumnState per
 * column. WriteRecord then resets each serializer in turn, and the writer's Advance and Count
 * calls move an estimate mark and a counter that feed the left totals for the source side and the
 * right totals otherwise. Rollback removes the estimate for expected rows that were never written.
 */
using System;
using Devart.DataCompare;
using System.Data;

  internal sealed class RecordSerializer
  {
    #region Fields

    public RecordLayout layout;
    public int recordSize;
    public SerializationWriter buffer;
    public ValueSerializer[] columns;
    private ColumnState[] states;
    private ColumnState[] fixedStates;
    private PairSide side;
    private ProgressInfo progress;
    private bool isSource;
    /// <summary>
    /// Sum of the sizes of variable-length columns, added to InsertCount or DeleteCount once per
    /// written row.
    /// </summary>
    private int variableBytes;
    private int rowWeight;
    private int rowCost;
    /// <summary>
    /// Expected row count. Rows up to it are assumed to be estimated already, and each later row
    /// adds rowCost.
    /// </summary>
    private long lastRecordIndex;
    /// <summary>
    /// Volatile so other threads see the column being written; -1 means no record is in progress.
    /// </summary>
    public volatile int activeColumn = -1;

    #endregion

    #region Constructor

    /// <summary>
    /// Builds the layout from each value serializer's descriptor, in column order.
    /// </summary>
    public RecordSerializer(ValueSerializer[] valueSerializers, PairSide side, ProgressInfo progress, bool isSource)
    {
      if (valueSerializers == null)
        throw new ArgumentNullException("valueSerializers");

      columns = valueSerializers;
      buffer = new SerializationWriter(progress, isSource);
      // This back-reference lets SetNull and IsNull look up each column's null-bit index in the
      // layout.
      buffer.serializer = this;
      this.progress = progress;
      this.isSource = isSource;
      this.side = side;
      ColumnDescriptor[] descriptors = new ColumnDescriptor[valueSerializers.Length];
      for (int i = 0; i < valueSerializers.Length; i++)
        descriptors[i] = valueSerializers[i].CreateDescriptor();
      layout = new RecordLayout(descriptors);
    }

    #endregion

    #region Methods

    public void Initialize(IDataReader dataReader)
    {
      if (dataReader == null)
        throw new ArgumentNullException("dataReader");

      // The side's DataSize becomes the per-row processed weight, and AllSharedSize becomes the
      // per-row estimated cost.
      rowWeight = side.DataSize;
      rowCost = side.AllSharedSize;
      // A negative count means unknown and is treated as 0 rows expected.
      lastRecordIndex = side.RowCount < 0L ? 0L : side.RowCount;
      recordSize = 0;
      states = new ColumnState[columns.Length];
      int fixedCount = 0;
      int bytesOffset = 0;
      int columnIndex = 0;
      for (int i = 0; i < columns.Length; i++)
      {
        ValueSerializer valueSerializer = columns[i];
        valueSerializer.ordinal = i;
        // byteOffset is the running sum of strides, so strides 4, 8 and 2 give offsets 0, 4 and
        // 12; columnIndex always equals i here.
        valueSerializer.byteOffset = bytesOffset;
        valueSerializer.columnIndex = columnIndex;
        valueSerializer.buffer = buffer;
        valueSerializer.Open(dataReader);
        ColumnState state = new ColumnState();
        states[i] = state;
        state.serializer = valueSerializer;
        state.size = layout.columns[columnIndex].size;
        state.width = valueSerializer.GetWidth();
        // In WriteRecord a nonzero statColumn becomes the column's estimate and statIndex becomes
        // the writer's scale.
        state.statColumn = side.CompareOffsets[i];
        state.statIndex = side.OrderByOffsets[i];
        // recordSize sums widths, while byte offsets advance by strides.
        recordSize += valueSerializer.GetWidth();
        if (!layout.columns[columnIndex].isVariable)
          fixedCount++;
        else
          variableBytes += layout.columns[columnIndex].size;
        bytesOffset += valueSerializer.GetStride();
        columnIndex++;
      }
      // fixedStates stays null when every column is variable; otherwise it holds the fixed
      // columns' states in column order.
      fixedStates = null;
      if (fixedCount > 0)
      {
        fixedStates = new ColumnState[fixedCount];
        int current = 0;
        for (int i = 0; i < states.Length; i++)
        {
          ColumnState state = states[i];
          if (!layout.columns[state.serializer.columnIndex].isVariable)
            fixedStates[current++] = state;
        }
      }
    }

    public unsafe void WriteRecord()
    {
      if (isSource)
      {
        // Counts an estimated row cost only after the expected row count is passed; rows within it
        // were estimated beforehand.
        if (progress.UpdateCount >= lastRecordIndex)
        {
          progress.LeftAdded += rowCost;
          progress.LeftTotal += rowCost;
        }
      }
      else if (progress.UnchangedCount >= lastRecordIndex)
      {
        progress.RightAdded += rowCost;
        progress.RightTotal += rowCost;
      }
      ColumnState[] columnStates = states;
      for (int i = 0; i < columnStates.Length; i++)
      {
        // Published so that FreeRecordSet can set a wait point on the column being written.
        activeColumn = i;
        ColumnState state = columnStates[i];
        // A zero statColumn leaves the writer's estimate, scale and counter as the previous column
        // left them.
        if (state.statColumn != 0)
        {
          buffer.lastRead = state.statColumn;
          buffer.scale = state.statIndex;
          buffer.counter = 0L;
        }
        // Any Advance or Count calls the serializer makes on buffer during Reset move counter and
        // lastRead.
        state.serializer.Reset();
        buffer.rowEnd += state.size;
        buffer.bytesWritten += state.width;
        if (state.statColumn != 0)
        {
          // A negative delta means the column used less than its estimate, so the totals are
          // reduced by the difference.
          long delta = buffer.counter - state.statColumn;
          if (delta < 0L)
          {
            if (isSource)
            {
              progress.LeftAdded += delta;
              progress.LeftTotal += delta;
            }
            else
            {
              progress.RightAdded += delta;
              progress.RightTotal += delta;
            }
          }
        }
      }
      // The per-side row counter incremented here is the one that WriteRecord and Rollback compare
      // against lastRecordIndex.
      if (isSource)
      {
        progress.LeftProcessed += rowWeight;
        progress.InsertCount += variableBytes;
        progress.UpdateCount++;
      }
      else
      {
        progress.RightProcessed += rowWeight;
        progress.DeleteCount += variableBytes;
        progress.UnchangedCount++;
      }
      activeColumn = -1;
    }

    /// <summary>
    /// Subtracts the estimate for expected rows that were never read; for example, with 100
    /// expected, 90 read and a cost of 5, 50 is removed.
    /// </summary>
    public void Rollback()
    {
      if (isSource)
      {
        // Nothing is removed once the expected count is reached, because rows past it were added
        // one by one in WriteRecord.
        if (progress.UpdateCount < lastRecordIndex)
        {
          long remaining = rowCost * (lastRecordIndex - progress.UpdateCount);
          progress.LeftAdded -= remaining;
          progress.LeftTotal -= remaining;
        }
      }
      else if (progress.UnchangedCount < lastRecordIndex)
      {
        long remaining = rowCost * (lastRecordIndex - progress.UnchangedCount);
        progress.RightAdded -= remaining;
        progress.RightTotal -= remaining;
      }
    }

    #endregion

    private sealed class ColumnState
    {
      public ValueSerializer serializer;
      public int size;
      public int width;
      public int statColumn;
      public int statIndex;
    }
  }

  /// <summary>
  /// Tracks the current row position and the estimate state of the column being written, and pushes
  /// byte counts into one side of ProgressInfo.
  /// </summary>
  internal sealed class SerializationWriter
  {
    /// <summary>
    /// Base of the row's null bitmap as addressed by SetNull and IsNull.
    /// </summary>
    internal unsafe byte* rowPointer;
    internal unsafe byte* rowEnd;
    internal object[] values;
    internal int bytesWritten;
    internal RecordSerializer serializer;
    internal RecordProducer owner;
    private ProgressInfo progress;
    private bool isSource;
    internal long lastRead;
    internal long counter;
    /// <summary>
    /// Default scale of 1024 counts bytes one to one until WriteRecord sets a column's scale.
    /// </summary>
    internal int scale = 1024;

    public SerializationWriter(ProgressInfo progress, bool isSource)
    {
      this.progress = progress;
      this.isSource = isSource;
    }

    /// <summary>
    /// Sets the column's null bit in the row bitmap; only key columns have a valid bit.
    /// </summary>
    internal unsafe void SetNull(int column)
    {
      // The bit index selects byte index >> 3 and bit index & 7; index 10 gives byte 1, mask 0x04.
      int bit = serializer.layout.columns[column].index;
      byte* p = rowPointer + (bit >> 3);
      *p = (byte)(*p | (byte)(1 << (bit & 7)));
    }

    internal unsafe bool IsNull(int column)
    {
      int bit = serializer.layout.columns[column].index;
      byte* p = rowPointer + (bit >> 3);
      return (*p & (byte)(1 << (bit & 7))) != 0;
    }

    internal void Advance(long size)
    {
      // Totals move by exactly the distance lastRead moves: counter 200, lastRead 300 and 100
      // scaled bytes leave lastRead at 300 and add 0.
      long delta = counter - lastRead;
      // scale is a fraction in 1/1024 units, so 1024 means one to one; 2048 bytes at scale 512
      // counts as 1024.
      long scaled = size * scale >> 10;
      lastRead = counter + scaled;
      delta += scaled;
      if (isSource)
      {
        progress.LeftTotal += delta;
        progress.LeftAdded += delta;
        return;
      }
      progress.RightTotal += delta;
      progress.RightAdded += delta;
    }

    /// <summary>
    /// lastRead is the estimate already counted; totals grow only when actual bytes go past it.
    /// </summary>
    internal void Count(int size)
    {
      if (isSource)
      {
        // Example at scale 1024: lastRead 100, counter 90 and Count(40) give counter 130, add 30
        // to totals and set lastRead to 130.
        progress.InsertCount += size;
        int scaled = size * scale >> 10;
        counter += scaled;
        if (counter > lastRead)
        {
          long delta = counter - lastRead;
          progress.LeftTotal += delta;
          progress.LeftAdded += delta;
          lastRead = counter;
        }
        // Processed grows by the scaled size whether or not the estimate was exceeded.
        progress.LeftProcessed += scaled;
        return;
      }
      progress.DeleteCount += size;
      int targetScaled = size * scale >> 10;
      counter += targetScaled;
      if (counter > lastRead)
      {
        long delta = counter - lastRead;
        progress.RightTotal += delta;
        progress.RightAdded += delta;
        lastRead = counter;
      }
      progress.RightProcessed += targetScaled;
    }
  }

  /// <summary>
  /// The four fields stay -1 or null until RecordSerializer.Initialize assigns them. GetWidth feeds
  /// recordSize, and GetStride advances the byte offset.
  /// </summary>
  internal abstract class ValueSerializer
  {
    internal SerializationWriter buffer;
    internal bool isNullable;
    internal int ordinal = -1;
    internal int byteOffset = -1;
    internal int columnIndex = -1;

    public abstract int GetWidth();

    public abstract int GetStride();

    public abstract ColumnDescriptor CreateDescriptor();

    public abstract void Open(IDataReader dataReader);

    public abstract void Reset();
  }

  internal abstract class ValueComparer
  {
    protected unsafe byte* sourcePointer;
    protected unsafe byte* targetPointer;
    protected int sourceOffset;
    protected int targetOffset;
    protected MergeContext context;

    public abstract CompareFlags CompareValues();

    public abstract bool IsFixedSize();

    public virtual float GetWeight()
    {
      return 1f;
    }

    public virtual float GetCost()
    {
      return 1f;
    }

    /// <summary>
    /// The base version throws in every case, with a different message for comparers that are not
    /// fixed size.
    /// </summary>
    public virtual bool CheckCompatibility()
    {
      if (!IsFixedSize())
        throw new NotSupportedException("The compatibility check is not required.");
      throw new NotSupportedException();
    }

    /// <summary>
    /// Stores the merge context, both row pointers and the column's offset in each row for the
    /// subclass's comparison.
    /// </summary>
    internal virtual unsafe void Bind(MergeContext context, byte* sourcePointer, byte* targetPointer, int sourceOffset, int targetOffset)
    {
      this.context = context;
      this.sourcePointer = sourcePointer;
      this.targetPointer = targetPointer;
      this.sourceOffset = sourceOffset;
      this.targetOffset = targetOffset;
    }

    /// <summary>
    /// Both finalize hooks throw unless a subclass overrides them.
    /// </summary>
    internal virtual void FinalizeSource(bool value)
    {
      throw new NotImplementedException("The finalization of source value is not implemented in " + GetType().FullName);
    }

    internal virtual void FinalizeTarget(bool value)
    {
      throw new NotImplementedException("The finalization of target value is not implemented in " + GetType().FullName);
    }
  }

  /// <summary>
  /// offset and index are not set by the constructor; index is the null-bit position read by
  /// SetNull and IsNull.
  /// </summary>
  internal sealed class ColumnDescriptor
  {
    public bool isKey;
    public int size;
    public bool isVariable;
    public int offset;
    public int index;

    public ColumnDescriptor(int size, bool isVariable, bool isKey)
    {
      this.size = size;
      this.isVariable = isVariable;
      this.isKey = isKey;
    }

    /// <summary>
    /// The copy carries size, variability and key flag but leaves offset and index at zero.
    /// </summary>
    public ColumnDescriptor Copy()
    {
      ColumnDescriptor result = new ColumnDescriptor(size, isVariable, isKey);
      return result;
    }
  }

  /// <summary>
  /// Holds three running 64-bit totals with no logic of its own.
  /// </summary>
  internal sealed class SizeCounters
  {
    internal long ReadBytes;
    internal long WriteBytes;
    internal long Rows;
  }
