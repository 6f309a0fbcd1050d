using System;

/// <summary>
/// Stores statistical information about data comparison.
/// </summary>
public sealed class ComparisonStatistics
{
  /// <summary>
  /// Start and end times are not set by any code in this file.
  /// </summary>
  internal DateTime startTime;
  internal DateTime endTime;
  /// <summary>
  /// Filled in by DataCompareResult.RecalcStatistics as endTime minus startTime.
  /// </summary>
  internal TimeSpan duration;
  /// <summary>
  /// Counts table pairs in the Complete state, whether or not their data differ.
  /// </summary>
  internal int comparedCount;
  internal int failedCount;
  internal int skippedCount;
  /// <summary>
  /// identicalCount plus differentCount equals comparedCount after a recalculation.
  /// </summary>
  internal int identicalCount;
  internal int differentCount;
  internal long sourceRecords;
  internal long targetRecords;
  /// <summary>
  /// Summed from each pair's source-only row count.
  /// </summary>
  internal long sourceOnlyRecords;
  /// <summary>
  /// Summed from each pair's target-only row count.
  /// </summary>
  internal long targetOnlyRecords;

  /// <summary>
  /// Internal so that only this assembly creates and fills the object.
  /// </summary>
  internal ComparisonStatistics()
  {
  }

  /// <summary>
  /// Gets the date and time when the comparison has been started.
  /// </summary>
  public DateTime GetStartTime()
  {
    return startTime;
  }

  /// <summary>
  /// Gets the date and time when the comparison has been finished.
  /// </summary>
  public DateTime GetEndTime()
  {
    return endTime;
  }

  /// <summary>
  /// Gets the total time of the comparison.
  /// </summary>
  public TimeSpan GetDuration()
  {
    return duration;
  }

  /// <summary>
  /// Gets the number of table pairs compared successfully.
  /// </summary>
  public int GetComparedCount()
  {
    return comparedCount;
  }

  /// <summary>
  /// Gets the number of table pairs whose comparison failed.
  /// </summary>
  public int GetFailedCount()
  {
    return failedCount;
  }

  /// <summary>
  /// Gets the number of table pairs whose comparison was canceled.
  /// </summary>
  public int GetSkippedCount()
  {
    return skippedCount;
  }

  /// <summary>
  /// Gets the number of compared table pairs without differences.
  /// </summary>
  public int GetIdenticalCount()
  {
    return identicalCount;
  }

  /// <summary>
  /// Gets the number of compared table pairs with differences.
  /// </summary>
  public int GetDifferentCount()
  {
    return differentCount;
  }

  /// <summary>
  /// Gets the total record count in the source database.
  /// </summary>
  public long GetSourceRecords()
  {
    return sourceRecords;
  }

  /// <summary>
  /// Gets the total record count in the target database.
  /// </summary>
  public long GetTargetRecords()
  {
    return targetRecords;
  }

  public long GetSourceOnlyRecords()
  {
    return sourceOnlyRecords;
  }

  public long GetTargetOnlyRecords()
  {
    return targetOnlyRecords;
  }
}
