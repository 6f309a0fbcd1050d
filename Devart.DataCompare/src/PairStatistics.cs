using System;

/// <summary>
/// Stores statistical information about comparison of a table pair.
/// </summary>
public sealed class PairStatistics
{
  internal DateTime startTime;
  internal DateTime endTime;
  internal TimeSpan duration;

  /// <summary>
  /// The row counters are filled by other code; DataCompareResult and TableCompareResult only read
  /// them.
  /// </summary>
  internal long identicalRowCount;
  /// <summary>
  /// Each of these three counts sets the length of a RangeReader in TableCompareResult.CreateRanges
  /// when it is nonzero.
  /// </summary>
  internal long differentRowCount;
  internal long sourceOnlyRowCount;
  internal long targetOnlyRowCount;
  /// <summary>
  /// A nonzero value here also makes DataCompareResult count the pair as different.
  /// </summary>
  internal long incompatibleRowCount;
  internal long sourceValueCount;
  internal long targetValueCount;
  /// <summary>
  /// Byte counters; the source-only and target-only totals in ComparisonStatistics come from
  /// the row counters instead.
  /// </summary>
  internal long sourceBytes;
  internal long targetBytes;
  internal long sourceRecords;
  internal long targetRecords;

  /// <summary>
  /// Per-column counters; not read by code in this file.
  /// </summary>
  internal SizeCounters[] columns;

  internal PairStatistics()
  {
  }

  /// <summary>
  /// Gets the date and time when the comparison of the table pair was started.
  /// </summary>
  public DateTime GetStartTime()
  {
    return startTime;
  }

  /// <summary>
  /// Gets the date and time when the comparison of the table pair has been finished.
  /// </summary>
  public DateTime GetEndTime()
  {
    return endTime;
  }

  /// <summary>
  /// Gets the total time of the data comparison of the table pair.
  /// </summary>
  public TimeSpan GetDuration()
  {
    return duration;
  }

  public long GetIdenticalRowCount()
  {
    return identicalRowCount;
  }

  public long GetDifferentRowCount()
  {
    return differentRowCount;
  }

  public long GetSourceOnlyRowCount()
  {
    return sourceOnlyRowCount;
  }

  public long GetTargetOnlyRowCount()
  {
    return targetOnlyRowCount;
  }

  public long GetIncompatibleRowCount()
  {
    return incompatibleRowCount;
  }

  public long GetSourceValueCount()
  {
    return sourceValueCount;
  }

  public long GetTargetValueCount()
  {
    return targetValueCount;
  }

  public long GetSourceBytes()
  {
    return sourceBytes;
  }

  public long GetTargetBytes()
  {
    return targetBytes;
  }

  /// <summary>
  /// Gets the number of records in the table of the source database.
  /// </summary>
  public long GetSourceRecords()
  {
    return sourceRecords;
  }

  /// <summary>
  /// Gets the number of records in the table of the target database.
  /// </summary>
  public long GetTargetRecords()
  {
    return targetRecords;
  }
}
