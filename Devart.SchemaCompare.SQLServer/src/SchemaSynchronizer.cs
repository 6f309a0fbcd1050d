/*
 * Runs schema synchronization as background tasks and reports its progress. StartPrepare and
 * StartSynchronize each wrap their work in an AsyncTask, and both reach GetDatabase, which
 * computes the comparison pairs once and caches them. A synchronize run checks the output options,
 * then feeds the pairs through a ScriptGenerator into a SqlBatchWriter on the target, a
 * FileScriptWriter, or both in that order, and collects issues into a ComparisonReport.
 * GetProgress, which other threads may poll, shares the active writer, progress and stepWeight,
 * and the completion handlers reset per-run fields so Cancel and GetProgress then see an idle
 * state.
 */
using Devart.Compare;
using Devart.DbSources.SQLServer;
using Devart.Parallel;
using Devart.Foundation.SQLServer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;

public sealed class SchemaSynchronizer
{
	private DatabaseComparison comparison;

	private AsyncTask prepareTask;

	private AsyncTask syncTask;

	private ScriptGenerator generator;

	/// <summary>
	/// The writer currently receiving script. It is set and cleared under lock(this) so that
	/// GetProgress never reads it mid-swap.
	/// </summary>
	private ScriptWriter writer;

	private SyncStatistics statistics;

	/// <summary>
	/// The fraction finished by completed phases; GetProgress adds the running phase's share,
	/// scaled by stepWeight.
	/// </summary>
	private float progress;

	private float stepWeight;

	private DateTime startTime;

	/// <summary>
	/// Created for each run by StartSynchronize and set to null when the run completes.
	/// </summary>
	private List<ReportIssue> issues;

	/// <summary>
	/// The cached comparison result; null means it still has to be computed.
	/// </summary>
	private PairCollection pairs;

	/// <summary>
	/// When set, an empty output directory is accepted and no directory is created.
	/// </summary>
	private object outputTarget;

	private PairCallback messageHandler;

	public SchemaSynchronizer(DatabaseComparison project)
	{
		if (project == null)
		{
			throw new ArgumentNullException("project");
		}
		this.comparison = project;
		this.statistics = new SyncStatistics();
	}

	public IAsyncTask StartPrepare()
	{
		// Policy also serves as a phase marker that GetProgress copies out: None before the task
		// runs, Create while comparing, Drop or Skip while writing, and Merge when idle.
		this.statistics.Policy = SyncOperation.None;
		this.progress = 0f;
		// Returned from a local: the completion handler may clear the field before Start returns.
		AsyncTask task = this.prepareTask = new AsyncTask(this.fOpenDatabase);
		this.prepareTask.AddCompletedHandler(new EventHandler(this.OnPrepareCompleted));
		this.prepareTask.Start();
		return task;
	}

	private void OnPrepareCompleted(object sender, EventArgs e)
	{
		// Cleared so that a later Cancel no longer reaches a finished task.
		this.prepareTask = null;
		this.statistics.Policy = SyncOperation.Merge;
	}

	/// <summary>
	/// Blocks until preparation ends and throws when the task faulted.
	/// </summary>
	public void Prepare()
	{
		IAsyncTask asyncTask = this.StartPrepare();
		if (!asyncTask.IsCompleted)
		{
			asyncTask.AsyncWaitHandle.WaitOne();
		}
		// Errors inside the task surface only here; callers of StartPrepare must check State
		// themselves.
		if (asyncTask.State == TaskState.Faulted)
		{
			throw new InvalidOperationException("Preparation failed.", asyncTask.Error);
		}
	}

	private object fOpenDatabase(AsyncTask task)
	{
		try
		{
			this.statistics.Policy = SyncOperation.Create;
			this.GetDatabase(task);
		}
		finally
		{
			// Runs even when the comparison throws, so Policy never stays at Create.
			this.statistics.Policy = SyncOperation.Merge;
		}
		return null;
	}

	public PairCollection GetSchema(bool refresh)
	{
		if (refresh)
		{
			// Dropping the cache forces GetDatabase to compare again.
			this.pairs = null;
		}
		this.GetDatabase(null);
		return this.pairs;
	}

	private void GetDatabase(AsyncTask task)
	{
		if (this.pairs == null)
		{
			this.pairs = SchemaComparer.Compare(this.comparison);
		}
	}

	public IAsyncTask StartSynchronize()
	{
		this.statistics.Policy = SyncOperation.None;
		this.progress = 0f;
		this.issues = new List<ReportIssue>();
		this.startTime = DateTime.Now;
		// Returned from a local: the completion handler may clear the field before Start returns.
		AsyncTask task = this.syncTask = new AsyncTask(this.fCompare);
		this.syncTask.AddCompletedHandler(new EventHandler(this.OnSynchronizeCompleted));
		this.syncTask.Start();
		return task;
	}

