/*
 * Classifies SQL Server types into compare groups and builds, from a column's metadata, the type
 * descriptor and numeric precision the comparers use. GetWarnings combines them: it fills a column
 * pair's original and result types, rejects pairs whose groups cannot meet, and otherwise collects
 * flags for conversion, read-only targets, nulls, truncation and character loss. SqlMoneyUtils and
 * SqlDecimalUtils read raw cached values: money as a scaled 64-bit count, decimal as a SqlDecimal
 * read in place.
 */
using System;
using System.Data.SqlTypes;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Type rules of the data compare: which group a SQL type sorts in, and which column pairs can
  /// be compared at all.
  /// </summary>
  internal static class SqlDataTypeConversion
  {
    internal static SqlDataTypeGroup GetDataTypeGroup(SqlDataType type)
    {
      // Each listed type maps to exactly one group; any other value throws ArgumentException,
      // which GetWarnings turns into IncompatibleDataTypes.
      switch (type)
      {
        case SqlDataType.Bit:
        case SqlDataType.TinyInt:
        case SqlDataType.SmallInt:
        case SqlDataType.Integer:
        case SqlDataType.BigInt:
        case SqlDataType.Decimal:
        case SqlDataType.Numeric:
        case SqlDataType.Real:
        case SqlDataType.Float:
        case SqlDataType.SmallMoney:
        case SqlDataType.Money:
          return SqlDataTypeGroup.Numeric;
        case SqlDataType.Time:
        case SqlDataType.Date:
        case SqlDataType.SmallDateTime:
        case SqlDataType.DateTime:
        case SqlDataType.DateTime2:
        case SqlDataType.DateTimeOffset:
          return SqlDataTypeGroup.DateTime;
        case SqlDataType.Char:
        case SqlDataType.NChar:
        case SqlDataType.VarChar:
        case SqlDataType.NVarChar:
        case SqlDataType.SysName:
        case SqlDataType.Text:
        case SqlDataType.NText:
          return SqlDataTypeGroup.Textual;
        case SqlDataType.XML:
          return SqlDataTypeGroup.XML;
        case SqlDataType.UniqueIdentifier:
          return SqlDataTypeGroup.GUID;
        case SqlDataType.Variant:
          return SqlDataTypeGroup.Variant;
        case SqlDataType.Binary:
        case SqlDataType.VarBinary:
        case SqlDataType.Image:
        // Timestamp compares as binary; GetWarnings also marks a timestamp target read-only.
        case SqlDataType.TimeStamp:
          return SqlDataTypeGroup.Binary;
        default:
          throw new ArgumentException(string.Format("The data type '{0}' has no compare group.", type), "type");
      }
    }

    internal static bool IsUnicode(SqlDataType type)
    {
      // These types store two bytes per character, and GetTypeDescriptor halves their byte length
      // by this test.
      return type == SqlDataType.NChar || type == SqlDataType.NVarChar || type == SqlDataType.NText || type == SqlDataType.SysName;
    }

    /// <summary>
    /// Precision and scale of a numeric column; approximate types have a scale of -1.
    /// </summary>
    internal static NumericInfo GetNumericInfo(SqlColumn column)
    {
      NumericInfo info = new NumericInfo();
      // Only bit and tinyint clear this; money and approximate types may be negative as well.
      info.AllowsNegatives = true;
      switch (column.BaseDataType)
      {
        case SqlDataType.Bit: info.Precision = 1; info.AllowsNegatives = false; break;
        case SqlDataType.TinyInt: info.Precision = 3; info.AllowsNegatives = false; break;
        case SqlDataType.SmallInt: info.Precision = 5; break;
        case SqlDataType.Integer: info.Precision = 10; break;
        case SqlDataType.BigInt: info.Precision = 19; break;
        case SqlDataType.SmallMoney: info.Precision = 10; info.Scale = 4; info.IsDecimal = true; break;
        case SqlDataType.Money: info.Precision = 19; info.Scale = 4; info.IsDecimal = true; break;
        case SqlDataType.Decimal:
        // Only decimal and numeric take precision and scale from the column; a non-numeric base
        // type matches no case and leaves precision unset.
        case SqlDataType.Numeric: info.Precision = column.Precision; info.Scale = column.Scale; info.IsDecimal = true; break;
        case SqlDataType.Real: info.Precision = 7; info.Scale = -1; break;
        case SqlDataType.Float: info.Precision = 15; info.Scale = -1; break;
      }
      // PreciseDigits starts at the type's precision, for example 7 for real and 19 for money.
      info.PreciseDigits = info.Precision;
      return info;
    }

    internal static SqlDataTypeDescriptor GetTypeDescriptor(SqlColumn column)
    {
      SqlDataTypeDescriptor result = new SqlDataTypeDescriptor();
      result.Type = column.BaseDataType;
      result.MaxBytes = column.MaxLength;
      // Example: nvarchar(50) reports 100 bytes, giving a MaxLength of 50 characters;
      // nvarchar(max) reports int.MaxValue and is not halved, so the unbounded marker survives.
      result.MaxLength = IsUnicode(result.Type) && column.MaxLength < int.MaxValue ? column.MaxLength / 2 : column.MaxLength;
      result.Precision = column.Precision;
      // Approximate numbers have no scale; -1 tells the script printer not to cut their digits
      // (the server reports scale 0 for them).
      result.Scale = result.Type == SqlDataType.Real || result.Type == SqlDataType.Float ? -1 : column.Scale;
      // An unknown type throws here, on the first group lookup, before the descriptor is returned.
      result.Collation = GetDataTypeGroup(result.Type) == SqlDataTypeGroup.Textual ? column.CollationName : null;
      result.IsNullable = column.IsNullable;
      // True for numeric, date/time and GUID types; false for text, binary, XML and sql_variant.
      result.IsFixed = GetDataTypeGroup(result.Type) != SqlDataTypeGroup.Textual && GetDataTypeGroup(result.Type) != SqlDataTypeGroup.Binary &&
        GetDataTypeGroup(result.Type) != SqlDataTypeGroup.XML && result.Type != SqlDataType.Variant;
      return result;
    }

    /// <summary>
    /// Sets the pair's source and target types from its columns and tells what comparing and
    /// synchronizing the pair runs into.
    /// </summary>
    internal static ColumnPairWarnings GetWarnings(SqlColumn source, SqlColumn target, SqlDataCompareOptionsStorage options, SqlColumnPair pair)
    {
      ColumnPairWarnings warnings = ColumnPairWarnings.None;
      SqlDataTypeGroup sourceGroup;
      SqlDataTypeGroup targetGroup;
      try
      {
        pair.OrigSourceType = pair.ResultSourceType = GetTypeDescriptor(source);
        pair.OrigTargetType = pair.ResultTargetType = GetTypeDescriptor(target);
        sourceGroup = GetDataTypeGroup(pair.OrigSourceType.Type);
        targetGroup = GetDataTypeGroup(pair.OrigTargetType.Type);
      }
      catch (ArgumentException)
      {
        // A type with no group on either side makes the pair incompatible with no other flags, and
        // the pair's types may be only partly set.
        return ColumnPairWarnings.IncompatibleDataTypes;
      }

      // Different groups meet only when one side is sql_variant or the pair is text with XML or
      // text with GUID, in either direction; int against datetime returns IncompatibleDataTypes
      // alone.
      if (sourceGroup != targetGroup && sourceGroup != SqlDataTypeGroup.Variant && targetGroup != SqlDataTypeGroup.Variant
        && !(sourceGroup == SqlDataTypeGroup.XML && targetGroup == SqlDataTypeGroup.Textual)
        && !(sourceGroup == SqlDataTypeGroup.Textual && targetGroup == SqlDataTypeGroup.XML)
        && !(sourceGroup == SqlDataTypeGroup.Textual && targetGroup == SqlDataTypeGroup.GUID)
        && !(sourceGroup == SqlDataTypeGroup.GUID && targetGroup == SqlDataTypeGroup.Textual))
        return ColumnPairWarnings.IncompatibleDataTypes;

      // Any allowed cross-group pair, a variant with a non-variant included, may fail when a value
      // converts.
      if (sourceGroup != targetGroup)
        warnings |= ColumnPairWarnings.DataConversionMayFail;
      if (target.IsComputed || pair.OrigTargetType.Type == SqlDataType.TimeStamp)
        warnings |= ColumnPairWarnings.ReadOnly;
      if (pair.OrigSourceType.IsNullable && !pair.OrigTargetType.IsNullable)
        warnings |= ColumnPairWarnings.NullsNotSynchronizable;
      // Lengths are in characters for text: nvarchar(100) into varchar(50) sets truncation, while
      // nvarchar(max) into varchar(max) compares int.MaxValue with int.MaxValue and does not.
      if ((sourceGroup == SqlDataTypeGroup.Textual || sourceGroup == SqlDataTypeGroup.Binary) && pair.OrigSourceType.MaxLength > pair.OrigTargetType.MaxLength)
        warnings |= ColumnPairWarnings.LengthTruncation;
      // Unicode text going into non-Unicode text may lose characters the target cannot store.
      if (sourceGroup == SqlDataTypeGroup.Textual && targetGroup == SqlDataTypeGroup.Textual && IsUnicode(pair.OrigSourceType.Type) && !IsUnicode(pair.OrigTargetType.Type))
        warnings |= ColumnPairWarnings.CharacterLoss;
      return warnings;
    }
  }

  /// <summary>
  /// Money values are kept as their raw 64-bit count of 1/10000 units.
  /// </summary>
  internal static class SqlMoneyUtils
  {
    /// <summary>
    /// The whole value, rounded half away from zero as SQL Server converts money to an integer.
    /// </summary>
    internal static long ToInt64(long money)
    {
      // Dividing in decimal keeps the value exact before rounding: 25000 (2.5) becomes 3, and
      // -25000 becomes -3.
      return (long)Math.Round(money / 10000m, MidpointRounding.AwayFromZero);
    }

    internal static float ToFloat(long money)
    {
      // Scaling in decimal first adds no binary rounding before the single final cast.
      return (float)(money / 10000m);
    }

    internal static double ToDouble(long money)
    {
      return (double)(money / 10000m);
    }
  }

  internal static class SqlDecimalUtils
  {
    internal static unsafe bool IsZero(byte* value)
    {
      // A null SqlDecimal counts as zero; otherwise all four 32-bit data words must be zero,
      // whatever the sign or scale.
      return ((SqlDecimal*)value)->IsNull || ((SqlDecimal*)value)->Data[0] == 0 && ((SqlDecimal*)value)->Data[1] == 0 &&
        ((SqlDecimal*)value)->Data[2] == 0 && ((SqlDecimal*)value)->Data[3] == 0;
    }
  }
}
