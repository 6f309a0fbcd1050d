/*
 * Defines the typed option set for comparing and synchronizing SQL Server table data. The
 * constructor registers each option with the base storage under a string key, with either a fixed
 * default or a provider that computes the default from an IPair; some options also get serialize,
 * deserialize and clone delegates. Most providers find context by walking up the pair tree through
 * Owner.ParentPair, from column or table pair to database pair to data source pair, to read
 * collations, server info or processor counts. Several defaults are chained: the UseXxxFilter
 * flags read their filter text, IsKey reads KeyIndex, CLRAsBinary reads IsKey, Sync reads Compare
 * and RestartSequences, and DataDirRef reads DataDirectory, which reads the output options. The
 * instance providers read other option fields, so they depend on the constructor having assigned
 * those fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
  sealed class SqlDataCompareOptionsStorage : OptionsStorage
  {
    /// <summary>
    /// Counted in kilobytes, like every int that goes through SerializeDataSize, so 1 &lt;&lt; 10 =
    /// 1024 means one megabyte and serializes as "1Mb". DeserializeDataSize also returns this value
    /// on empty, non-positive or unparsable input, for each option that uses it.
    /// </summary>
    const int DefaultLobSizeThreshold = 1 << 10; // Default LOB data length threshold


    #region Table Mapping
    /// <summary>
    /// Holds a culture name, or one of the tokens "inv", "bin" or "bin2". By default it comes from
    /// the collation found by GetCollationFromPair.
    /// </summary>
    public readonly Option<string> NameCompareLanguage;
    /// <summary>
    /// Holds flags for case, accent, kana and width. By default they are derived from the same
    /// collation. They are stored as collation-style tokens such as "CI,AI".
    /// </summary>
    public readonly Option<StringCompareStyles> NameCompareStyle;
    public readonly Option<bool> IgnoreWhitespace;
    public readonly Option<bool> IgnoreUnderscores;
    /// <summary>
    /// The default is null, meaning no set. A stored set is written as one name per line, and the
    /// clone delegate gives each copy its own HashSet.
    /// </summary>
    public readonly Option<HashSet<string>> SchemaBlacklist;
    public readonly Option<HashSet<string>> TableBlacklist;
    public readonly Option<HashSet<string>> ColumnBlacklist;
    /// <summary>
    /// Holds the ID of an index pair in the table pair's IndexMapping. GetDefaultValue_IsKey looks
    /// the pair up by this string, so it must match an entry ID exactly.
    /// </summary>
    public readonly Option<string> KeyIndex;
    /// <summary>
    /// For a column pair, this is true by default only when the column belongs to the key index on
    /// both the source and the target side.
    /// </summary>
    public readonly Option<bool> IsKey;
    public readonly Option<bool> ExcludeTables;
    public readonly Option<bool> IncludeViews;
    public readonly Option<bool> ExcludeRowVersion;
    public readonly Option<bool> ExcludeRowID;
    public readonly Option<bool> ExcludeIdentity;
    public readonly Option<bool> ExcludeGUID;
    public readonly Option<bool> ExcludeComputed;
    public readonly Option<bool> ExcludeLOB;
    public readonly Option<bool> ExcludeFileStream;
    public readonly Option<string> SchemaFilter;
    /// <summary>
    /// The default is true exactly when SchemaFilter is non-empty, so setting a filter turns it on
    /// unless this flag is set explicitly.
    /// </summary>
    public readonly Option<bool> UseSchemaFilter;
    public readonly Option<string> TableFilter;
    public readonly Option<bool> UseTableFilter;
    public readonly Option<string> ColumnFilter;
    public readonly Option<bool> UseColumnFilter;
    #endregion

    public readonly Option<bool> Compare;
    public readonly Option<string> StringCompareLanguage;
    public readonly Option<StringCompareStyles> StringCompareStyle;
    public readonly Option<bool> IgnoreTrailingSpaces;
    public readonly Option<bool> RoundNumbers;
    /// <summary>
    /// The default is derived from the numeric scales of the two columns; see
    /// GetDefaultValue_RoundingScale.
    /// </summary>
    public readonly Option<int> RoundingScale;
    public readonly Option<int> RoundingBias;
    public readonly Option<bool> RoundFloats;
    public readonly Option<TimeRoundingDegree> RoundTime;
    public readonly Option<bool> CLRAsBinary;
    public readonly Option<string> SourceWhereClause;
    public readonly Option<string> TargetWhereClause;
    public readonly Option<bool> CheckUnique;

    /// <summary>
    /// Also read by GetDefaultValue_ParallelComparisons. There, true lets the parallelism ignore
    /// the target server's processor count and use a higher share of local processors.
    /// </summary>
    public readonly Option<bool> Overwrite;
    public readonly Option<bool> ScriptingMode;
    public readonly Option<bool> ForceTruncate;

    #region Result grouping
    public readonly Option<bool> ShowIdentical;
    public readonly Option<bool> ShowDifferent;
    public readonly Option<bool> ShowSourceOnly;
    public readonly Option<bool> ShowTargetOnly;
    public readonly Option<bool> ShowIncompatible;
    #endregion

    #region Sync script generation
    /// <summary>
    /// The default depends on the pair kind: for sequences it comes from RestartSequences, and for
    /// columns from Compare and the target column type.
    /// </summary>
    public readonly Option<bool> Sync;

    public readonly Option<bool> BackupDatabase;
    public readonly Option<string> BackupDirectory;
    public readonly Option<string> BackupName;

    public readonly Option<bool> NoTransaction;
    public readonly Option<SqlTransactionIsolationLevel> TransactionIsolationLevel;

    /// <summary>
    /// These YesNoAuto options default to Auto. They parse from yes/no/true/false/1/0/auto/?, and
    /// any unrecognized text falls back to Auto.
    /// </summary>
    public readonly Option<YesNoAuto> DropForeignKeys;
    public readonly Option<YesNoAuto> DisableCheckConstraints;
    public readonly Option<bool> ReenableWithCheck;
    public readonly Option<YesNoAuto> DropIndexes;
    public readonly Option<bool> SortInTempDB;
    public readonly Option<YesNoAuto> DisableDMLTriggers;
    public readonly Option<YesNoAuto> DisableDDLTriggers;

    public readonly Option<YesNoAuto> ReseedIdentity;
    public readonly Option<ReseedMethods> ReseedMethod;

    public readonly Option<bool> LobsViaFiles;
    /// <summary>
    /// A value in kilobytes, parsed from text like "512Kb" or "2Mb" and capped at 1048576 (1 GB).
    /// </summary>
    public readonly Option<int> LobSizeThreshold;

    public readonly Option<string> DataDirectory;
    /// <summary>
    /// When not set, this follows DataDirectory.
    /// </summary>
    public readonly Option<string> DataDirRef;

    public readonly Option<bool> IncludeHeader;
    public readonly Option<bool> RestartSequences;

    public readonly Option<bool> SyncDatabase;
    public readonly Option<bool> SaveSyncScript;
    public readonly Option<string> OutputDirectory;
    public readonly Option<string> OutputFileName;
    public readonly Option<string> OutputEncoding;
    public readonly Option<bool> ZipOutput;
    public readonly Option<string> ZipName;
    public readonly Option<bool> AppendOutput;
    #endregion

    public readonly Option<int> CommandTimeout;

    #region Performance
    public readonly Option<string> CacheDirectory;
    public readonly Option<bool> CompressCache;
    public readonly Option<bool> InMemoryCache;
    /// <summary>
    /// The default is computed from local and server processor counts and clamped to 1..16.
    /// </summary>
    public readonly Option<int> ParallelComparisons;
    #endregion

    public readonly Option<bool> SafeAzureSupport;
    public readonly Option<bool> SafeDropSystemNamed;

    public readonly Option<bool> DropClusteredIndexes;

    /// <summary>
    /// Both packet sizes share the kilobyte data-size format. 64 serializes as "64Kb", and 8192 is
    /// a multiple of 1024, so it serializes as "8Mb".
    /// </summary>
    public readonly Option<int> PacketSize;
    public readonly Option<int> MaxPacketSize;

    public readonly Option<bool> BatchDelete;
    public readonly Option<bool> BatchInsert;
    public readonly Option<bool> OmitColumns;
    public readonly Option<bool> NoTruncate;
    public readonly Option<bool> NoWhitespace;
    public readonly Option<bool> StringWrap;
    public readonly Option<bool> QuoteNames;
    public readonly Option<bool> NoChunkUpdates;
    public readonly Option<bool> FullKeywords;

    public readonly Option<bool> Preserve;


    /// <summary>
    /// Each RegisterOption call is made in one of two forms. The short form takes a name plus
    /// either a fixed default or a provider. The long form takes a name, a fixed default, a
    /// provider or null, serialize and deserialize delegates, and a clone delegate or null.
    /// </summary>
    public SqlDataCompareOptionsStorage()
    {
      NameCompareLanguage =
        RegisterOption<string>
        (
          "NameCompareLanguage",
          GetDefaultNameCompareLanguage
        );

      // Both a fixed default of None and a collation-based provider are supplied. The style is
      // stored as tokens through the StringCompareStyles serializer pair.
      NameCompareStyle =
        RegisterOption<StringCompareStyles>
        (
          "NameCompareStyle",
          StringCompareStyles.None,
          GetDefaultNameCompareStyle,
          SerializeStringCompareStyles,
          DeserializeStringCompareStyles,
          null
        );

      IgnoreWhitespace =
        RegisterOption<bool>
        (
          "IgnoreWhitespace",
          false
        );

      IgnoreUnderscores =
        RegisterOption<bool>
        (
          "IgnoreUnderscores",
          false
        );

      // Sets are mutable reference values, so a clone delegate is supplied here; the value types
      // registered elsewhere pass null.
      SchemaBlacklist =
        RegisterOption<HashSet<string>>
        (
          "SchemaBlacklist",
          null,
          null,
          SerializeHashSetOfStrings,
          DeserializeHashSetOfStrings,
          CloneHashSetOfStrings
        );

      TableBlacklist =
        RegisterOption<HashSet<string>>
        (
          "TableBlacklist",
          null,
          null,
          SerializeHashSetOfStrings,
          DeserializeHashSetOfStrings,
          CloneHashSetOfStrings
        );

      ColumnBlacklist =
        RegisterOption<HashSet<string>>
        (
          "ColumnBlacklist",
          null,
          null,
          SerializeHashSetOfStrings,
          DeserializeHashSetOfStrings,
          CloneHashSetOfStrings
        );

      KeyIndex =
        RegisterOption<string>
        (
          "KeyIndex",
          GetDefaultValue_KeyIndex
        );

      IsKey =
        RegisterOption<bool>
        (
          "IsKey",
          GetDefaultValue_IsKey
        );

      ExcludeTables =
        RegisterOption<bool>
        (
          "ExcludeTables",
          false
        );

      IncludeViews =
        RegisterOption<bool>
        (
          "IncludeViews",
          false
        );

      ExcludeRowVersion =
        RegisterOption<bool>
        (
          "ExcludeRowVersion",
          false
        );

      ExcludeRowID =
        RegisterOption<bool>
        (
          "ExcludeRowID",
          false
        );

      ExcludeIdentity =
        RegisterOption<bool>
        (
          "ExcludeIdentity",
          false
        );

      ExcludeGUID =
        RegisterOption<bool>
        (
          "ExcludeGUID",
          false
        );

      ExcludeComputed =
        RegisterOption<bool>
        (
          "ExcludeComputed",
          false
        );

      ExcludeLOB =
        RegisterOption<bool>
        (
          "ExcludeLOB",
          false
        );

      ExcludeFileStream =
        RegisterOption<bool>
        (
          "ExcludeFileStream",
          false
        );

      SchemaFilter =
        RegisterOption<string>
        (
          "SchemaFilter",
          string.Empty
        );

      // Its provider reads SchemaFilter, which was assigned just above. The same pairing applies
      // to TableFilter/UseTableFilter and ColumnFilter/UseColumnFilter.
      UseSchemaFilter =
        RegisterOption<bool>
        (
          "UseSchemaFilter",
          GetDefaultValue_UseSchemaFilter
        );

      TableFilter =
        RegisterOption<string>
        (
          "TableFilter",
          string.Empty
        );

      UseTableFilter =
        RegisterOption<bool>
        (
          "UseTableFilter",
          GetDefaultValue_UseTableFilter
        );

      ColumnFilter =
        RegisterOption<string>
        (
          "ColumnFilter",
          string.Empty
        );

      UseColumnFilter =
        RegisterOption<bool>
        (
          "UseColumnFilter",
          GetDefaultValue_UseColumnFilter
        );

      Compare =
        RegisterOption<bool>
        (
          "Compare",
          GetDefaultValue_Compare
        );

      StringCompareLanguage =
        RegisterOption<string>
        (
          "StringCompareLanguage",
          GetDefaultStringCompareLanguage
        );

      StringCompareStyle =
        RegisterOption<StringCompareStyles>
        (
          "StringCompareStyle",
          StringCompareStyles.None,
          GetDefaultStringCompareStyle,
          SerializeStringCompareStyles,
          DeserializeStringCompareStyles,
          null
        );

      IgnoreTrailingSpaces =
        RegisterOption<bool>
        (
          "IgnoreTrailingSpaces",
          false
        );

      RoundNumbers =
        RegisterOption<bool>
        (
          "RoundNumbers",
          false
        );

      RoundingScale =
        RegisterOption<int>
        (
          "RoundingScale",
          GetDefaultValue_RoundingScale
        );

      RoundingBias =
        RegisterOption<int>
        (
          "RoundingBias",
          0
        );

      // Text such as "100 microseconds" maps to a TimeRoundingDegree. Unknown text falls back to
      // None instead of throwing.
      RoundTime =
        RegisterOption<TimeRoundingDegree>
        (
          "RoundTime",
          TimeRoundingDegree.None,
          null,
          SerializeTimeRoundingDegree,
          DeserializeTimeRoundingDegree,
          null
        );

      // The default mirrors IsKey for the same pair, so key columns compare CLR values as binary
      // unless this is set explicitly.
      CLRAsBinary =
        RegisterOption<bool>
        (
          "CLRAsBinary",
          GetDefaultValue_CLRAsBinary
        );

      SourceWhereClause =
        RegisterOption<string>
        (
          "SourceWhereClause",
          string.Empty
        );

      TargetWhereClause =
        RegisterOption<string>
        (
          "TargetWhereClause",
          string.Empty
        );

      CheckUnique =
        RegisterOption<bool>
        (
          "CheckUnique",
          false
        );

      Overwrite =
        RegisterOption<bool>
        (
          "Overwrite",
          false
        );

      ScriptingMode =
        RegisterOption<bool>
        (
          "ScriptingMode",
          false
        );

      ForceTruncate =
        RegisterOption<bool>
        (
          "ForceTruncate",
          false
        );

      RoundFloats =
        RegisterOption<bool>
        (
          "RoundFloats",
          false
        );

      ShowIdentical =
        RegisterOption<bool>
        (
          "ShowIdentical",
          false
        );

      ShowDifferent =
        RegisterOption<bool>
        (
          "ShowDifferent",
          true
        );

      ShowSourceOnly =
        RegisterOption<bool>
        (
          "ShowSourceOnly",
          true
        );

      ShowTargetOnly =
        RegisterOption<bool>
        (
          "ShowTargetOnly",
          true
        );

      ShowIncompatible =
        RegisterOption<bool>
        (
          "ShowIncompatible",
          true
        );

      Sync =
        RegisterOption<bool>
        (
          "Sync",
          GetDefaultValue_Sync
        );

      BackupDatabase =
        RegisterOption<bool>
        (
          "BackupDatabase",
          GetDefaultValue_BackupDatabase
        );

      BackupDirectory =
        RegisterOption<string>
        (
          "BackupDirectory",
          GetDefaultValue_BackupDirectory
        );

      BackupName =
        RegisterOption<string>
        (
          "BackupName",
          GetDefaultValue_BackupName
        );

      NoTransaction =
        RegisterOption<bool>
        (
          "NoTransaction",
          false
        );

      // Unlike the YesNoAuto options, an unknown isolation-level string, or an enum value outside
      // the five cases, throws ArgumentException in the serializer delegates.
      TransactionIsolationLevel =
        RegisterOption<SqlTransactionIsolationLevel>
        (
          "TransactionIsolationLevel",
          SqlTransactionIsolationLevel.Serializable,
          null,
          SerializeTranIsoLevel,
          DeserializeTranIsoLevel,
          null
        );

      DropForeignKeys =
        RegisterOption<YesNoAuto>
        (
          "DropForeignKeys",
          YesNoAuto.Auto,
          null,
          SerializeYesNoAuto,
          DeserializeYesNoAuto,
          null
        );

      DisableCheckConstraints =
        RegisterOption<YesNoAuto>
        (
          "DisableCheckConstraints",
          YesNoAuto.Auto,
          null,
          SerializeYesNoAuto,
          DeserializeYesNoAuto,
          null
        );

      ReenableWithCheck =
        RegisterOption<bool>
        (
          "ReenableWithCheck",
          false
        );

      DropIndexes =
        RegisterOption<YesNoAuto>
        (
          "DropIndexes",
          YesNoAuto.Auto,
          null,
          SerializeYesNoAuto,
          DeserializeYesNoAuto,
          null
        );

      SortInTempDB =
        RegisterOption<bool>
        (
          "SortInTempDB",
          false
        );

      DisableDMLTriggers =
        RegisterOption<YesNoAuto>
        (
          "DisableDMLTriggers",
          YesNoAuto.Auto,
          null,
          SerializeYesNoAuto,
          DeserializeYesNoAuto,
          null
        );

      DisableDDLTriggers =
        RegisterOption<YesNoAuto>
        (
          "DisableDDLTriggers",
          YesNoAuto.Auto,
          null,
          SerializeYesNoAuto,
          DeserializeYesNoAuto,
          null
        );

      ReseedIdentity =
        RegisterOption<YesNoAuto>
        (
          "ReseedIdentity",
          YesNoAuto.Auto,
          null,
          SerializeYesNoAuto,
          DeserializeYesNoAuto,
          null
        );

      // An unknown reseed method throws in both directions, while empty text reads back as Reset.
      ReseedMethod =
        RegisterOption<ReseedMethods>
        (
          "ReseedMethod",
          ReseedMethods.Reset,
          null,
          SerializeReseedMethod,
          DeserializeReseedMethod,
          null
        );

      LobsViaFiles =
        RegisterOption<bool>
        (
          "LobsViaFiles",
          false
        );

      // The default of 1024 KB is stored as "1Mb"; see SerializeDataSize.
      LobSizeThreshold =
        RegisterOption<int>
        (
          "LobSizeThreshold",
          DefaultLobSizeThreshold,
          null,
          SerializeDataSize,
          DeserializeDataSize,
          null
        );

      // The default is non-empty only when a script is saved without a direct database sync and
      // both the output directory and file name are set.
      DataDirectory =
        RegisterOption<string>
        (
          "DataDirectory",
          GetDefaultValue_DataDirectory
        );

      DataDirRef =
        RegisterOption<string>
        (
          "DataDirRef",
          GetDefaultValue_DataDirRef
        );

      IncludeHeader =
        RegisterOption<bool>
        (
          "IncludeHeader",
          true
        );

      RestartSequences =
        RegisterOption<bool>
        (
          "RestartSequences",
          false
        );

      SyncDatabase =
        RegisterOption<bool>
        (
          "SyncDatabase",
          true
        );

      SaveSyncScript =
        RegisterOption<bool>
        (
          "SaveSyncScript",
          false
        );

      OutputDirectory =
        RegisterOption<string>
        (
          "OutputDirectory",
          string.Empty
        );

      OutputFileName =
        RegisterOption<string>
        (
          "OutputFileName",
          string.Empty
        );

      OutputEncoding =
        RegisterOption<string>
        (
          "OutputEncoding",
          "UTF-8"
        );

      ZipOutput =
          RegisterOption<bool> (
              "ZipOutput",
              false
              );

      // When not set, the archive name is the output file name.
      ZipName =
        RegisterOption<string>
        (
          "ZipName",
          GetDefaultValue_ZipName
        );

      AppendOutput =
        RegisterOption<bool>
        (
          "AppendOutput",
          false
        );

      CommandTimeout =
        RegisterOption<int>
        (
          "CommandTimeout",
          36000
        );

      // The default resolves to an absolute temp path, evaluated through the process environment
      // each time it is needed.
      CacheDirectory =
        RegisterOption<string>
        (
          "CacheDirectory",
          GetDefaultValue_CacheDirectory
        );

      CompressCache =
        RegisterOption<bool>
        (
          "CompressCache",
          false
        );

      InMemoryCache =
        RegisterOption<bool>
        (
          "InMemoryCache",
          false
        );

      ParallelComparisons =
        RegisterOption<int>
        (
          "ParallelComparisons",
          GetDefaultValue_ParallelComparisons
        );

      Preserve =
        RegisterOption<bool>
        (
          "Preserve",
          false
        );

      SafeAzureSupport =
        RegisterOption<bool>
        (
          "SafeAzureSupport",
          false
        );

      SafeDropSystemNamed =
        RegisterOption<bool>
        (
          "SafeDropSystemNamed",
          false
        );

      DropClusteredIndexes =
        RegisterOption<bool>
        (
          "DropClusteredIndexes",
          false
        );

      // These use DeserializeDataSize, which falls back to DefaultLobSizeThreshold (1024) on bad
      // input rather than to their own defaults of 64 or 8192.
      PacketSize =
        RegisterOption<int>
        (
          "PacketSize",
          64,
          null,
          SerializeDataSize,
          DeserializeDataSize,
          null
        );

      MaxPacketSize =
        RegisterOption<int>
        (
          "MaxPacketSize",
          8192,
          null,
          SerializeDataSize,
          DeserializeDataSize,
          null
        );

      BatchDelete =
        RegisterOption<bool>
        (
          "BatchDelete",
          true
        );

      BatchInsert =
        RegisterOption<bool>
        (
          "BatchInsert",
          true
        );

      OmitColumns =
        RegisterOption<bool>
        (
          "OmitColumns",
          true
        );

      NoTruncate =
        RegisterOption<bool>
        (
          "NoTruncate",
          true
        );

      NoWhitespace =
        RegisterOption<bool>
        (
          "NoWhitespace",
          false
        );

      StringWrap =
        RegisterOption<bool>
        (
          "StringWrap",
          true
        );

      QuoteNames =
        RegisterOption<bool>
        (
          "QuoteNames",
          false
        );

      NoChunkUpdates =
        RegisterOption<bool>
        (
          "NoChunkUpdates",
          false
        );

      FullKeywords =
        RegisterOption<bool>
        (
          "FullKeywords",
          false
        );
    }


    #region Default value providers
    // get values by default collation

    static string GetDefaultNameCompareLanguage(IPair pair)
    {
      // With no collation anywhere up the pair chain, comparison falls back to the invariant token
      // "inv".
      string collation = GetCollationFromPair(pair);

      if (string.IsNullOrEmpty(collation))
        return "inv";

      Collation collationInfo = Collation.GetOrCreate(collation);

      // These two sort origins map straight to binary tokens and skip the culture lookup entirely.
      switch (collationInfo.SortOrder)
      {
      case SourceOrigin.External:
        return "bin";
      case SourceOrigin.Generated:
        return "bin2";
      }

      try
      {
        // The culture name comes from the collation's LCID. GetCultureInfo throws when the LCID
        // has no culture on this machine, and that case also falls back to "inv".
        return CultureInfo.GetCultureInfo(collationInfo.Lcid).Name;
      }
      catch
      {
        return "inv";
      }
    }

    static StringCompareStyles GetDefaultNameCompareStyle(IPair pair)
    {
      string collation = GetCollationFromPair(pair);

      // Starts with no flags and only adds "ignore" flags, so a fully sensitive collation yields
      // None.
      StringCompareStyles styles = StringCompareStyles.None;

      // With no collation, the result matches the parse baseline of
      // DeserializeStringCompareStyles: kana type and width are ignored, case and accents are
      // compared.
      if (string.IsNullOrEmpty(collation))
      {
        styles |= StringCompareStyles.IgnoreKanaType;
        styles |= StringCompareStyles.IgnoreWidth;
      }
      else
      {
        // Each insensitive facet of the collation adds its matching Ignore flag. For example, a
        // case-insensitive, accent-sensitive, kana-insensitive, width-insensitive collation yields
        // IgnoreCase | IgnoreKanaType | IgnoreWidth.
        Collation collationInfo = Collation.GetOrCreate(collation);

        if (!collationInfo.IsCaseSensitive)
          styles |= StringCompareStyles.IgnoreCase;

        if (!collationInfo.IsAccentSensitive)
          styles |= StringCompareStyles.IgnoreAccents;

        if (!collationInfo.IsKanaSensitive)
          styles |= StringCompareStyles.IgnoreKanaType;

        if (!collationInfo.IsWidthSensitive)
          styles |= StringCompareStyles.IgnoreWidth;
      }

      return styles;
    }


    static string GetDefaultStringCompareLanguage(IPair pair)
    {
      // This gives the same result as the name-comparison default for the same pair, so names and
      // string values start out with the same collation rules.
      string collation = GetCollationFromPair(pair);

      if (string.IsNullOrEmpty(collation))
        return "inv";

      Collation collationInfo = Collation.GetOrCreate(collation);

      switch (collationInfo.SortOrder)
      {
      case SourceOrigin.External:
        return "bin";
      case SourceOrigin.Generated:
        return "bin2";
      }

      try
      {
        return CultureInfo.GetCultureInfo(collationInfo.Lcid).Name;
      }
      catch
      {
        return "inv";
      }
    }

    static StringCompareStyles GetDefaultStringCompareStyle(IPair pair)
    {
      // Same derivation as GetDefaultNameCompareStyle, applied to string data values instead of
      // names.
      string collation = GetCollationFromPair(pair);

      StringCompareStyles styles = StringCompareStyles.None;

      if (string.IsNullOrEmpty(collation))
      {
        styles |= StringCompareStyles.IgnoreKanaType;
        styles |= StringCompareStyles.IgnoreWidth;
      }
      else
      {
        Collation collationInfo = Collation.GetOrCreate(collation);

        if (!collationInfo.IsCaseSensitive)
          styles |= StringCompareStyles.IgnoreCase;

        if (!collationInfo.IsAccentSensitive)
          styles |= StringCompareStyles.IgnoreAccents;

        if (!collationInfo.IsKanaSensitive)
          styles |= StringCompareStyles.IgnoreKanaType;

        if (!collationInfo.IsWidthSensitive)
          styles |= StringCompareStyles.IgnoreWidth;
      }

      return styles;
    }

    static string GetCollationFromPair(IPair pair)
    {
      // Climbs from the given pair toward the root and returns the first collation it finds. The
      // search order is: a column's explicitly selected collation, then the target column's
      // collation, then the target database's, then the target server's. Pairs of any other kind,
      // such as table pairs, are passed through without a check.
      while (pair != null)
      {
        SqlColumnPair columnPair = pair as SqlColumnPair;
        if (columnPair != null)
        {
          // An explicitly selected collation wins over the collation read from the database
          // metadata.
          if (columnPair.SelectedCollation != null)
            return columnPair.SelectedCollation;

          // Only the target side is consulted, so source-side collations never affect the default.
          SqlColumn column = columnPair.Target;
          // Metadata may be partly loaded, so the collation is read only when that part is
          // available. Otherwise the search keeps climbing to the database and server levels.
          if (column.IsPartAvailable("CollationName"))
            return column.CollationName;
        }
        else
        {
          SqlDatabasePair databasePair = pair as SqlDatabasePair;
          if (databasePair != null)
          {
            SqlDatabase database = databasePair.Target;
            if (database.IsPartAvailable("CollationName"))
              return database.CollationName;
          }
          else
          {
            SqlDataSourcePair dataSourcePair = pair as SqlDataSourcePair;
            if (dataSourcePair != null)
            {
              ISqlDataSource server = dataSourcePair.Target as ISqlDataSource;
              if (server != null)
              {
                SqlServerInfo instance = server.GetInfo();
                if (instance != null && instance.IsPartAvailable("CollationName"))
                  return instance.CollationName;
              }
            }
          }
        }

        // A pair without an Owner is the root. A null ParentPair also ends the loop through the
        // while condition, and the method then returns null.
        if (pair.Owner == null)
          break;

        pair = pair.Owner.ParentPair;
      }

      return null;
    }

    private static string SerializeStringCompareStyles(StringCompareStyles value)
    {
      // Writes only the tokens that differ from the deserializer's baseline (case- and
      // accent-sensitive, width- and kana-insensitive). So CI, AI, WS and KS appear only when set,
      // and only these four flags are encoded.
      StringBuilder sb = new StringBuilder();

      if ((value & StringCompareStyles.IgnoreCase) != 0)
        sb.Append("CI");

      if ((value & StringCompareStyles.IgnoreAccents) != 0)
      {
        if (sb.Length > 0)
          sb.Append(',');
        sb.Append("AI");
      }

      if ((value & StringCompareStyles.IgnoreWidth) == 0)
      {
        if (sb.Length > 0)
          sb.Append(',');
        sb.Append("WS");
      }

      if ((value & StringCompareStyles.IgnoreKanaType) == 0)
      {
        if (sb.Length > 0)
          sb.Append(',');
        sb.Append("KS");
      }

      // When every flag matches the baseline, the full explicit form is written instead of an
      // empty string. For example, IgnoreKanaType | IgnoreWidth gives "CS,AS,WI,KI", while
      // IgnoreCase | IgnoreWidth gives "CI,KS".
      if (sb.Length == 0)
        return "CS,AS,WI,KI";

      return sb.ToString();
    }

    private static StringCompareStyles DeserializeStringCompareStyles(string str)
    {
      // The baseline before any tokens are applied is: kana type and width ignored, case and
      // accents compared. An empty string returns this baseline unchanged.
      const StringCompareStyles writeSensitive =
        StringCompareStyles.IgnoreKanaType |
        StringCompareStyles.IgnoreWidth;

      StringCompareStyles value = writeSensitive;

      if (string.IsNullOrEmpty(str))
        return value;

      // Splitting on underscore as well as comma, pipe and space lets collation-style text be
      // parsed. Words that match no token are ignored, and later tokens override earlier ones, so
      // "CI,CS" ends case-sensitive. Matching is case-insensitive.
      foreach (string word in str.Split(new char[] { ',', '_', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries))
      {
        if (string.Equals(word, "CS", StringComparison.OrdinalIgnoreCase))
          value &= ~StringCompareStyles.IgnoreCase;
        else if (string.Equals(word, "CI", StringComparison.OrdinalIgnoreCase))
          value |= StringCompareStyles.IgnoreCase;
        else if (string.Equals(word, "AS", StringComparison.OrdinalIgnoreCase))
          value &= ~StringCompareStyles.IgnoreAccents;
        else if (string.Equals(word, "AI", StringComparison.OrdinalIgnoreCase))
          value |= StringCompareStyles.IgnoreAccents;
        else if (string.Equals(word, "WS", StringComparison.OrdinalIgnoreCase))
          value &= ~StringCompareStyles.IgnoreWidth;
        else if (string.Equals(word, "WI", StringComparison.OrdinalIgnoreCase))
          value |= StringCompareStyles.IgnoreWidth;
        else if (string.Equals(word, "KS", StringComparison.OrdinalIgnoreCase))
          value &= ~StringCompareStyles.IgnoreKanaType;
        else if (string.Equals(word, "KI", StringComparison.OrdinalIgnoreCase))
          value |= StringCompareStyles.IgnoreKanaType;
      }

      return value;
    }

    bool GetDefaultValue_IsKey(IPair pair)
    {
      // Only column pairs can be key columns. Table, database and other pairs always get false.
      SqlColumnPair columnPair = pair as SqlColumnPair;

      if (columnPair == null)
        return false;

      // The column mapping's owner leads to the table pair, whose index mapping and KeyIndex
      // option decide key membership.
      SqlTablePair tablePair = columnPair.Owner.ParentPair;

      if (tablePair.IndexMapping.Count == 0)
        return false;

      // KeyIndex is read at table level, so a key index chosen for the table drives IsKey for all
      // of its columns.
      string indexName = KeyIndex.GetLocalOrDefault(tablePair);

      if (string.IsNullOrEmpty(indexName))
        return false;

      // The column counts as a key only if it is in the chosen index on both sides. A source-only
      // match gives false.
      SqlIndexPair indexPair = tablePair.IndexMapping[indexName];
      return
        indexPair != null &&
        IsIndexColumn(indexPair.Source, columnPair.Source) &&
        IsIndexColumn(indexPair.Target, columnPair.Target);
    }


    static bool IsIndexColumn(SqlIndex index, SqlColumn column)
    {
      // Uses reference identity, so the column must be the exact SqlColumn instance the index
      // holds. A different object with the same name does not match. Index entries with no
      // resolved column are skipped.
      for (int i = 0; i < index.Columns.Count; i++)
      {
        IndexColumn indexColumn = (IndexColumn)index.Columns[i];

        if (indexColumn.Column != null && ReferenceEquals(indexColumn.Column, column))
          return true;
      }

      return false;
    }

    static string GetDefaultValue_KeyIndex(IPair value)
    {
      // Only table pairs that have at least one mapped index get a key index; every other case
      // returns null.
      SqlTablePair tablePair = value as SqlTablePair;

      if (tablePair == null || tablePair.IndexMapping.Count == 0)
        return null;

      for (int i = 0; i < tablePair.IndexMapping.Count; i++)
      {
        // Only the first index pair in the mapping is considered, because both branches return on
        // the first pass.
        SqlIndexPair indexPair = tablePair.IndexMapping[0];

        // If that first index is the one marked as the table's invalid key index, no key index is
        // chosen.
        if (tablePair.InvalidKeyIndex == indexPair.ID)
          return null;

        return indexPair.ID;
      }

      return null;
    }


    /// <summary>
    /// Columns with an unspecified sort order are not required to be mapped. Index columns whose
    /// column no longer exists are skipped.
    /// </summary>
    static bool AreAllIndexColumnMapped(SqlColumnMapping columnMapping, SqlIndex idx)
    {
      for (int i = 0; i < idx.Columns.Count; i++)
      {
        IndexColumn indexColumn = (IndexColumn)idx.Columns[i];

        if (indexColumn.Column == null)
          continue;

        // For example, in a three-column index where one column has SortOrder.NotApplicable and is
        // unmapped, the result is still true as long as the other two columns are mapped. An index
        // with no columns also returns true.
        if (indexColumn.SortOrder != SortOrder.NotApplicable)
          if (!columnMapping.IsMapped(indexColumn.Column))
            return false;
      }

      return true;
    }

    static string SerializeHashSetOfStrings(HashSet<string> hashSet)
    {
      // A null set and an empty set both serialize to an empty string, and an empty string reads
      // back as null.
      if (hashSet == null)
        return string.Empty;

      StringBuilder sb = new StringBuilder();
      // Writes one entry per line, separated by Environment.NewLine, in the set's enumeration
      // order.
      foreach (string str in hashSet)
      {
        if (sb.Length > 0)
          sb.AppendLine();
        sb.Append(str);
      }

      return sb.ToString();
    }

    static HashSet<string> DeserializeHashSetOfStrings(string str)
    {
      if (string.IsNullOrEmpty(str))
        return null;

      // Splitting on both CR and LF and dropping empty entries accepts CRLF and LF text alike and
      // skips blank lines. Lines that hold only spaces are kept as entries. Repeated names
      // collapse into one set entry, and lookups use the default case-sensitive string comparer.
      string[] strings = str.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
      return new HashSet<string>(strings);
    }

    static HashSet<string> CloneHashSetOfStrings(HashSet<string> value)
    {
      // Returns a new set holding the same strings, so later edits to a stored set do not reach
      // its copies.
      if (value != null)
        return new HashSet<string>(value);

      return null;
    }

    bool GetDefaultValue_CLRAsBinary(IPair pair)
    {
      // The default is simply the IsKey value for the same pair, so it is true only for columns in
      // the chosen key index.
      bool isKey = IsKey.GetLocalOrDefault(pair);

      if (isKey)
        return true;

      return false;
    }

    bool GetDefaultValue_UseSchemaFilter(IPair pair)
    {
      // An empty or null filter yields false; any text yields true.
      string filter = SchemaFilter.Get(pair);
      return !string.IsNullOrEmpty(filter);
    }

    bool GetDefaultValue_UseTableFilter(IPair pair)
    {
      string filter = TableFilter.Get(pair);
      return !string.IsNullOrEmpty(filter);
    }

    bool GetDefaultValue_UseColumnFilter(IPair pair)
    {
      string filter = ColumnFilter.Get(pair);
      return !string.IsNullOrEmpty(filter);
    }

    static int GetDefaultValue_RoundingScale(IPair pair)
    {
      // Returns 0 for non-column pairs, for columns whose base type metadata is not loaded, and
      // when either side is outside the numeric type group.
      SqlColumnPair columnPair = pair as SqlColumnPair;
      if (columnPair == null)
        return 0;

      if (!columnPair.Source.IsPartAvailable("BaseDataType") || !columnPair.Target.IsPartAvailable("BaseDataType"))
      {
        return 0;
      }

      SqlDataType sourceDataType = columnPair.Source.BaseDataType;
      SqlDataType targetDataType = columnPair.Target.BaseDataType;

      SqlDataTypeGroup sourceGroup = SqlDataTypeConversion.GetDataTypeGroup(sourceDataType);
      SqlDataTypeGroup targetGroup = SqlDataTypeConversion.GetDataTypeGroup(targetDataType);
      if (sourceGroup != SqlDataTypeGroup.Numeric || targetGroup != SqlDataTypeGroup.Numeric)
      {
        return 0;
      }

      NumericInfo sourceInfo = SqlDataTypeConversion.GetNumericInfo(columnPair.Source);
      NumericInfo targetInfo = SqlDataTypeConversion.GetNumericInfo(columnPair.Target);
      // When both scales are known (non-negative), the smaller one is used. For example, a scale
      // of 2 against a scale of 4 gives 2, so values compare at the coarser precision.
      if (sourceInfo.Scale >= 0 && targetInfo.Scale >= 0)
      {
        return Math.Min(sourceInfo.Scale, targetInfo.Scale);
      }

      // When a scale is negative, the result is 1 if either side is SqlDataType.Real and 2
      // otherwise.
      if ((sourceDataType == SqlDataType.Real) || (targetDataType == SqlDataType.Real))
      {
        return 1;
      }

      return 2;
    }


    private static string SerializeTimeRoundingDegree(TimeRoundingDegree degree)
    {
      // Each degree maps to a lowercase name. The multiword names contain spaces, and the
      // deserializer removes spaces before matching. None and any unlisted value give "no".
      switch (degree)
      {
      case TimeRoundingDegree.Adaptive:
        return "adaptive";
      case TimeRoundingDegree.Omit:
        return "omit";
      case TimeRoundingDegree.Hour:
        return "hour";
      case TimeRoundingDegree.Minute:
        return "minute";
      case TimeRoundingDegree.Second:
        return "second";
      case TimeRoundingDegree.Decisecond:
        return "decisecond";
      case TimeRoundingDegree.Centisecond:
        return "centisecond";
      case TimeRoundingDegree.Millisecond:
        return "millisecond";
      case TimeRoundingDegree.HundredMicroseconds:
        return "100 microseconds";
      case TimeRoundingDegree.TenMicroseconds:
        return "10 microseconds";
      case TimeRoundingDegree.Microsecond:
        return "microsecond";
      case TimeRoundingDegree.HundredNanoseconds:
        return "100 nanoseconds";
      case TimeRoundingDegree.TenNanoseconds:
        return "10 nanoseconds";
      case TimeRoundingDegree.None:
      default:
        return "no";
      }
    }

    private static TimeRoundingDegree DeserializeTimeRoundingDegree(string str)
    {
      if (string.IsNullOrEmpty(str))
        return TimeRoundingDegree.None;

      // Spaces are removed and the text is lowercased, so "100 Microseconds", "100microseconds"
      // and " 100 MICROSECONDS " all parse the same.
      str = str.Trim().Replace(" ", "").ToLowerInvariant();

      if (str == "no")
        return TimeRoundingDegree.None;

      if (str == "adaptive")
        return TimeRoundingDegree.Adaptive;
      if (str == "omit")
        return TimeRoundingDegree.Omit;
      if (str == "hour")
        return TimeRoundingDegree.Hour;
      if (str == "minute")
        return TimeRoundingDegree.Minute;
      if (str == "second")
        return TimeRoundingDegree.Second;
      if (str == "decisecond")
        return TimeRoundingDegree.Decisecond;
      if (str == "centisecond")
        return TimeRoundingDegree.Centisecond;
      if (str == "millisecond")
        return TimeRoundingDegree.Millisecond;
      if (str == "100microseconds")
        return TimeRoundingDegree.HundredMicroseconds;
      if (str == "10microseconds")
        return TimeRoundingDegree.TenMicroseconds;
      if (str == "microsecond")
        return TimeRoundingDegree.Microsecond;
      if (str == "100nanoseconds")
        return TimeRoundingDegree.HundredNanoseconds;
      if (str == "10nanoseconds")
        return TimeRoundingDegree.TenNanoseconds;

      // Unrecognized text gives None instead of an exception, so a bad stored value turns time
      // rounding off.
      return TimeRoundingDegree.None;
    }

    static string GetDefaultValue_CacheDirectory(IPair pair)
    {
      string str = null;
      try
      {
        // An exception while reading the variable, such as a SecurityException, is swallowed, and
        // the next source is tried.
        str = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process);
      }
      catch { }

      if (string.IsNullOrEmpty(str))
      {
        try
        {
          str = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Process);
        }
        catch { }
      }

      // The last fallback is the process's current directory. GetFullPath makes any relative TEMP
      // or TMP value absolute against that directory.
      if (string.IsNullOrEmpty(str))
        str = Environment.CurrentDirectory;

      return Path.GetFullPath(str);
    }


    int GetDefaultValue_ParallelComparisons(IPair pair)
    {
      // Local processor count: the starting point of the calculation and the fallback cap for
      // servers whose info is unavailable.
      int maxLevel = Environment.ProcessorCount;

      SqlDataSourcePair dataSourcePair = null;
      // Climbs to the nearest data source pair. If there is none, the result is about half the
      // local processors, rounded up: 8 gives 4, 5 gives 3.
      while (pair != null)
      {
        dataSourcePair = pair as SqlDataSourcePair;
        if (dataSourcePair != null)
          break;

        pair = pair.Owner == null ? null : pair.Owner.ParentPair;
      }

      int value = (maxLevel + 1) >> 1;

      if (dataSourcePair != null)
      {
        bool overwrite;
        IPair databasePair;

        // Overwrite is read from the first database pair if any databases are mapped, otherwise
        // from the data source pair itself.
        if (dataSourcePair.DatabaseMapping.Count > 0)
        {
          databasePair = dataSourcePair.DatabaseMapping[0];
          overwrite = Overwrite.Get(databasePair);
        }
        else
        {
          overwrite = Overwrite.Get(dataSourcePair);
        }

        int maxSourceLevel, maxTargetLevel;

        ISqlDataSource source = (ISqlDataSource)dataSourcePair.Source;
        ISqlDataSource target = (ISqlDataSource)dataSourcePair.Target;

        SqlServerInfo sourceInstance = source.GetInfo();
        SqlServerInfo targetInstance = target.GetInfo();

        // A null server info leaves that side's cap at the local count, which never lowers the
        // value below what the local rules give.
        maxSourceLevel = sourceInstance != null ? sourceInstance.ProcessorCount : maxLevel;
        maxTargetLevel = targetInstance != null ? targetInstance.ProcessorCount : maxLevel;

        // Local rules: 1 or 2 processors give 1, and 3 give 2. Above that, overwrite gives three
        // quarters (8 gives 6) and normal mode gives half (8 gives 4).
        if (maxLevel <= 2)
          value = 1;
        else if (maxLevel <= 3)
          value = 2;
        else if (overwrite)
          value = (maxLevel * 3) >> 2;
        else
          value = maxLevel >> 1;

        // The source server's processor count always caps the value. For example, 32 local
        // processors with overwrite give 24, which a 8-processor source lowers to 8.
        if (maxSourceLevel < value)
          value = maxSourceLevel;

        // The target server's count caps the value only when not overwriting.
        if (!overwrite)
        {
          if (maxTargetLevel < value)
            value = maxTargetLevel;
        }
      }

      // The final clamp to 1..16 covers server counts of zero and very large machines alike.
      if (value < 1)
        value = 1;
      else if (value > 16)
        value = 16;

      return value;
    }


    private static string SerializeReseedMethod(ReseedMethods option)
    {
      // Only the two known methods serialize. Any other enum value throws ArgumentException
      // instead of being stored.
      switch (option)
      {
      case ReseedMethods.Reset:
        return "reset";

      case ReseedMethods.SourceCopy:
        return "source copy";

      default:
        throw new ArgumentException(string.Format("Unknown re-seed method '{0}'.", option), "option");
      }
    }

    private static ReseedMethods DeserializeReseedMethod(string str)
    {
      if (string.IsNullOrEmpty(str))
        return ReseedMethods.Reset;

      // Space removal turns the stored "source copy" into "sourcecopy", so both spellings and any
      // letter case parse. Empty text gives Reset; anything else unrecognized throws with the
      // normalized text in the message.
      str = str.Trim().Replace(" ", "").ToLowerInvariant();

      if (str == "reset")
        return ReseedMethods.Reset;
      if (str == "sourcecopy")
        return ReseedMethods.SourceCopy;

      throw new ArgumentException(string.Format("The value '{0}' could not be converted to re-seed method.", str), "str");
    }

    private static string SerializeDataSize(int value)
    {
      // The int is a kilobyte count. Only exact multiples of 1024 above 1023 are written as
      // megabytes, so 2048 gives "2Mb", while 1536 stays "1536Kb" and 64 gives "64Kb".
      if ((value > 1023) && ((value & 1023) == 0))
        return (value >> 10) + "Mb";

      return value + "Kb";
    }

    private static int DeserializeDataSize(string str)
    {
      if (string.IsNullOrEmpty(str))
        return DefaultLobSizeThreshold;

      // Matching ignores spaces and case, so "2 MB", "2mb" and "2Mb" are all accepted.
      str = str.Trim().Replace(" ", "").ToLowerInvariant();

      // Parsing into a long lets oversized numbers reach the caps below instead of failing. Text
      // beyond the long range fails TryParse and falls back to the default.
      long value;

      bool mb = str.EndsWith("mb");

      if (mb)
      {
        // Zero, negative and unparsable megabyte counts fall back to 1024 KB.
        if (!long.TryParse(str.Substring(0, str.Length - 2), out value) || value <= 0)
          return DefaultLobSizeThreshold;

        // Megabytes are capped at 1024 before the shift, so the largest result is 1024 << 10 =
        // 1048576 KB, which fits in an int.
        if (value > 1 << 10)
          value = 1 << 10;

        value <<= 10;
        return (int)value;
      }
      else
      {
        // The "kb" suffix is optional, so a bare number is read as kilobytes. Other suffixes such
        // as "b" make TryParse fail and give the default.
        bool kb = str.EndsWith("kb");
        if (!long.TryParse(str.Substring(0, str.Length - (kb ? 2 : 0)), out value) || value <= 0)
          return DefaultLobSizeThreshold;

        // The kilobyte path has the same ceiling of 1 << 20 = 1048576 as the megabyte path.
        if (value > 1 << 20)
          value = 1 << 20;

        return (int)value;
      }
    }

    private static string SerializeYesNoAuto(YesNoAuto option)
    {
      // Any value other than Auto or Yes, including an undefined enum value, is written as "no".
      switch (option)
      {
      case YesNoAuto.Auto:
        return "auto";
      case YesNoAuto.Yes:
        return "yes";
      case YesNoAuto.No:
      default:
        return "no";
      }
    }

    private static YesNoAuto DeserializeYesNoAuto(string str)
    {
      if (string.IsNullOrEmpty(str))
        return YesNoAuto.Auto;

      // Only trimmed and lowercased, not stripped of inner spaces. Text such as "y es" therefore
      // falls through to Auto.
      str = str.Trim().ToLowerInvariant();

      if (str == "no" || str == "false" || str == "0")
        return YesNoAuto.No;

      if (str == "yes" || str == "true" || str == "1")
        return YesNoAuto.Yes;

      if (str == "auto" || str == "?")
        return YesNoAuto.Auto;

      // Unrecognized text gives Auto, the registered default, instead of an exception.
      return YesNoAuto.Auto;
    }

    private static string SerializeTranIsoLevel(SqlTransactionIsolationLevel level)
    {
      switch (level)
      {
      case SqlTransactionIsolationLevel.ReadUncommitted:
        return "ReadUncommitted";
      case SqlTransactionIsolationLevel.ReadCommitted:
        return "ReadCommitted";
      case SqlTransactionIsolationLevel.RepeatableRead:
        return "RepeatableRead";
      case SqlTransactionIsolationLevel.Serializable:
        return "Serializable";
      case SqlTransactionIsolationLevel.Snapshot:
        return "Snapshot";
      default:
        throw new ArgumentException(string.Format("Unknown transaction isolation level of '{0}'.", level), "level");
      }
    }

    private static SqlTransactionIsolationLevel DeserializeTranIsoLevel(string str)
    {
      if (string.IsNullOrEmpty(str))
        return SqlTransactionIsolationLevel.Serializable;

      // Spaces and case are ignored, so "Read Committed" parses to ReadCommitted. Empty text gives
      // Serializable, matching the registered default; unknown text throws.
      str = str.Trim().Replace(" ", "").ToLowerInvariant();

      switch (str)
      {
      case "readuncommitted":
        return SqlTransactionIsolationLevel.ReadUncommitted;
      case "readcommitted":
        return SqlTransactionIsolationLevel.ReadCommitted;
      case "repeatableread":
        return SqlTransactionIsolationLevel.RepeatableRead;
      case "serializable":
        return SqlTransactionIsolationLevel.Serializable;
      case "snapshot":
        return SqlTransactionIsolationLevel.Snapshot;
      }

      throw new ArgumentException(string.Format("The value '{0}' could not be converted to transaction isolation level.", str), "str");
    }

    #region Backup
    static bool GetDefaultValue_BackupDatabase(IPair pair)
    {
      // Backups are off by default for every pair.
      return false;
    }

    static string GetDefaultValue_BackupDirectory(IPair pair)
    {
      SqlDataSourcePair dataSourcePair = null;

      // Walks up to the nearest data source pair, the same way GetDefaultValue_ParallelComparisons
      // does.
      while (pair != null)
      {
        dataSourcePair = pair as SqlDataSourcePair;
        if (dataSourcePair != null)
          break;

        pair = pair.Owner == null ? null : pair.Owner.ParentPair;
      }

      if (dataSourcePair != null)
      {
        // The target server's configured backup directory is used only when that part of its info
        // is loaded. Otherwise the result is an empty string.
        SqlServerInfo instance = dataSourcePair.Target.GetInfo();

        if (instance != null && instance.IsPartAvailable("BackupDirectory"))
          return instance.BackupDirectory;
      }

      return string.Empty;
    }

    static string GetDefaultValue_BackupName(IPair pair)
    {
      // Only database pairs get a name; every other pair gets an empty string.
      SqlDatabasePair databasePair = pair as SqlDatabasePair;

      if (databasePair == null)
        return string.Empty;

      StringBuilder sb = new StringBuilder(databasePair.Target.Name);
      SqlServerInfo instance = (SqlServerInfo)databasePair.Target.Parent;

      // The edition is read from the target database's parent, which is cast to SqlServerInfo. For
      // the Azure edition the name gets a fixed "_backup" suffix; other editions get the %date%
      // and %time% placeholders, returned unexpanded.
      if (instance.Edition == SqlServerEditions.Azure)
      {
        sb.Append("_backup");
      }
      else
      {
        sb.Append("_%date%_%time%");
      }

      return sb.ToString();
    }
    #endregion


    bool GetDefaultValue_Compare(IPair pair)
    {
      SqlColumnPair columnPair = pair as SqlColumnPair;
      // Columns flagged with incompatible data types are left out of comparison by default.
      // Through GetDefaultValue_Sync, they are also left out of sync. All other pairs compare by
      // default.
      if (columnPair != null && (columnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) != 0)
        return false;
      return true;
    }

    bool GetDefaultValue_Sync(IPair pair)
    {
      // A sequence pair with no explicit Sync value follows RestartSequences, which defaults to
      // false, so sequences are not synced unless one of the two is set.
      if (pair is SqlSequencePair && !Sync.IsDefined(pair))
        return RestartSequences.Get(pair);

      SqlColumnPair columnPair = pair as SqlColumnPair;
      if (columnPair != null)
      {
        // A column that is not compared is never synced by default, whether Compare was turned off
        // explicitly or by the incompatible-types rule.
        if (!Compare.Get(pair))
          return false;
        SqlColumn col = columnPair.Target;
        // Target columns of timestamp type, detected by base type or by IsTimestamp, are skipped.
        if (col.BaseDataType == SqlDataType.TimeStamp)
          return false;
        if (col.IsTimestamp())
          return false;
      }

      return true;
    }

    string GetDefaultValue_DataDirectory(IPair pair)
    {
      // A data directory is derived only when a script is saved and the database is not synced
      // directly. Otherwise the default is empty.
      if (!SaveSyncScript.Get(pair) || SyncDatabase.Get(pair))
        return string.Empty;

      // Uses the output file name without its extension. For example, directory "scripts" with
      // file "diff.sql" gives "scripts" + separator + "diff_files". If either part is missing, the
      // result is empty.
      string path = Path.GetFileNameWithoutExtension(OutputFileName.Get(pair));
      if (string.IsNullOrEmpty(path))
        return string.Empty;

      string dir = OutputDirectory.Get(pair);
      if (string.IsNullOrEmpty(dir))
        return string.Empty;

      return Path.Combine(dir, path) + "_files";
    }

    string GetDefaultValue_DataDirRef(IPair pair)
    {
      // This reads the resolved DataDirectory, explicit or derived, for the same pair.
      return DataDirectory.Get(pair);
    }

    string GetDefaultValue_ZipName(IPair pair)
    {
      // Any extension in the output file name passes through unchanged.
      return OutputFileName.Get(pair);
    }

    #endregion
  }
}
