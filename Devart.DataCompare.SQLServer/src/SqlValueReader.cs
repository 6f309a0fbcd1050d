/*
 * Reads the values of one cached row by field index. Each accessor pins context.Buffer, points
 * context.current at the field's offset, has that field's SqlValueDeserializer decode from the
 * pointer, then clears it. The checked accessors first call owner.EnsureInitialized, validate the
 * index and test the field's null bit, and give a fixed answer for null. The Fast_ accessors go
 * straight to the deserializer. Null bits and value bytes both sit in the same row buffer, and the
 * columns, deserializers and typeDescriptors arrays are parallel, indexed by field index.
 */
using System;
using System.IO;
using System.Data.SqlTypes;

namespace Devart.DataCompare.SQLServer
{
  #region class SqlValueReader

  /// <summary>
  /// Reads field values of the current cached row. Every accessor points context.current at the
  /// column's bytes inside context.Buffer and clears it afterwards, because deserializers read
  /// through that pointer.
  /// </summary>
  internal sealed class SqlValueReader : IFastSqlValueReader, IProvideFastSqlValueReader
  {
    /// <summary>
    /// The owner is used only for EnsureInitialized, called before each checked accessor reads the
    /// buffer.
    /// </summary>
    private SqlRecordReader owner;
    /// <summary>
    /// Supplies Buffer, the bytes of the current row, and current, the pointer the deserializers
    /// decode from instead of taking an argument.
    /// </summary>
    private RecordReadingContext context;
    /// <summary>
    /// Parallel to columns and typeDescriptors, but only columns.Length is checked, so this array
    /// and typeDescriptors must be at least as long as columns.
    /// </summary>
    private SqlValueDeserializer[] deserializers;
    private SqlDataTypeDescriptor[] typeDescriptors;
    private ColumnDescriptor[] columns;

    /// <summary>
    /// The deserializers are also registered on the shared context. A later reader built on the
    /// same context replaces them.
    /// </summary>
    internal SqlValueReader(SqlRecordReader owner, RecordReadingContext context, SqlValueDeserializer[] deserializers, SqlDataTypeDescriptor[] typeDescriptors, ColumnDescriptor[] columns)
    {
      this.owner = owner;
      this.typeDescriptors = typeDescriptors;
      this.columns = columns;
      this.context = context;

      // Copying into a new array means later changes to the caller's array do not reach this
      // reader. The context below receives the caller's array itself.
      this.deserializers = new SqlValueDeserializer[deserializers.Length];
      for (int i = 0; i < deserializers.Length; i++) 
        this.deserializers[i] = (SqlValueDeserializer)deserializers[i];

      context.SetDeserializers(deserializers);
    }

    private void CheckFieldIndex(int fieldIndex)
    {
      // The valid range is 0 to columns.Length - 1. With three columns, both -1 and 3 throw.
      if (fieldIndex < 0 || fieldIndex >= columns.Length)
        throw new ArgumentOutOfRangeException("fieldIndex can't be less than zero or greater than [count - 1].");
    }

    #region IFastSqlValueReader Members

    /// <summary>
    /// Counts columns, which is also the bound CheckFieldIndex enforces for every checked accessor.
    /// </summary>
    public int FieldCount
    {
      get { return columns.Length; }
    }

    #endregion

    #region IValueReader Members


    /// <summary>
    /// The checked accessors make sure the owner has loaded a row and validate the index. The Fast_
    /// variants skip both checks.
    /// </summary>
    public bool IsNull(int fieldIndex)
    {
      owner.EnsureInitialized();
      CheckFieldIndex(fieldIndex);
      return IsNull(columns[fieldIndex]);
    }

    public unsafe object GetValue(int fieldIndex)
    {
      owner.EnsureInitialized();

      CheckFieldIndex(fieldIndex);

      ColumnDescriptor columnInfo = columns[fieldIndex];
      // Null is tested before the deserializer runs, so a null field returns DBNull.Value without
      // its value bytes being decoded.
      if (IsNull(columnInfo))
        return DBNull.Value;

