/*
 * Builds the reader that replays one category of compared rows (equal, different, source-only,
 * target-only or incompatible) for a table pair from a data cache. CreateReader first checks that
 * the category's bit is set in result.storedKinds. It then gathers per-column deserializers and
 * type descriptors for one or both sides and maps the category to a cache stream kind. The
 * deserializer and descriptor helpers walk the pair's column mapping and skip columns flagged with
 * incompatible data types, so for one side both arrays line up index by index.
 */
using System;
using System.Collections.Generic;
using Devart.Compare;

namespace Devart.DataCompare.SQLServer
{
  #region Sql IRecordReaderFactory implementation

  internal sealed class SqlRecordReaderFactory : IRecordReaderFactory
  {
    /// <summary>
    /// Single shared instance; the class keeps no instance state, so one factory serves every
    /// caller.
    /// </summary>
    private static SqlRecordReaderFactory instance = new SqlRecordReaderFactory();
    internal static SqlRecordReaderFactory Instance
    {
      get { return instance; }
    }

    /// <summary>
    /// Throws ArgumentNullException for a null result or cache, InvalidOperationException when the
    /// category's bit in storedKinds is clear, and ArgumentException for a kind outside the five
    /// handled cases.
    /// </summary>
    public IRecordReader CreateReader(TableCompareResult result, IDataCache dataCache, RecordReaderKind readerKind, bool sequentialReading)
    {
      if (result == null)
        throw new ArgumentNullException("result");
      if (dataCache == null)
        throw new ArgumentNullException("dataCache");

      // The cast requires the result's pair to be a SqlTablePair; any other pair type throws
      // InvalidCastException here.
      SqlTablePair tablePair = (SqlTablePair)result.GetPair();
      RecordFlags options = result.storedKinds;

      switch (readerKind)
      {
        #region Equal

        case RecordReaderKind.Equal:
          {
            if ((options & RecordFlags.Key) == 0)
              throw new InvalidOperationException("Caching of equal records has been disabled by option.");

            // Arguments are evaluated left to right, so for each side SelectDeserializers runs
            // before GetDataTypeDescriptors; the selector gets ResultSourceType or
            // ResultTargetType by ref, and the descriptors read those fields afterward.
            return new SqlTwoSideRecordReader(result.GetStatistics().identicalRowCount, 
              dataCache, sequentialReading, ReaderKindToStreamKind(readerKind),
              GetKeyColumnCount(tablePair), SelectDeserializers(tablePair, true), SelectDeserializers(tablePair, false),
              GetDataTypeDescriptors(tablePair, true), GetDataTypeDescriptors(tablePair, false));
          }
        #endregion

        #region Different

        case RecordReaderKind.Different:
          {
            if ((options & RecordFlags.Nullable) == 0)
              throw new InvalidOperationException("Caching of different records has been disabled by option.");

            return new SqlTwoSideRecordReader(result.GetStatistics().differentRowCount,
              dataCache, sequentialReading, ReaderKindToStreamKind(readerKind),
              GetKeyColumnCount(tablePair), SelectDeserializers(tablePair, true), SelectDeserializers(tablePair, false),
              GetDataTypeDescriptors(tablePair, true), GetDataTypeDescriptors(tablePair, false));
          }
        #endregion

        #region Source only

        case RecordReaderKind.SourceOnly:
          {
            if ((options & RecordFlags.Indexed) == 0)
              throw new InvalidOperationException("Caching of source only records has been disabled by option.");

            // For a TransitDataCache, source-only rows are read through SqlDirectRecordReader from
            // the cache's table side; the row count, deserializers and stream kind are not used on
            // this path.
            TransitDataCache specificDataCache = dataCache as TransitDataCache;
            if (specificDataCache != null)
              return new SqlDirectRecordReader((SqlTablePair)result.GetPair(), specificDataCache.tableSide);

            // The trailing null means no compatibility bit indexes; only the incompatible reader
            // passes them.
            return new SqlOneSideRecordReader(result.GetStatistics().sourceOnlyRowCount, 
              dataCache, sequentialReading, ReaderKindToStreamKind(readerKind),
              SelectDeserializers(tablePair, true), GetDataTypeDescriptors(tablePair, true), null);
          }
        #endregion

        #region Target only

        case RecordReaderKind.TargetOnly:
          {
            if ((options & RecordFlags.Compressed) == 0)
              throw new InvalidOperationException("Caching of target only records has been disabled by option.");

            return new SqlOneSideRecordReader(result.GetStatistics().targetOnlyRowCount, dataCache,
              sequentialReading, ReaderKindToStreamKind(readerKind), 
              SelectDeserializers(tablePair, false), GetDataTypeDescriptors(tablePair, false), null);
          }
        #endregion

        #region Incompatible

        case RecordReaderKind.Incompatible:
          {
            if ((options & RecordFlags.Cached) == 0)
              throw new InvalidOperationException("Caching of incompatible records has been disabled by option.");

            // Incompatible rows are decoded with source-side deserializers and descriptors plus a
            // per-column map of compatibility flag bits.
            return new SqlOneSideRecordReader(result.GetStatistics().incompatibleRowCount, dataCache, 
              sequentialReading, ReaderKindToStreamKind(readerKind), 
              SelectDeserializers(tablePair, true), GetDataTypeDescriptors(tablePair, true), GetCompatibilityFlagBitIndexes(tablePair));
          }
        #endregion
      }

      // Reached only for values outside the five cases, since each case returns or throws.
      throw new ArgumentException(string.Format("Unknown record reader kind '{0}'.", (int)readerKind));
    }