	/// <summary>
	/// When a run that did not succeed leaves the target connection open, it is disconnected.
	/// Per-run state is then cleared.
	/// </summary>
	private void OnSynchronizeCompleted(object sender, EventArgs e)
	{
		ComparisonReport report = (ComparisonReport)this.syncTask.Result;
		if (report != null && !report.IsSuccessful && ((SqlServerDbSource)this.comparison.GetTarget()).CurrentState == System.Data.ConnectionState.Open)
		{
			this.comparison.GetTarget().Disconnect();
		}
		this.syncTask = null;
		this.writer = null;
		this.generator = null;
		this.issues = null;
		this.statistics.Policy = SyncOperation.Merge;
	}

	public ComparisonReport Synchronize()
	{
		IAsyncTask asyncTask = this.StartSynchronize();
		if (!asyncTask.IsCompleted)
		{
			asyncTask.AsyncWaitHandle.WaitOne();
		}
		return (ComparisonReport)asyncTask.Result;
	}

	private object fCompare(AsyncTask task)
	{
		try
		{
			// Options are always read for the first database pair only.
			DatabasePair pair = this.comparison.GetMapping()[0];
			SyncOptions options = this.comparison.GetMapping().OptionsStorage;
			bool syncDatabase = options.syncDatabase.Get(pair);
			bool saveScript = options.saveSyncScript.Get(pair);
			// Validation errors thrown here land in the catch below and become issues in the
			// returned report rather than escaping the task.
			if (!syncDatabase && !saveScript)
			{
				throw new InvalidOperationException("The output method for data synchronization is not selected.");
			}
			string directory = null;
			string fileName = null;
			Encoding encoding = null;
			bool zipOutput = false;
			bool appendOutput = false;
			if (saveScript)
			{
				// A null option counts as empty, and an empty directory passes only when
				// outputTarget is set.
				directory = options.outputDirectory.Get(pair) ?? string.Empty;
				if (string.IsNullOrEmpty(directory) && this.outputTarget == null)
				{
					throw new InvalidOperationException("The output directory is not specified.");
				}
				fileName = options.outputFileName.Get(pair);
				if (string.IsNullOrEmpty(fileName))
				{
					throw new InvalidOperationException("The output file name is not specified.");
				}
				string encodingName = options.outputEncoding.Get(pair);
				if (string.IsNullOrEmpty(encodingName))
				{
					throw new InvalidOperationException("The output encoding is not specified.");
				}
				try
				{
					encoding = Encoding.GetEncoding(encodingName);
				}
				catch (Exception ex)
				{
					// An unknown encoding name makes GetEncoding throw, and the wrapping exception
					// keeps the original as InnerException.
					throw new InvalidOperationException(string.Format("The specified encoding '{0}' is not supported.", encodingName), ex);
				}
				// Environment variables such as %TEMP% in the directory and file name are expanded
				// only after the emptiness checks.
				directory = Environment.ExpandEnvironmentVariables(directory);
				fileName = Environment.ExpandEnvironmentVariables(fileName);
				if (this.outputTarget == null && !Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				zipOutput = options.zipOutput.Get(pair);
				appendOutput = options.appendOutput.Get(pair);
			}
			if (task.State != TaskState.Cancelled)
			{
				this.statistics.Policy = SyncOperation.Create;
				this.GetDatabase(task);
				// Comparison counts for 0.001 of the total; the writer phases add the remaining
				// 0.999.
				this.progress += 0.001f;
				if (this.pairs.Items.Count == 0)
				{
					throw new InvalidOperationException("Nothing to synchronize.");
				}
				if (task.State != TaskState.Cancelled)
				{
					this.generator = new ScriptGenerator();
					this.generator.errorHandler = new ErrorHandler(this.OnScriptError);
					if (syncDatabase)
					{
						// The weights sum to one: with both outputs 0.001 + 0.92 + 0.079 = 1.0,
						// and with only the database 0.001 + 0.999 = 1.0.
						this.stepWeight = (saveScript ? 0.92f : 0.999f);
						this.statistics.Policy = SyncOperation.Drop;
						MappingFlags flags = SchemaSynchronizer.CreateOptions(this.comparison, true);
						SqlServerDbSource connection = (SqlServerDbSource)this.comparison.GetTarget();
						int timeout = options.commandTimeout.Get(pair);
						try
						{
							SqlBatchWriter batchWriter = new SqlBatchWriter(connection, timeout);
							object obj = this;
							lock (obj)
							{
								this.writer = batchWriter;
							}
							batchWriter.DeleteFiles = !saveScript;
							batchWriter.ContinueOnError = options.noTransaction.Get(pair);
							try
							{
								this.generator.Generate(this.pairs.Items, flags, batchWriter);
							}
							finally
							{
								// Runs even when Generate throws, so the writer is always
								// disposed.
								batchWriter.BeginBatch();
								batchWriter.Dispose();
							}
						}
						finally
						{
							// Cleared in its own finally so that GetProgress stops polling a
							// disposed writer, even if disposal throws.
							object obj = this;
							lock (obj)
							{
								this.writer = null;
							}
						}
						this.progress += this.stepWeight;
					}
					if (task.State != TaskState.Cancelled)
					{
						if (saveScript)
						{
							this.stepWeight = (syncDatabase ? 0.079f : 0.999f);
							// Skip marks the script pass that follows a database sync; a
							// script-only run reports Drop, like the database pass.
							this.statistics.Policy = syncDatabase ? SyncOperation.Skip : SyncOperation.Drop;
							MappingFlags flags = SchemaSynchronizer.CreateOptions(this.comparison, false);
							FileScriptWriter fileWriter = new FileScriptWriter(directory, fileName, true, encoding, appendOutput, zipOutput, this.outputTarget);
							object obj = this;
							lock (obj)
							{
								this.writer = fileWriter;
							}
							try
							{
								this.generator.Generate(this.pairs.Items, flags, fileWriter);
							}
							finally
							{
								// Here the writer is detached before the final BeginBatch and
								// Dispose, so GetProgress reports no writer position during that
								// last step.
								object obj2 = this;
								lock (obj2)
								{
									this.writer = null;
								}
								fileWriter.BeginBatch();
								fileWriter.Dispose();
							}
							this.progress += this.stepWeight;
						}
					}
				}
			}
		}
		catch (Exception exception)
		{
			// Any exception from validation, comparison or a writer ends the run. It is logged
			// with IsWarning true, handlers are notified with their own exceptions swallowed, and
			// the run is cancelled.
			ReportIssue issue = new ReportIssue();
			issue.Exception = exception;
			issue.IsWarning = true;
			this.issues.Add(issue);
			if (this.messageHandler != null)
			{
				try
				{
					this.messageHandler(this, issue);
				}
				catch
				{
				}
			}
			this.Cancel();
		}
		ComparisonReport report = new ComparisonReport();
		report.Duration = DateTime.Now - this.startTime;
		report.Errors = new ReadOnlyCollection<ReportIssue>(this.issues);
		// A cancelled state keeps IsCanceled only when no issue has IsWarning set, so a run
		// stopped by the Cancel in an error path is reported as not cancelled.
		report.IsCanceled = task.State == TaskState.Cancelled;
		if (report.IsCanceled && this.issues.Count > 0)
		{
			for (int i = 0; i < this.issues.Count; i++)
			{
				if (this.issues[i].IsWarning)
				{
					report.IsCanceled = false;
					break;
				}
			}
		}
		return report;
	}