      // Pinning context.Buffer keeps the pointer valid while it is used. context.current is only
      // meaningful inside this block and is reset before the array can move.
      fixed (byte* pData = context.Buffer)
      {
        SqlValueDeserializer deserializer = deserializers[fieldIndex];
        // columnInfo.offset is the field's byte position inside the row buffer. The deserializer
        // reads from context.current rather than from a parameter.
        context.current = pData + columnInfo.offset;
        object result = deserializer.GetValue();
        context.current = null;
        return result;
      }
    }

    public unsafe long GetLength(int fieldIndex)
    {
      owner.EnsureInitialized();

      CheckFieldIndex(fieldIndex);

      ColumnDescriptor columnInfo = columns[fieldIndex];
      // Null values report a length of 0. A zero length alone does not mean the value is null.
      if (IsNull(columnInfo))
        return 0;
      
      SqlValueDeserializer deserializer = deserializers[fieldIndex];
      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + columnInfo.offset;
        long result = deserializer.GetDataLength();
        context.current = null;
        return result;
      }
    }

    public unsafe Stream GetStream(int fieldIndex)
    {
      owner.EnsureInitialized();

      CheckFieldIndex(fieldIndex);

      ColumnDescriptor columnInfo = columns[fieldIndex];
      // A null field yields a null Stream rather than an empty one, so callers must check the
      // result before reading.
      if (IsNull(columnInfo))
        return null;

      Stream result;
      SqlValueDeserializer deserializer = deserializers[fieldIndex];
      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + columnInfo.offset;
        result = deserializer.GetStream();
        context.current = null;
      }