    /// <summary>
    /// Counts columns that the local or default IsKey option marks as key and that are not flagged
    /// IncompatibleDataTypes; three key columns, one of them incompatible, give 2.
    /// </summary>
    private static int GetKeyColumnCount(SqlTablePair tablePair)
    {
      int keyColumnCount = 0;

      Option<bool> isKey = tablePair.Owner.OptionsStorage.IsKey;
      for (int i = 0; i < tablePair.ColumnMapping.Count; i++) 
      {
        SqlColumnPair columnPair = tablePair.ColumnMapping[i];

        if ((columnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) == 0
          && isKey.GetLocalOrDefault(columnPair))
          keyColumnCount++;
      }

      return keyColumnCount;
    }

    private static SqlValueDeserializer[] SelectDeserializers(SqlTablePair tablePair, bool source)
    {
      SqlDataCompareOptionsStorage optionsStorage = tablePair.Owner.OptionsStorage;

      List<SqlValueDeserializer> deserializers = new List<SqlValueDeserializer>();

      // With Overwrite on, every deserializer is selected as non-key; otherwise each column's
      // IsKey option decides.
      bool overwrite = optionsStorage.Overwrite.Get(tablePair);

      for (int i = 0; i < tablePair.ColumnMapping.Count; i++)
      {
        SqlColumnPair columnPair = tablePair.ColumnMapping[i];

        // Incompatible columns get no deserializer, so entry k is the k-th compatible column, not
        // the k-th mapped column.
        if ((columnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) == 0)
        {
          if (source)
            deserializers.Add(SqlDeserializerSelector.SelectDeserializer(!overwrite && optionsStorage.IsKey.GetLocalOrDefault(columnPair),
              ref columnPair.ResultSourceType, columnPair.Source));
          else
            deserializers.Add(SqlDeserializerSelector.SelectDeserializer(!overwrite && optionsStorage.IsKey.GetLocalOrDefault(columnPair),
              ref columnPair.ResultTargetType, columnPair.Target));
        }
      }

      return deserializers.ToArray();
    }

    /// <summary>
    /// Returns the chosen side's result types for compatible columns in mapping order, the same
    /// order and filter as SelectDeserializers.
    /// </summary>
    internal static SqlDataTypeDescriptor[] GetDataTypeDescriptors(SqlTablePair tablePair, bool source)
    {
      List<SqlDataTypeDescriptor> descriptors = new List<SqlDataTypeDescriptor>();

      for (int i = 0; i < tablePair.ColumnMapping.Count; i++) 
      {
        SqlColumnPair columnPair = tablePair.ColumnMapping[i];

        if ((columnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) == 0)
          descriptors.Add(source ? columnPair.ResultSourceType : columnPair.ResultTargetType);
      }

      return descriptors.ToArray();
    }

    /// <summary>
    /// Each reader kind maps to its own cache stream kind; an undefined enum value throws
    /// ArgumentException.
    /// </summary>
    private static CacheStreamKind ReaderKindToStreamKind(RecordReaderKind readerKind)
    {
      switch (readerKind)
      {
        case RecordReaderKind.Different:
          return CacheStreamKind.Metadata;
        case RecordReaderKind.Equal:
          return CacheStreamKind.Data;
        case RecordReaderKind.SourceOnly:
          return CacheStreamKind.Hash;
        case RecordReaderKind.Incompatible:
          return CacheStreamKind.Right;
        case RecordReaderKind.TargetOnly:
          return CacheStreamKind.Left;
      }

      throw new ArgumentException(string.Format("Unknown record reader kind '{0}'.", (int)readerKind));
    }

    /// <summary>
    /// Unlike the helpers above, this walks every mapped column, incompatible ones included. Each
    /// column whose comparer CanBeIncompatible gets the next bit index, and every other column gets
    /// -1; with four columns where only the second and fourth can be incompatible, the result is
    /// [-1, 0, -1, 1].
    /// </summary>
    private static int[] GetCompatibilityFlagBitIndexes(SqlTablePair tablePair)
    {
      int columnCount = tablePair.ColumnMapping.Count;
      int[] compatibilityFlagBitIndexes = new int[columnCount];

      Option<bool> isKey = tablePair.Owner.OptionsStorage.IsKey;

      for (int i = 0, j = 0; i < columnCount; i++) 
      {
        SqlColumnPair tablePairColumn = tablePair.ColumnMapping[i];

        bool key = isKey.GetLocalOrDefault(tablePairColumn);
        // The key flag and its negation go in as the two flag arguments; the result types are
        // passed by ref, so the selector can update them.
        SqlValueComparer comparer = SqlComparerSelector.SelectComparer(tablePairColumn, key, !key, ref tablePairColumn.ResultSourceType, ref tablePairColumn.ResultTargetType);

        if (comparer.CanBeIncompatible)
          compatibilityFlagBitIndexes[i] = j++;
        else
          compatibilityFlagBitIndexes[i] = -1;
      }

      return compatibilityFlagBitIndexes;
    }
  }
  #endregion
}