	public void Cancel()
	{
		// Each field is copied to a local before its null check because the completion handlers
		// may clear it concurrently.
		this.statistics.Policy = SyncOperation.Skip;
		IAsyncTask task = this.syncTask;
		if (task != null)
		{
			task.Cancel();
		}
		task = this.prepareTask;
		if (task != null)
		{
			task.Cancel();
		}
		ScriptGenerator scriptGenerator = this.generator;
		if (scriptGenerator != null)
		{
			scriptGenerator.Cancel();
		}
	}

	/// <summary>
	/// Returns a fresh copy built under the lock, so callers never see later updates. For example,
	/// progress 0.001, stepWeight 0.92 and a writer halfway through (0.5) give 0.001 + 0.5 * 0.92 =
	/// 0.461.
	/// </summary>
	public SyncStatistics GetProgress()
	{
		object obj = this;
		lock (obj)
		{
			if (this.writer != null)
			{
				ScriptPosition position = this.writer.CurrentBatch();
				this.statistics.Items = position.Actions;
				this.statistics.LastItem = position.CurrentAction;
				// TotalBytes is the current action's Weight and ProcessedBytes is the offset
				// within it; both are zero when no action is active.
				this.statistics.TotalBytes = (this.statistics.LastItem == null) ? 0L : this.statistics.LastItem.Weight;
				this.statistics.ProcessedBytes = (this.statistics.LastItem == null) ? 0L : position.Offset;
				this.statistics.Progress = this.progress + position.Progress * this.stepWeight;
			}
			else
			{
				this.statistics.LastItem = null;
				this.statistics.TotalBytes = 0L;
				this.statistics.ProcessedBytes = 0L;
				this.statistics.Progress = this.progress;
			}
			SyncStatistics snapshot = new SyncStatistics();
			snapshot.Policy = this.statistics.Policy;
			snapshot.Items = this.statistics.Items;
			snapshot.LastItem = this.statistics.LastItem;
			snapshot.ProcessedBytes = this.statistics.ProcessedBytes;
			snapshot.TotalBytes = this.statistics.TotalBytes;
			snapshot.Progress = this.statistics.Progress;
			return snapshot;
		}
	}