      return result;
    }

    /// <summary>
    /// Null flags are packed eight per byte, least significant bit first. For example,
    /// nullFlagIndex 11 tests bit 3 of byte 1. Columns that are not nullable are never treated as
    /// null.
    /// </summary>
    private bool IsNull(ColumnDescriptor info)
    {
      // Only a descriptor with isKey set can be reported null. The byte is info.index >> 3 and the
      // mask is 1 << (info.index & 7). For index 5, that is byte 0 with mask 0x20.
      return info.isKey &&
        ((context.Buffer[info.index >> 3] & (byte)(1 << (info.index & 7))) != 0);
    }

    /// <summary>
    /// Works only for columns stored with a checksum, either varbinary or varchar. Returns -1 for
    /// null, so a stored checksum of -1 cannot be told apart from null.
    /// </summary>
    public unsafe int GetChecksum(int fieldIndex)
    {
      owner.EnsureInitialized();

      CheckFieldIndex(fieldIndex);

      // The type test comes before the null test, so a column without a checksum deserializer
      // throws even when its value is null.
      SqlDeserializer_VarBinary_Checksum deser = deserializers[fieldIndex] as SqlDeserializer_VarBinary_Checksum;
      SqlDeserializer_VarChar_Checksum deserVarChar = null;

      if (deser == null) 
      {
        deserVarChar = deserializers[fieldIndex] as SqlDeserializer_VarChar_Checksum;
        if (deserVarChar == null)
          throw new InvalidOperationException(string.Format("No binary checksum is stored for values in field #{0}.", fieldIndex));
      }

      ColumnDescriptor columnInfo = columns[fieldIndex];
      
      if (IsNull(columnInfo))
        return -1;

      int checksum;
      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + columnInfo.offset;
        // Exactly one of deser and deserVarChar is non-null here, because the type test above
        // throws when neither cast succeeds.
        if (deser != null)
          checksum = deser.GetCheckSum();
        else
          checksum = deserVarChar.GetCheckSum();
        context.current = null;
      }

      return checksum;
    }

    public SqlDataTypeDescriptor GetDataType(int fieldIndex)
    {
      // Unlike the other checked accessors, this does not call EnsureInitialized, because the
      // descriptor comes from the array given at construction, not from the row buffer.
      CheckFieldIndex(fieldIndex);
      return typeDescriptors[fieldIndex];
    }

    public unsafe SqlDataTypeDescriptor GetVariantType(int fieldIndex)
    {
      owner.EnsureInitialized();

      CheckFieldIndex(fieldIndex);

      // As in GetChecksum, the type test precedes the null test, so a column that is not
      // sql_variant throws InvalidOperationException whatever its value.
      SqlDeserializer_Variant deser = deserializers[fieldIndex] as SqlDeserializer_Variant;
      if (deser == null)
        throw new InvalidOperationException(string.Format("Values in field #{0} must be of type sql_variant.", fieldIndex));

      // A null variant returns a default descriptor rather than throwing.
      SqlDataTypeDescriptor result = new SqlDataTypeDescriptor();

      ColumnDescriptor columnInfo = columns[fieldIndex];
      if (!IsNull(columnInfo))
      {
        fixed (byte* pData = context.Buffer)
        {
          context.current = pData + columnInfo.offset;
          result = deser.GetDataType();
          context.current = null;
        }
      }

      return result;
    }

    #endregion

    #region IFastSqlValueReader Members

    /// <summary>
    /// Returns this object itself, so the Fast_ calls share this reader's state.
    /// </summary>
    public IFastSqlValueReader GetFastValueReader()
    {
      return this;
    }

    /// <summary>
    /// The Fast_ accessors do no initialization, range or null checks. Callers must test
    /// Fast_IsNull first and pass a valid index.
    /// </summary>
    public bool Fast_IsNull(int fieldIndex)
    {
      // Uses the same bit test as the checked IsNull but skips CheckFieldIndex, so a bad index
      // fails with the array's IndexOutOfRangeException instead of ArgumentOutOfRangeException.
      return IsNull(columns[fieldIndex]);
    }

    public unsafe byte Fast_GetBit(int fieldIndex)
    {
      // Each Fast_ getter reads the field's offset and deserializer before pinning, then calls the
      // typed deserializer method for its result. Nothing here checks that the getter matches the
      // column's type.
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        byte result = deserializer.GetByte();
        context.current = null;
        return result;
      }
    }

    /// <summary>
    /// Decodes with GetByte, exactly as Fast_GetBit does, so the two return the same byte for the
    /// same field.
    /// </summary>
    public unsafe byte Fast_GetTinyInt(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _compressors = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _compressors[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        byte result = deserializer.GetByte();
        context.current = null;
        return result;
      }
    }

    public unsafe short Fast_GetSmallInt(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        short result = deserializer.GetInt16();
        context.current = null;
        return result;
      }
    }

    public unsafe int Fast_GetInt(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        int result = deserializer.GetInt32();
        context.current = null;
        return result;
      }
    }

    public unsafe long Fast_GetBigInt(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        long result = deserializer.GetInt64();
        context.current = null;
        return result;
      }
    }

    /// <summary>
    /// Maps SQL Server real to GetSingle, a 4-byte float, while Fast_GetFloat maps float to
    /// GetDouble.
    /// </summary>
    public unsafe float Fast_GetReal(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        float result = deserializer.GetSingle();
        context.current = null;
        return result;
      }
    }

    /// <summary>
    /// SQL Server float is read as a double through GetDouble.
    /// </summary>
    public unsafe double Fast_GetFloat(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        double result = deserializer.GetDouble();
        context.current = null;
        return result;
      }
    }

    public unsafe SqlDecimal Fast_GetDecimal(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        SqlDecimal result = deserializer.GetSqlDecimal();
        context.current = null;
        return result;
      }
    }

    public unsafe SqlMoney Fast_GetMoney(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        SqlMoney result = deserializer.GetSqlMoney();
        context.current = null;
        return result;
      }
    }

    public unsafe Guid Fast_GetGuid(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        Guid result = deserializer.GetGuid();
        context.current = null;
        return result;
      }
    }

    public unsafe TimeSpan Fast_GetTimeSpan(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        TimeSpan result = deserializer.GetTimeSpan();
        context.current = null;
        return result;
      }
    }

    public unsafe DateTime Fast_GetDateTime(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        DateTime result = deserializer.GetDateTime();
        context.current = null;
        return result;
      }
    }

    public unsafe DateTimeOffset Fast_GetDateTimeOffset(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        DateTimeOffset result = deserializer.GetDateTimeOffset();
        context.current = null;
        return result;
      }
    }

    /// <summary>
    /// The caller must know the column carries a checksum. If neither checksum deserializer
    /// matches, deserVarChar stays null.
    /// </summary>
    public unsafe int Fast_GetChecksum(int fieldIndex)
    {
      // Chooses the checksum deserializer as GetChecksum does, but with no null test, so a null
      // field is decoded as bytes and does not come back as -1.
      SqlDeserializer_VarBinary_Checksum deser = deserializers[fieldIndex] as SqlDeserializer_VarBinary_Checksum;
      SqlDeserializer_VarChar_Checksum deserVarChar = null;

      if (deser == null)
        deserVarChar = deserializers[fieldIndex] as SqlDeserializer_VarChar_Checksum;
      ColumnDescriptor columnInfo = columns[fieldIndex];

      int checksum;
      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + columnInfo.offset;
        if (deser != null)
          checksum = deser.GetCheckSum();
        else
          checksum = deserVarChar.GetCheckSum();
        context.current = null;
      }

      return checksum;
    }

    public unsafe long Fast_GetLength(int fieldIndex)
    {
      // Unlike GetLength, a null field is not reported as 0 here. The deserializer's GetDataLength
      // runs whatever the null bit holds.
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        long result = deserializer.GetDataLength();
        context.current = null;
        return result;
      }
    }

    /// <summary>
    /// Unlike GetStream, this does not test the null bit, so a null field is handed to the
    /// deserializer instead of yielding null.
    /// </summary>
    public unsafe Stream Fast_GetStream(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        Stream result = deserializer.GetStream();
        context.current = null;
        return result;
      }
    }

    public unsafe SqlDataTypeDescriptor Fast_GetVariantType(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        // The direct cast throws InvalidCastException for a column that is not sql_variant, where
        // GetVariantType throws InvalidOperationException.
        SqlDataTypeDescriptor result = ((SqlDeserializer_Variant)deserializer).GetDataType();
        context.current = null;
        return result;
      }
    }

    /// <summary>
    /// Returns 0 when the value is inline in the row, 1 when it is in the shared row-data stream,
    /// and 2 when it is in a chunked multi-stream.
    /// </summary>
    public unsafe int Fast_GetResidence(int fieldIndex)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      int offset = _columns[fieldIndex].offset;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + offset;
        int result = deserializer.GetResidence();
        context.current = null;
        return result;
      }
    }

    /// <summary>
    /// Copies chars only when the value is inline in the row. Otherwise it returns 0 and copies
    /// nothing, so callers must check residence first.
    /// </summary>
    public unsafe int Fast_GetChars(int fieldIndex, int position, char[] charBuffer, int offset, int count)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];
      // _offset is the field's position in the row buffer. The offset parameter and count describe
      // the target window in charBuffer, and position is the start within the value.
      int _offset = _columns[fieldIndex].offset;

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + _offset;
        int result = deserializer.GetChars(position, charBuffer, offset, count);
        context.current = null;
        return result;
      }
    }

    public unsafe int Fast_GetBytes(int fieldIndex, int position, byte[] byteBuffer, int offset, int count)
    {
      ColumnDescriptor[] _columns = columns;
      SqlValueDeserializer[] _deserializers = deserializers;
      SqlValueDeserializer deserializer = _deserializers[fieldIndex];
      // Arguments follow Fast_GetChars, with byteBuffer as the target and _offset as the field's
      // position in the row. The returned count is whatever the deserializer's GetBytes reports.
      int _offset = _columns[fieldIndex].offset;

      fixed (byte* pData = context.Buffer)
      {
        context.current = pData + _offset;
        int result = deserializer.GetBytes(position, byteBuffer, offset, count);
        context.current = null;
        return result;
      }
    }

    #endregion
  }
  #endregion
}
