/*
 * Holds the per-pair comparison results in order, with a lookup index and statistics that are
 * built lazily. Results live in tablePairResults. A dictionary keyed by each result's pair is
 * built on the first lookup and is then kept in step by Add, Insert and RemoveAt. Statistics are
 * rebuilt from each pair's state and counters on the first GetStatistics call after any list
 * change, because every mutator calls ResetStatistics. Dispose disposes every contained result and
 * nulls the list, and members that check for this then throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using Devart.Compare;
using Devart.Parallel;

#region DataCompareResult

/// <summary>
/// Represents the result of data comparison.
/// </summary>
public sealed class DataCompareResult : IList<TableCompareResult>, IDisposable
{
  #region Fields
  /// <summary>
  /// Used only to resolve pair IDs in GetResultById.
  /// </summary>
  IMapping mapping;
  List<TableCompareResult> tablePairResults;
  /// <summary>
  /// Lazy index from pair to result; it stays null until EnsureHashTable first runs and is null
  /// again after Dispose.
  /// </summary>
  Dictionary<IPair, TableCompareResult> pairTablePairResultTable;
  internal TaskState state;
  internal Exception error;

  internal ComparisonStatistics statistics;
  /// <summary>
  /// False after construction and after every ResetStatistics call, so the next GetStatistics
  /// recalculates.
  /// </summary>
  bool statisticsUpToDate;
  #endregion

  #region Constructors
  internal DataCompareResult(IMapping mapping)
  {
    this.mapping = mapping;
    tablePairResults = new List<TableCompareResult>();
    statistics = new ComparisonStatistics();
  }
  #endregion

  #region IDisposable Members
  /// <summary>
  /// Releases the resources used by the DataCompareResult.
  /// </summary>
  public void Dispose()
  {
    // The index is cleared first, then each result is disposed, which also disposes its cache. A
    // second Dispose call finds both fields null and does nothing.
    if (pairTablePairResultTable != null)
    {
      pairTablePairResultTable.Clear();
      pairTablePairResultTable = null;
    }

    if (tablePairResults != null)
    {
      for (int i = 0; i < tablePairResults.Count; i++)
        tablePairResults[i].Dispose();
      tablePairResults.Clear();
      tablePairResults = null;
    }

    statistics = null;
  }
  #endregion

  #region TaskState
  /// <summary>
  /// Gets the state of the comparison task.
  /// </summary>
  public TaskState GetState()
  {
    return state;
  }
  #endregion

  #region Error
  /// <summary>
  /// Gets an exception if the comparison task fails.
  /// </summary>
  public Exception GetError()
  {
    return error;
  }
  #endregion

  #region Statistics
  /// <summary>
  /// Gets data comparison statistics.
  /// </summary>
  public ComparisonStatistics GetStatistics()
  {
    // Double-checked: the flag is tested without the lock and again under it, so RecalcStatistics
    // runs once per invalidation. If two threads call after an Add, both see false; one
    // recalculates and sets true, and the other finds true under the lock and returns the same
    // object.
    if (!statisticsUpToDate)
    {
      if (tablePairResults == null)
        throw new ObjectDisposedException("DataCompareResult");

      lock (this)
      {
        if (!statisticsUpToDate)
        {
          RecalcStatistics();
          statisticsUpToDate = true;
        }
      }
    }
    return statistics;
  }

  internal void ResetStatistics()
  {
    statisticsUpToDate = false;
  }

  private void RecalcStatistics()
  {
    // Every counter is zeroed because the totals are rebuilt from scratch, not adjusted; startTime
    // and endTime are left as they were set.
    this.statistics.comparedCount = 0;
    this.statistics.failedCount = 0;
    this.statistics.skippedCount = 0;
    this.statistics.identicalCount = 0;
    this.statistics.differentCount = 0;
    this.statistics.sourceRecords = 0;
    this.statistics.targetRecords = 0;
    this.statistics.sourceOnlyRecords = 0;
    this.statistics.targetOnlyRecords = 0;

    for (int i = 0; i < tablePairResults.Count; i++)
    {
      TableCompareResult result = tablePairResults[i];
      PairStatistics tableStatistics = result.GetStatistics();

      // A state other than Completed, Faulted or Aborted adds to none of the three counts, so
      // their sum can be less than Count.
      switch (result.GetState())
      {
        case TaskState.Completed:
          statistics.comparedCount++;
          break;
        case TaskState.Faulted:
          statistics.failedCount++;
          break;
        case TaskState.Aborted:
          statistics.skippedCount++;
          break;
      }

      if (result.GetState() == TaskState.Completed)
      {
        // Any nonzero counter among the six makes the pair count as different, incompatibleRowCount
        // included; a pair is identical only when all six are zero.
        if (tableStatistics.differentRowCount != 0 || tableStatistics.sourceOnlyRowCount != 0 || tableStatistics.targetOnlyRowCount != 0 ||
            tableStatistics.incompatibleRowCount != 0 || tableStatistics.sourceValueCount != 0 || tableStatistics.targetValueCount != 0)
          statistics.differentCount++;
        else
          statistics.identicalCount++;
      }

      // Record totals are summed for every pair whatever its state, not only for completed ones.
      statistics.sourceRecords += tableStatistics.sourceRecords;
      statistics.targetRecords += tableStatistics.targetRecords;
      // The source-only and target-only totals are built from each pair's row counters.
      statistics.sourceOnlyRecords += tableStatistics.sourceOnlyRowCount;
      statistics.targetOnlyRecords += tableStatistics.targetOnlyRowCount;
    }

    // An endTime 150 seconds after startTime gives a duration of 2 min 30 s.
    statistics.duration = statistics.endTime - statistics.startTime;
  }
  #endregion

  #region GetResultByID
  /// <summary>
  /// Gets a table pair result associated with the specified pair.
  /// </summary>
  public TableCompareResult GetResult(IPair pair)
  {
    // Unlike GetResultById, a missing result throws ArgumentException instead of returning null.
    // An empty list skips building the index and goes straight to that throw.
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");
    if (pair == null)
      throw new ArgumentNullException("pair");

    TableCompareResult result = null;
    if (tablePairResults.Count != 0)
    {
      EnsureHashTable();
      pairTablePairResultTable.TryGetValue(pair, out result);
    }

    if (result == null)
      throw new ArgumentException("There is no result for the specified table pair.", "pair");

    return result;
  }

  private void EnsureHashTable()
  {
    // Built under the same double-checked lock as the statistics, with capacity equal to the
    // current count. Dictionary.Add throws ArgumentException if two results have equal pairs, so
    // each pair may appear only once.
    if (pairTablePairResultTable == null)
    {
      lock (this)
      {
        if (pairTablePairResultTable == null)
        {
          pairTablePairResultTable = new Dictionary<IPair, TableCompareResult>(tablePairResults.Count);
          for (int i = 0; i < tablePairResults.Count; i++)
            pairTablePairResultTable.Add(tablePairResults[i].GetPair(), tablePairResults[i]);
        }
      }
    }

  }
  #endregion

  #region []
  /// <summary>
  /// Gets a table pair result associated with the specified pair ID.
  /// </summary>
  public TableCompareResult GetResultById(string pairId)
  {
    // Returns null for an empty list, for an ID the mapping does not resolve, or for a resolved
    // pair that has no result. The cast to IMappingInternal throws InvalidCastException for a
    // mapping that does not implement it.
    if (tablePairResults.Count == 0)
      return null;

    IPair pair = ((IMappingInternal)mapping).GetPairByID(pairId);
    if (pair == null)
      return null;

    TableCompareResult result = null;
    EnsureHashTable();
    pairTablePairResultTable.TryGetValue(pair, out result);

    return result;
  }
  #endregion

  #region IList<TableCompareResult> Members

  /// <summary>
  /// Gets the number of the table pair results.
  /// </summary>
  public int Count
  {
    get { return tablePairResults.Count; }
  }

  /// <summary>
  /// Read-only indexer: the setter throws, so replacing a result takes RemoveAt followed by Insert.
  /// </summary>
  TableCompareResult IList<TableCompareResult>.this[int i]
  {
    get
    {
      if (tablePairResults == null)
        throw new ObjectDisposedException("DataCompareResult");
      return tablePairResults[i];
    }
    set
    {
      throw new NotSupportedException();
    }
  }

  bool ICollection<TableCompareResult>.IsReadOnly
  {
    get { return true; }
  }

  int IList<TableCompareResult>.IndexOf(TableCompareResult item)
  {
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");
    return tablePairResults.IndexOf(item);
  }

  bool ICollection<TableCompareResult>.Contains(TableCompareResult item)
  {
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");
    return tablePairResults.Contains(item);
  }

  IEnumerator<TableCompareResult> IEnumerable<TableCompareResult>.GetEnumerator()
  {
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");
    return tablePairResults.GetEnumerator();
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");
    return tablePairResults.GetEnumerator();
  }

  void ICollection<TableCompareResult>.CopyTo(TableCompareResult[] array, int arrayIndex)
  {
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");
    tablePairResults.CopyTo(array, arrayIndex);
  }

  void ICollection<TableCompareResult>.Add(TableCompareResult item)
  {
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");
    tablePairResults.Add(item);

    // The index is updated only if it has already been built; otherwise the next lookup builds it
    // from the full list, including this item.
    if (pairTablePairResultTable != null)
      pairTablePairResultTable.Add(item.GetPair(), item);

    // Marks statistics stale so the next GetStatistics includes the new pair.
    ResetStatistics();
  }

  void IList<TableCompareResult>.Insert(int index, TableCompareResult item)
  {
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");
    tablePairResults.Insert(index, item);

    if (pairTablePairResultTable != null)
      pairTablePairResultTable.Add(item.GetPair(), item);

    ResetStatistics();
  }

  void IList<TableCompareResult>.RemoveAt(int index)
  {
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");

    // The result is fetched before removal so that its pair can be taken out of the index before
    // Dispose sets that pair to null.
    TableCompareResult pairResult = tablePairResults[index];
    tablePairResults.RemoveAt(index);

    if (pairTablePairResultTable != null)
      pairTablePairResultTable.Remove(pairResult.GetPair());
    // The removed result is disposed here, so a caller must not use it afterwards.
    pairResult.Dispose();

    ResetStatistics();
  }

  bool ICollection<TableCompareResult>.Remove(TableCompareResult item)
  {
    if (tablePairResults == null)
      throw new ObjectDisposedException("DataCompareResult");

    // Goes through RemoveAt, so a removed item is also disposed and statistics are reset; an item
    // that is not in the list returns false.
    int index = ((IList<TableCompareResult>)this).IndexOf(item);
    if (index < 0)
      return false;

    ((IList<TableCompareResult>)this).RemoveAt(index);
    return true;
  }

  void ICollection<TableCompareResult>.Clear()
  {
    // Results are removed one at a time with Remove or RemoveAt, or all at once by Dispose.
    throw new NotSupportedException();
  }
  #endregion
}

#endregion
