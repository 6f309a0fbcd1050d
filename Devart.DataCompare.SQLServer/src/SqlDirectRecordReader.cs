using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Text;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Cache of a pair compared in scripting mode: nothing is cached, the source-only rows are read
  /// straight from the source side's command when the script is generated.
  /// </summary>
  internal sealed class TransitDataCache : IDataCache
  {
    internal readonly PairSide tableSide;

    internal TransitDataCache(PairSide tableSide)
    {
      this.tableSide = tableSide;
    }

    public Stream OpenStream(CacheStreamKind kind)
    {
      throw new NotSupportedException("Rows of a pair compared in scripting mode are read from the source, not from a cache.");
    }

    public Stream OpenStreamForWrite(CacheStreamKind kind)
    {
      return OpenStream(kind);
    }

    public Stream CreateStream(CacheStreamKind kind)
    {
      return OpenStream(kind);
    }

    public Stream OpenStreamWithId(out int index)
    {
      index = -1;
      return OpenStream(CacheStreamKind.Temporary);
    }

    public Stream GetStream(int index)
    {
      return OpenStream(CacheStreamKind.Temporary);
    }

    public void ReleaseStream(int index)
    {
    }

    public Stream OpenStreamWithOptions(int fieldCount, bool asUwriter, bool resetCursor)
    {
      return OpenStream(CacheStreamKind.Temporary);
    }

    public void Dispose()
    {
      tableSide.Dispose();
    }
  }

  /// <summary>
  /// Reads the source-only rows of a pair compared in scripting mode straight from the source's
  /// SELECT. The rows come forward only, so a record can only be moved to a later position.
  /// Fields are the compared column pairs; each is read from the last of its reader columns, with
  /// the checksum or sql_variant properties in the columns before it.
  /// </summary>
  internal sealed class SqlDirectRecordReader : IOneSideRecordReader, ISqlValueReader, IFastSqlValueReader, IProvideFastSqlValueReader
  {
    private readonly PairSide side;
    private readonly IDataReader reader;
    private readonly SqlDataTypeDescriptor[] types;
    private readonly int[] firstOrdinals;
    private readonly int[] valueOrdinals;
    private long position = -1;
    private string xmlText;
    private long xmlPosition = -1;
    private int xmlField = -1;

    internal SqlDirectRecordReader(SqlTablePair tablePair, PairSide side)
    {
      this.side = side;
      this.types = SqlRecordReaderFactory.GetDataTypeDescriptors(tablePair, true);
      this.firstOrdinals = new int[types.Length];
      this.valueOrdinals = new int[types.Length];
      List<ColumnSortSpec> columns = side.Query.Columns;
      for (int i = 0, field = -1; i < columns.Count; i++)
      {
        if (i == 0 || !ReferenceEquals(columns[i].Column, columns[i - 1].Column))
          firstOrdinals[++field] = i;
        valueOrdinals[field] = i;
      }
      // The script generator tests nulls and lengths before it reads a value, and may read a
      // value twice, so the rows cannot be read sequentially.
      LiveDbSelectCommand command = side.Command as LiveDbSelectCommand;
      if (command != null)
        command.SequentialAccess = false;
      this.reader = side.Command.GetReader();
    }

    #region IRecordReader

    public long Position
    {
      get { return position; }
      set
      {
        if (value < position)
          throw new InvalidOperationException("The rows read from the source can only be moved forward.");
        while (position < value)
        {
          if (!reader.Read())
            throw new ArgumentOutOfRangeException("value", "The source has fewer rows than expected.");
          position++;
        }
      }
    }

    public long Count
    {
      get { return side.RowCount; }
    }

    public bool Advance()
    {
      if (!reader.Read())
        return false;
      position++;
      return true;
    }

    public void Dispose()
    {
      reader.Dispose();
    }

    #endregion

    #region IValueReader, IOneSideRecordReader, ISqlValueReader

    public int FieldCount
    {
      get { return types.Length; }
    }

    public bool IsNull(int index)
    {
      return reader.IsDBNull(valueOrdinals[index]);
    }

    public bool HasValue(int index)
    {
      return true;
    }

    public object GetValue(int index)
    {
      if (types[index].Type == SqlDataType.XML)
        return GetXmlText(index);
      return reader.GetValue(valueOrdinals[index]);
    }

    public long GetLength(int index)
    {
      return Fast_GetLength(index);
    }

    public Stream GetStream(int index)
    {
      return Fast_GetStream(index);
    }

    public int GetChecksum(int index)
    {
      return reader.GetInt32(firstOrdinals[index]);
    }

    public SqlDataTypeDescriptor GetDataType(int index)
    {
      return types[index];
    }

    public SqlDataTypeDescriptor GetVariantType(int index)
    {
      return Fast_GetVariantType(index);
    }

    public IFastSqlValueReader GetFastValueReader()
    {
      return this;
    }

    #endregion

    #region IFastSqlValueReader

    public bool Fast_IsNull(int fieldIndex) { return IsNull(fieldIndex); }
    public byte Fast_GetBit(int fieldIndex) { return reader.GetBoolean(valueOrdinals[fieldIndex]) ? (byte)1 : (byte)0; }
    public byte Fast_GetTinyInt(int fieldIndex) { return reader.GetByte(valueOrdinals[fieldIndex]); }
    public short Fast_GetSmallInt(int fieldIndex) { return reader.GetInt16(valueOrdinals[fieldIndex]); }
    public int Fast_GetInt(int fieldIndex) { return reader.GetInt32(valueOrdinals[fieldIndex]); }
    public long Fast_GetBigInt(int fieldIndex) { return reader.GetInt64(valueOrdinals[fieldIndex]); }
    public float Fast_GetReal(int fieldIndex) { return reader.GetFloat(valueOrdinals[fieldIndex]); }
    public double Fast_GetFloat(int fieldIndex) { return reader.GetDouble(valueOrdinals[fieldIndex]); }
    public SqlDecimal Fast_GetDecimal(int fieldIndex) { return ((SqlDataReader)reader).GetSqlDecimal(valueOrdinals[fieldIndex]); }
    public SqlMoney Fast_GetMoney(int fieldIndex) { return ((SqlDataReader)reader).GetSqlMoney(valueOrdinals[fieldIndex]); }
    public Guid Fast_GetGuid(int fieldIndex) { return reader.GetGuid(valueOrdinals[fieldIndex]); }
    public int Fast_GetChecksum(int fieldIndex) { return GetChecksum(fieldIndex); }
    public TimeSpan Fast_GetTimeSpan(int fieldIndex) { return ((SqlDataReader)reader).GetTimeSpan(valueOrdinals[fieldIndex]); }
    public DateTime Fast_GetDateTime(int fieldIndex) { return reader.GetDateTime(valueOrdinals[fieldIndex]); }
    public DateTimeOffset Fast_GetDateTimeOffset(int fieldIndex) { return ((SqlDataReader)reader).GetDateTimeOffset(valueOrdinals[fieldIndex]); }

    /// <summary>
    /// Length in bytes; text counts two bytes a character, as the cached values do.
    /// </summary>
    public long Fast_GetLength(int fieldIndex)
    {
      int ordinal = valueOrdinals[fieldIndex];
      if (types[fieldIndex].Type == SqlDataType.XML)
        return GetXmlText(fieldIndex).Length << 1;
      if (IsText(fieldIndex))
        return reader.GetChars(ordinal, 0, null, 0, 0) << 1;
      return reader.GetBytes(ordinal, 0, null, 0, 0);
    }

    /// <summary>
    /// Text comes as a character stream over its UTF-16 bytes, binary data as it is read.
    /// </summary>
    public Stream Fast_GetStream(int fieldIndex)
    {
      int ordinal = valueOrdinals[fieldIndex];
      if (types[fieldIndex].Type == SqlDataType.XML)
        return new CharStreamAdapter(new MemoryStream(Encoding.Unicode.GetBytes(GetXmlText(fieldIndex)), false), true);
      if (IsText(fieldIndex))
        return new CharStreamAdapter(new MemoryStream(Encoding.Unicode.GetBytes(reader.GetString(ordinal)), false), true);
      return ((SqlDataReader)reader).GetStream(ordinal);
    }

    /// <summary>
    /// A value that fits the generator's buffers is read at once (0); a longer one as a stream (2).
    /// </summary>
    public int Fast_GetResidence(int fieldIndex)
    {
      return Fast_GetLength(fieldIndex) <= SqlValueSerializer.SizeThreshold ? 0 : 2;
    }

    public int Fast_GetChars(int fieldIndex, int position, char[] charBuffer, int offset, int count)
    {
      if (types[fieldIndex].Type == SqlDataType.XML)
      {
        GetXmlText(fieldIndex).CopyTo(position, charBuffer, offset, count);
        return count;
      }
      return (int)reader.GetChars(valueOrdinals[fieldIndex], position, charBuffer, offset, count);
    }

    public int Fast_GetBytes(int fieldIndex, int position, byte[] byteBuffer, int offset, int count)
    {
      return (int)reader.GetBytes(valueOrdinals[fieldIndex], position, byteBuffer, offset, count);
    }

    /// <summary>
    /// The type of a sql_variant value, from its base type, precision, scale, maximum length and
    /// collation columns.
    /// </summary>
    public SqlDataTypeDescriptor Fast_GetVariantType(int fieldIndex)
    {
      int ordinal = firstOrdinals[fieldIndex];
      SqlDataTypeDescriptor result = new SqlDataTypeDescriptor();
      if (reader.IsDBNull(ordinal))
        return result;
      result.Type = SqlTypeMap.ParseSqlType(reader.GetString(ordinal));
      result.Precision = Convert.ToInt32(reader.GetValue(ordinal + 1));
      result.Scale = Convert.ToInt32(reader.GetValue(ordinal + 2));
      result.MaxBytes = Convert.ToInt64(reader.GetValue(ordinal + 3));
      result.MaxLength = SqlDataTypeConversion.IsUnicode(result.Type) ? result.MaxBytes / 2 : result.MaxBytes;
      result.Collation = reader.IsDBNull(ordinal + 4) ? null : reader.GetString(ordinal + 4);
      result.IsFixed = SqlDataTypeConversion.GetDataTypeGroup(result.Type) != SqlDataTypeGroup.Textual &&
        SqlDataTypeConversion.GetDataTypeGroup(result.Type) != SqlDataTypeGroup.Binary;
      return result;
    }

    #endregion

    /// <summary>
    /// xml is rendered to text once per row. The rows are not read sequentially, so the reader
    /// holds each xml value as xml, though the command relabels the column as varbinary.
    /// </summary>
    private string GetXmlText(int fieldIndex)
    {
      if (xmlPosition != position || xmlField != fieldIndex)
      {
        xmlText = ((SqlDataReader)reader).GetSqlXml(valueOrdinals[fieldIndex]).Value;
        xmlPosition = position;
        xmlField = fieldIndex;
      }
      return xmlText;
    }

    private bool IsText(int fieldIndex)
    {
      SqlDataType type = types[fieldIndex].Type;
      return type == SqlDataType.XML || SqlDataTypeConversion.GetDataTypeGroup(type) == SqlDataTypeGroup.Textual;
    }
  }
}
