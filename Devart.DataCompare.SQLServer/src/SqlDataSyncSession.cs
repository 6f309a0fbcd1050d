using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using Devart.Parallel;

namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Synchronization process.
	/// </summary>
	/// <remarks>
	/// Synchronizes two databases by executing or saving SQL scripts of
	/// data modification.
	/// </remarks>
	public sealed class SqlDataSyncSession
	{
		private SqlDataProject project;
		private DataCompareResult compareResult;

		private AsyncTask prepareTask;
		private IAsyncTask sourcePrepareTask;
		private IAsyncTask targetPrepareTask;
		private AsyncTask syncTask;

		private SqlScriptGenerator scriptGenerator;
		private SqlScriptConsumer scriptConsumer;

		private SqlDataSyncProgress progress;
		private float totalProgressBase;
		private float stateProgressMultiplier;

		private DateTime startTimestamp;
		private List<SqlDataSyncError> errors;

		private SqlDataSyncPlan syncPlan;

		private object packageObject;

		private SqlDataSyncErrorHandler errorHandler;

		/// <summary>
		/// Creates a data synchronization instance.
		/// </summary>
		/// <param name="project">
		/// A project containing prepared data synchronization options.
		/// </param>
		/// <param name="compareResult">
		/// The result of data comparison.
		/// </param>
		public SqlDataSyncSession(SqlDataProject project, DataCompareResult compareResult)
		{
			if (project == null)
				throw new ArgumentNullException("project");
			if (compareResult == null)
				throw new ArgumentNullException("compareResult");

			this.project = project;
			this.compareResult = compareResult;

			this.progress = new SqlDataSyncProgress();
		}

		/// <summary>
		/// Starts the process of database preparation.
		/// </summary>
		/// <remarks>
		/// Creates and starts the async task for database preparation
		/// before synchronization.
		/// </remarks>
		/// <returns>
		/// <see cref="IAsyncTask"/> instance to track the process of database preparation.
		/// </returns>
		/// <seealso cref="Prepare"/>
		/// <seealso cref="SqlDataSyncSession.GetProgress"/>
		/// <seealso cref="SqlDataSyncSession.Cancel"/>
		public IAsyncTask StartPrepare()
		{
			this.progress.Stage = SqlDataSyncStage.Start;
			this.totalProgressBase = 0;

			// Prepare runs on its own task; the completion handler clears the prepare tasks and
			// sets the stage to Complete, so GetProgress and Cancel see no stale prepare state
			// afterwards.
			// Returned from a local: the completion handler may clear the field before Start returns.
			AsyncTask task = this.prepareTask = new AsyncTask(TaskRoutine_Prepare);
			this.prepareTask.AddCompletedHandler(new EventHandler(prepareTask_Completed));
			this.prepareTask.Start();

			return task;
		}

		private void prepareTask_Completed(object sender, EventArgs e)
		{
			this.prepareTask = null;
			this.sourcePrepareTask = null;
			this.targetPrepareTask = null;
			this.progress.Stage = SqlDataSyncStage.Complete;
		}

		/// <summary>
		/// Prepares a database synchronization.
		/// </summary>
		/// <remarks>
		/// This method prepares the source and target databases and builds the synchronization plan.
		/// </remarks>
		/// <seealso cref="StartPrepare"/>
		/// <seealso cref="SqlDataSyncSession.GetProgress"/>
		/// <seealso cref="SqlDataSyncSession.Cancel"/>
		public void Prepare()
		{
			// Blocking wrapper over StartPrepare. A faulted task is rethrown as
			// InvalidOperationException with the task exception as inner; a canceled prepare
			// returns without error.
			IAsyncTask task = this.StartPrepare();
			if (!task.IsCompleted)
				task.AsyncWaitHandle.WaitOne();
			if (task.State == TaskState.Faulted)
				throw new InvalidOperationException("Preparation failed.", task.Error);
		}

		private object TaskRoutine_Prepare(AsyncTask task)
		{
			// Only the first database pair of the mapping is prepared and synchronized.
			SqlDatabasePair dbPair = this.project.Mapping[0];
			try
			{
				// Both prepare tasks are published under the lock so that GetProgress never sees
				// only one of them while it reads their progress.
				lock (this) 
				{
					this.sourcePrepareTask = ((ISqlDataSourceInternal)this.project.Source).StartSyncPrepare(dbPair.Source, true);
					this.targetPrepareTask = ((ISqlDataSourceInternal)this.project.Target).StartSyncPrepare(dbPair.Target, false);
				}
				this.progress.Stage = SqlDataSyncStage.Prepare;

				try
				{
					// A null prepare task counts as already done, so when neither side needs
					// preparation the polling loop is skipped and the plan is built at once.
					if (this.sourcePrepareTask != null || this.targetPrepareTask != null)
					{
						for (; ; )
						{
							// On cancel both prepare tasks are disposed and null is returned
							// without building a plan; the caller sees no fault.
							if (task.State == TaskState.Cancelled)
							{
								if (this.sourcePrepareTask != null)
									this.sourcePrepareTask.Cancel();
								if (this.targetPrepareTask != null)
									this.targetPrepareTask.Cancel();
								return null;
							}

							int tasksCompleted = 0;
							if (this.sourcePrepareTask != null)
							{
								if (this.sourcePrepareTask.IsCompleted)
								{
									// When one side faults, the other side's task is disposed
									// before throwing so it does not keep running after the
									// session has given up.
									if (this.sourcePrepareTask.State == TaskState.Faulted)
									{
										if (this.targetPrepareTask != null)
											this.targetPrepareTask.Cancel();
										throw new Exception("Source preparation failed.", this.sourcePrepareTask.Error);
									}
									tasksCompleted++;
								}
							}
							else
								tasksCompleted++;
							if (this.targetPrepareTask != null)
							{
								if (this.targetPrepareTask.IsCompleted)
								{
									if (this.targetPrepareTask.State == TaskState.Faulted)
									{
										if (this.sourcePrepareTask != null)
											this.sourcePrepareTask.Cancel();
										throw new Exception("Target preparation failed.", this.targetPrepareTask.Error);
									}
									tasksCompleted++;
								}
							}
							else
								tasksCompleted++;

							// Both sides must be complete (or absent) before the plan is built;
							// the loop polls every 50 ms instead of waiting on handles.
							if (tasksCompleted == 2)
								break;

							Thread.Sleep(50);
						}
					}

					this.progress.Stage = SqlDataSyncStage.BuildPlan;
					this.EnsureSyncPlan();
				}
				finally
				{
					// The stage is reset to Complete even when preparation throws, so progress
					// never stays stuck at Prepare or BuildPlan.
					this.progress.Stage = SqlDataSyncStage.Complete;
				}
			}
			finally
			{
				// The fields are cleared under the same lock GetProgress uses, so progress stops
				// averaging prepare tasks once this routine exits.
				lock (this)
					this.sourcePrepareTask = this.targetPrepareTask = null;
			}
			return null;
		}

		/// <summary>
		/// Gets the synchronization plan.
		/// </summary>
		/// <param name="forceRebuildPlan">
		/// Whether to ignore a previously built plan.
		/// </param>
		/// <returns>
		/// SqlDataSyncPlan instance.
		/// </returns>
		/// <seealso cref="Prepare"/>
		public SqlDataSyncPlan GetPlan(bool forceRebuildPlan)
		{
			// Passing true discards the cached plan; otherwise the plan built by Prepare or an
			// earlier call is reused.
			if (forceRebuildPlan)
				this.syncPlan = null;
			this.EnsureSyncPlan();
			return this.syncPlan;
		}

		private void EnsureSyncPlan()
		{
			// The plan is built lazily and cached; it is reused by GetPlan and by synchronization
			// until forced to rebuild.
			if (this.syncPlan == null)
				this.syncPlan = SqlDataSyncPlanBuilder.Build(this.project, this.compareResult);
		}

		/// <summary>
		/// Starts the process of data synchronization.
		/// </summary>
		/// <remarks>
		/// Creates and starts the async task for data synchronization.
		/// This method does not prepare the databases.
		/// </remarks>
		/// <returns>
		/// <see cref="IAsyncTask"/> instance to track the process of data synchronization.
		/// </returns>
		/// <seealso cref="Synchronize"/>
		/// <seealso cref="SqlDataSyncSession.GetProgress"/>
		/// <seealso cref="SqlDataSyncSession.Cancel"/>
		public IAsyncTask StartSynchronize()
		{
			this.progress.Stage = SqlDataSyncStage.Start;
			this.totalProgressBase = 0;

			// Errors and the start time are reset per run; the error list is set to null again on
			// completion, so error callbacks are only valid while the sync task runs.
			this.errors = new List<SqlDataSyncError>();
			this.startTimestamp = DateTime.Now;

			// Returned from a local: the completion handler may clear the field before Start returns.
			AsyncTask task = this.syncTask = new AsyncTask(this.TaskRoutine_Synchronize);
			this.syncTask.AddCompletedHandler(new EventHandler(this.syncTask_Completed));
			this.syncTask.Start();

			return task;
		}

		private void syncTask_Completed(object sender, EventArgs e)
		{
			// On a failed result the target connection is closed if still open, so a broken
			// transaction or session does not linger after the run.
			SqlDataSyncSessionResult syncResult = (SqlDataSyncSessionResult)this.syncTask.Result;
			if (syncResult != null
				&& !syncResult.IsSucceeded
				&& this.project.Target.IsConnected())
			{
				// Closing connection on error
				this.project.Target.Disconnect();
			}

			this.syncTask = null;
			this.scriptConsumer = null;
			this.scriptGenerator = null;
			this.errors = null;
			this.progress.Stage = SqlDataSyncStage.Complete;
		}

		/// <summary>
		/// Runs the process of data synchronization.
		/// </summary>
		/// <remarks>
		/// This method starts the process of data synchronization and waits for its completion.
		/// </remarks>
		/// <returns>
		/// Operation result.
		/// </returns>
		/// <seealso cref="StartSynchronize"/>
		/// <seealso cref="SqlDataSyncSessionResult"/>
		/// <seealso cref="SqlDataSyncSession.GetProgress"/>
		/// <seealso cref="SqlDataSyncSession.Cancel"/>
		public SqlDataSyncSessionResult Synchronize()
		{
			// Blocking wrapper over StartSynchronize. Failures are not thrown; they are reported
			// through the returned result's Errors and IsSucceeded.
			IAsyncTask task = this.StartSynchronize();
			if (!task.IsCompleted)
				task.AsyncWaitHandle.WaitOne();
			return (SqlDataSyncSessionResult)task.Result;
		}

		private object TaskRoutine_Synchronize(AsyncTask task)
		{
			try
			{
				SqlDataSourcePair srcPair = (SqlDataSourcePair)((IMapping)this.project.Mapping).ParentPair;
				SqlDatabasePair dbPair = this.project.Mapping[0];
				SqlDataCompareOptionsStorage options = this.project.Mapping.OptionsStorage;

				// Check outputs

				bool modifyDB = options.SyncDatabase.Get(dbPair);
				bool buildScript = options.SaveSyncScript.Get(dbPair);
				// At least one output is required: executing on the target, saving a script, or
				// both.
				if (!modifyDB && !buildScript)
					throw new InvalidOperationException("The output method for data synchronization is not selected.");

				// Prepare to build sync script

				string outputPath = null;
				Encoding outputEncoding = null;
				bool zipOutput = false;
				string scriptName = null;
				bool append = false;

				if (buildScript)
				{
					string outDir = options.OutputDirectory.Get(dbPair) ?? string.Empty;
					// With a package object the script goes into the package, so an empty output
					// directory is accepted and no directory is created.
					if (string.IsNullOrEmpty(outDir) && this.packageObject == null)
						throw new InvalidOperationException("The output directory is not specified.");

					string outName = options.OutputFileName.Get(dbPair);
					if (string.IsNullOrEmpty(outName))
						throw new InvalidOperationException("The output file name is not specified.");

					string outEnc = options.OutputEncoding.Get(dbPair);
					if (string.IsNullOrEmpty(outEnc))
						throw new InvalidOperationException("The output encoding is not specified.");

					try
					{
						outputEncoding = Encoding.GetEncoding(outEnc);
					}
					catch (Exception e)
					{
						throw new InvalidOperationException(
							string.Format("The specified encoding '{0}' is not supported.", outEnc), e);
					}

					// Environment variables in the directory and file name are expanded before
					// use, so values like %TEMP% work.
					outDir = Environment.ExpandEnvironmentVariables(outDir);
					outName = Environment.ExpandEnvironmentVariables(outName);

					if (this.packageObject == null)
					{
						if (!Directory.Exists(outDir))
							Directory.CreateDirectory(outDir);
					}
					outputPath = Path.Combine(outDir, outName);

					zipOutput = options.ZipOutput.Get(dbPair);
					scriptName = options.ZipName.Get(dbPair);

					append = options.AppendOutput.Get(dbPair);
				}

				if (task.State != TaskState.Cancelled)
				{
					// Prepare

					this.progress.Stage = SqlDataSyncStage.BuildPlan;
					this.EnsureSyncPlan();
					// A small fixed share of total progress is given to plan building. Progress
					// shares sum to about 1: 0.001 + 0.92 + 0.079 when both outputs are used, or
					// 0.001 + 0.999 when only one is.
					this.totalProgressBase += 0.001f;

					// An empty plan produces no script and no database changes; the run still
					// finishes as a success.
					if (this.syncPlan.Steps.Count != 0 && task.State != TaskState.Cancelled)
					{
						this.scriptGenerator = new SqlScriptGenerator();
						this.scriptGenerator.ErrorHandler = new SqlScriptConsumeErrorHandler(this.ScriptGenerator_Error);

						// Perform data sync

						if (modifyDB)
						{
							// TotalProgress is totalProgressBase plus the consumer's own 0..1
							// progress scaled by this multiplier; for example 0.001 + 0.5 * 0.92 =
							// 0.461 halfway through modifying the database when a script is also
							// saved.
							this.stateProgressMultiplier = buildScript ? 0.92f : 0.999f;
							this.progress.Stage = SqlDataSyncStage.ModifyDatabase;

							SqlScriptGeneratorSettings settings = GetScriptGeneratorSettings(this.project, true);

							ISqlScriptTarget target = (ISqlScriptTarget)this.project.Target;
							int commandTimeout = options.CommandTimeout.Get(dbPair);

							try
							{
								SqlScriptExecutor consumer = new SqlScriptExecutor(target, commandTimeout);
								// The consumer is published under the lock because GetProgress
								// reads it from another thread.
								lock (this)
									this.scriptConsumer = consumer;

								// LOB files written for direct execution are kept when a script is
								// also saved, since the saved script can refer to them; otherwise
								// they are deleted afterwards.
								consumer.DeleteLobFiles = !buildScript;
								// With NoTransaction set, the executor continues after failing
								// statements instead of stopping at the first one.
								consumer.ContinueOnError = options.NoTransaction.Get(dbPair);
								try
								{
									this.scriptGenerator.GenerateScript(this.syncPlan.Steps, settings, consumer);
								}
								finally
								{
									consumer.Close();
									consumer.Dispose();
									// The intermediate directory is removed only when LOBs were
									// sent through files, which is the case when LobThreshold is
									// not long.MaxValue. Cleanup errors are swallowed so that they
									// never replace the real outcome.
									if (consumer.DeleteLobFiles
										&& settings.LobThreshold != long.MaxValue)
									{
										try
										{
											if (System.IO.Directory.Exists(settings.IntermediateDirectory))
												System.IO.Directory.Delete(settings.IntermediateDirectory);
										}
										catch
										{
											// Ignore cleanup failures
										}
									}
								}
							}
							finally
							{
								lock (this)
									this.scriptConsumer = null;
							}
							this.totalProgressBase += this.stateProgressMultiplier;
						} // if (modifyDB)

						// Build sync script

						if (task.State != TaskState.Cancelled && buildScript)
						{
							this.stateProgressMultiplier = modifyDB ? 0.079f : 0.999f;
							// When only a script is saved, that phase reports the ModifyDatabase
							// stage.
							this.progress.Stage = modifyDB ? SqlDataSyncStage.SaveScriptCopy : SqlDataSyncStage.ModifyDatabase;

							SqlScriptGeneratorSettings settings = GetScriptGeneratorSettings(this.project, false);
							// After direct execution, the script reuses LOB files already written
							// by the executor instead of creating them again; when only a script
							// is saved, the script refers to the DataDirRef location.
							if (modifyDB)
								settings.DoNotCreateLobFiles = true;
							else
								settings.IntDirReference = options.DataDirRef.Get(dbPair);

							SqlScriptSaver saver = new SqlScriptSaver(outputPath, outputEncoding, append, zipOutput, scriptName, packageObject);

							lock (this)
								this.scriptConsumer = saver;

							try
							{
								if (options.IncludeHeader.Get(dbPair))
									this.WriteScriptHeader(saver, dbPair);
								this.scriptGenerator.GenerateScript(this.syncPlan.Steps, settings, saver);
							}
							finally
							{
								lock (this)
									this.scriptConsumer = null;

								saver.Close();
								saver.Dispose();

								// A script canceled halfway is deleted so that no partial file is
								// left; output going into a package object is left alone.
								if (task.State == TaskState.Cancelled
									&& this.packageObject == null)
								{
									try
									{
										if (System.IO.File.Exists(outputPath))
											System.IO.File.Delete(outputPath);
									}
									catch
									{
										// Ignore cleanup failures
									}
								}
							}

							this.totalProgressBase += this.stateProgressMultiplier;
						} // if (buildScript)
					}
				}
			}
			catch (Exception e)
			{
				SqlDataSyncError error = new SqlDataSyncError();
				error.Error = e;
				error.IsCritical = true;
				// Any exception becomes a critical error, goes to the handler, and triggers Cancel
				// so that the generator and any running tasks stop.
				this.errors.Add(error);
				if (this.errorHandler != null)
				{
					try
					{
						this.errorHandler(this, error);
					}
					catch
					{
						// Do not disturb operation
					}
				} // if (this.errorHandler != null)
				this.Cancel();
			}

			SqlDataSyncSessionResult syncResult = new SqlDataSyncSessionResult();
			syncResult.TotalTime = DateTime.Now - this.startTimestamp;
			syncResult.Errors = this.errors.AsReadOnly();
			syncResult.IsCanceled = task.State == TaskState.Cancelled;
			// Cancel is also used internally to abort on a critical error, so a cancel with a
			// critical error recorded is reported as a failure instead of a user cancel.
			if (syncResult.IsCanceled && errors.Count > 0)
			{
				//Cancel is called on error so ignore it
				for (int i = 0; i < errors.Count; ++i)
					if (errors[i].IsCritical)
					{
						syncResult.IsCanceled = false; break;
					}
			}                        			

			return syncResult;
		}

		/// <summary>
		/// Stops work process.
		/// </summary>
		/// <remarks>
		/// This method interrupts the database preparation and the process of data synchronization.
		/// </remarks>
		/// <seealso cref="StartPrepare"/>
		/// <seealso cref="Prepare"/>
		/// <seealso cref="StartSynchronize"/>
		/// <seealso cref="Synchronize"/>
		/// <seealso cref="SqlDataSyncSession.GetProgress"/>
		public void Cancel()
		{
			this.progress.Stage = SqlDataSyncStage.Cancel;
			IAsyncTask task;
			// Each field is copied to a local first, because completion handlers may set it to
			// null on another thread between the check and the call.
			if ((task = this.syncTask) != null)
			{
				task.Cancel();
			}
			if ((task = this.sourcePrepareTask) != null)
			{
				task.Cancel();
			}
			if ((task = this.targetPrepareTask) != null)
			{
				task.Cancel();
			}
			if ((task = this.prepareTask) != null)
			{
				task.Cancel();
			}
			SqlScriptGenerator generator;
			if ((generator = this.scriptGenerator) != null)
			{
				generator.Cancel();
			}
		}

		/// <summary>
		/// Gets a progress description of data synchronization.
		/// </summary>
		/// <remarks>
		/// The structure <see cref="SqlDataSyncProgress"/> contains information about the progress of 
		/// database preparation and data synchronization,
		/// which allows dynamic reflection of progress in the user application.
		/// </remarks>
		/// <seealso cref="StartPrepare"/>
		/// <seealso cref="Prepare"/>
		/// <seealso cref="StartSynchronize"/>
		/// <seealso cref="Synchronize"/>
		/// <seealso cref="SqlDataSyncSession.Cancel"/>
		public SqlDataSyncProgress GetProgress()
		{
			lock (this)
			{
				// While a consumer is active, progress comes from it and is scaled into the
				// current phase's share of the total.
				if (this.scriptConsumer != null)
				{
					var consumerProgress = this.scriptConsumer.GetProgress();
					this.progress.Plan = consumerProgress.Plan;
					this.progress.Step = consumerProgress.CurStep;
					this.progress.StepWeight = this.progress.Step == null ? 0 : this.progress.Step.Weight;
					this.progress.StepProgress = this.progress.Step == null ? 0 : consumerProgress.CurStepProgress;
					this.progress.TotalProgress = this.totalProgressBase
						+ consumerProgress.TotalProgress * this.stateProgressMultiplier;
				}
				else
				{
					this.progress.Step = null;
					this.progress.StepWeight = 0;
					this.progress.StepProgress = 0;
					// During preparation, total progress is the average of the two sides; for
					// example 0.4 and 0.8 give 0.6. If only one side has a task, the base value is
					// used instead.
					if (this.sourcePrepareTask != null && this.targetPrepareTask != null)
					{
						ProgressTracker srcTask = (ProgressTracker)this.sourcePrepareTask.AsyncState;
						ProgressTracker dstTask = (ProgressTracker)this.targetPrepareTask.AsyncState;
						if (srcTask != null && dstTask != null)
						{
							this.progress.TotalProgress = (srcTask.GetProgress() + dstTask.GetProgress()) * 0.5f;
						}
					}
					else
						this.progress.TotalProgress = this.totalProgressBase;
				}

				// A copy is returned so callers never observe fields changing while the worker
				// updates them.
				return new SqlDataSyncProgress
				{
					Stage = this.progress.Stage,
					Plan = this.progress.Plan,
					Step = this.progress.Step,
					StepProgress = this.progress.StepProgress,
					StepWeight = this.progress.StepWeight,
					TotalProgress = this.progress.TotalProgress
				};
			}
		}

		/// <summary>
		/// Occurs on synchronization error.
		/// </summary>
		/// <seealso cref="StartSynchronize"/>
		/// <seealso cref="Synchronize"/>
		/// <seealso cref="SqlDataSyncError"/>
		public event SqlDataSyncErrorHandler Error
		{
			add
			{
				// Lock-free add: the handler is combined and swapped in with CompareExchange,
				// retrying if another thread changed the field in the meantime.
				SqlDataSyncErrorHandler current_value;
				SqlDataSyncErrorHandler src_value = this.errorHandler;
				do
				{
					current_value = src_value;
					SqlDataSyncErrorHandler new_value = (SqlDataSyncErrorHandler)System.Delegate.Combine(current_value, value);
					src_value = System.Threading.Interlocked.CompareExchange<SqlDataSyncErrorHandler>(ref this.errorHandler, new_value, current_value);
				}
				while ((object)src_value != (object)current_value);
			}
			remove
			{
				SqlDataSyncErrorHandler current_value;
				SqlDataSyncErrorHandler src_value = this.errorHandler;
				do
				{
					current_value = src_value;
					SqlDataSyncErrorHandler new_value = (SqlDataSyncErrorHandler)System.Delegate.Remove(current_value, value);
					src_value = System.Threading.Interlocked.CompareExchange<SqlDataSyncErrorHandler>(ref this.errorHandler, new_value, current_value);
				}
				while ((object)src_value != (object)current_value);
			}
		}

		internal static Devart.DataCompare.SQLServer.SqlScriptGeneratorSettings GetScriptGeneratorSettings(SqlDataProject project, bool directSynchronization)
		{
			SqlDataSourcePair srcPair = (SqlDataSourcePair)((IMapping)project.Mapping).ParentPair;
			SqlDatabasePair dbPair = project.Mapping[0];
			SqlDataCompareOptionsStorage options = project.Mapping.OptionsStorage;

			ISqlDbSource target = project.Target;
			var settings = new SqlScriptGeneratorSettings();
			settings.ServerInfo = dbPair.Target.GetServerInfo();
			// Packet sizes in the options are in kilobytes; for example 64 becomes 65536 bytes.
			settings.PacketSize = options.PacketSize.Get(dbPair) * 1024;
			settings.MaxPacketSize = options.MaxPacketSize.Get(dbPair) * 1024;
			settings.BatchDelete = options.BatchDelete.Get(dbPair);
			// Batch inserts are used only if the target server version supports row constructors.
			settings.BatchInsert = options.BatchInsert.Get(dbPair) && SqlServerVersions.IsSql2008OrLater(settings.ServerInfo.Version);
			settings.DeleteInsteadTruncate = options.NoTruncate.Get(dbPair);
			settings.OmitColumnList = options.OmitColumns.Get(dbPair);
			settings.QuoteNames = options.QuoteNames.Get(dbPair);
			settings.NoChunkUpdates = options.NoChunkUpdates.Get(dbPair);
			settings.FullKeywords = options.FullKeywords.Get(dbPair);
			// long.MaxValue as the threshold means no value is moved to a file.
			if (options.LobsViaFiles.Get(dbPair))
			{
				// The widening to long happens before multiplying so that large kilobyte
				// thresholds do not overflow int.
				settings.LobThreshold = (long)options.LobSizeThreshold.Get(dbPair) * 1024;
				settings.IntermediateDirectory = options.DataDirectory.Get(dbPair);
				settings.IntDirReference = settings.IntermediateDirectory;
			}
			else
			{
				settings.LobThreshold = long.MaxValue;
				settings.IntermediateDirectory = string.Empty;
				settings.IntDirReference = string.Empty;
			}
			// Direct execution drops whitespace by default and a saved script keeps it. An option
			// set explicitly on the database pair or the source pair overrides either default.
			if (directSynchronization)
			{
				settings.NoWhitespace = true;
				settings.StringWrap = false;
			}
			else
			{
				settings.NoWhitespace = false;
				settings.StringWrap = false;
			}
			if (options.NoWhitespace.IsDefined(dbPair) || options.NoWhitespace.IsDefined(srcPair))
				settings.NoWhitespace = options.NoWhitespace.Get(dbPair);
			if (options.StringWrap.IsDefined(dbPair) || options.StringWrap.IsDefined(srcPair))
				settings.StringWrap = options.StringWrap.Get(dbPair);

			return settings;
		}

		internal void SetPackageObject(object packObj)
		{
			this.packageObject = packObj;
		}

		private void WriteScriptHeader(SqlScriptConsumer consumer, SqlDatabasePair dbPair)
		{
			consumer.Out("/*\r\n");
			consumer.Out(" *  Script created at ")
				.Out(SqlDateTimeFormatter.DateToString(DateTime.Now))
				.Out(" ")
				.Out(SqlDateTimeFormatter.TimeToString(DateTime.Now.TimeOfDay, TimeRoundingDegree.Second))
				.Out("\r\n");
			consumer.Out(" *  This will modify ")
				.Out(SqlIdentifier.Quote(((DbEntity)dbPair.Target).Name))
				.Out(" to synchronize it with ")
				.Out(SqlIdentifier.Quote(((DbEntity)dbPair.Source).Name))
				.Out("\r\n");
			// Only major.minor.build of this assembly's version is written into the header.
			Version ver = this.GetType().Assembly.GetName().Version;
			consumer.Out(" *  Data synchronization engine for SQL Server v");
			consumer.Out(string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build));
			consumer.Out(" by Devart\r\n");
			consumer.Out(" */\r\n\r\n");
		}

		private void ScriptGenerator_Error(SqlScriptConsumer consumer, Exception error, SqlDataSyncStep step, bool canContinue)
		{
			SqlDataSyncError curError = new SqlDataSyncError();
			curError.Error = error;
			curError.Step = step;
			// An error that cannot be continued past is critical and cancels the whole run; a
			// recoverable one is recorded and generation goes on.
			curError.IsCritical = !canContinue;
			this.errors.Add(curError);
			if (this.errorHandler != null)
			{
				try
				{
					this.errorHandler(this, curError);
				}
				catch
				{
					// Do not disturb operation
				}
			} // if (this.errorHandler != null)
			if (!canContinue)
				this.Cancel();
		}
	}
}
