/*
 * Pairs a fixed-size byte buffer with the cache, stream and layout it reads through, and defines
 * the per-column value readers that point back to it. The buffer is sized once from the layout's
 * totalSize. BindAccessors makes every FieldValue in an array share this one buffer as its reader.
 * FieldValue subclasses supply the raw value, and the typed getters by default convert it with
 * Convert.ChangeType, so a raw value that cannot be converted to the requested type throws.
 */
using System;
using System.IO;
using Devart.DataCompare;

#region CachedRecordBuffer

/// <summary>
/// Holds a record buffer bound to a cache stream.
/// </summary>
internal sealed class CachedRecordBuffer
{
  internal unsafe byte* bufferPointer;
  internal readonly byte[] buffer;

  internal readonly IDataCache cache;
  internal readonly Stream stream;
  internal readonly RecordLayout settings;

  internal CachedRecordBuffer(IDataCache cache, Stream stream, RecordLayout settings)
  {
    this.cache = cache;
    this.stream = stream;
    this.settings = settings;
    // Allocated once; because the field is readonly, its length stays settings.totalSize for the
    // object's lifetime.
    this.buffer = new byte[settings.totalSize];
  }

  /// <summary>
  /// Overwrites the reader of each element, so a FieldValue bound earlier to another buffer now
  /// reads from this one; an empty array changes nothing.
  /// </summary>
  internal void BindAccessors(FieldValue[] vrs)
  {
    for (int i = 0; i < vrs.Length; i++)
      vrs[i].reader = this;
  }
}

#endregion

#region FieldValue

/// <summary>
/// Represents the value reader of a table column.
/// </summary>
internal abstract class FieldValue
{
  internal bool isNull;
  internal CachedRecordBuffer reader;

  internal abstract ColumnDescriptor GetDataType();
  internal abstract long GetOrdinal();
  internal abstract object GetRawValue();

  /// <summary>
  /// Each default getter converts GetRawValue through Convert.ChangeType. For example, a raw Int64
  /// of 300 passed to GetByte is out of range and throws OverflowException.
  /// </summary>
  internal virtual byte GetByte()
  {
    return (byte)Convert.ChangeType(GetRawValue(), TypeCode.Byte);
  }
  internal virtual Int16 GetInt16()
  {
    return (Int16)Convert.ChangeType(GetRawValue(), TypeCode.Int16);
  }
  internal virtual Int32 GetInt32()
  {
    return (Int32)Convert.ChangeType(GetRawValue(), TypeCode.Int32);
  }
  internal virtual Int64 GetInt64()
  {
    return (Int64)Convert.ChangeType(GetRawValue(), TypeCode.Int64);
  }
  internal virtual DateTime GetDateTime()
  {
    return (DateTime)Convert.ChangeType(GetRawValue(), TypeCode.DateTime);
  }
  internal virtual TimeSpan GetTimeSpan()
  {
    return (TimeSpan)Convert.ChangeType(GetRawValue(), typeof(TimeSpan));
  }
  internal virtual DateTimeOffset GetDateTimeOffset()
  {
    return (DateTimeOffset)Convert.ChangeType(GetRawValue(), typeof(DateTimeOffset));
  }
  internal virtual float GetSingle()
  {
    return (float)Convert.ChangeType(GetRawValue(), TypeCode.Single);
  }
  internal virtual double GetDouble()
  {
    return (double)Convert.ChangeType(GetRawValue(), TypeCode.Double);
  }
  internal virtual Guid GetGuid()
  {
    return (Guid)Convert.ChangeType(GetRawValue(), typeof(Guid));
  }
}
#endregion
