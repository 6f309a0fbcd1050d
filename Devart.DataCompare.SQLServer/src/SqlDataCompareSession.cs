/*
 * Runs a data comparison over the table pairs of a project's single database pair, either as a
 * started task or synchronously. A main routine checks each table pair, orders its column pairs,
 * picks value serializers and comparers, builds the source and target queries and estimates the
 * work, then starts a configured number of worker tasks. Each worker takes pairs from a shared
 * queue; for each pair it runs two reader tasks whose record producers feed a DataSynchronizer
 * merge, or in scripting mode it only prepares a source command. The queue, the list of pairs in
 * progress, the session-level progress and the result are shared between threads and guarded by
 * one lock object. Pairs that finish, fail or are aborted pass through the started and finished
 * notifications, which fold their progress into the session totals and raise the public events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Devart.Compare;
using Devart.DbEntities;
using Devart.Parallel;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Controls the data compare operations at the Microsoft SQL database level.
  /// </summary>
  public sealed class SqlDataCompareSession : IDisposable
  {
    /// <summary>
    /// Set once by Dispose; every public entry point that starts work checks it through
    /// CheckIfNotDisposed.
    /// </summary>
    private bool isDisposed;
    /// <summary>
    /// Guards queuedPairs, comparingPairs, doneProgress and the mainTask assignment, because worker
    /// tasks, reader tasks and callers of Cancel or GetProgress all touch them.
    /// </summary>
    private object syncObject;

    private Guid sessionID;

    private SqlDataProject project;
    /// <summary>
    /// Snapshot object that GetProgress refills and returns; callers get the same instance each
    /// time, overwritten on the next call.
    /// </summary>
    private ProgressInfo currentProgress;
    /// <summary>
    /// Accumulates the estimated totals of all queued pairs and the final counts of every pair that
    /// has finished; running pairs are added on top only when a snapshot is taken.
    /// </summary>
    private ProgressInfo doneProgress;
    /// <summary>
    /// Receives one TableCompareResult per selected table pair, in selection order, plus the
    /// session state, error and timing.
    /// </summary>
    private DataCompareResult sessionResult;

    private AsyncTask mainTask;
    /// <summary>
    /// One task per parallel comparison slot, each running PairComparisonRoutine until the queue is
    /// empty or cancellation is requested.
    /// </summary>
    private List<AsyncTask> compareTasks;
    /// <summary>
    /// Every pair selected for this run, in selection order, including those that later fail
    /// validation.
    /// </summary>
    private List<ComparePair> allPairs;
    /// <summary>
    /// Pairs waiting for a worker, stored in reverse order so that taking from the end yields the
    /// original order.
    /// </summary>
    private List<ComparePair> queuedPairs;
    /// <summary>
    /// Pairs between the started and the finished notification; their live progress is added to
    /// snapshots, and Cancel cancels them.
    /// </summary>
    private List<ComparePair> comparingPairs;
    /// <summary>
    /// Lookup from table pair to its comparison state, used by GetProgress and Cancel for a single
    /// pair; a duplicate table pair in the selection makes the Add throw.
    /// </summary>
    private Dictionary<SqlTablePair, ComparePair> pairsMap;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlDataCompareSession"/> class, using the specified Microsoft SQL data project.
    /// </summary>
    /// <param name="project">The data project with source and target databases to be compared.</param>
    public SqlDataCompareSession(SqlDataProject project)
    {
      // A null project is rejected before any field is set.
      if (project == null)
        throw new ArgumentNullException("project");

      this.syncObject = new object();

      this.sessionID = Guid.NewGuid();

      this.project = project;
      // Created with capacity 1 so that Cancel and UpdateCurrentProgress can iterate it before a
      // run; MainTaskRoutine replaces it with a list sized to the worker count.
      this.comparingPairs = new List<ComparePair>(1);
      this.currentProgress = new ProgressInfo();
      this.doneProgress = new ProgressInfo();
      // Indexes the first database pair of the mapping, so construction needs at least one
      // database pair even though VerifyProject checks the count only when a comparison starts.
      this.sessionResult = new DataCompareResult((Devart.Compare.IMapping)project.Mapping[0].TableMapping);
    }

    /// <summary>
    /// Releases all resources used by this <see cref="SqlDataCompareSession"/> object.
    /// </summary>
    public void Dispose()
    {
      // A second call does nothing; the first one cancels any running comparison before marking
      // the session disposed.
      if (!this.isDisposed)
      {
        this.Cancel();
        this.isDisposed = true;
      }
    }

    /// <summary>
    /// Starts the asynchronous data comparison operation.
    /// </summary>
    /// <returns>The asynchronous task, which represents the data compare operation.</returns>
    public IAsyncTask StartCompare()
    {
      this.CheckIfNotDisposed();
      this.VerifyProject(this.project);

      // Unlike DoCompare, no CheckIfIdle call is made here, so a new main task replaces the field
      // even when one already exists.
      lock (this.syncObject)
      {
        this.mainTask = this.CreateMainTask(null);
      }

      // The task is started outside the lock; the same instance is returned so the caller can wait
      // on or cancel it.
      this.mainTask.Start();

      return this.mainTask;
    }

    /// <summary>
    /// Re-compares only the given table pairs; the list travels to MainTaskRoutine in the task's
    /// first item slot.
    /// </summary>
    internal IAsyncTask StartCompare(IList<SqlTablePair> selectedTablePairs)
    {
      this.CheckIfNotDisposed();
      this.VerifyProject(this.project);

      // A null or empty list is rejected here because a null selection would otherwise mean
      // "compare every non-excluded pair".
      if (selectedTablePairs == null || selectedTablePairs.Count == 0)
        throw new ArgumentException("You must specify table pairs to re-compare data for.", "selectedTablePairs");

      lock (this.syncObject)
      {
        this.mainTask = this.CreateMainTask(selectedTablePairs);
      }

      this.mainTask.Start();

      return this.mainTask;
    }

    /// <summary>
    /// Performs the data comparison operation as a synchronous method.
    /// </summary>
    /// <returns>The actual result of comparison (data actions, statistics, etc.)</returns>
    public DataCompareResult DoCompare()
    {
      this.CheckIfNotDisposed();
      this.VerifyProject(this.project);

      lock (this.syncObject)
      {
        // Makes the synchronous path single-use: any earlier main task, started or not, makes this
        // throw.
        this.CheckIfIdle();
        this.mainTask = this.CreateMainTask(null);
      }

      // MainTaskRoutine returns sessionResult on each of its normal exits, so the cast matches the
      // routine's result.
      return (DataCompareResult)this.mainTask.RunSynchronously();
    }

    /// <summary>
    /// Cancels the active comparing operation as quickly as possible.
    /// </summary>
    public void Cancel()
    {
      // Before any comparison has been created there is nothing to cancel, so the call returns
      // without effect.
      if (this.mainTask != null)
      {
        // Cancelling the main task makes IsCancelRequested true, which the main routine and every
        // worker poll between steps.
        this.mainTask.Cancel();

        lock (this.syncObject)
        {
          // Only a session that is still starting or running is marked Cancelled; a completed or
          // faulted state is kept.
          if (this.doneProgress.State == TaskState.Starting || this.doneProgress.State == TaskState.Running)
            this.doneProgress.CurrentState = TaskState.Cancelled;

          // CancelPairComparison does not remove pairs from comparingPairs, so indexing the list
          // under the lock stays stable.
          for (int i = 0; i < this.comparingPairs.Count; i++)
            this.CancelPairComparison(this.comparingPairs[i]);
        }
      }
    }

    /// <summary>
    /// Cancels one table pair; throws ArgumentException through GetComparePair when the pair is not
    /// part of the current run.
    /// </summary>
    internal void Cancel(SqlTablePair tablePair)
    {
      var pair = this.GetComparePair(tablePair);

      // A pair that has already reached a final state is left alone; this test is made before
      // taking the lock.
      if (pair.Progress.State == TaskState.Completed ||
        pair.Progress.State == TaskState.Cancelled ||
        pair.Progress.State == TaskState.Aborted ||
        pair.Progress.State == TaskState.Faulted)
      {
        return;
      }

      lock (this.syncObject)
      {
        // A running pair is cancelled in place; its worker then reports it as Aborted in its
        // finally block.
        if (this.comparingPairs.Contains(pair))
        {
          this.CancelPairComparison(pair);
        }
        else
        {
          // A pair still waiting is removed from the queue so no worker can take it, and it is
          // reported as Aborted straight away.
          int i = this.queuedPairs.IndexOf(pair);
          if (i >= 0)
          {
            this.queuedPairs.RemoveAt(i);
            this.OnTableComparisonStarted(pair);
            pair.Progress.CurrentState = TaskState.Aborted;
            this.OnTableComparisonFinished(pair);
          }
        }
      }
    }

    /// <summary>
    /// Gets current progress of the comparision operation in general.
    /// </summary>
    /// <returns>The current operation progress.</returns>
    public ProgressInfo GetProgress()
    {
      // Returns the shared snapshot object, refilled from the finished totals plus the pairs now
      // in progress.
      return this.UpdateCurrentProgress();
    }

    /// <summary>
    /// Gets current progress of comparing the specified table pair.
    /// </summary>
    /// <param name="tablePair">The table pair, which progress is required.</param>
    /// <returns>The current table pair comparison progress.</returns>
    /// <exception cref="ArgumentException"><paramref name="tablePair"/> is not comparing in the current session.</exception>
    public ProgressInfo GetProgress(SqlTablePair tablePair)
    {
      // The returned object is the pair's live progress, which its worker keeps changing while the
      // comparison runs.
      var pair = this.GetComparePair(tablePair);
      return pair.Progress;
    }

    /// <summary>
    /// Occurs when the pair of tables starts comparing.
    /// </summary>
    public event TableCompareStartedDelegate TableCompareStarted;

    /// <summary>
    /// Occurs when the pair of tables finishes comparing.
    /// </summary>
    public event TableCompareFinishedDelegate TableCompareFinished;

    private void CheckIfNotDisposed()
    {
      if (this.isDisposed)
        throw new ObjectDisposedException("SqlComparisonSession", "The comparison session cannot be re-used when disposed.");
    }

    /// <summary>
    /// Any existing main task makes this throw; the message depends only on whether that task is
    /// still in the Created state.
    /// </summary>
    private void CheckIfIdle()
    {
      if (this.mainTask != null)
      {
        if (this.mainTask.State != TaskState.Created)
          throw new InvalidOperationException("The comparison session is in progress.");
        else
          throw new InvalidOperationException("The comparison session is completed and cannot be re-used.");
      }
    }

    /// <summary>
    /// The selection stored in the first item slot may be null, which MainTaskRoutine reads as
    /// "compare every non-excluded pair".
    /// </summary>
    private AsyncTask CreateMainTask(IList<SqlTablePair> selectedTablePairs)
    {
      var mainTask = new AsyncTask(this.MainTaskRoutine, this.GetMainTaskState);
      mainTask.Items[0] = selectedTablePairs;
      return mainTask;
    }

    private object MainTaskRoutine(AsyncTask task)
    {
      try
      {
        // State is set first so a snapshot taken during validation already shows the session as
        // starting.
        this.doneProgress.CurrentState = TaskState.Starting;
        this.sessionResult.statistics.startTime = DateTime.Now;

        // A null selection falls back to all table pairs of the first database pair whose Compare
        // option is on.
        var pairsToCompare = task.Items[0] as IList<SqlTablePair>;
        if (pairsToCompare == null)
          pairsToCompare = this.GetTablePairListToCompare();

        // With nothing to compare it returns at once; the finally block still stamps the end time,
        // and the session state is not set to Completed.
        if (pairsToCompare.Count == 0)
          return this.sessionResult;

        // Every pair gets a comparison state and a result slot before validation, so failed pairs
        // still appear in the result.
        this.allPairs = new List<ComparePair>(pairsToCompare.Count);
        this.pairsMap = new Dictionary<SqlTablePair, ComparePair>(pairsToCompare.Count);
        for (int i = 0; i < pairsToCompare.Count; i++)
        {
          var tablePair = pairsToCompare[i];
          var pair = new ComparePair(tablePair);

          this.allPairs.Add(pair);
          this.pairsMap.Add(tablePair, pair);
          ((IList<TableCompareResult>)this.sessionResult).Add(pair.Result);
        }

        // Counts the pairs that pass VerifySettings; if none do, no queue is built and no worker
        // starts.
        int j = 0;
        for (int i = 0; i < this.allPairs.Count; i++)
        {
          var pair = this.allPairs[i];

          // On cancellation the current pair and all later ones are reported as Aborted, each
          // through both notifications.
          if (this.IsCancelRequested)
          {
            for (; i < this.allPairs.Count; i++)
            {
              this.OnTableComparisonStarted(this.allPairs[i]);
              this.allPairs[i].Progress.CurrentState = TaskState.Aborted;
              this.OnTableComparisonFinished(this.allPairs[i]);
            }
            return this.sessionResult;
          }

          var tablePair = (SqlTablePair)pair.Pair;
          try
          {
            // A validation error faults only this pair, with SettingsValidation as the error
            // source; its Faulted state keeps it out of the queue below.
            this.VerifySettings(tablePair);
          }
          catch (Exception error)
          {
            this.OnTableComparisonStarted(pair);
            pair.Progress.CurrentState = TaskState.Faulted;
            pair.Result.error = error;
            pair.Result.ErrorSource = ErrorCallStackPoint.SettingsValidation;
            this.OnTableComparisonFinished(pair);
            continue;
          }
          j++;
        }
        // Returns when every pair failed validation; the results already carry each pair's error.
        if (j == 0)
          return this.sessionResult;

        this.queuedPairs = new List<ComparePair>(j);
        // Walks backwards so the queue holds pairs in reverse order; for pairs A, B, C the queue
        // is C, B, A and workers take A first.
        for (int i = this.allPairs.Count - 1; i >= 0; i--)
        {
          var pair = this.allPairs[i];
          // Pairs that failed validation are Faulted by now, so only the pairs that passed are
          // prepared here.
          if (pair.Progress.State == TaskState.Created)
          {
            try
            {

              // Must run before SelectSerializersAndComparers, which reads the column counts and
              // KeyIndexColumns this call sets.
              this.RearrangeColumnPairs(pair);

              SelectSerializersAndComparers(pair, out pair.Source.Serializer, out pair.Target.Serializer, out pair.KeyColumnComparers, out pair.Source.UniqueComparers, out pair.Target.UniqueComparers);

              this.queuedPairs.Add(pair);
            }
            catch (Exception error)
            {
              this.OnTableComparisonStarted(pair);
              pair.Progress.CurrentState = TaskState.Faulted;
              pair.Result.error = error;
              // Errors from ordering columns or finding a comparer fault only this pair, with
              // ColumnMapping as the error source.
              pair.Result.ErrorSource = ErrorCallStackPoint.ColumnMapping;
              this.OnTableComparisonFinished(pair);
            }
          }
        }

        // Fills in each queued pair's queries and row counts and adds the estimated totals to
        // doneProgress before any worker starts.
        this.BuildQueriesAndEstimateWork(this.queuedPairs);

        // A cancel during estimation returns here; the finally block then reports every queued
        // pair as Aborted.
        if (this.IsCancelRequested)
          return this.sessionResult;

        // Clamped to between 1 and twice the processor count.
        int parallelComparisonsCount = this.ChooseParallelComparisonsCount();

        this.compareTasks = new List<AsyncTask>(parallelComparisonsCount);
        // The list's capacity equals the worker count, which DequeuePairToCompare tests to see
        // whether only one worker runs.
        this.comparingPairs = new List<ComparePair>(parallelComparisonsCount);
        for (int i = 0; i < parallelComparisonsCount; i++)
          this.compareTasks.Add(this.CreatePairComparisonTask());

        // The Running state is set only after all worker tasks exist, just before they start.
        this.doneProgress.CurrentState = TaskState.Running;
        for (int i = 0; i < parallelComparisonsCount; i++)
          this.compareTasks[i].Start();

        // Blocks until every worker has drained the queue or stopped on cancellation or error.
        for (int i = 0; i < parallelComparisonsCount; i++)
          this.compareTasks[i].AsyncWaitHandle.WaitOne();

        this.doneProgress.CurrentState = TaskState.Completed;

        this.sessionResult.state = TaskState.Completed;
      }
      catch (Exception error)
      {
        // Records the fault on both the progress and the result, then rethrows so the main task
        // also ends faulted.
        this.doneProgress.CurrentState = TaskState.Faulted;
        this.sessionResult.state = TaskState.Faulted;
        this.sessionResult.error = error;
        throw;
      }
      finally
      {
        // A requested cancel overrides the Completed state set above, so a cancelled run ends
        // Aborted.
        if (this.IsCancelRequested)
        {
          this.doneProgress.CurrentState = TaskState.Aborted;
          this.sessionResult.state = TaskState.Aborted;
        }
        // When the run did not complete, pairs still waiting in the queue are reported as Aborted
        // so each gets a final state.
        if (this.sessionResult.state != TaskState.Completed && this.queuedPairs != null)
        {
          for (int i = this.queuedPairs.Count - 1; i >= 0; i--)
          {
            var pair = this.queuedPairs[i];
            this.OnTableComparisonStarted(pair);
            pair.Progress.CurrentState = TaskState.Aborted;
            this.OnTableComparisonFinished(pair);
          }
        }
        // Statistics are reset after the end time is stamped.
        this.sessionResult.statistics.endTime = DateTime.Now;
        this.sessionResult.ResetStatistics();
      }
      return this.sessionResult;
    }

    /// <summary>
    /// State callback for the main task; it reports the same session snapshot as GetProgress.
    /// </summary>
    private object GetMainTaskState(AsyncTask task)
    {
      return this.GetProgress();
    }

    /// <summary>
    /// Cancellation depends only on the main task's state; a single-pair cancel uses the pair's own
    /// flag instead.
    /// </summary>
    private bool IsCancelRequested
    {
      get { return this.mainTask != null && this.mainTask.State == TaskState.Cancelled; }
    }

    /// <summary>
    /// Throws ArgumentException rather than returning null for a pair that is not in this run.
    /// </summary>
    private ComparePair GetComparePair(SqlTablePair tablePair)
    {
      ComparePair pairProgress;
      if (!this.pairsMap.TryGetValue(tablePair, out pairProgress))
        throw new ArgumentException("The specified table pair is not comparing in the current session.", "tablePair");
      return pairProgress;
    }

    /// <summary>
    /// The session compares exactly one database pair; zero or several throw.
    /// </summary>
    private void VerifyProject(SqlDataProject project)
    {
      if (project.Mapping.Count == 0)
        throw new InvalidOperationException("There is no database pair to compare.");
      if (project.Mapping.Count > 1)
        throw new InvalidOperationException("It is possible to compare only one database pair for now.");
    }

    /// <summary>
    /// Keeps the mapping order and drops table pairs whose Compare option is off.
    /// </summary>
    private List<SqlTablePair> GetTablePairListToCompare()
    {
      var result = new List<SqlTablePair>();
      SqlDatabasePair databasePair = this.project.Mapping[0];
      if (databasePair.TableMapping.Count == 0)
        return result;
      for (int i = 0; i < databasePair.TableMapping.Count; i++)
      {
        SqlTablePair tablePair = databasePair.TableMapping[i];
        if (!this.IsExcluded(tablePair))
          result.Add(tablePair);
      }
      return result;
    }

    private bool IsExcluded(SqlTablePair pair)
    {
      return !pair.Owner.OptionsStorage.Compare.Get(pair);
    }

    /// <summary>
    /// Throws InvalidOperationException for the first broken rule; MainTaskRoutine turns that into
    /// a faulted pair.
    /// </summary>
    private void VerifySettings(SqlTablePair tablePair)
    {
      if (!tablePair.AreTablesReady)
        throw new InvalidOperationException("The source and/or target table has invalid state.");

      // Warnings are refreshed first so the flag tests below reflect the current mapping.
      tablePair.UpdateWarnings();
      if ((tablePair.Warnings & TablePairWarnings.NoColumnsToCompare) != TablePairWarnings.None)
        throw new InvalidOperationException("No column pairs to compare.");
      if ((tablePair.Warnings & TablePairWarnings.NoComparisonKey) != TablePairWarnings.None)
        throw new InvalidOperationException("The comparison key is not defined.");

      // Each column pair marked as key, unless its data types are flagged incompatible, must be
      // able to serve as a comparison key.
      for (int i = 0; i < tablePair.ColumnMapping.Count; i++)
      {
        var columnPair = tablePair.ColumnMapping[i];
        if ((columnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) == ColumnPairWarnings.None &&
          columnPair.Owner.OptionsStorage.IsKey.GetLocalOrDefault(columnPair) && !columnPair.CanBeComparisonKey)
        {
          throw new InvalidOperationException(string.Format("Tha pair of columns {0}/{1} cannot be a comparison key.", columnPair.Source.Name, columnPair.Target.Name));
        }
      }

      // A key index chosen by name is optional; an empty or null name skips all index checks.
      SqlIndexPair keyIndexPair = null;
      string keyIndexName = tablePair.Owner.OptionsStorage.KeyIndex.GetLocalOrDefault(tablePair);
      if (!string.IsNullOrEmpty(keyIndexName))
      {
        // The index mapping yields null for an unknown name, which is reported with that name.
        keyIndexPair = tablePair.IndexMapping[keyIndexName];
        if (keyIndexPair == null)
          throw new InvalidOperationException(string.Format("Chosen pair of indexes ('{0}') doesn't exist.", keyIndexName));
      }

      if (keyIndexPair != null)
      {
        var sourceIndex = keyIndexPair.Source;
        var targetIndex = keyIndexPair.Target;
        var mappedColumns = new HashSet<SqlColumnPair>();

        // Two cursors walk the key columns of both indexes in step, skipping included columns; for
        // source (a, b, incl c) and target (a', incl x, b') the steps pair a with a' and b with
        // b'.
        int sourceIndex1 = 0;
        int targetIndex1 = 0;
        while (sourceIndex1 < sourceIndex.Columns.Count)
        {
          var sourceIndexColumn = (IndexColumn)sourceIndex.Columns[sourceIndex1];
          while (sourceIndexColumn.IsIncluded)
            sourceIndexColumn = (IndexColumn)sourceIndex.Columns[++sourceIndex1];

          var targetIndexColumn = (IndexColumn)targetIndex.Columns[targetIndex1];
          while (targetIndexColumn.IsIncluded)
            targetIndexColumn = (IndexColumn)targetIndex.Columns[++targetIndex1];

          var sourcePair = tablePair.ColumnMapping.GetPair(sourceIndexColumn.Column);
          var targetPair = tablePair.ColumnMapping.GetPair(targetIndexColumn.Column);
          // Both columns of a step must resolve to the same column pair object.
          if (sourcePair != targetPair)
            throw new InvalidOperationException(string.Format("The mapping of key columns doe not correspond to the selected key index pair."));

          mappedColumns.Add(sourcePair);

          sourceIndex1++;
          targetIndex1++;
        }

        // The IsKey option must match index membership exactly: every index-mapped pair is a key
        // and no other pair is.
        for (int i = 0; i < tablePair.ColumnMapping.Count; i++)
        {
          var columnPair = tablePair.ColumnMapping[i];
          bool isKey = columnPair.Owner.OptionsStorage.IsKey.GetLocalOrDefault(columnPair);
          if (isKey != mappedColumns.Contains(columnPair))
            throw new InvalidOperationException("The 'IsKey' option must not be overriden, when an index pair is selected as a comparison key.");
        }
      }
    }

    /// <summary>
    /// Sorts the table's column mapping into comparison order and records group counts on the
    /// comparison state.
    /// </summary>
    private void RearrangeColumnPairs(ComparePair comparePair)
    {
      var tablePair = (SqlTablePair)comparePair.Pair;
      var tablePairOptions = tablePair.Owner.OptionsStorage;

      // Scripting mode orders columns by the target table's column position instead of by role.
      bool scriptingMode = tablePairOptions.ScriptingMode.Get(tablePair);

      // Despite their names, indexColumnsOrder counts key columns, firstColumnsOrder compared
      // columns, compareColumnsOrder non-compared columns and restColumnsOrder incompatible ones.
      int indexColumnsOrder = 0;
      int firstColumnsOrder = 0;
      int compareColumnsOrder = 0;
      int restColumnsOrder = 0;

      // source column -> target column index
      var orderTable = new Dictionary<SqlColumn, int>();

      // In normal mode each source column gets a sort value in a band: key columns 0, 1, ...,
      // compared 100000+n, non-compared 200000+n, incompatible 300000+n; mapping [x compared, id
      // key, bad incompatible] gets 100000, 0, 300000 and sorts to id, x, bad.
      for (int i = 0; i < tablePair.ColumnMapping.Count; i++)
      {
        var columnPair = tablePair.ColumnMapping[i];
        if (scriptingMode)
        {
          // Dictionary.Add requires each source column to appear in only one column pair.
          orderTable.Add(columnPair.Source, tablePair.Target.Columns.IndexOf(columnPair.Target));
          if ((columnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) != ColumnPairWarnings.None)
            restColumnsOrder++;
          else if (tablePairOptions.IsKey.GetLocalOrDefault(columnPair))
            indexColumnsOrder++;
          else if (tablePairOptions.Compare.GetLocalOrDefault(columnPair))
            firstColumnsOrder++;
          else
            compareColumnsOrder++;
        }
        else
        {
          if ((columnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) != ColumnPairWarnings.None)
            orderTable.Add(columnPair.Source, 300000 + restColumnsOrder++);
          else if (tablePairOptions.IsKey.GetLocalOrDefault(columnPair))
            orderTable.Add(columnPair.Source, indexColumnsOrder++);
          else if (tablePairOptions.Compare.GetLocalOrDefault(columnPair))
            orderTable.Add(columnPair.Source, 100000 + firstColumnsOrder++);
          else
            orderTable.Add(columnPair.Source, 200000 + compareColumnsOrder++);
        }
      }

      if (!scriptingMode)
      {
        string keyIndexName = tablePairOptions.KeyIndex.GetLocalOrDefault(tablePair);
        // With a valid key index, key columns take their position in the source index, so they
        // sort in index order; index (b, incl c, a) gives b 0 and a 2.
        if (!string.IsNullOrEmpty(keyIndexName) && keyIndexName != tablePair.InvalidKeyIndex)
        {
          var keyIndexPair = tablePair.IndexMapping[keyIndexName];

          for (int i = 0; i < keyIndexPair.Source.Columns.Count; i++)
          {
            var indexColumn = (IndexColumn)keyIndexPair.Source.Columns[i];
            if (!indexColumn.IsIncluded)
              orderTable[indexColumn.Column] = i;
          }
        }
      }

      // Sorts the live ColumnMapping in place, so later code that reads the mapping by position
      // sees this order.
      tablePair.ColumnMapping.Sort((x, y) =>
      {
        int xSrcIndex = orderTable[x.Source];
        int ySrcIndex = orderTable[y.Source];
        return xSrcIndex.CompareTo(ySrcIndex);
      });

      // Incompatible columns are left out of the total; in normal mode the first ColumnsTotalCount
      // entries of the sorted mapping are exactly the key, compared and non-compared groups.
      comparePair.ColumnsTotalCount = indexColumnsOrder + firstColumnsOrder + compareColumnsOrder;
      comparePair.ColumnsIndexCount = indexColumnsOrder;
      comparePair.ColumnsCompareCount = firstColumnsOrder;
      comparePair.ColumnsOtherCount = compareColumnsOrder;
      comparePair.KeyIndexColumns = new List<IPair>(comparePair.ColumnsTotalCount);
      for (int i = 0; i < comparePair.ColumnsTotalCount; i++)
        comparePair.KeyIndexColumns.Add(tablePair.ColumnMapping[i]);
    }

    /// <summary>
    /// Reads row counts for all queued pairs in one call per side, builds the queries and sets each
    /// pair's estimated work.
    /// </summary>
    private void BuildQueriesAndEstimateWork(IList<ComparePair> pairs)
    {
      // Overwrite and scripting mode are read from the first database pair and decide whether
      // unknown target counts get an estimate.
      var overwrite = this.project.Mapping.OptionsStorage.Overwrite.Get(this.project.Mapping[0]);
      var scriptingMode = this.project.Mapping.OptionsStorage.ScriptingMode.Get(this.project.Mapping[0]);

      // The source read receives the scripting flag; the target read always passes false.
      var sourceRowCounts = ((ISqlDataSourceInternal)this.project.Source).ReadRowCount(
        ExtractEntities(pairs, p => ((SqlTablePair)p.Pair).Source), scriptingMode);

      var targetRowCounts = ((ISqlDataSourceInternal)this.project.Target).ReadRowCount(
        ExtractEntities(pairs, p => ((SqlTablePair)p.Pair).Target), false);

      var sourceKnownZeroRowCounts = new List<ComparePair>();
      var targetKnownZeroRowCounts = new List<ComparePair>();

      for (int i = 0; i < pairs.Count; i++)
      {
        var pair = pairs[i];
        var tablePair = (SqlTablePair)pairs[i].Pair;
        // A missing row count becomes -1 and the pair joins the unknown list; a known count is
        // also stored as the result's row limit.
        if (!sourceRowCounts.TryGetValue(tablePair.Source, out pair.Source.RowCount))
        {
          pair.Source.RowCount = -1;
          sourceKnownZeroRowCounts.Add(pair);
        }
        else
        {
          pair.Result.sourceRowLimit = pair.Source.RowCount;
        }
        if (!targetRowCounts.TryGetValue(tablePair.Target, out pair.Target.RowCount))
        {
          pair.Target.RowCount = -1;
          targetKnownZeroRowCounts.Add(pair);
        }
        else
        {
          pair.Result.targetRowLimit = pair.Target.RowCount;
        }

        // The source side is preferred only when both counts are known and the source has more
        // rows.
        bool sourceTablePairIsPreferable = false;
        if (pair.Source.RowCount >= 0 && pair.Target.RowCount >= 0)
        {
          sourceTablePairIsPreferable = (pair.Source.RowCount > pair.Target.RowCount);
        }
        SelectQueryBuilder.BuildQueries(tablePair, pair.KeyIndexColumns, sourceTablePairIsPreferable, out pair.Source.Query, out pair.Target.Query);
        // The pair's totals after estimation are added to the session totals.
        WorkEstimator.Estimate(pair);

        this.doneProgress.LeftTotal += pair.Progress.LeftTotal;
        this.doneProgress.RightTotal += pair.Progress.RightTotal;
      }

      // Put some customized estimation for tables with unknown row counts:
      if (sourceKnownZeroRowCounts.Count != 0)
      {
        // Pairs with an unknown source count get an equal share of the known total, at least
        // 1000000000; with 4 pairs, a total of 600 and 1 unknown, 600 * 1 / 4 = 150 is raised to
        // the floor.
        long workEstimated = 0;
        if (sourceKnownZeroRowCounts.Count != pairs.Count)
          workEstimated = this.doneProgress.LeftTotal * sourceKnownZeroRowCounts.Count / pairs.Count;
        if (workEstimated < 1000000000L)
          workEstimated = 1000000000L;

        for (int i = 0; i < sourceKnownZeroRowCounts.Count; i++)
        {
          var pair = sourceKnownZeroRowCounts[i];
          // LeftAdded records the extra estimate so a completed pair can add it back to its
          // processed work and reach its total.
          pair.Progress.LeftAdded = workEstimated;
          pair.Progress.LeftTotal += workEstimated;

          this.doneProgress.LeftTotal += workEstimated;
        }
      }

      // Put some customized estimation for tables with unknown row counts:
      if (targetKnownZeroRowCounts.Count != 0 && !overwrite && !scriptingMode)
      {
        // Skipped in overwrite or scripting mode, where the target side supplies no rows to read.
        long workEstimated = 0;
        if (targetKnownZeroRowCounts.Count != pairs.Count)
          workEstimated = this.doneProgress.RightTotal * targetKnownZeroRowCounts.Count / pairs.Count;

        if (workEstimated < 1000000000L)
          workEstimated = 1000000000L;

        for (int i = 0; i < targetKnownZeroRowCounts.Count; i++)
        {
          var pair = targetKnownZeroRowCounts[i];
          pair.Progress.RightAdded = workEstimated;
          pair.Progress.RightTotal += workEstimated;

          this.doneProgress.RightTotal += workEstimated;
        }
      }
    }

    /// <summary>
    /// Projects each pair through the selector into a list of the same length and order.
    /// </summary>
    private static IList<IDbTableEntity> ExtractEntities(IList<ComparePair> pairs, Func<ComparePair, IDbTableEntity> predicate)
    {
      var entities = new List<IDbTableEntity>(pairs.Count);
      if (pairs.Count > 0)
      {
        for (int i = 0; i < pairs.Count; i++)
          entities.Add(predicate(pairs[i]));
      }
      return entities;
    }

    /// <summary>
    /// Example: with 8 processors an option of 40 becomes 16 and an option of 0 becomes 1.
    /// </summary>
    private int ChooseParallelComparisonsCount()
    {
      int result = this.project.Mapping.OptionsStorage.ParallelComparisons.Get(((Devart.Compare.IMapping)this.project.Mapping).ParentPair);
      if (result < 1)
        result = 1;
      else if (result > Environment.ProcessorCount * 2)
        result = Environment.ProcessorCount * 2;
      return result;
    }

    private AsyncTask CreatePairComparisonTask()
    {
      var task = new AsyncTask(this.PairComparisonRoutine);
      return task;
    }

    /// <summary>
    /// One worker: it owns two record producers and two events and reuses them for every pair it
    /// takes, so each pair's readers must end before the next pair starts.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private object PairComparisonRoutine(AsyncTask task)
    {
      var sourceComparer = new RecordProducer();
      var targetComparer = new RecordProducer();
      // Each reader task sets its event once its data reader is open or has failed; WaitAll waits
      // for both.
      var sourceReadyEvent = new AutoResetEvent(false);
      var targetReadyEvent = new AutoResetEvent(false);
      var waitHandles = new WaitHandle[] { sourceReadyEvent, targetReadyEvent };
      AsyncTask sourceReadingTask = null;
      AsyncTask targetReadingTask = null;
      while (!this.IsCancelRequested)
      {
        ComparePair pair;
        try
        {
          // A dequeue error faults the session: pairs in progress are cancelled, queued ones are
          // reported Aborted and this worker ends.
          pair = this.DequeuePairToCompare();
          if (pair == null)
            return null;
        }
        catch (Exception error)
        {
          lock (this.syncObject)
          {
            this.doneProgress.CurrentState = TaskState.Faulted;
            this.sessionResult.error = error;

            for (int i = 0; i < this.comparingPairs.Count; i++)
              this.CancelPairComparison(this.comparingPairs[i]);

            for (int i = this.queuedPairs.Count - 1; i >= 0; i--)
            {
              this.OnTableComparisonStarted(this.queuedPairs[i]);
              this.queuedPairs[i].Progress.CurrentState = TaskState.Aborted;
              this.OnTableComparisonFinished(this.queuedPairs[i]);
            }
          }
          return null;
        }

        // Checking cancellation under the lock means Cancel either sees this pair in
        // comparingPairs or the pair is aborted here.
        lock (this.syncObject)
        {
          if (this.IsCancelRequested)
          {
            this.OnTableComparisonStarted(pair);
            pair.Progress.CurrentState = TaskState.Aborted;
            this.OnTableComparisonFinished(pair);
            return null;
          }
          this.OnTableComparisonStarted(pair);
        }

        try
        {
          var tablePair = (SqlTablePair)pair.Pair;

          int commandTimeout = tablePair.Owner.OptionsStorage.CommandTimeout.Get(tablePair);	
          bool scriptingMode = tablePair.Owner.OptionsStorage.ScriptingMode.Get(tablePair);

          // Scripting mode reads nothing here: it attaches a source command and a transit cache
          // and counts every source row as source-only.
          if (scriptingMode)
          {
            pair.Result.cache = new TransitDataCache(pair.Source);
            // Every source row is scripted as an insert, so the rows count as source-only; the
            // sync plan and the one-side reader size themselves by this counter.
            pair.Result.GetStatistics().sourceRecords = pair.Source.RowCount;
            pair.Result.GetStatistics().sourceOnlyRowCount = pair.Source.RowCount;

            var sourceCommand = ((ISqlDataSourceInternal)this.project.Source).CreateSelectCommand(commandTimeout);
            sourceCommand.Table = pair.Source.Query;
            pair.Source.Command = sourceCommand;

            pair.Result.storedKinds = RecordFlags.Indexed;
            pair.Result.countedKinds = RecordFlags.Indexed;

            // Running lets the completion block below mark the scripted pair Completed.
            pair.Progress.CurrentState = TaskState.Running;
          }
          else
          {
            var sourceCommand = ((ISqlDataSourceInternal)this.project.Source).CreateSelectCommand(commandTimeout);
            var targetCommand = ((ISqlDataSourceInternal)this.project.Target).CreateSelectCommand(commandTimeout);
            sourceCommand.Table = pair.Source.Query;
            targetCommand.Table = pair.Target.Query;
            pair.Source.Command = sourceCommand;
            pair.Target.Command = targetCommand;

            // A continue inside the try still runs the finally block, which reports the pair as
            // Aborted.
            if (pair.IsCancelRequested)
              continue;

            // Both reader tasks feed this worker's own producers and signal its events.
            sourceReadingTask = this.CreateRecordsReadingTask(pair, sourceReadyEvent, pair.Source, sourceComparer, pair.Source.Serializer);
            targetReadingTask = this.CreateRecordsReadingTask(pair, targetReadyEvent, pair.Target, targetComparer, pair.Target.Serializer);

            // let readers 'start'
            pair.Progress.LeftProcessed += 100L;
            pair.Progress.RightProcessed += 100L;
            // Starting covers the time until both readers have opened their data readers.
            pair.Progress.CurrentState = TaskState.Starting;

            sourceReadingTask.Start();
            targetReadingTask.Start();

            // wait for both sides ready
            WaitHandle.WaitAll(waitHandles);

            // A reader error was already stored on the pair by ReadRecordsRoutine. The other reader
            // is stopped and awaited, as its comparer serves the next pair.
            if (pair.IsCancelRequested || pair.Progress.State == TaskState.Faulted)
            {
              // After a reader fault or cancel, both producers are stopped and both reader tasks
              // awaited, so the producers are free for the next pair.
              sourceComparer.Stop();
              targetComparer.Stop();
              sourceReadingTask.AsyncWaitHandle.WaitOne();
              targetReadingTask.AsyncWaitHandle.WaitOne();
              continue;
            }

            string cacheDirectory = tablePair.Owner.OptionsStorage.CacheDirectory.Get(tablePair);
            bool compressCache = tablePair.Owner.OptionsStorage.CompressCache.Get(tablePair);
            bool inMemoryCache = tablePair.Owner.OptionsStorage.InMemoryCache.Get(tablePair);

            // The cache for this pair's result rows is built from its directory, compression and
            // in-memory options.
            pair.Result.cache = new TempDataCache(cacheDirectory, compressCache, inMemoryCache);
            // The sort orders of the key columns are taken from the target query for the merge.
            var keyPairsSortOrder = GetKeyPairsSortOrder(pair.Target.Query, pair.Target.Serializer.columns);

            RecordFlags storeResults;
            RecordFlags accountResults;
            // Chooses which record kinds the result stores and which it only counts, from the
            // pair's display options.
            GetStoreAndAccountResults(tablePair, out storeResults, out accountResults);
            pair.Result.storedKinds = storeResults;
            pair.Result.countedKinds = accountResults;

            // The synchronizer merges the two producers' record streams and writes counts into the
            // pair's statistics and progress.
            pair.Synchronizer = new DataSynchronizer(
              pair.ColumnsIndexCount,
              pair.ColumnsCompareCount,
              pair.ColumnsOtherCount,
              pair.Result.cache,
              sourceComparer,
              targetComparer,
              pair.KeyColumnComparers,
              keyPairsSortOrder,
              pair.Source.UniqueComparers,
              pair.Target.UniqueComparers,
              storeResults,
              accountResults,
              pair.Result.GetStatistics(),
              pair.Progress);

            pair.Progress.CurrentState = TaskState.Running;
            // While the synchronizer is set, AbortPairComparison can reach it to cancel the merge.
            pair.Synchronizer.Merge();

            // After a cancelled merge the producers are stopped so the readers can end; both
            // reader tasks are then awaited.
            if (pair.IsCancelRequested)
            {
              sourceComparer.Stop();
              targetComparer.Stop();
            }

            sourceReadingTask.AsyncWaitHandle.WaitOne();
            targetReadingTask.AsyncWaitHandle.WaitOne();
          }
          // comparison completed
          if (pair.Progress.State == TaskState.Running)
          {
            // Only a pair still Running is completed; its processed work gets 10 plus any added
            // estimate, so a pair with an unknown row count reaches its total.
            pair.Progress.CurrentState = TaskState.Completed;
            pair.Progress.LeftProcessed += 10L + pair.Progress.LeftAdded;
            pair.Progress.RightProcessed += 10L + pair.Progress.RightAdded;
          }
        }
        catch (Exception error)
        {
          // Errors from stopping are swallowed so the original error is the one recorded.
          try { sourceComparer.Stop(); }
          catch { /* do nothing indeed */ }
          try { targetComparer.Stop(); }
          catch { /* do nothing indeed */ }

          // An error a reader already stored, or a cancellation, is not overwritten; IO and access
          // errors point to the transit data cache.
          if (!pair.IsCancelRequested && pair.Progress.State != TaskState.Faulted)
          {
            pair.Progress.CurrentState = TaskState.Faulted;
            pair.Result.error = error;
            if (error is IOException || error is UnauthorizedAccessException)
              pair.Result.ErrorSource = ErrorCallStackPoint.TransitDataCacheAccess;
          }
        }
        finally
        {
          // Clears per-pair references; in scripting mode the source command stays attached.
          pair.Synchronizer = null;
          if (!((SqlTablePair)pair.Pair).Owner.OptionsStorage.ScriptingMode.Get(pair.Pair))
            pair.Source.Command = null;
          pair.Target.Command = null;
          // A cancelled pair ends as Aborted, replacing the Cancelled state set by
          // CancelPairComparison.
          if (pair.IsCancelRequested)
            pair.Progress.CurrentState = TaskState.Aborted;

          // Every pair this worker dequeued is reported finished here, including those left by
          // continue.
          this.OnTableComparisonFinished(pair);
        }
      }

      return null;
    }

    /// <summary>
    /// The five item slots carry the parameters; ReadRecordsRoutine unpacks them in the same order.
    /// </summary>
    private AsyncTask CreateRecordsReadingTask(ComparePair pair, AutoResetEvent readyEvent, PairSide side, RecordProducer recordsReader, RecordSerializer recordSerializer)
    {
      var task = new AsyncTask(this.ReadRecordsRoutine);
      task.Items[0] = readyEvent;
      task.Items[1] = pair;
      task.Items[2] = side;
      task.Items[3] = recordsReader;
      task.Items[4] = recordSerializer;
      return task;
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private object ReadRecordsRoutine(AsyncTask task)
    {
      var readyEvent = (AutoResetEvent)task.Items[0];
      var pair = (ComparePair)task.Items[1];
      var side = (PairSide)task.Items[2];
      var comparer = (RecordProducer)task.Items[3];
      var serializer = (RecordSerializer)task.Items[4];
      // The command is captured before reading so the finally block can dispose it.
      var command = side.Command;

      var tablePair = (SqlTablePair)pair.Pair;
      bool isSource = side == pair.Source;
      IDataReader reader;
      try
      {
        // In overwrite mode the target side reads an empty DataTable instead of running its query,
        // so it supplies no rows.
        if(!isSource && tablePair.Owner.OptionsStorage.Overwrite.Get(pair.Pair))
          reader = new DataTableReader(new DataTable());
        else
          reader = command.GetReader();
        
        // The work of opening the reader is credited once it is open.
        if (isSource)
          pair.Progress.LeftProcessed += side.ExecuteReaderWork;
        else
          pair.Progress.RightProcessed += side.ExecuteReaderWork;

        comparer.Start(reader, serializer);
      }
      catch (Exception error)
      {
        // An open failure faults the pair, unless it was cancelled, and aborts the other side;
        // returning skips Run and disposal.
        if(!pair.IsCancelRequested)
        {
          pair.Progress.CurrentState = TaskState.Faulted;
          pair.Result.error = error;
          if (error is IOException || error is UnauthorizedAccessException)
            pair.Result.ErrorSource = ErrorCallStackPoint.TransitDataCacheAccess;
          else
            pair.Result.ErrorSource = isSource ? ErrorCallStackPoint.SourceDataReader : ErrorCallStackPoint.TargetDataReader;
  
          this.AbortPairComparison(pair);
        }
        return null;
      }
      finally
      {
        // Set on success and failure alike, so the worker's WaitAll always wakes.
        readyEvent.Set();
      }
      try
      {
        comparer.Run();
      }
      catch (Exception error)
      {
        if (!pair.IsCancelRequested)
        {
          pair.Progress.CurrentState = TaskState.Faulted;
          pair.Result.error = error;
          // Only errors tagged through their Data entry as coming from the data reader get a
          // reader-side error source.
          if (error.Data[typeof(object)] == typeof(IDataReader))
            pair.Result.ErrorSource = isSource ? ErrorCallStackPoint.SourceDataReader : ErrorCallStackPoint.TargetDataReader;

          this.AbortPairComparison(pair);
        }
      }
      finally
      {
        // Reader and command are disposed after Run whether it succeeded or failed.
        reader.Dispose();
        command.Dispose();
      }
      return null;
    }

    /// <summary>
    /// Marks the pair cancelled before aborting, so readers and the worker treat the resulting
    /// errors as a cancel rather than a fault.
    /// </summary>
    private void CancelPairComparison(ComparePair pair)
    {
      pair.IsCancelRequested = true;
      pair.Progress.CurrentState = TaskState.Cancelled;

      AbortPairComparison(pair);
    }

    /// <summary>
    /// Stops the merge and cancels whichever commands are attached; it changes no state, so it
    /// serves both cancel and reader-fault paths.
    /// </summary>
    private void AbortPairComparison(ComparePair pair)
    {
      if (pair.Synchronizer != null)
        pair.Synchronizer.Cancel();
      if (pair.Source.Command != null)
        ((LiveDbSelectCommand)pair.Source.Command).Cancel();
      if (pair.Target.Command != null)
        ((LiveDbSelectCommand)pair.Target.Command).Cancel();
    }

    /// <summary>
    /// A first check without the lock returns early when the queue is empty; the count is checked
    /// again under the lock.
    /// </summary>
    private ComparePair DequeuePairToCompare()
    {
      if (this.queuedPairs.Count == 0)
        return null;
      int index;
      ComparePair pair;
      lock (this.syncObject)
      {
        if (this.queuedPairs.Count == 0)
          return null;
        // Both branches take the last queued pair, which is the earliest in selection order.
        if (comparingPairs.Capacity == 1)
          index = this.queuedPairs.Count - 1;
        else
          index = SelectBestPairForParallelComparison(this.queuedPairs, this.comparingPairs);
        pair = this.queuedPairs[index];
        this.queuedPairs.RemoveAt(index);
        return pair;
      }
    }

    private int SelectBestPairForParallelComparison(List<ComparePair> queuedPairs, List<ComparePair> pairsInProgress)
    {
      return queuedPairs.Count - 1;
    }

    /// <summary>
    /// Overwrite stores only Indexed from the show options; ShowIncompatible adds Cached, Buffered
    /// and Sorted are always added, and the counted kinds are a fixed set of five flags.
    /// </summary>
    private static void GetStoreAndAccountResults(SqlTablePair tablePair, out RecordFlags storeResults, out RecordFlags accountResults)
    {
      var settings = tablePair.Owner.OptionsStorage;
      storeResults = default(RecordFlags);
      if (settings.Overwrite.Get(tablePair))
        storeResults = RecordFlags.Indexed;
      else
      {
        if (settings.ShowIdentical.Get(tablePair))
          storeResults |= RecordFlags.Key;
        if (settings.ShowDifferent.Get(tablePair))
          storeResults |= RecordFlags.Nullable;
        if (settings.ShowSourceOnly.Get(tablePair))
          storeResults |= RecordFlags.Indexed;
        if (settings.ShowTargetOnly.Get(tablePair))
          storeResults |= RecordFlags.Compressed;
      }

      if (settings.ShowIncompatible.Get(tablePair))
        storeResults |= RecordFlags.Cached;
      storeResults |= RecordFlags.Buffered | RecordFlags.Sorted;
      accountResults = RecordFlags.Key | RecordFlags.Nullable | RecordFlags.Indexed | RecordFlags.Compressed | RecordFlags.Cached;
    }

    /// <summary>
    /// For each serializer it scans up to GetStride() query columns from index, stepping past
    /// unordered columns and stopping at the first ordered one without stepping past it; the list
    /// ends at the first serializer with no ordered column found.
    /// </summary>
    private IList<SortOrder> GetKeyPairsSortOrder(TableDescriptor query, ValueSerializer[] serializers)
    {
      var result = new List<SortOrder>();
      for (int i = 0, index = 0; i < serializers.Length; i++)
      {
        var sortOrder = SortOrder.NotApplicable;
        for (int k = 0; k < serializers[i].GetStride(); k++)
          if (query.Columns[index].Order != SortOrder.NotApplicable)
          {
            sortOrder = query.Columns[index].Order;
            break;
          }
          else
          {
            ++index;
          }
        if (sortOrder == SortOrder.NotApplicable)
          break;
        result.Add(sortOrder);
      }
      return result;
    }

    /// <summary>
    /// For each column in KeyIndexColumns it picks a serializer per side and a cross-side comparer,
    /// passing the result types by ref so the selectors may change them.
    /// </summary>
    private void SelectSerializersAndComparers(ComparePair comparePair, out RecordSerializer sourceSerializer, out RecordSerializer targetSerializer, out ValueComparer[] comparers, out ValueComparer[] sourceUniqueComparers, out ValueComparer[] targetUniqueComparers)
    {
      var tablePair = (SqlTablePair)comparePair.Pair;
      var tablePairSettings = tablePair.Owner.OptionsStorage;

      int count = comparePair.ColumnsTotalCount;
      int keyColumnsCount = comparePair.ColumnsIndexCount;
      var sourceValueSerializers = new ValueSerializer[count];
      var targetValueSerializers = new ValueSerializer[count];
      comparers = new ValueComparer[count];
      sourceUniqueComparers = new ValueComparer[keyColumnsCount];
      targetUniqueComparers = new ValueComparer[keyColumnsCount];

      for (int i = 0; i < count; i++)
      {
        var columnPair = (SqlColumnPair)comparePair.KeyIndexColumns[i];
        bool isKeyColumns = columnPair.Owner.OptionsStorage.IsKey.GetLocalOrDefault(columnPair);

        sourceValueSerializers[i] = SqlSerializerSelector.SelectSerializer(isKeyColumns, ref columnPair.ResultSourceType);
        targetValueSerializers[i] = SqlSerializerSelector.SelectSerializer(isKeyColumns, ref columnPair.ResultTargetType);

        comparers[i] = SqlComparerSelector.SelectComparer(columnPair, isKeyColumns, !isKeyColumns, ref columnPair.ResultSourceType, ref columnPair.ResultTargetType);
        // A missing comparer throws, and MainTaskRoutine faults the pair with ColumnMapping as the
        // error source.
        if (comparers[i] == null)
          throw new InvalidOperationException(string.Format("No value comparer found for {0} vs. {1}", columnPair.ResultSourceType.Type, columnPair.ResultTargetType.Type));

        // The first ColumnsIndexCount entries are the key columns because RearrangeColumnPairs
        // sorted them first in normal mode; each gets comparers that compare one side with itself.
        if (i < keyColumnsCount)
        {
          sourceUniqueComparers[i] = SqlComparerSelector.SelectComparer(columnPair, true, true, ref columnPair.ResultSourceType, ref columnPair.ResultSourceType);
          targetUniqueComparers[i] = SqlComparerSelector.SelectComparer(columnPair, true, true, ref columnPair.ResultTargetType, ref columnPair.ResultTargetType);
        }
      }
      sourceSerializer = new RecordSerializer(sourceValueSerializers, comparePair.Source, comparePair.Progress, true);
      targetSerializer = new RecordSerializer(targetValueSerializers, comparePair.Target, comparePair.Progress, false);
    }

    /// <summary>
    /// Copies the finished totals into the shared snapshot, then adds the live progress of pairs in
    /// progress, all under the lock so the sum stays consistent.
    /// </summary>
    private ProgressInfo UpdateCurrentProgress()
    {
      lock (this.syncObject)
      {
        this.currentProgress.CurrentState = this.doneProgress.CurrentState;
        this.currentProgress.LeftProcessed = this.doneProgress.LeftProcessed;
        this.currentProgress.RightProcessed = this.doneProgress.RightProcessed;
        this.currentProgress.UpdateCount = this.doneProgress.UpdateCount;
        this.currentProgress.UnchangedCount = this.doneProgress.UnchangedCount;
        this.currentProgress.SpareCountA = this.doneProgress.SpareCountA;
        this.currentProgress.SpareCountB = this.doneProgress.SpareCountB;
        this.currentProgress.LeftTotal = this.doneProgress.LeftTotal;
        this.currentProgress.RightTotal = this.doneProgress.RightTotal;
        this.currentProgress.InsertCount = this.doneProgress.InsertCount;
        this.currentProgress.DeleteCount = this.doneProgress.DeleteCount;
        for (int i = 0; i < this.comparingPairs.Count; i++)
        {
          var runningPairProgress = this.comparingPairs[i].Progress;
          currentProgress.LeftProcessed += runningPairProgress.LeftProcessed;
          currentProgress.RightProcessed += runningPairProgress.RightProcessed;
          currentProgress.UpdateCount += runningPairProgress.UpdateCount;
          currentProgress.UnchangedCount += runningPairProgress.UnchangedCount;
          currentProgress.SpareCountA += runningPairProgress.SpareCountA;
          currentProgress.SpareCountB += runningPairProgress.SpareCountB;
          // Pair insert and delete counts are added to the totals here as UpdateDoneProgress does
          // for finished pairs.
          currentProgress.LeftTotal += runningPairProgress.InsertCount;
          currentProgress.RightTotal += runningPairProgress.DeleteCount;
          currentProgress.InsertCount += runningPairProgress.InsertCount;
          currentProgress.DeleteCount += runningPairProgress.DeleteCount;
        }
      }
      return this.currentProgress;
    }

    /// <summary>
    /// Folds a finished pair into the session: its totals become processed work and its insert and
    /// delete counts adjust the session totals.
    /// </summary>
    private void UpdateDoneProgress(ProgressInfo pairProgress)
    {
      lock (this.syncObject)
      {
        this.doneProgress.UpdateCount += pairProgress.UpdateCount;
        this.doneProgress.UnchangedCount += pairProgress.UnchangedCount;
        this.doneProgress.SpareCountA += pairProgress.SpareCountA;
        this.doneProgress.SpareCountB += pairProgress.SpareCountB;
        // For a pair stopped at 200 of 500, OnTableComparisonFinished leaves LeftTotal 200 and
        // InsertCount -300, so processed gains 200 and the session total drops by 300.
        this.doneProgress.LeftProcessed += pairProgress.LeftTotal;
        this.doneProgress.RightProcessed += pairProgress.RightTotal;
        this.doneProgress.LeftTotal += pairProgress.InsertCount;
        this.doneProgress.RightTotal += pairProgress.DeleteCount;
        this.doneProgress.InsertCount += pairProgress.InsertCount;
        this.doneProgress.DeleteCount += pairProgress.DeleteCount;
      }
    }

    /// <summary>
    /// Resets the pair to Created, which is why callers set Aborted or Faulted after this call.
    /// </summary>
    private void OnTableComparisonStarted(ComparePair pair)
    {
      pair.Progress.CurrentState = TaskState.Created;
      lock (this.syncObject)
      {
        // Adding under the lock makes the pair's live progress visible to snapshots and to Cancel.
        this.comparingPairs.Add(pair);
      }
      pair.Result.GetStatistics().startTime = DateTime.Now;
      var tableCompareProgressed = this.TableCompareStarted;
      if (tableCompareProgressed != null)
      {
        // Handler exceptions are swallowed; some callers hold the lock while the handler runs.
        try
        {
          tableCompareProgressed(this, (SqlTablePair)pair.Pair);
        }
        catch { }
      }
    }

    /// <summary>
    /// Finalises a pair's result and moves its progress from the live list into the session totals.
    /// </summary>
    private void OnTableComparisonFinished(ComparePair pair)
    {
      pair.Result.GetStatistics().endTime = DateTime.Now;
      pair.Result.GetStatistics().duration = pair.Result.GetStatistics().endTime - pair.Result.GetStatistics().startTime;
      pair.Result.state = pair.Progress.State;

      pair.Result.readerFactory = SqlRecordReaderFactory.Instance;

      // For a pair that did not complete, totals shrink to the work actually processed, with the
      // shortfall stored in the insert and delete counts.
      if (pair.Progress.State != TaskState.Completed)
      {
        pair.Progress.InsertCount = pair.Progress.LeftProcessed - pair.Progress.LeftTotal;
        pair.Progress.LeftTotal = pair.Progress.LeftProcessed;
        pair.Progress.DeleteCount = pair.Progress.RightProcessed - pair.Progress.RightTotal;
        pair.Progress.RightTotal = pair.Progress.RightProcessed;
      }
      else
      {
        // Only a completed pair gets its result ranges built.
        pair.Result.CreateRanges();
      }

      PairStatistics statistics = pair.Result.GetStatistics();
      // A completed pair with any different, source-only or target-only rows is Compared,
      // otherwise Identical; Faulted maps to Failed and every other state to Skipped.
      if (pair.Progress.State == TaskState.Completed)
        pair.Result.comparisonStatus = statistics.differentRowCount != 0 || statistics.sourceOnlyRowCount != 0 || statistics.targetOnlyRowCount != 0
          ? ComparisonStatus.Compared : ComparisonStatus.Identical;
      else if (pair.Progress.State == TaskState.Faulted)
        pair.Result.comparisonStatus = ComparisonStatus.Failed;
      else
        pair.Result.comparisonStatus = ComparisonStatus.Skipped;

      // Removal and folding happen under one lock, so a snapshot never counts the pair twice or
      // misses it.
      lock (this.syncObject)
      {
        this.comparingPairs.Remove(pair);
        this.UpdateDoneProgress(pair.Progress);
      }
      var tableCompareProgressed = this.TableCompareFinished;
      if (tableCompareProgressed != null)
      {
        // Handler exceptions are swallowed so a failing listener cannot stop the worker.
        try
        {
          tableCompareProgressed(this, (SqlTablePair)pair.Pair, pair.Result);
        }
        catch { }
      }
    }
  }
}
