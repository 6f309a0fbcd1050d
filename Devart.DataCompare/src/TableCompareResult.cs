using System;
using Devart.Compare;
using Devart.DataCompare;
using Devart.Parallel;

/// <summary>
/// Represents the result of comparison of a table pair.
/// </summary>
public sealed class TableCompareResult : IDisposable
{
  #region Fields
  IPair pair;

  /// <summary>
  /// Read by CreateRecordReaderWithOptions, which allows readers only when this is Complete.
  /// </summary>
  internal TaskState state;
  internal Exception error;
  internal ComparisonStatus comparisonStatus;
  PairStatistics statistics;

  // interface fields
  internal IDataCache cache;

  internal IRecordReaderFactory readerFactory;

  /// <summary>
  /// A null limit means none was given.
  /// </summary>
  internal long? sourceRowLimit;
  internal long? targetRowLimit;

  internal RecordFlags storedKinds;
  internal RecordFlags countedKinds;
  internal IndexSet differentRange;
  internal IndexSet sourceOnlyRange;
  internal IndexSet targetOnlyRange;

  /// <summary>
  /// Step of the comparison where error was raised.
  /// </summary>
  internal ErrorCallStackPoint ErrorSource;
  #endregion

  #region Constructors
  /// <summary>
  /// The statistics object starts empty; its fields are filled in elsewhere.
  /// </summary>
  internal TableCompareResult(IPair pair)
  {
    this.pair = pair;
    this.statistics = new PairStatistics();
  }
  #endregion

  #region Pair
  /// <summary>
  /// Gets the compared pair of tables.
  /// </summary>
  public IPair GetPair()
  {
    return pair;
  }
  #endregion

  #region TaskState
  /// <summary>
  /// Gets the state of comparison task.
  /// </summary>
  public TaskState GetState()
  {
    return state;
  }
  #endregion

  #region Error
  /// <summary>
  /// Gets a comparison error.
  /// </summary>
  public Exception GetError()
  {
    return error;
  }
  #endregion

  #region Status
  /// <summary>
  /// Gets the comparison status of the table pair.
  /// </summary>
  public ComparisonStatus GetStatus()
  {
    return comparisonStatus;
  }
  #endregion

  #region Statistics
  /// <summary>
  /// Gets the statistics of data comparison.
  /// </summary>
  public PairStatistics GetStatistics()
  {
    return statistics;
  }
  #endregion

  /// <summary>
  /// Creates a record reader, which can be used to retrive results.
  /// </summary>
  /// <param name="kind">Comparison results to retrieve.</param>
  /// <returns>A created record reader.</returns>
  public IRecordReader CreateRecordReader(RecordReaderKind kind)
  {
    return CreateRecordReaderWithOptions(kind, false);
  }
  internal IRecordReader CreateRecordReaderWithOptions(RecordReaderKind kind, bool cursorKnown)
  {
    // Readers come only from a completed comparison; Error, Canceled and other states throw.
    if (state != TaskState.Completed)
      throw new InvalidOperationException("A record reader can be created when a table pair is successfully compared only.");

    // Throws NullReferenceException after Dispose, because readerFactory is null by then.
    return readerFactory.CreateReader(this, cache, kind, cursorKnown);
  }

  /// <summary>
  /// A range is made only for a nonzero count, so a category with zero rows leaves its range null.
  /// </summary>
  internal void CreateRanges()
  {
    if (statistics.sourceOnlyRowCount > 0)
      sourceOnlyRange = new IndexSet(statistics.sourceOnlyRowCount, true);
    if (statistics.targetOnlyRowCount > 0)
      targetOnlyRange = new IndexSet(statistics.targetOnlyRowCount, true);
    if (statistics.differentRowCount > 0)
      differentRange = new IndexSet(statistics.differentRowCount, true);
  }

  #region IDisposable Members
  /// <summary>
  /// Releases resources used by the TableCompareResult.
  /// </summary>
  public void Dispose()
  {
    // Only the cache is released; the pair, statistics and factory references are just cleared,
    // and calling Dispose twice does no harm.
    if (cache != null)
    {
      cache.Dispose();
      cache = null;
    }

    pair = null;
    statistics = null;
    readerFactory = null;
  }
  #endregion
}

/// <summary>
/// Step of a table pair comparison where an error was raised.
/// </summary>
public enum ErrorCallStackPoint
{
  None,
  SettingsValidation,
  ColumnMapping,
  SourceDataReader,
  TargetDataReader,
  TransitDataCacheAccess,
}
