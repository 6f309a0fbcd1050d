/*
 * Translates between SQL Server type names and SqlDataType values in both directions, and turns
 * three DefinitionFlags values into density labels. Each direction has its own dictionary, filled
 * once on first use under a double-checked lock: a volatile flag lets later calls skip the lock,
 * and a count check inside the lock stops a thread that waited from filling the table again.
 * Callers never prepare the tables themselves, but must handle Unknown from ParseSqlType and null
 * from GetSqlTypeName.
 */
using System;
using System.Collections.Generic;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

#region Helper Classes

public static class SqlTypeMap
{
	#region Methods

  /// <summary>
  /// Serves both as the name table and as its own lock object; all keys are lowercase, which is
  /// what ParseSqlType relies on after lowering its input.
  /// </summary>
  private static Dictionary<string, SqlDataType> stringToEnumLookup = new Dictionary<string, SqlDataType>();
  /// <summary>
  /// Because the flag is volatile and is written only after every Add, a thread that reads true
  /// also sees the fully filled dictionary.
  /// </summary>
  private static volatile bool stringToEnumLoaded;
  private static void EnsureStringToEnumLookup()
  {
    if (!stringToEnumLoaded)
    {
      lock (stringToEnumLookup)
      {
        // A thread that blocked on the lock while another filled the table finds a non-zero count
        // here and leaves; without this check it would call Add on existing keys, which throws.
        if (stringToEnumLookup.Count == 0)
        {
          stringToEnumLookup.Add("bigint", SqlDataType.BigInt);
          stringToEnumLookup.Add("binary", SqlDataType.Binary);
          stringToEnumLookup.Add("bit", SqlDataType.Bit);
          stringToEnumLookup.Add("char", SqlDataType.Char);
          stringToEnumLookup.Add("date", SqlDataType.Date);
          stringToEnumLookup.Add("datetime", SqlDataType.DateTime);
          stringToEnumLookup.Add("datetime2", SqlDataType.DateTime2);
          stringToEnumLookup.Add("datetimeoffset", SqlDataType.DateTimeOffset);
          stringToEnumLookup.Add("decimal", SqlDataType.Decimal);
          stringToEnumLookup.Add("float", SqlDataType.Float);
          stringToEnumLookup.Add("geography", SqlDataType.Geography);
          stringToEnumLookup.Add("geometry", SqlDataType.Geometry);
          stringToEnumLookup.Add("hierarchyid", SqlDataType.HierarchyID);
          stringToEnumLookup.Add("image", SqlDataType.Image);
          stringToEnumLookup.Add("int", SqlDataType.Integer);
          stringToEnumLookup.Add("money", SqlDataType.Money);
          stringToEnumLookup.Add("nchar", SqlDataType.NChar);
          stringToEnumLookup.Add("ntext", SqlDataType.NText);
          stringToEnumLookup.Add("numeric", SqlDataType.Numeric);
          stringToEnumLookup.Add("nvarchar", SqlDataType.NVarChar);
          stringToEnumLookup.Add("real", SqlDataType.Real);
          // Both "rowversion" and "timestamp" map to TimeStamp, so this table has one more entry
          // than the reverse table.
          stringToEnumLookup.Add("rowversion", SqlDataType.TimeStamp);
          stringToEnumLookup.Add("smalldatetime", SqlDataType.SmallDateTime);
          stringToEnumLookup.Add("smallint", SqlDataType.SmallInt);
          stringToEnumLookup.Add("smallmoney", SqlDataType.SmallMoney);
          stringToEnumLookup.Add("sql_variant", SqlDataType.Variant);
          stringToEnumLookup.Add("sysname", SqlDataType.SysName);
          stringToEnumLookup.Add("text", SqlDataType.Text);
          stringToEnumLookup.Add("time", SqlDataType.Time);
          stringToEnumLookup.Add("timestamp", SqlDataType.TimeStamp);
          stringToEnumLookup.Add("tinyint", SqlDataType.TinyInt);
          stringToEnumLookup.Add("uniqueidentifier", SqlDataType.UniqueIdentifier);
          stringToEnumLookup.Add("varbinary", SqlDataType.VarBinary);
          stringToEnumLookup.Add("varchar", SqlDataType.VarChar);
          stringToEnumLookup.Add("xml", SqlDataType.XML);
          // Set last so no reader skips the lock while the table is still being filled.
          stringToEnumLoaded = true;
        }
      }
    }
  }

