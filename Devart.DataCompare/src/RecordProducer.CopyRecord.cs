using System;
using Devart.DataCompare;

internal sealed partial class RecordProducer
{
  /// <summary>
  /// Copies length bytes, starting at offset, of the current read record into the same place of
  /// the caller's record, and the record's boxed values into overflowData.
  /// </summary>
  private unsafe void CopyRecord(byte* serializedRecords, int offset, int length, object[] overflowData)
  {
    fixed (byte* records = readItem.Bytes)
      MemoryCopy.CopyBlock(records + readIndex * itemSize + offset, serializedRecords + offset, length);
    int valueCount = serializer.recordSize;
    if (valueCount > 0 && overflowData != null)
      Array.Copy(readItem.Values, readIndex * valueCount, overflowData, 0, valueCount);
  }
}
