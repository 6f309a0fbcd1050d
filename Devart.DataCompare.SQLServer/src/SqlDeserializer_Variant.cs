/*
 * Decodes sql_variant values held in a native buffer. Each value starts at context.current with a
 * 16-bit SqlDataType tag, then any type-specific header bytes, then the payload. GetValue turns
 * any supported tag into a boxed CLR value, while each typed getter decodes only its matching tags
 * and otherwise defers to the base class. GetDataLength, GetDataType, GetStream and
 * GetStringDataOffset all use the same offsets: fixed types at 2, date/time ticks after a scale
 * byte, decimals after precision and scale bytes, binary data at 4, and character data at 8 after
 * a collation hash and a length. Collation names are recovered through a hash map built once in
 * the constructor.
 */
using System;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.IO;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Every getter re-reads the tag from context.current, so the only state kept between calls is
  /// collationMap.
  /// </summary>
  internal sealed class SqlDeserializer_Variant : SqlValueDeserializer
  {
    /// <summary>
    /// Keyed by string.GetHashCode of each collation name and mapping back to the name. It stays
    /// null when the server has no SupportedCollations part, and then every character type gets a
    /// null Collation.
    /// </summary>
    private Dictionary<int, string> collationMap;

    internal SqlDeserializer_Variant(SqlServerInfo server)
    {
      // The map is built only when the part is available; GetDataType checks for null before each
      // lookup.
      if (((DbEntity)server).OverrideIsPartAvailable("SupportedCollations"))
      {
        this.collationMap = new Dictionary<int, string>();
        var collations = server.SupportedCollations;
        // Dictionary.Add throws ArgumentException if two collation names give the same hash, so
        // construction fails in that case instead of keeping one of them.
        foreach (string collation in collations)
          this.collationMap.Add(collation.GetHashCode(), collation);
      }
    }

    internal override ColumnDescriptor GetCacheInfo()
    {
      return new ColumnDescriptor(32, true, IsNullable);
    }

    /// <summary>
    /// Reads the tag, moves past it and dispatches on it. Offsets inside the switch are relative to
    /// the moved pointer, so the real buffer offset is two more.
    /// </summary>
    internal override unsafe object GetValue()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      garray += 2;
      switch (basicType)
      {
        case SqlDataType.TinyInt:
          return *garray;
        // Bit comes back as a raw byte, the same as TinyInt, not as a bool.
        case SqlDataType.Bit:
          return *garray;
        case SqlDataType.SmallInt:
          return *(short*)garray;
        case SqlDataType.Integer:
          return *(int*)garray;
        case SqlDataType.BigInt:
          return *(long*)garray;
        case SqlDataType.Money:
        // Both money tags read a full 8 bytes. The value is written straight into the SqlMoney
        // struct's memory at byte offset 8 rather than through a constructor, so the result
        // depends on that struct's field layout.
        case SqlDataType.SmallMoney:
          {
            SqlMoney money = new SqlMoney(0);
            *(Int64*)((byte*)&money + 8) = *(Int64*)garray;
            return money;
          }
        case SqlDataType.Decimal:
        case SqlDataType.Numeric:
          // The precision and scale bytes (read by GetDataType) come before the SqlDecimal image,
          // so it is read at buffer offset 4.
          return *(SqlDecimal*)(garray + 2);
        case SqlDataType.Real:
          return *(float*)garray;
        case SqlDataType.Float:
          return *(double*)garray;
        case SqlDataType.UniqueIdentifier:
          return *(Guid*)garray;
        case SqlDataType.Time:
          // One scale byte comes before the tick count. For example, a stored 36,000,000,000 ticks
          // becomes a TimeSpan of one hour.
          return new TimeSpan(*(long*)(garray + 1));
        // All four date tags share one layout: a scale byte, then a 64-bit tick count passed to
        // DateTime(long).
        case SqlDataType.Date:
        case SqlDataType.DateTime:
        case SqlDataType.DateTime2:
        case SqlDataType.SmallDateTime:
          return new DateTime(*(long*)(garray + 1));
        case SqlDataType.DateTimeOffset:
          {
            DateTimeOffset tzInfo = new DateTimeOffset();
            // Copies the Int16 after the scale byte into the first bytes of the struct, then the
            // Int64 at buffer offset 5 into the struct at offset IntPtr.Size, which is 8 in a
            // 64-bit process. The result therefore depends on DateTimeOffset's in-memory layout.
            byte* psrc = garray + 1, pdst = (byte*)&tzInfo;
            *(Int16*)pdst = *(Int16*)psrc;
            psrc += 2; pdst += IntPtr.Size;
            *(Int64*)pdst = *(Int64*)psrc;
            return tzInfo;
          }
        case SqlDataType.VarBinary:
        case SqlDataType.Binary:
          // Skips the 2-byte max-length field, so the data starts at buffer offset 4, the same
          // offset GetStringDataOffset and GetStream use.
          return DeserializeBytes(garray + 2);
        case SqlDataType.VarChar:
        case SqlDataType.Char:
          // Skips a 4-byte collation hash and a 2-byte length, so the character data starts at
          // buffer offset 8.
          return DeserializeChars(garray + 6);
        case SqlDataType.NVarChar:
        case SqlDataType.NChar:
          return DeserializeChars(garray + 6);
      }
      // Any tag not listed above, including an unknown value, ends here.
      throw new InvalidOperationException(String.Format("Invalid data type of '{0}' for sql_variant.", basicType));
    }

    /// <summary>
    /// Each typed getter follows one pattern: check the tag, read the payload at buffer offset 2 on
    /// a match, and otherwise hand the call to the base class.
    /// </summary>
    internal override unsafe byte GetByte()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.TinyInt || basicType == SqlDataType.Bit)
      {
        garray += 2;
        return *garray;
      }
      return base.GetByte();
    }

    /// <summary>
    /// Matches only SmallInt. A TinyInt value is not widened here; it goes to the base class.
    /// </summary>
    internal override unsafe short GetInt16()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.SmallInt)
      {
        garray += 2;
        return *(short*)garray;
      }
      return base.GetInt16();
    }

    internal override unsafe int GetInt32()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.Integer)
      {
        garray += 2;
        return *(int*)garray;
      }
      return base.GetInt32();
    }

    internal override unsafe long GetInt64()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.BigInt)
      {
        garray += 2;
        return *(long*)garray;
      }
      return base.GetInt64();
    }

    internal override unsafe float GetSingle()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.Real)
      {
        garray += 2;
        return *(float*)garray;
      }
      return base.GetSingle();
    }

    internal override unsafe double GetDouble()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.Float)
      {
        garray += 2;
        return *(double*)garray;
      }
      return base.GetDouble();
    }

    /// <summary>
    /// Accepts both money tags and uses the same raw 8-byte write into SqlMoney as GetValue.
    /// </summary>
    internal override unsafe SqlMoney GetSqlMoney()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.Money || basicType == SqlDataType.SmallMoney)
      {
        garray += 2;
        SqlMoney money = new SqlMoney(0);
        *(Int64*)((byte*)&money + 8) = *(Int64*)garray;
        return money;
      }
      return base.GetSqlMoney();
    }

    internal override unsafe SqlDecimal GetSqlDecimal()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.Numeric || basicType == SqlDataType.Decimal)
      {
        garray += 2;
        // After the tag, this skips the precision and scale bytes as well, so the SqlDecimal is
        // read at buffer offset 4.
        return *(SqlDecimal*)(garray + 2);
      }
      return base.GetSqlDecimal();
    }

    /// <summary>
    /// Copies the 16 bytes at offset 2 directly as a Guid struct.
    /// </summary>
    internal override unsafe Guid GetGuid()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.UniqueIdentifier)
      {
        garray += 2;
        return *(Guid*)garray;
      }
      return base.GetGuid();
    }

    internal override unsafe DateTime GetDateTime()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      // Accepts the same four date tags as GetValue and reads ticks at buffer offset 3, after the
      // scale byte.
      if (basicType == SqlDataType.DateTime   ||
          basicType == SqlDataType.DateTime2  ||
          basicType == SqlDataType.Date       ||
          basicType == SqlDataType.SmallDateTime)
      {
        garray += 2;
        return new DateTime(*(long*)(garray + 1));
      }
      return base.GetDateTime();
    }

    internal override unsafe DateTimeOffset GetDateTimeOffset()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.DateTimeOffset)
      {
        garray += 2;
        DateTimeOffset tzInfo = new DateTimeOffset();
        // Uses the same layout-dependent two-part copy as the DateTimeOffset case in GetValue.
        byte* psrc = garray + 1, pdst = (byte*)&tzInfo;
        *(Int16*)pdst = *(Int16*)psrc;
        psrc += 2; pdst += IntPtr.Size;
        *(Int64*)pdst = *(Int64*)psrc;
        return tzInfo;
      }
      return base.GetDateTimeOffset();
    }

    internal override unsafe TimeSpan GetTimeSpan()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.Time)
      {
        garray += 2;
        // Ticks sit at buffer offset 3, after the scale byte.
        return new TimeSpan(*(long*)(garray + 1));
      }
      return base.GetTimeSpan();
    }

    /// <summary>
    /// Fixed types return a constant byte count, such as 20 for Numeric/Decimal and 10 for
    /// DateTimeOffset. Binary and character types instead read the stored length through
    /// SqlValueSerializer.GetDataLength, pointed at the data start (offset 4 or 8), and cast it to
    /// int before it widens back to long.
    /// </summary>
    internal override unsafe long GetDataLength()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      switch (basicType)
      {
        case SqlDataType.Bit:
        case SqlDataType.TinyInt:
          return 1;
        case SqlDataType.SmallInt:
          return 2;
        case SqlDataType.Integer:
          return 4;
        case SqlDataType.BigInt:
          return 8;
        case SqlDataType.Numeric:
        case SqlDataType.Decimal:
          return 20;
        case SqlDataType.Money:
          return 8;
        case SqlDataType.SmallMoney:
          return 4;
        case SqlDataType.DateTime:
          return 8;
        case SqlDataType.SmallDateTime:
          return 8;
        case SqlDataType.Real:
          return 4;
        case SqlDataType.Float:
          return 8;
        case SqlDataType.UniqueIdentifier:
          return 16;
        case SqlDataType.Time:
          return 8;
        case SqlDataType.Date:
          return 8;
        case SqlDataType.DateTime2:
          return 8;
        case SqlDataType.DateTimeOffset:
          return 10;
        case SqlDataType.VarBinary:
        case SqlDataType.Binary:
          return (int)SqlValueSerializer.GetDataLength(garray + 4);
        case SqlDataType.VarChar:
        case SqlDataType.Char:
          return (int)SqlValueSerializer.GetDataLength(garray + 8);
        case SqlDataType.NVarChar:
        case SqlDataType.NChar:
          return (int)SqlValueSerializer.GetDataLength(garray + 8);
      }
      throw new InvalidOperationException(String.Format("Invalid data type of '{0}' for sql_variant.", basicType));
    }

    /// <summary>
    /// Builds a type descriptor from the tag and header bytes without reading the payload. Only
    /// some types take values from the header: Numeric/Decimal read precision and scale, the
    /// date/time types read scale, and binary and character types read lengths and collation. Every
    /// other type gets constants. Unknown tags throw.
    /// </summary>
    internal unsafe SqlDataTypeDescriptor GetDataType()
    {
      SqlDataTypeDescriptor descr = new SqlDataTypeDescriptor();

      byte* garrayData = context.current; byte* garray = garrayData;
      descr.Type = (SqlDataType)(*(Int16*)garray);

      switch (descr.Type)
      {
        case SqlDataType.Bit:
          descr.MaxBytes = 1; descr.MaxLength = 0; descr.Precision = 1; descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.TinyInt:
          descr.MaxBytes = 1; descr.MaxLength = 0; descr.Precision = 3; descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.SmallInt:
          descr.MaxBytes = 2; descr.MaxLength = 0; descr.Precision = 5; descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.Integer:
          descr.MaxBytes = 4; descr.MaxLength = 0; descr.Precision = 10; descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.BigInt:
          descr.MaxBytes = 8; descr.MaxLength = 0; descr.Precision = 19; descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.Real:
          // Real and Float are the only types given Scale -1.
          descr.MaxBytes = 4; descr.MaxLength = 0; descr.Precision = 38; descr.Scale = -1;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.Float:
          descr.MaxBytes = 8; descr.MaxLength = 0; descr.Precision = 308; descr.Scale = -1;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.Money:
          descr.MaxBytes = 8; descr.MaxLength = 0; descr.Precision = 19; descr.Scale = 4;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.Numeric:
        case SqlDataType.Decimal:
          descr.MaxBytes = 20; descr.MaxLength = 0;
          // Precision is at buffer offset 2 and scale at offset 3; GetValue skips these two bytes
          // before the SqlDecimal.
          descr.Precision = *(byte*)(garray + 2);
          descr.Scale = *(byte*)(garray + 3);
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.SmallMoney:
          descr.MaxBytes = 4;  descr.MaxLength = 0; descr.Precision = 10;  descr.Scale = 4;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.UniqueIdentifier:
          descr.MaxBytes = 16;   descr.MaxLength = 0; descr.Precision = 0; descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.DateTime:
          descr.MaxBytes = 8;  descr.MaxLength = 0; descr.Precision = 0;
          // For DateTime, Time, DateTime2 and DateTimeOffset, the byte at offset 2 is the scale
          // that GetValue skips before the ticks.
          descr.Scale = *(byte*)(garray + 2);
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.Time:
          descr.MaxBytes = 8; descr.MaxLength = 0;
          descr.Precision = 0;
          descr.Scale = *(byte*)(garray + 2);
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.DateTime2:
          descr.MaxBytes = 8; descr.MaxLength = 0; descr.Precision = 0;
          descr.Scale = *(byte*)(garray + 2);
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.DateTimeOffset:
          descr.MaxBytes = 10; descr.MaxLength = 0; descr.Precision = 0;
          descr.Scale = *(byte*)(garray + 2);
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.Date:
          descr.MaxBytes = 8; descr.MaxLength = 0; descr.Precision = 0; descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.SmallDateTime:
          descr.MaxBytes = 8;  descr.MaxLength = 0; 
          descr.Precision = 0; descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.VarBinary:
          // VarBinary and Binary differ only in IsFixed. MaxBytes comes from the Int16 at offset
          // 2, and MaxLength equals it.
          descr.MaxBytes = *(Int16*)(garray + 2);
          descr.MaxLength = descr.MaxBytes;
          descr.Precision = 0;  descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = false;
          break;
        case SqlDataType.Binary:
          descr.MaxBytes = *(Int16*)(garray + 2);
          descr.MaxLength = descr.MaxBytes;
          descr.Precision = 0;  descr.Scale = 0;
          descr.Collation = null; descr.IsFixed = true;
          break;
        case SqlDataType.VarChar:
          {
            int collationHashCode = *(int*)(garray + 2);
            // VarChar and Char store a character count at offset 6, and MaxBytes doubles it; for
            // example, 50 gives 100.
            descr.MaxLength = *(Int16*)(garray + 6);
            descr.MaxBytes = descr.MaxLength << 1;
            descr.Precision = 0; descr.Scale = 0;
            // TryGetValue leaves Collation null when the hash is not in the map. The null check
            // covers servers without the collations part.
            if (this.collationMap != null)
              this.collationMap.TryGetValue(collationHashCode, out descr.Collation);
            descr.IsFixed = false;
            break;
          }
        case SqlDataType.Char:
          {
            int collationHashCode = *(int*)(garray + 2);
            descr.MaxLength = *(Int16*)(garray + 6);
            descr.MaxBytes = descr.MaxLength << 1;
            descr.Precision = 0; descr.Scale = 0;
            if (this.collationMap != null)
              this.collationMap.TryGetValue(collationHashCode, out descr.Collation);
            descr.IsFixed = true;
            break;
          }
        case SqlDataType.NVarChar:
          {
            int collationHashCode = *(int*)(garray + 2);
            // NVarChar and NChar store a byte count at offset 6 instead, and MaxLength halves it;
            // for example, 100 bytes gives 50 characters.
            descr.MaxBytes = *(Int16*)(garray + 6);
            descr.MaxLength = descr.MaxBytes >> 1;
            descr.Precision = 0; descr.Scale = 0;
            if (this.collationMap != null)
              this.collationMap.TryGetValue(collationHashCode, out descr.Collation);
            descr.IsFixed = false;
            break;
          }
        case SqlDataType.NChar:
          {
            int collationHashCode = *(int*)(garray + 2);
            descr.MaxBytes = *(Int16*)(garray + 6);
            descr.MaxLength = descr.MaxBytes >> 1;
            descr.Precision = 0; descr.Scale = 0;
            if (this.collationMap != null)
              this.collationMap.TryGetValue(collationHashCode, out descr.Collation);
            descr.IsFixed = true;
            break;
          }
        default:
          throw new InvalidOperationException(String.Format("Invalid data type of '{0}' for sql_variant.", descr.Type));
      }

      return descr;
    }

    /// <summary>
    /// Binary data at offset 4 is returned as a byte stream, while character data at offset 8 is
    /// wrapped in CharStreamAdapter. Fixed-size tags throw NotSupportedException.
    /// </summary>
    internal override unsafe Stream GetStream()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      switch (basicType)
      {
        case SqlDataType.VarBinary:
        case SqlDataType.Binary:
          garray += 4;
          return CreateByteStream(garray);
        case SqlDataType.VarChar:
        case SqlDataType.Char:
        case SqlDataType.NVarChar:
        case SqlDataType.NChar:
          garray += 8;
          return new CharStreamAdapter(CreateByteStream(garray), true);
      }
      throw new NotSupportedException();
    }

    /// <summary>
    /// Returns where variable-length data begins: 4 for the two binary tags and 8 for every other
    /// tag, because the other tags are not checked individually.
    /// </summary>
    protected override unsafe int GetStringDataOffset()
    {
      byte* garrayData = context.current; byte* garray = garrayData;
      SqlDataType basicType = (SqlDataType)(*(Int16*)garray);
      if (basicType == SqlDataType.Binary ||
          basicType == SqlDataType.VarBinary)
        return 4;
      return 8;
    }
  }
}