	/// <summary>
	/// Adds without a lock: the compare-exchange is retried until no other thread has replaced the
	/// delegate between the read and the swap.
	/// </summary>
	public void AddMessageHandler(PairCallback handler)
	{
		PairCallback current = this.messageHandler;
		PairCallback previous;
		do
		{
			previous = current;
			PairCallback value = (PairCallback)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange<PairCallback>(ref this.messageHandler, value, previous);
		}
		while (current != previous);
	}

	public void RemoveMessageHandler(PairCallback handler)
	{
		PairCallback current = this.messageHandler;
		PairCallback previous;
		do
		{
			previous = current;
			PairCallback value = (PairCallback)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange<PairCallback>(ref this.messageHandler, value, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Builds the flags for one writer pass. The server version comes from the target, IsTarget
	/// from quoteNames and IsNew from fullKeywords. IsSource is true for the database pass and
	/// false for the script file, unless noWhitespace is explicitly defined on the pair, its
	/// composite parent or that composite's source pair, in which case that option's value wins.
	/// </summary>
	internal static MappingFlags CreateOptions(DatabaseComparison comparison, bool forDatabase)
	{
		DatabasePair pair = comparison.GetMapping()[0];
		CompositePair composite = pair.Owner().GetParent();
		SchemaPair schemaPair = composite.GetSourcePair();
		SyncOptions options = comparison.GetMapping().OptionsStorage;
		ISqlDbSource target = comparison.GetTarget();
		MappingFlags result = default(MappingFlags);
		result.ServerVersion = ((ServerEntity)((SqlServerDbSource)target).GetServerInfoField()).GetServerInfo();
		result.IsTarget = options.quoteNames.Get(pair);
		result.IsNew = options.fullKeywords.Get(pair);
		if (forDatabase)
		{
			result.IsSource = true;
		}
		else
		{
			result.IsSource = false;
		}
		if (options.noWhitespace.IsDefined(pair) || options.noWhitespace.IsDefined(composite) || options.noWhitespace.IsDefined(schemaPair))
		{
			result.IsSource = options.noWhitespace.Get(pair);
		}
		return result;
	}

	internal void SetOutputTarget(object target)
	{
		this.outputTarget = target;
	}

	/// <summary>
	/// Writes a comment block with the current date and time, the quoted target and source names,
	/// and the assembly version as major.minor.build, for example 3.2.15.
	/// </summary>
	private void WriteHeader(ScriptWriter output, DatabasePair pair)
	{
		output.Append("/*\r\n");
		output.Append(" *  Script created at ");
		output.Append(DateTime.Now.ToShortDateString()).Append(" ");
		output.Append(DateTime.Now.ToShortTimeString()).Append("\r\n");
		output.Append(" *  This will modify ").Append(SqlIdentifier.Quote(pair.Target.Name));
		output.Append(" to synchronize it with ").Append(SqlIdentifier.Quote(pair.Source.Name)).Append("\r\n");
		Version version = base.GetType().Assembly.GetName().Version;
		output.Append(" *  Schema synchronization engine for SQL Server v");
		output.Append(string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build));
		output.Append(" by Devart\r\n");
		output.Append(" */\r\n\r\n");
	}

	/// <summary>
	/// Script errors become issues. IsWarning marks the ones that stop the run, and only those
	/// trigger Cancel.
	/// </summary>
	private void OnScriptError(ScriptWriter output, Exception exception, ScriptAction action, bool canContinue)
	{
		ReportIssue issue = new ReportIssue();
		issue.Exception = exception;
		issue.Item = action;
		issue.IsWarning = !canContinue;
		this.issues.Add(issue);
		if (this.messageHandler != null)
		{
			try
			{
				this.messageHandler(this, issue);
			}
			catch
			{
			}
		}
		if (!canContinue)
		{
			this.Cancel();
		}
	}
}