  /// <summary>
  /// Reverse of the name table, locked and loaded the same way under its own flag.
  /// </summary>
  private static Dictionary<SqlDataType, string> enumToStringLookup = new Dictionary<SqlDataType, string>();
  private static volatile bool enumToStringLoaded;
  private static void EnsureEnumToStringLookup()
  {
    if (!enumToStringLoaded)
    {
      lock (enumToStringLookup)
      {
        if (enumToStringLookup.Count == 0)
        {
          enumToStringLookup.Add(SqlDataType.BigInt, "bigint");
          enumToStringLookup.Add(SqlDataType.Binary, "binary");
          enumToStringLookup.Add(SqlDataType.Bit, "bit");
          enumToStringLookup.Add(SqlDataType.Char, "char");
          enumToStringLookup.Add(SqlDataType.Date, "date");
          enumToStringLookup.Add(SqlDataType.DateTime, "datetime");
          enumToStringLookup.Add(SqlDataType.DateTime2, "datetime2");
          enumToStringLookup.Add(SqlDataType.DateTimeOffset, "datetimeoffset");
          enumToStringLookup.Add(SqlDataType.Decimal, "decimal");
          enumToStringLookup.Add(SqlDataType.Float, "float");
          enumToStringLookup.Add(SqlDataType.Geography, "geography");
          enumToStringLookup.Add(SqlDataType.Geometry, "geometry");
          enumToStringLookup.Add(SqlDataType.HierarchyID, "hierarchyid");
          enumToStringLookup.Add(SqlDataType.Image, "image");
          enumToStringLookup.Add(SqlDataType.Integer, "int");
          enumToStringLookup.Add(SqlDataType.Money, "money");
          enumToStringLookup.Add(SqlDataType.NChar, "nchar");
          enumToStringLookup.Add(SqlDataType.NText, "ntext");
          enumToStringLookup.Add(SqlDataType.Numeric, "numeric");
          enumToStringLookup.Add(SqlDataType.NVarChar, "nvarchar");
          enumToStringLookup.Add(SqlDataType.Real, "real");
          enumToStringLookup.Add(SqlDataType.SmallDateTime, "smalldatetime");
          enumToStringLookup.Add(SqlDataType.SmallInt, "smallint");
          enumToStringLookup.Add(SqlDataType.SmallMoney, "smallmoney");
          enumToStringLookup.Add(SqlDataType.Variant, "sql_variant");
          enumToStringLookup.Add(SqlDataType.SysName, "sysname");
          enumToStringLookup.Add(SqlDataType.Text, "text");
          enumToStringLookup.Add(SqlDataType.Time, "time");
          // The only name kept for TimeStamp, so ParseSqlType("rowversion") followed by
          // GetSqlTypeName gives back "timestamp", not "rowversion".
          enumToStringLookup.Add(SqlDataType.TimeStamp, "timestamp");
          enumToStringLookup.Add(SqlDataType.TinyInt, "tinyint");
          enumToStringLookup.Add(SqlDataType.UniqueIdentifier, "uniqueidentifier");
          enumToStringLookup.Add(SqlDataType.VarBinary, "varbinary");
          enumToStringLookup.Add(SqlDataType.VarChar, "varchar");
          enumToStringLookup.Add(SqlDataType.XML, "xml");
          enumToStringLoaded = true;
        }
      }
    }
  }

  /// <summary>
  /// Convert the specified string value to the corresponding SqlDataType enumerated value.
  /// </summary>
  /// <param name="value">The string value.</param>
  /// <returns>The SqlDataType enumerated value.</returns>
  public static SqlDataType ParseSqlType(string value)
	{
		// Null and empty input return Unknown before the table is touched.
		if (String.IsNullOrEmpty(value))
			return SqlDataType.Unknown;

    EnsureStringToEnumLookup();

    SqlDataType result;
    // Invariant lowering makes the match case-insensitive without depending on the current
    // culture: "NVarChar" becomes "nvarchar" and yields NVarChar. The whole string must match, so
    // a name with a length such as "nvarchar(50)" gives Unknown.
    if (!stringToEnumLookup.TryGetValue(value.ToLowerInvariant(), out result))
      result = SqlDataType.Unknown;
    return result;
	}

  /// <summary>
  /// Convert the specified SqlDataType enumerated value to the corresponding string value.
  /// </summary>
  /// <param name="value">The SqlDataType enumerated value.</param>
  /// <returns>The string value.</returns>
	public static string GetSqlTypeName(SqlDataType value)
	{
    EnsureEnumToStringLookup();

    string result;
    // Any value without an entry, Unknown included, yields null rather than an exception.
    if (!enumToStringLookup.TryGetValue(value, out result))
      result = null;
    return result;
	}

	/// <summary>
	/// Only three exact DefinitionFlags values are accepted, for example Encrypted returns "LOW". A
	/// combination of flags does not equal any single case, so it falls to the default and throws.
	/// </summary>
	public static string GetGridDensityLabel(DefinitionFlags density)
	{
		switch (density)
		{
			case DefinitionFlags.Encrypted:
				return "LOW";

			case DefinitionFlags.SchemaBound:
				return "MEDIUM"; 

			case DefinitionFlags.Replicated:
				return "HIGH"; 

			default:
				// The message shows the numeric value of the argument and names the parameter
				// "density".
				throw new ArgumentException(String.Format("The value of '{0}' is not valid for a grid density.", (int)density), "density");
		}
	}

	#endregion Methods
}
#endregion
