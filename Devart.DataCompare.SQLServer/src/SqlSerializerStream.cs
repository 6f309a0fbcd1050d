using System;
using System.Collections.Generic;
using System.IO;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Holds, in read order, the values of one column that were too large for the record and its
  /// object slots (their header has bit 2 set and -1 in place of a stream). A value is taken off
  /// when it is finalized: stored into a cache stream or dropped.
  /// </summary>
  internal sealed class SegmentListWriter
  {
    private const int SegmentSize = 65536;

    private readonly Queue<List<byte[]>> values = new Queue<List<byte[]>>();
    private List<byte[]> current;

    internal void AdviseCapacity(long size)
    {
      current = new List<byte[]>((int)(size / SegmentSize) + 1);
    }

    internal SegmentWriter GetSegmentWriter()
    {
      return new SegmentWriter(this);
    }

    private void Complete(byte[] buffer, int count, bool isLast)
    {
      if (count > 0)
      {
        if (count < buffer.Length)
          Array.Resize(ref buffer, count);
        current.Add(buffer);
      }
      if (isLast)
      {
        lock (values)
          values.Enqueue(current);
        current = null;
      }
    }

    /// <summary>
    /// Reads the oldest value not yet finalized.
    /// </summary>
    internal Stream OpenFirst()
    {
      List<byte[]> segments;
      lock (values)
        segments = values.Peek();
      MemoryStream result = new MemoryStream();
      foreach (byte[] segment in segments)
        result.Write(segment, 0, segment.Length);
      result.Position = 0;
      return result;
    }

    internal void RemoveFirst()
    {
      lock (values)
        values.Dequeue();
    }

    internal sealed class SegmentWriter
    {
      private readonly SegmentListWriter owner;
      internal readonly byte[] Buffer = new byte[SegmentSize];

      internal SegmentWriter(SegmentListWriter owner)
      {
        this.owner = owner;
      }

      internal void CompleteWrite(int count, bool isLast)
      {
        owner.Complete(Buffer, count, isLast);
      }
    }
  }

  /// <summary>
  /// Reads a serialized value wherever it is kept: inline in the record, in the object slots, in
  /// the value lookup stream, in its own cache stream, or still in the column's SegmentListWriter.
  /// Closing it finalizes a value that is still in the SegmentListWriter: with storeData it is
  /// moved into its own cache stream (bit 4 set, stream index at +8), otherwise it is dropped.
  /// </summary>
  internal sealed unsafe class SqlSerializerStream : Stream
  {
    private readonly byte* pValue;
    private readonly SegmentListWriter streamedValues;
    private readonly MergeContext context;
    private readonly bool storeData;
    private Stream inner;
    private bool pending;

    internal SqlSerializerStream(byte* pValue, object[] values, int valueIndex, SegmentListWriter streamedValues, MergeContext context, bool storeData)
    {
      this.pValue = pValue;
      this.streamedValues = streamedValues;
      this.context = context;
      this.storeData = storeData;
      byte flags = *pValue;
      if ((flags & SqlValueSerializer.InrowData) != 0)
      {
        int length = *(short*)pValue >> 1;
        byte[] data = new byte[length];
        fixed (byte* pData = data)
          MemoryCopy.CopyBlock(pValue + 2, pData, length);
        inner = new MemoryStream(data, false);
      }
      else if ((flags & SqlValueSerializer.DedicatedStream) != 0)
      {
        if ((flags & SqlValueSerializer.DataIsCached) != 0)
          inner = context.DataCache.GetStream(*(int*)(pValue + 8));
        else
        {
          inner = streamedValues.OpenFirst();
          pending = true;
        }
      }
      else if ((flags & SqlValueSerializer.DataIsCached) != 0)
      {
        int length = *(int*)pValue >> 8;
        byte[] data = new byte[length];
        Stream lookup = context.DataStream;
        lock (lookup)
        {
          long position = lookup.Position;
          lookup.Position = *(long*)(pValue + 4);
          lookup.Read(data, 0, length);
          lookup.Position = position;
        }
        inner = new MemoryStream(data, false);
      }
      else
      {
        byte[] data = values[valueIndex] as byte[];
        if (data == null)
        {
          string text = (string)values[valueIndex];
          data = new byte[text.Length << 1];
          fixed (char* pText = text)
          fixed (byte* pData = data)
            MemoryCopy.CopyBlock((byte*)pText, pData, data.Length);
        }
        inner = new MemoryStream(data, false);
      }
    }

    public override bool CanRead { get { return true; } }
    public override bool CanSeek { get { return false; } }
    public override bool CanWrite { get { return false; } }
    public override long Length { get { return inner.Length; } }

    public override long Position
    {
      get { return inner.Position; }
      set { throw new NotSupportedException(); }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      return inner.Read(buffer, offset, count);
    }

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && inner != null)
      {
        if (pending)
        {
          if (storeData)
          {
            int index;
            using (Stream stored = context.DataCache.OpenStreamWithId(out index))
            {
              inner.Position = 0;
              inner.CopyTo(stored);
            }
            *(int*)(pValue + 8) = index;
            *pValue = (byte)(*pValue | SqlValueSerializer.DataIsCached);
          }
          streamedValues.RemoveFirst();
        }
        inner.Dispose();
        inner = null;
      }
      base.Dispose(disposing);
    }
  }
}
