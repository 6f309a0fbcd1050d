/*
 * Chooses, for each SQL Server column type, the object that copies one reader value into a row
 * slot of the cache, and implements the two fixed-layout writers. SelectSerializer switches on the
 * descriptor's type, sizes the slot from the type or from the declared byte count, and sets the
 * column's nullability on the result. The writer's Serialize then reads the reader column given by
 * byteOffset. It marks the slot null through buffer.SetNull when the value is DBNull, and
 * otherwise writes the raw value at buffer.rowEnd.
 */
using System;
using System.Data.SqlTypes;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Picks the writer of a column's values into the cache; the twin of SqlDeserializerSelector,
  /// so every slot is written in the layout its deserializer reads.
  /// </summary>
  internal static class SqlSerializerSelector
  {
    /// <summary>
    /// A type the switch does not list leaves serializer null and ends in ArgumentException. isKey
    /// matters only for the variable-length text and binary types.
    /// </summary>
    public static SqlValueSerializer SelectSerializer(bool isKey, ref SqlDataTypeDescriptor typeDesc)
    {
      SqlValueSerializer serializer = null;
      switch (typeDesc.Type)
      {
        case SqlDataType.Bit:
          serializer = new SqlSerializer_Fixed(typeDesc.Type, 1);
          break;
        case SqlDataType.TinyInt:
          serializer = new SqlSerializer_Fixed(typeDesc.Type, 1);
          break;
        case SqlDataType.SmallInt:
          serializer = new SqlSerializer_Fixed(typeDesc.Type, 2);
          break;
        case SqlDataType.Integer:
        case SqlDataType.Real:
          serializer = new SqlSerializer_Fixed(typeDesc.Type, 4);
          break;
        case SqlDataType.BigInt:
        case SqlDataType.Float:
        case SqlDataType.SmallMoney:
        case SqlDataType.Money:
        case SqlDataType.Time:
        case SqlDataType.Date:
        case SqlDataType.SmallDateTime:
        case SqlDataType.DateTime:
        case SqlDataType.DateTime2:
          // Each type in this group is written as one 8-byte value: a long, a double, a count of
          // 1/10000 money units, or ticks.
          serializer = new SqlSerializer_Fixed(typeDesc.Type, 8);
          break;
        case SqlDataType.TimeStamp:
          serializer = new SqlSerializer_RowVersion();
          break;
        case SqlDataType.Numeric:
        case SqlDataType.Decimal:
          // 20 bytes hold the SqlDecimal that SqlSerializer_Fixed copies in one assignment.
          serializer = new SqlSerializer_Fixed(typeDesc.Type, 20);
          break;
        case SqlDataType.UniqueIdentifier:
          serializer = new SqlSerializer_Fixed(typeDesc.Type, 16);
          break;
        case SqlDataType.DateTimeOffset:
          // 10 bytes hold a 2-byte offset in minutes followed by 8 bytes of UTC ticks.
          serializer = new SqlSerializer_Fixed(typeDesc.Type, 10);
          break;
        case SqlDataType.Char:
        case SqlDataType.NChar:
        case SqlDataType.Binary:
          // Fixed-length values take a 2-byte header plus the declared byte count.
          serializer = new SqlSerializer_FixedLength(typeDesc.Type, (int)(2 + typeDesc.MaxBytes));
          break;
        case SqlDataType.NVarChar:
        case SqlDataType.NText:
        case SqlDataType.VarChar:
        case SqlDataType.Text:
        case SqlDataType.SysName:
          // Only a key column whose declared size reaches int.MaxValue gets the checksum writer.
          // Every other text column, key or not, gets SqlSerializer_VarChar.
          if (isKey && typeDesc.MaxBytes >= 2147483647L)
            serializer = new SqlSerializer_VarChar_Checksum();
          else
            serializer = new SqlSerializer_VarChar();
          break;
        case SqlDataType.XML:
          serializer = new SqlSerializer_XML();
          break;
        case SqlDataType.VarBinary:
        case SqlDataType.Image:
          // Same rule as the text types: a binary key column whose declared size reaches
          // int.MaxValue uses the checksum writer.
          if (isKey && typeDesc.MaxBytes >= 2147483647L)
            serializer = new SqlSerializer_VarBinary_Checksum();
          else
            serializer = new SqlSerializer_VarBinary();
          break;
        case SqlDataType.Variant:
          serializer = new SqlSerializer_Variant();
          break;
      }
      if (serializer == null)
        throw new ArgumentException(string.Format("The specified data type '{0}' is not a system type.", typeDesc.Type), "typeDesc.Type");
      // Set after construction, so GetCacheInfo and Serialize see the column's nullability. A
      // non-nullable column never tests the reader for DBNull.
      serializer.isNullable = typeDesc.IsNullable;
      return serializer;
    }
  }

  /// <summary>
  /// Writes a fixed-size value: integers and floating point numbers as they are, money as its
  /// count of 1/10000 units, decimal as SqlDecimal, dates and times as ticks, and
  /// datetimeoffset as its offset in minutes followed by its UTC ticks.
  /// </summary>
  internal sealed class SqlSerializer_Fixed : SqlValueSerializer
  {
    /// <summary>
    /// The column type picks the branch in Serialize. size is only the slot width that GetCacheInfo
    /// reports.
    /// </summary>
    private readonly SqlDataType type;
    private readonly int size;

    internal SqlSerializer_Fixed(SqlDataType type, int size)
    {
      this.type = type;
      this.size = size;
    }

    public override int ObjectValueCount
    {
      get { return 0; }
    }

    public override int ReaderColumnCount
    {
      get { return 1; }
    }

    public override ColumnDescriptor GetCacheInfo()
    {
      return new ColumnDescriptor(size, true, isNullable);
    }

    public override unsafe void Serialize()
    {
      // byteOffset is used as the reader column ordinal.
      if (isNullable && dataReader.IsDBNull(byteOffset))
      {
        buffer.SetNull(ordinal);
        return;
      }
      // The value is written at the current row end. Its width must match the size given to the
      // constructor.
      byte* value = buffer.rowEnd;
      switch (type)
      {
        case SqlDataType.Bit:
          *value = dataReader.GetBoolean(byteOffset) ? (byte)1 : (byte)0;
          break;
        case SqlDataType.TinyInt:
          *value = dataReader.GetByte(byteOffset);
          break;
        case SqlDataType.SmallInt:
          *(short*)value = dataReader.GetInt16(byteOffset);
          break;
        case SqlDataType.Integer:
          *(int*)value = dataReader.GetInt32(byteOffset);
          break;
        case SqlDataType.BigInt:
          *(long*)value = dataReader.GetInt64(byteOffset);
          break;
        case SqlDataType.Real:
          *(float*)value = dataReader.GetFloat(byteOffset);
          break;
        case SqlDataType.Float:
          *(double*)value = dataReader.GetDouble(byteOffset);
          break;
        // Money becomes a count of 1/10000 units: 12.3456 is stored as the long 123456.
        case SqlDataType.SmallMoney:
        case SqlDataType.Money:
          *(long*)value = (long)(dataReader.GetSqlMoney(byteOffset).Value * 10000m);
          break;
        case SqlDataType.Numeric:
        case SqlDataType.Decimal:
          *(SqlDecimal*)value = dataReader.GetSqlDecimal(byteOffset);
          break;
        case SqlDataType.UniqueIdentifier:
          *(Guid*)value = dataReader.GetGuid(byteOffset);
          break;
        case SqlDataType.Time:
          *(long*)value = dataReader.GetTimeSpan(byteOffset).Ticks;
          break;
        // An offset of +05:30 is stored as the short 330 at the start of the slot, with the UTC
        // ticks at byte 2, filling the 10-byte slot.
        case SqlDataType.DateTimeOffset:
          DateTimeOffset dateTimeOffset = dataReader.GetDateTimeOffset(byteOffset);
          *(short*)value = (short)dateTimeOffset.Offset.TotalMinutes;
          *(long*)(value + 2) = dateTimeOffset.UtcTicks;
          break;
        // Date, SmallDateTime, DateTime and DateTime2 reach this branch, and each is stored as
        // DateTime ticks in 8 bytes.
        default:
          *(long*)value = dataReader.GetDateTime(byteOffset).Ticks;
          break;
      }
    }
  }

  /// <summary>
  /// Writes a char, nchar or binary value with its 2-byte header into a slot of its declared
  /// size; the text is also kept in the value's object slot.
  /// </summary>
  internal sealed class SqlSerializer_FixedLength : SqlValueSerializer
  {
    /// <summary>
    /// True for Char and NChar, the only non-Binary types SelectSerializer passes here. It sends
    /// the value to StoreCharData instead of StoreBinaryData.
    /// </summary>
    private readonly bool isText;
    private readonly int size;

    /// <summary>
    /// size already includes the 2-byte header: a column with MaxBytes 10 gives a 12-byte slot.
    /// </summary>
    internal SqlSerializer_FixedLength(SqlDataType type, int size)
    {
      this.isText = type != SqlDataType.Binary;
      this.size = size;
    }

    public override int ObjectValueCount
    {
      get { return 1; }
    }

    public override int ReaderColumnCount
    {
      get { return 1; }
    }

    public override ColumnDescriptor GetCacheInfo()
    {
      return new ColumnDescriptor(size, false, isNullable);
    }

    public override unsafe void Serialize()
    {
      if (isNullable && dataReader.IsDBNull(byteOffset))
      {
        buffer.SetNull(ordinal);
        return;
      }
      if (isText)
        StoreCharData(false, 0, buffer.rowEnd, size, 0);
      else
        StoreBinaryData(false, 0, buffer.rowEnd, size, 0);
    }
  }
}
