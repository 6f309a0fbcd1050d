/*
 * Restores a SQL database from three scripts (server, schema, data), run either here or by a
 * remote service reached over TCP. Callers fill the settings and flags, then call Run or RunAsync,
 * which check them through ValidateSettings and start a background task: RestoreFromCloud when
 * DacpacSettings carries a message, RestoreFromBackup otherwise. The local path reads the scripts
 * from a ZIP archive, a folder, a web address or a blob container, and feeds each one to a
 * ScriptRunner. Progress and cancellation reach that runner through _scriptRunner under the
 * progress lock. OnRestoreFinished clears _restoreThread so a new run can start.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Text;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Represents a restore process in which a SQL Azure backup is restored to a SQL Azure server.
/// </summary>
public sealed class DatabaseRestorer
{
    /// <summary>
    /// Non-null from RunAsync until OnRestoreFinished. CheckRestoreNotInProgress refuses a new run
    /// while it is set, and Cancel and WaitForCompletion read it under the lock on this.
    /// </summary>
    private AsyncTask _restoreThread;
    /// <summary>
    /// Shared with readers on other threads. Its lock also guards _scriptRunner, and Progress
    /// copies the tracker rather than handing it out.
    /// </summary>
    private StageProgressTracker _restoreProgress;
    /// <summary>
    /// Null from the start of RunAsync until the worker assigns it at the end of RestoreFromBackup
    /// or RestoreFromCloud.
    /// </summary>
    private JobStatus _restoreResult;
    /// <summary>
    /// The executor of the current script stage, or null between stages. It is created, disposed
    /// and cleared only under the lock on _restoreProgress.
    /// </summary>
    private ScriptRunner _scriptRunner;
    /// <summary>
    /// Null until ReplaceDatabaseName first queries the server edition; then true when the edition
    /// string contains Azure.
    /// </summary>
    private bool? _isAzure;
    /// <summary>
    /// Written by SaveError from the executor's callbacks and read by the restore thread after each
    /// stage finishes, so it is volatile.
    /// </summary>
    private volatile Exception _scriptExecutionError;
    /// <summary>
    /// The temporary database name while a transaction-safe restore owns that database.
    /// RestoreFromBackup's finally drops the database while this is non-null.
    /// </summary>
    private string _currentDatabaseName;
    /// <summary>
    /// The database the schema and data stages connect to: the temporary name in transaction-safe
    /// mode, otherwise the target name from Category.
    /// </summary>
    private string _restoreName;
    private StringHolder _sqlAzureServerSettings;
    private StringHolder _sqlAzureBackupSettings;
    private ConnectionOptions _backupSettings;
    private LoginCredentials _azureStorageSettings;
    private ErrorDetails _dacpacSettings;
    private bool _importSchema;
    private bool _importData;
    private bool _transactionSafe;

    /// <summary>
    /// Defaults: restore both schema and data, not transaction-safe, and expect a ZIP archive until
    /// ValidateSettings picks the format from the backup file extension.
    /// </summary>
    public DatabaseRestorer()
        : base()
    {
        this.AzureServerSettings = new StringHolder();
        this.AzureBackupSettings = new StringHolder();
        this.AzureStorageSettings = new LoginCredentials();
        this.BackupSettings = new ConnectionOptions();
        this.BackupSettings.SetUseEncryption(true);
        this.ImportData = true;
        this.ImportSchema = true;
        this.DacpacSettings = new ErrorDetails();

        _restoreProgress = new StageProgressTracker();
    }

    /// <summary>
    /// Contains settings to connect to a SQL Azure server.
    /// </summary>
    public StringHolder AzureServerSettings
    {
        get { return _sqlAzureServerSettings; }
        private set { _sqlAzureServerSettings = value; }
    }

    /// <summary>
    /// Contains settings to access a backup file.
    /// </summary>
    public StringHolder AzureBackupSettings
    {
        get { return _sqlAzureBackupSettings; }
        private set { _sqlAzureBackupSettings = value; }
    }

    /// <summary>
    /// Backup location. GetUser holds the path or address as given, and ValidateSettings derives
    /// GetHost, GetDatabase and GetUseEncryption from it.
    /// </summary>
    public ConnectionOptions BackupSettings
    {
        get { return _backupSettings; }
        private set { _backupSettings = value; }
    }

    /// <summary>
    /// Blob storage account, used when HasCredentials is true. GetDomain, when set, is parsed as a
    /// storage connection string; otherwise GetUserName and GetPassword serve as the account name
    /// and key.
    /// </summary>
    public LoginCredentials AzureStorageSettings
    {
        get { return _azureStorageSettings; }
        private set { _azureStorageSettings = value; }
    }

    /// <summary>
    /// When GetMessage is non-empty the restore runs remotely: GetMessage and GetCode are the host
    /// and port RestoreFromCloud connects to, and ValidateSettings skips its server and file
    /// checks.
    /// </summary>
    public ErrorDetails DacpacSettings
    {
        get { return _dacpacSettings; }
        private set { _dacpacSettings = value; }
    }

    /// <summary>
    /// Gets a snapshot of the restore progress.
    /// </summary>
    public StageProgressTracker Progress
    {
        get
        {
            lock (this._restoreProgress)
            {
                // The executor reports a percentage, so 45 becomes a stage progress of 0.45.
                // Reading _scriptRunner under this lock keeps it from being disposed during the
                // read.
                if (_scriptRunner != null)
                    _restoreProgress.stageProgress = _scriptRunner.Progress * 0.01f;
                // A copy is returned so the caller's view does not change while the worker keeps
                // updating the tracker.
                StageProgressTracker snapshot = new StageProgressTracker();
                snapshot.SetStage(_restoreProgress.GetStage());
                snapshot.completedStageWeight = _restoreProgress.completedStageWeight;
                snapshot.stageWork = _restoreProgress.stageWork;
                snapshot.stageWeight = _restoreProgress.stageWeight;
                snapshot.stageProgress = _restoreProgress.stageProgress;
                snapshot.stageMultiplier = _restoreProgress.stageMultiplier;
                return snapshot;
            }
        }
    }

    /// <summary>
    /// Gets the results of the restore operation.
    /// </summary>
    public JobStatus RestoreResult
    {
        get
        {
            // A null result means either the task has never run or it is still running.
            // _restoreThread tells the two apart because OnRestoreFinished sets it back to null.
            if (_restoreResult == null)
                throw new InvalidOperationException(_restoreThread == null ? "The restore process has not yet been started." : "The result will be available as soon as restore process is complete.");
            return _restoreResult;
        }
    }

    /// <summary>
    /// Specifies whether to restore the database schema.
    /// </summary>
    public bool ImportSchema { get { return _importSchema; } set { _importSchema = value; } }

    /// <summary>
    /// Specifies whether to restore the table data.
    /// </summary>
    public bool ImportData { get { return _importData; } set { _importData = value; } }
    /// <summary>
    /// Determines whether the restore process will be performed in a transaction, which will guarantee that the database will
    /// remain the same if any error occurs.
    /// </summary>
    /// <remarks>
    /// When restoring a very large database with data, the outcome may be achieved much faster with this option turned <b>Off</b>.
    /// But if any error occurs in this case, the restored database will remain in an undetermined state.
    /// </remarks>
    public bool TransactionSafe { get { return _transactionSafe; } set { _transactionSafe = value; } }

    #region Public Methods

    /// <summary>
    /// Checks the restore settings and completes the backup location details.
    /// </summary>
    public void ValidateSettings()
    {
        // Settings are changed in place: GetUser is split into a folder or container (GetHost) and
        // a file name (GetDatabase), then the extension chooses between archive mode and
        // plain-script mode.
        ConnectionOptions settings = this.BackupSettings;
        if (!string.IsNullOrEmpty(settings.GetUser()))
        {
            if (IsUri(settings.GetUser()))
            {
                Uri backupUri = new Uri(settings.GetUser());
                settings.SetHost(string.Empty);
                settings.SetDatabase(backupUri.Segments[backupUri.Segments.Length - 1]);
            }
            else
            {
                if (settings.GetUser().StartsWith(Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
                    settings.SetHost(Path.GetDirectoryName(settings.GetUser().Substring(Uri.UriSchemeFile.Length).TrimStart(':', '/')));
                else
                    settings.SetHost(Path.GetDirectoryName(settings.GetUser()));
                // The name comes from the whole string, prefix included. GetFileName keeps only
                // what follows the last separator, so both examples give Sales.zip.
                settings.SetDatabase(Path.GetFileName(settings.GetUser()));
            }
        }

        if (string.IsNullOrEmpty(settings.GetDatabase()))
            throw new InvalidOperationException("The backup name is not defined.");

        // A .zip name switches on archive mode and drops the four-character extension: Sales.zip
        // becomes Sales.
        if (settings.GetDatabase().EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            settings.SetUseEncryption(true);
            settings.SetDatabase(settings.GetDatabase().Substring(0, settings.GetDatabase().Length - 4));
        }
        else if (settings.GetDatabase().EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
        {
            // A .sql name means separate plain scripts. Any of the three stage suffixes is removed
            // as well, so Sales_schema.sql becomes Sales_schema and then Sales, the base name
            // GetStreamFromBackup appends suffixes to.
            settings.SetUseEncryption(false);
            settings.SetDatabase(settings.GetDatabase().Substring(0, settings.GetDatabase().Length - 4));
            if (settings.GetDatabase().EndsWith("_server", StringComparison.OrdinalIgnoreCase))
                settings.SetDatabase(settings.GetDatabase().Substring(0, settings.GetDatabase().Length - 7));
            else if (settings.GetDatabase().EndsWith("_schema", StringComparison.OrdinalIgnoreCase))
                settings.SetDatabase(settings.GetDatabase().Substring(0, settings.GetDatabase().Length - 7));
            else if (settings.GetDatabase().EndsWith("_data", StringComparison.OrdinalIgnoreCase))
                settings.SetDatabase(settings.GetDatabase().Substring(0, settings.GetDatabase().Length - 5));
        }

        // At least one of the two is required, which also keeps the weight total in
        // RestoreFromBackup above zero.
        if (!this.ImportSchema && !this.ImportData)
            throw new InvalidOperationException("Please select what you want to restore: schema, data, or both.");

        // Remote mode stops here; the server and file checks below apply only to a local restore.
        if (!string.IsNullOrEmpty(this.DacpacSettings.GetMessage()))
            return;

        // Either a full connection string (Remark) or a data source (Label) must be given, because
        // GetConnectionString builds from one or the other.
        if (string.IsNullOrEmpty(this.AzureServerSettings.Remark) && string.IsNullOrEmpty(this.AzureServerSettings.Label))
            throw new InvalidOperationException("The SQL Azure server is not defined.");
        // Without the server script nothing supplies the database name, so Category must supply
        // it.
        if (string.IsNullOrEmpty(this.AzureServerSettings.Category) && !this.ImportSchema)
            throw new InvalidOperationException("The database name must be defined when restoring table data only.");
        // Transaction-safe mode restores into a temporary database, which only the server script
        // creates.
        if (this.TransactionSafe && !this.ImportSchema)
            throw new InvalidOperationException("The transaction-safe mode cannot be used when restoring table data only.");

        // Only local files are probed up front. Each needed script is opened and disposed at once,
        // so a missing file fails before the restore starts. With an archive the calls read
        // entries in sequence, so this order must match the entry order in the archive.
        if (!IsUri(settings.GetUser()) && !this.AzureStorageSettings.HasCredentials())
        {
            List<object> streams = new List<object>();
            OpenInputStreams(streams);
            try
            {
                Stream stream;
                if (this.ImportSchema)
                {
                    try
                    {
                        stream = GetStreamFromBackup(streams, ProgressStep.ServerScript);
                        stream.Dispose();
                    }
                    catch (Exception error)
                    {
                        throw new InvalidOperationException("The server-level script is not available: " + error.Message, error);
                    }
                    try
                    {
                        stream = GetStreamFromBackup(streams, ProgressStep.SchemaScript);
                        stream.Dispose();
                    }
                    catch (Exception error)
                    {
                        throw new InvalidOperationException("The script to create database objects is not available: " + error.Message, error);
                    }
                }
                if (this.ImportData)
                {
                    try
                    {
                        stream = GetStreamFromBackup(streams, ProgressStep.DataScript);
                        stream.Dispose();
                    }
                    catch (Exception error)
                    {
                        throw new InvalidOperationException("The script to restore table data is not available: " + error.Message, error);
                    }
                }
            }
            finally
            {
                CloseInputStreams(streams);
            }
        }
    }

    /// <summary>
    /// Synchronously performs a SQL Azure restore operation with the settings specified in the class properties.
    /// </summary>
    public JobStatus Run()
    {
        // The checks are repeated inside RunAsync under the lock; doing them here first throws
        // before any task exists.
        CheckRestoreNotInProgress();
        ValidateSettings();
        Devart.Parallel.IAsyncTask asyncTask = RunAsync();
        if (!asyncTask.IsCompleted)
            asyncTask.AsyncWaitHandle.WaitOne();
        return _restoreResult;
    }

    /// <summary>
    /// Starts an asynchronous operation to restore a SQL Azure database.
    /// </summary>
    public Devart.Parallel.IAsyncTask RunAsync()
    {
        // Locking on this makes the check and the start atomic against a concurrent RunAsync,
        // Cancel or OnRestoreFinished.
        lock (this)
        {
            CheckRestoreNotInProgress();
            ValidateSettings();
            // Clearing the old result makes RestoreResult throw its still-running message until
            // the worker stores a new one.
            _restoreResult = null;
            // The same non-empty GetMessage test that ends ValidateSettings early selects the
            // remote worker.
            if (string.IsNullOrEmpty(this.DacpacSettings.GetMessage()))
                _restoreThread = new AsyncTask(RestoreFromBackup);
            else
                _restoreThread = new AsyncTask(RestoreFromCloud);
            // Cancellation stops only the active script executor. The staged loop then notices
            // the cancel request between stages.
            _restoreThread.SetCompletionCallback(CancelScriptRunner);
            // OnRestoreFinished clears _restoreThread, which is what allows the next Run or
            // RunAsync.
            _restoreThread.AddCompletedHandler(OnRestoreFinished);
            _restoreThread.Start();
            return _restoreThread;
        }
    }

    /// <summary>
    /// Stops the restore operation.
    /// </summary>
    public void Cancel()
    {
        // Does nothing when no task is active. RestoreFromBackup's catch calls it on its own task
        // after recording an error.
        lock (this)
        {
            if (_restoreThread != null)
                _restoreThread.Cancel();
        }
    }

    /// <summary>
    /// Waits for the database restore operation in the specified time to be performed, and blocks the calling thread until
    /// the operation is completed or the timeout interval elapses.
    /// </summary>
    /// <param name="timeout">The maximum time, in milliseconds, to wait for the operation to complete.</param>
    /// <returns>true if the operation is completed; otherwise, false.</returns>
    /// <seealso cref="RunAsync"/>
    public bool WaitForCompletion(int timeout)
    {
        // The task is copied under the lock and waited on outside it, so the wait does not hold
        // the lock that OnRestoreFinished and Cancel take.
        Devart.Parallel.IAsyncTask task;
        lock (this)
        {
            task = _restoreThread;
        }
        // Null means the restore never started or already finished and was cleared by
        // OnRestoreFinished; both count as complete.
        if (task == null || task.IsCompleted)
            return true;
        return task.AsyncWaitHandle.WaitOne(timeout);
    }
    #endregion

    #region Non-Public Methods

    /// <summary>
    /// Registered by RunAsync as the task's completion callback. The progress lock keeps it from
    /// racing the worker's creation and disposal of the executor.
    /// </summary>
    private void CancelScriptRunner(AsyncTask sender)
    {
        lock (this._restoreProgress)
        {
            if (_scriptRunner != null)
                _scriptRunner.Cancel();
        }
    }

    /// <summary>
    /// Resets the stage so a later Progress read shows no stage, and clears the task so the next
    /// run is allowed.
    /// </summary>
    private void OnRestoreFinished(object sender, EventArgs e)
    {
        lock (this)
        {
            _restoreThread = null;
            _restoreProgress.SetStage(ProgressStep.None);
        }
    }

    /// <summary>
    /// This check takes no lock; RunAsync repeats it under the lock on this.
    /// </summary>
    private void CheckRestoreNotInProgress()
    {
        if (_restoreThread != null)
            throw new InvalidOperationException("The restore operation is in progress already.");
    }

    /// <summary>
    /// Sets the database the stages write to. RestoreFromBackup calls it once with null at the
    /// start of a local restore. ReplaceDatabaseName calls it again with the first name the server
    /// script declares when Category was empty.
    /// </summary>
    private void PrepareBuildOperationSettings(string databaseName = null)
    {
        if (!string.IsNullOrEmpty(databaseName))
            this.AzureServerSettings.Category = databaseName;
        if (this.TransactionSafe && !string.IsNullOrEmpty(this.AzureServerSettings.Category))
        {
            // Example: Category Sales and a draw of 4217 give Sales_TMP004217. Next returns 0 to
            // 999998, padded to six digits.
            _currentDatabaseName = this.AzureServerSettings.Category + "_TMP" + new Random(Environment.TickCount).Next(0, 999999).ToString().PadLeft(6, '0');
            _restoreName = _currentDatabaseName;
        }
        else
        {
            _currentDatabaseName = null;
            // Without transaction safety the target itself is restored into. The name may stay
            // null or empty until ReplaceDatabaseName fills Category.
            _restoreName = this.AzureServerSettings.Category;
        }
    }

    /// <summary>
    /// Builds a connection string from the server settings with the given initial catalog, falling
    /// back to Category when database is null.
    /// </summary>
    private string GetConnectionString(StringHolder serverSettings, string database)
    {
        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
        // A full connection string in Remark wins, and Label, Title and Summary are then ignored.
        if (!string.IsNullOrEmpty(serverSettings.Remark))
        {
            builder.ConnectionString = serverSettings.Remark;
        }
        else
        {
            // Otherwise Reference, when set, supplies base options, such as the Encrypt=True; that
            // ReadBackupSettings writes. The fields below then set the server and login on top of
            // it.
            if (!string.IsNullOrEmpty(serverSettings.Reference))
                builder.ConnectionString = serverSettings.Reference;
            builder.DataSource = serverSettings.Label;
            // An empty Title means integrated security; a null Summary becomes an empty password.
            if (string.IsNullOrEmpty(serverSettings.Title))
                builder.IntegratedSecurity = true;
            else
            {
                builder.UserID = serverSettings.Title;
                builder.Password = serverSettings.Summary ?? string.Empty;
            }
        }
        builder.InitialCatalog = database ?? serverSettings.Category;
        builder.ApplicationName = "dbForge SQL Azure Restore";
        return builder.ToString();
    }
    #endregion
    #region Documents Preparing
    /// <summary>
    /// Runs the local restore on the task thread: the server script against master, the schema and
    /// data scripts against _restoreName, then, in transaction-safe mode, the temporary database
    /// takes the target's place. Every outcome, errors included, ends in a JobStatus stored in
    /// _restoreResult.
    /// </summary>
    private object RestoreFromBackup(AsyncTask sender)
    {
        DateTime startTime;
        JobStatus restoreResult = new JobStatus();
        restoreResult.SetStartedAt(DateTime.Now);
        List<object> blobAccessor = new List<object>();
        // Stage weights are fixed relative costs: server 2, schema 10, data 1000, finalization 10.
        // Each is divided by the total of the stages that run.
        float serverProgress = 0, schemaProgress = 0, dataProgress = 0, identityProgress = 0, maxProgress;
        try
        {
            PrepareBuildOperationSettings(null);
            serverProgress = 0;
            schemaProgress = 0;
            dataProgress = 0;
            identityProgress = 0;
            if (this.ImportSchema)
            {
                serverProgress = 2;
                schemaProgress = 10;
            }
            if (this.ImportData)
                dataProgress = 1000;
            if (this.TransactionSafe)
                identityProgress = 10;
            // Example: schema and data without transaction safety give a total of 1012, so server
            // 0.002, schema 0.0099 and data 0.988. Schema only gives 12, so 1/6 and 5/6.
            // ValidateSettings keeps the total above zero.
            maxProgress = serverProgress + schemaProgress + dataProgress + identityProgress;
            serverProgress /= maxProgress;
            schemaProgress /= maxProgress;
            dataProgress /= maxProgress;
            identityProgress /= maxProgress;
            // Opened once for all stages. With an archive the same stream is read forward from one
            // stage to the next, so the stages must run in archive order.
            OpenInputStreams(blobAccessor);
            if (this.ImportSchema)
            {
                _restoreProgress.AdvanceStage(ProgressStep.ServerScript, serverProgress);

                startTime = DateTime.Now;
                // The server script runs against master, since its batches create, alter or drop
                // databases, as ReplaceDatabaseName expects.
                using (SqlConnection connection = new SqlConnection(GetConnectionString(this.AzureServerSettings, "master")))
                {
                    connection.Open();
                    try
                    {
                        lock (this._restoreProgress)
                        {
                            // The executor is created under the progress lock because Progress and
                            // CancelScriptRunner read _scriptRunner under that same lock from other
                            // threads.
                            this._scriptRunner = new ScriptRunner(connection, false, GetStreamFromBackup(blobAccessor, ProgressStep.ServerScript), true, (Encoding)null);
                            this._scriptRunner.CommandTimeout = 36000;
                            // Only the server script gets ReplaceDatabaseName, which points each
                            // batch at _restoreName and may take that name from the script itself.
                            this._scriptRunner.BatchPreparing += ReplaceDatabaseName;
                            this._scriptRunner.ErrorOccurred += SaveError;
                        }
                        // Runs the batches and waits with no time limit. Errors reported through
                        // ErrorOccurred land in _scriptExecutionError via SaveError.
                        _scriptRunner.StartWorkers();
                        _scriptRunner.WaitForFinish(-1);
                    }
                    finally
                    {
                        lock (this._restoreProgress)
                        {
                            // Disposal errors are swallowed so they cannot hide the outcome of the
                            // stage.
                            try { if (this._scriptRunner != null) this._scriptRunner.Dispose(); }
                            catch { }
                            this._scriptRunner = null;
                        }
                    }
                }

                // Rethrows the error SaveError last stored once the executor is gone; the outer
                // catch turns it into the result's error.
                if (_scriptExecutionError != null)
                    throw _scriptExecutionError;

                restoreResult.SetWaitTime(DateTime.Now - startTime);
                restoreResult.SetIsCancelled(true);

                // By now _restoreName must be known, either from Category or from a name
                // ReplaceDatabaseName found in the server script.
                if (string.IsNullOrEmpty(_restoreName))
                    throw new InvalidOperationException("The target database name was not find out.");

                // Returning null here still runs the finally below, which removes a temporary
                // database and records the cancelled outcome.
                if (sender.State == Devart.Parallel.TaskState.Cancelled)
                    return null;
                _restoreProgress.AdvanceStage(ProgressStep.SchemaScript, schemaProgress);
                startTime = DateTime.Now;
                // The schema and data stages connect straight to the restored database, whether
                // temporary or final.
                using (SqlConnection connection = new SqlConnection(GetConnectionString(this.AzureServerSettings, _restoreName)))
                {
                    connection.Open();
                    try
                    {
                        lock (this._restoreProgress)
                        {
                            this._scriptRunner = new ScriptRunner(connection, false, GetStreamFromBackup(blobAccessor, ProgressStep.SchemaScript), true, (Encoding)null);
                            this._scriptRunner.CommandTimeout = 36000;
                            this._scriptRunner.ErrorOccurred += SaveError;
                        }
                        _scriptRunner.StartWorkers();
                        _scriptRunner.WaitForFinish(-1);
                    }
                    finally
                    {
                        lock (this._restoreProgress)
                        {
                            try { if (this._scriptRunner != null) this._scriptRunner.Dispose(); }
                            catch { }
                            this._scriptRunner = null;
                        }
                    }
                }

                if (_scriptExecutionError != null)
                    throw _scriptExecutionError;
                restoreResult.SetActiveTime(DateTime.Now - startTime);
                restoreResult.SetIsStarted(true);
            }
            if (sender.State == Devart.Parallel.TaskState.Cancelled)
                return null;
            if (this.ImportData)
            {
                _restoreProgress.AdvanceStage(ProgressStep.DataScript, dataProgress);
                startTime = DateTime.Now;
                using (SqlConnection connection = new SqlConnection(GetConnectionString(this.AzureServerSettings, _restoreName)))
                {
                    connection.Open();
                    try
                    {
                        lock (this._restoreProgress)
                        {
                            this._scriptRunner = new ScriptRunner(connection, false, GetStreamFromBackup(blobAccessor, ProgressStep.DataScript), true, (Encoding)null);
                            this._scriptRunner.CommandTimeout = 36000;
                            this._scriptRunner.ErrorOccurred += SaveError;
                        }
                        _scriptRunner.StartWorkers();
                        _scriptRunner.WaitForFinish(-1);
                    }
                    finally
                    {
                        lock (this._restoreProgress)
                        {
                            try { if (this._scriptRunner != null) this._scriptRunner.Dispose(); }
                            catch { }
                            this._scriptRunner = null;
                        }
                    }
                }

                if (_scriptExecutionError != null)
                    throw _scriptExecutionError;
                restoreResult.SetTotalTime(DateTime.Now - startTime);
                restoreResult.SetIsPaused(true);
            }
            if (sender.State == Devart.Parallel.TaskState.Cancelled)
                return null;

            // Only a transaction-safe run that got this far still has a temporary name, and the
            // finalization gives it the real name.
            if (!string.IsNullOrEmpty(_currentDatabaseName))
            {
                _restoreProgress.AdvanceStage(ProgressStep.Finalization, identityProgress);
                startTime = DateTime.Now;
                // SqlConnection.ClearAllPools()  -  it was because sometimes we could not execute "ALTER DATABASE x MODIFY NAME = ..." while there were pool connections.
                SqlConnection.ClearAllPools();
                using (SqlConnection connection = new SqlConnection(GetConnectionString(this.AzureServerSettings, "master")))
                {
                    connection.Open();
                    // The existing target is dropped before the temporary database takes its name.
                    // From then on the restored copy is the only one, so it is no longer removed
                    // at the end: if the rename fails, it stays under its temporary name.
                    DropDatabaseIfExists(connection, this.AzureServerSettings.Category);
                    string restoredName = _currentDatabaseName;
                    _currentDatabaseName = null;
                    // Finalization progress is set by hand at the halfway and end points, since no
                    // executor runs in this stage.
                    _restoreProgress.stageProgress = 0.5f;
                    RenameDatabase(connection, restoredName, this.AzureServerSettings.Category);
                    _restoreProgress.stageProgress = 1;
                }
                restoreResult.SetPauseTime(DateTime.Now - startTime);
                restoreResult.SetIsDisposed(true);
            }
        }
        catch (Exception exception)
        {
            // Any failure, including a rethrown script error, becomes the result's error rather
            // than escaping the task.
            restoreResult.SetError(exception);
            Cancel();
        }
        finally
        {
            // After a failure or cancel before the target is dropped, this removes the partly
            // restored copy.
            if (!string.IsNullOrEmpty(_currentDatabaseName))
            {
                SqlConnection.ClearAllPools();
                RemoveTempDatabase(_currentDatabaseName);
            }

            if (blobAccessor != null)
            {
                try { CloseInputStreams(blobAccessor); }
                catch { }
            }

            // An error takes precedence over cancellation when the outcome is recorded below.
            _restoreProgress.SetStage(ProgressStep.None);
            if (restoreResult.GetError() != null)
                restoreResult.SetIsSucceeded(false);
            else if (sender.State == Devart.Parallel.TaskState.Cancelled)
                restoreResult.SetIsFaulted(true);
            else
                restoreResult.SetIsSucceeded(true);

            restoreResult.SetFinishedAt(DateTime.Now);
            // Stored in the field as well as returned, since Run and RestoreResult read the field.
            _restoreResult = restoreResult;
        }

        return _restoreResult;
    }

    /// <summary>
    /// Executor callback. It leaves ignored false and keeps only the latest error, which
    /// RestoreFromBackup rethrows after the stage.
    /// </summary>
    private void SaveError(string statement, Exception error, ref bool ignored)
    {
        ignored = false;
        // A null or empty statement is treated as a failure of the executor itself rather than of
        // one batch.
        if (string.IsNullOrEmpty(statement))
            _scriptExecutionError = new InvalidOperationException("A critical error occurred in the script executor: " + error.Message, error);
        else
        {
            const int maxScriptLength = 1024;

            // Long batches are cut to 1024 characters in the message: 1021 are kept, plus three
            // dots.
            if (statement.Length > maxScriptLength)
                statement = statement.Substring(0, maxScriptLength - 3) + "...";

            _scriptExecutionError = new InvalidOperationException("Failed execute batch: " + error.Message + "\r\nScript: " + statement, error);
        }
    }

    /// <summary>
    /// BatchPreparing handler for the server script. It points every CREATE, ALTER or DROP DATABASE
    /// in the batch at _restoreName, then adapts the batch when the server is an Azure edition.
    /// </summary>
    private void ReplaceDatabaseName(ref string script)
    {
        int startStatement = 0, lengthStatement;
        bool databaseChanged = false;
        string oldDatabaseName = null;
        bool regionProcessed = false;

        // Each match returns the start and length of the name, and the cursor moves past the name
        // so the next search starts after it.
        while ((startStatement = GetDatabaseNameRange(script, startStatement, out lengthStatement)) > 0)
        {
            regionProcessed = true;
            // The name may sit inside a string literal with doubled single quotes, so those are
            // collapsed before unquoting.
            string databaseNameInStatement = SqlIdentifier.Unquote(script.Substring(startStatement, lengthStatement).Replace("''", "'"));
            // If no target database was given, the first name found in the server script becomes
            // the target. PrepareBuildOperationSettings then sets _restoreName, and the later
            // schema and data stages connect to it. In transaction-safe mode that is a temporary
            // name, so this statement is rewritten to it as well.
            if (string.IsNullOrEmpty(this.AzureServerSettings.Category))
                PrepareBuildOperationSettings(databaseNameInStatement);
            // Example: with target Sales_TMP004217 and a batch naming [Sales], the name is
            // replaced by the quoted target with its single quotes doubled. The cursor is shifted
            // by the length difference, so it still points just past the inserted name.
            if (_restoreName != databaseNameInStatement)
            {
                string newDatabaseNameInStatement = SqlIdentifier.Quote(_restoreName).Replace("'", "''");
                script = script.
                    Remove(startStatement, lengthStatement).
                    Insert(startStatement, newDatabaseNameInStatement);
                startStatement += newDatabaseNameInStatement.Length - lengthStatement;
                databaseChanged = true;

                oldDatabaseName = databaseNameInStatement;
            }
            startStatement += lengthStatement;
        }

        // Quoted literal mentions such as 'Sales' elsewhere in the batch are rewritten as well.
        // Only the last name replaced in the loop is used.
        if (databaseChanged)
            script = script.Replace("'" + oldDatabaseName.Replace("'", "''") + "'", "'" + _restoreName.Replace("'", "''") + "'");

        if (regionProcessed)
        {
            // The edition is queried once per restorer and cached in _isAzure. A batch with DROP
            // DATABASE queries it again, so the rewrite below reaches every such batch.
            if (!_isAzure.HasValue || script.IndexOf("DROP DATABASE", StringComparison.OrdinalIgnoreCase) >= 0)
                using (SqlConnection connection = new SqlConnection(GetConnectionString(this.AzureServerSettings, "master")))
                {
                    connection.Open();
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT SERVERPROPERTY('Edition')";
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            reader.Read();
                            _isAzure = reader.GetString(0).IndexOf("Azure", StringComparison.OrdinalIgnoreCase) >= 0;
                        }
                        // On Azure, a batch that drops the database is reduced to a plain DROP
                        // DATABASE of _restoreName when that database exists, or to an empty batch
                        // when it does not.
                        if (_isAzure.Value && script.IndexOf("DROP DATABASE", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bool dbExists = false;
                            command.CommandText = "SELECT [name] FROM [sys].[databases] WHERE [name] = @name";
                            command.Parameters.AddWithValue("@name", _restoreName);
                            using (SqlDataReader reader = command.ExecuteReader())
                                dbExists = reader.Read();
                            if (dbExists)
                                script = "DROP DATABASE " + SqlIdentifier.Quote(_restoreName);
                            else
                                script = string.Empty;
                        }

                    }
                }

            // _isAzure always has a value here, because the query above runs on the first
            // processed batch.
            if (_isAzure.Value)
            {
                int startRange;
                // On Azure, a batch with CREATE DATABASE keeps only that statement up to its line
                // end, with a trailing quote dropped and doubled quotes undone; the rest of the
                // batch is discarded. Example: N'CREATE DATABASE [X]' on one line yields CREATE
                // DATABASE [X].
                if ((startRange = script.IndexOf("CREATE DATABASE", StringComparison.OrdinalIgnoreCase)) >= 0)
                {
                    // 15 is the length of CREATE DATABASE.
                    int endRange = startRange + 15;
                    for (; endRange < script.Length && (script[endRange] != '\r' && script[endRange] != '\n'); ++endRange)
                    { }
                    if (script[endRange - 1] == '\'')
                        --endRange;
                    script = script.Substring(startRange, endRange - startRange).Replace("''", "'");
                }
            }
        }
    }

    /// <summary>
    /// Finds the next database name after startIndex and returns its start with length set, or -1
    /// with length 0.
    /// </summary>
    private static int GetDatabaseNameRange(string script, int startIndex, out int length)
    {
        const string patternCreate = "CREATE DATABASE", patternAlter = "ALTER DATABASE", patternDrop = "DROP DATABASE";
        var patternFound = patternCreate;

        // CREATE is searched first, then ALTER, then DROP, so a later CREATE is found before an
        // earlier ALTER in the same text.
        int startStatement = script.IndexOf(patternFound, startIndex, StringComparison.OrdinalIgnoreCase);
        if (startStatement < 0)
        {
            patternFound = patternAlter;
            startStatement = script.IndexOf(patternFound, startIndex, StringComparison.OrdinalIgnoreCase);
        }
        if (startStatement < 0)
        {
            patternFound = patternDrop;
            startStatement = script.IndexOf(patternFound, startIndex, StringComparison.OrdinalIgnoreCase);
        }

        if (startStatement >= 0)
        {
            // Skips the keyword and any spaces, tabs or line breaks before the name.
            startStatement += patternFound.Length;
            while (script[startStatement] == ' ' || script[startStatement] == '\t' || script[startStatement] == '\r' || script[startStatement] == '\n')
                ++startStatement;

            int endStatement;
            // Bracketed names keep their brackets in the range. Example: [a]]b] is one name,
            // because ]] is skipped two characters at a time.
            if (script[startStatement] == '[')
            {
                // The name ends at the first ']' that is not doubled, whatever follows it: a space,
                // or the quote that closes the sp_executesql literal of the server script.
                endStatement = startStatement + 1;
                while (script[endStatement] != ']' || script[endStatement + 1] == ']')
                    endStatement += script[endStatement] == ']' ? 2 : 1;
                ++endStatement;
            }
            else if (script[startStatement] == '"')
                endStatement = script.IndexOf("\" ", startStatement + 1) + 1;
            else
            {
                // Unquoted names end at the next space, e.g. ALTER DATABASE Sales SET gives Sales
                // with length 5. When no space is left in the text, the name runs to a single
                // quote or a line break.
                endStatement = script.IndexOf(' ', startStatement + 1);
                if (endStatement < 0)
                {
                    endStatement = startStatement + 1;
                    for (; script[endStatement] != '\'' && (script[endStatement] != '\r' && script[endStatement] != '\n'); ++endStatement)
                    { }
                }
            }

            length = endStatement - startStatement;
            return startStatement;
        }

        length = 0;
        return -1;
    }

    /// <summary>
    /// Drops a temporary database over its own master connection. Any error is swallowed so it
    /// cannot replace the outcome recorded in RestoreFromBackup's finally.
    /// </summary>
    private void RemoveTempDatabase(string dbName)
    {
        try
        {
            string serverConnString = GetConnectionString(this.AzureServerSettings, "master");
            using (SqlConnection connection = new SqlConnection(serverConnString))
            {
                connection.Open();
                DropDatabaseIfExists(connection, dbName);
            }
        }
        catch { }
    }

    /// <summary>
    /// The existence check is parameterized; the DROP itself uses the quoted name.
    /// </summary>
    private void DropDatabaseIfExists(SqlConnection connection, string dbName)
    {
        using (SqlCommand command = connection.CreateCommand())
        {
            command.CommandTimeout = 3600;

            bool dbExists = false;

            command.CommandText = "SELECT [name] FROM [sys].[databases] WHERE [name] = @name";
            command.Parameters.AddWithValue("@name", dbName);
            using (SqlDataReader reader = command.ExecuteReader())
                dbExists = reader.Read();

            if (dbExists)
            {
                // Cleared so the command can be reused for the DROP without the earlier parameter.
                command.Parameters.Clear();
                command.CommandText = "DROP DATABASE " + SqlIdentifier.Quote(dbName);
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Renames the database with MODIFY NAME. Both names are quoted with SqlIdentifier.Quote, and
    /// the command may run for up to 3600 seconds.
    /// </summary>
    private void RenameDatabase(SqlConnection connection, string sourceDbName, string targetDbName)
    {
        using (SqlCommand command = connection.CreateCommand())
        {
            command.CommandTimeout = 3600;
            command.CommandText = "ALTER DATABASE " + SqlIdentifier.Quote(sourceDbName) + " MODIFY NAME = " + SqlIdentifier.Quote(targetDbName);
            command.ExecuteNonQuery();
        }
    }
    #endregion
    /// <summary>
    /// Fills the shared list in a fixed layout that other methods index into. For blob storage the
    /// client goes at 0 and the container at 1. In archive mode the source (web client or blob)
    /// comes next, and the ZIP stream is always last.
    /// </summary>
    internal void OpenInputStreams(IList<object> streams)
    {
        // An address takes precedence over storage credentials. Otherwise GetHost is the container
        // name.
        if (this.AzureStorageSettings.HasCredentials() && !IsUri(this.BackupSettings.GetUser()))
            PrepareCloudAccess(streams, this.AzureStorageSettings, this.BackupSettings.GetHost());

        if (this.BackupSettings.GetUseEncryption())
        {
            Stream innerStream;
            if (IsUri(this.BackupSettings.GetUser()))
            {
                WebClient wc = new WebClient();
                innerStream = wc.OpenRead(this.BackupSettings.GetUser());
                streams.Add(wc);
            }
            else if (this.AzureStorageSettings.HasCredentials())
            {
                // Storage blobs are looked up by the base name plus .zip.
                string fileName = this.BackupSettings.GetDatabase();
                if (!fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    fileName += ".zip";
                innerStream = GetInputStreamFromCloud(streams, fileName);
            }
            else
            {
                string fileName = Path.Combine(this.BackupSettings.GetHost(), this.BackupSettings.GetDatabase());
                if (!fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    fileName += ".zip";
                innerStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            }
            // Whatever the source, the scripts are then read as sequential entries of this archive
            // stream.
            var accessor = new ZipInputStream(innerStream);
            streams.Add(accessor);
        }
    }

    /// <summary>
    /// Undoes OpenInputStreams using the same layout: the ZIP stream is taken from the end and the
    /// web client from index 0. The list is then emptied, so a second call does nothing.
    /// </summary>
    internal void CloseInputStreams(IList<object> streams)
    {
        if (streams.Count > 0)
        {
            if (this.BackupSettings.GetUseEncryption())
            {
                ZipInputStream accessor = (ZipInputStream)streams[streams.Count - 1];
                accessor.Close();
                accessor.Dispose();
            }
            if (IsUri(this.BackupSettings.GetUser()))
            {
                var wc = (WebClient)streams[0];
                wc.Dispose();
            }
            streams.Clear();
        }
    }

    /// <summary>
    /// Opens the stream for one stage's script, named base + suffix + .sql; e.g. Sales with the
    /// schema stage gives Sales_schema.sql.
    /// </summary>
    private Stream GetStreamFromBackup(IList<object> streams, ProgressStep type)
    {
        string fileName = this.BackupSettings.GetDatabase();

        switch (type)
        {
            case ProgressStep.ServerScript: fileName += "_server"; break;
            case ProgressStep.SchemaScript: fileName += "_schema"; break;
            case ProgressStep.DataScript: fileName += "_data"; break;
        }

        fileName += ".sql";

        if (this.BackupSettings.GetUseEncryption())
        {
            // Archive mode reads the next entry, so each call advances the shared stream. Asking
            // for scripts out of archive order fails with the mismatch message below.
            ZipInputStream accessor = (ZipInputStream)streams[streams.Count - 1];
            ZipEntry fileEntry = accessor.GetNextEntry();
            // Without the schema, the data script is read past the server and schema scripts that
            // come before it in the archive.
            while (type == ProgressStep.DataScript && !this.ImportSchema && fileEntry != null && string.Compare(fileEntry.Name, fileName, StringComparison.OrdinalIgnoreCase) != 0)
                fileEntry = accessor.GetNextEntry();
            if (string.Compare(fileEntry.Name, fileName, StringComparison.OrdinalIgnoreCase) != 0)
                throw new InvalidOperationException(string.Format("Expected \"{0}\", but found \"{1}\" in the ZIP archive.", fileName, fileEntry.Name));
            return new DelegatingStream(accessor);
        }

        // An address names one of the scripts; the others lie beside it.
        if (IsUri(this.BackupSettings.GetUser()))
            return new WebClient().OpenRead(new Uri(new Uri(this.BackupSettings.GetUser()), fileName));

        // Plain scripts in blob storage are separate blobs with the names built above. Otherwise
        // the scripts are files in the GetHost folder.
        if (this.AzureStorageSettings.HasCredentials())
            return GetInputStreamFromCloud(streams, fileName);

        return new FileStream(Path.Combine(this.BackupSettings.GetHost(), fileName), FileMode.Open, FileAccess.Read);
    }

    /// <summary>
    /// Only http, https and ftp prefixes count as addresses; ValidateSettings handles file: values
    /// as local paths.
    /// </summary>
    internal static bool IsUri(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;

        return text.StartsWith(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
            text.StartsWith(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
            text.StartsWith(Uri.UriSchemeFtp, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Connects to blob storage and adds the client and the container to the list. Because the
    /// lists this class passes in start empty, they land at indexes 0 and 1.
    /// </summary>
    private void PrepareCloudAccess(IList<object> streams, LoginCredentials azure, string containerName)
    {
        CloudStorageAccount accountIdentity = null;
        // GetDomain, when set, is parsed as a full storage connection string; otherwise the name
        // and key are used over HTTPS.
        if (!string.IsNullOrEmpty(azure.GetDomain()))
            accountIdentity = CloudStorageAccount.Parse(azure.GetDomain());
        else
        {
            StorageCredentialsAccountAndKey creds = new StorageCredentialsAccountAndKey(azure.GetUserName(), azure.GetPassword());
            accountIdentity = new CloudStorageAccount(creds, true);
        }

        CloudBlobClient client = accountIdentity.CreateCloudBlobClient();
        // Container names are lowercased to match blob storage naming rules.
        CloudBlobContainer cloudBlobContainer = client.GetContainerReference(containerName.ToLowerInvariant());
        // FetchAttributes makes a request to the service, so an unreachable account or a missing
        // container fails here, before any blob is read.
        cloudBlobContainer.FetchAttributes();

        streams.Add(client);
        streams.Add(cloudBlobContainer);
    }

    private Stream GetInputStreamFromCloud(IList<object> streams, string objectName)
    {
        // This relies on OpenInputStreams having placed the container at index 1.
        CloudBlobContainer container = (CloudBlobContainer)streams[1];
        CloudBlob dataContainer = container.GetBlobReference(objectName);
        dataContainer.FetchAttributes();
        streams.Add(dataContainer);
        return dataContainer.OpenRead();
    }

    /// <summary>
    /// Merges the metadata of the first blob opened, at index 2 in the layout, into the settings.
    /// HasData and HasSchema can only turn restoring off, and server values fill only fields left
    /// empty.
    /// </summary>
    internal void ReadBackupSettings(IList<object> streams)
    {
        CloudBlob blob = (CloudBlob)streams[2];

        string valueString = blob.Metadata["HasData"];
        bool value;
        // A value that is missing or not a bool leaves the flag unchanged; true keeps the flag and
        // false clears it.
        if (!string.IsNullOrEmpty(valueString) && bool.TryParse(valueString, out value))
            this.ImportData = this.ImportData && value;
        valueString = blob.Metadata["HasSchema"];
        if (!string.IsNullOrEmpty(valueString) && bool.TryParse(valueString, out value))
            this.ImportSchema = this.ImportSchema && value;

        // A server taken from metadata is also given the Encrypt=True; base options in Reference.
        if (string.IsNullOrEmpty(this.AzureServerSettings.Label))
        {
            this.AzureServerSettings.Label = blob.Metadata["Server"];
            this.AzureServerSettings.Reference = "Encrypt=True;";
        }
        if (string.IsNullOrEmpty(this.AzureServerSettings.Title))
            this.AzureServerSettings.Title = blob.Metadata["Login"];
        if (string.IsNullOrEmpty(this.AzureServerSettings.Summary))
        {
            this.AzureServerSettings.Summary = blob.Metadata["Password"];
            if (!string.IsNullOrEmpty(this.AzureServerSettings.Summary))
            {
                try
                {
                    // A password that fails to decrypt is kept as read.
                    this.AzureServerSettings.Summary = StringCipher.Decrypt(this.AzureServerSettings.Summary);
                }
                catch { }
            }
        }

        if (string.IsNullOrEmpty(this.AzureServerSettings.Category))
            this.AzureServerSettings.Category = blob.Metadata["Database"];
    }

    #region Socket Connection

    /// <summary>
    /// Remote restore: sends the request over TCP, then polls every half second until the service
    /// returns a result or an error. Any failure before a result arrives becomes a JobStatus
    /// holding that error.
    /// </summary>
    private object RestoreFromCloud(AsyncTask sender)
    {
        TcpClient sourceClient = new TcpClient();
        sourceClient.ExclusiveAddressUse = false;
        try
        {
            try
            {
                try
                {
                    // GetMessage is the host and GetCode the port.
                    sourceClient.Connect(this.DacpacSettings.GetMessage(), this.DacpacSettings.GetCode());
                }
                catch (Exception)
                {
                    throw;
                }

                using (var stream = sourceClient.GetStream())
                {
                    Guid requestId = Guid.NewGuid();

                    var cmd = new BinaryMessage();

                    // Option bits: schema 1, data 2, transaction-safe 4, so all three together
                    // give 7.
                    int flags = 0;
                    if (this.ImportSchema) flags |= 1;
                    if (this.ImportData) flags |= 2;
                    if (this.TransactionSafe) flags |= 4;

                    // Message 2 is the restore request, and the request id ties the later polls to
                    // it.
                    cmd.BeginMessage(2, flags);
                    cmd.WriteGuid(requestId);

                    WriteLoginParams(cmd);
                    cmd.Send(stream);

                    cmd.Receive(stream);

                    // A reply other than 2 carries the rejection as an exception.
                    if (cmd.SourceId != 2)
                    {
                        Exception error = cmd.ReadException();
                        throw new InvalidOperationException("The Azure service has rejected the restore request:\r\n" + error.Message, error);
                    }

                    // Each poll sends 3, or 4 once the task is cancelled. Reply 3 carries
                    // progress, 4 the final result and -1 an error. Any other reply just waits and
                    // polls again.
                    while (true)
                    {
                        if (sender.State == Devart.Parallel.TaskState.Cancelled)
                            cmd.BeginMessage(4, 0);
                        else
                            cmd.BeginMessage(3, 0);
                        cmd.WriteGuid(requestId);
                        cmd.Send(stream);

                        cmd.Receive(stream);

                        if (cmd.SourceId == 3)
                        {
                            ReadProgress(cmd);
                        }
                        else if (cmd.SourceId == 4)
                        {
                            _restoreResult = ReadRestoreResults(cmd);
                            break;
                        }
                        else if (cmd.SourceId == -1)
                        {
                            Exception error = cmd.ReadException();
                            throw new InvalidOperationException("The Azure service returned an error:\r\n" + error.Message, error);
                        }

                        Thread.Sleep(500);
                    }

                    // Message 0 ends the session after the result is read.
                    cmd.BeginMessage(0, 0);
                    cmd.Send(stream);
                }
            }
            catch (Exception exception)
            {
                // A result already read is kept; otherwise the error becomes a new result with
                // only the error set.
                if (_restoreResult == null)
                {
                    _restoreResult = new JobStatus();
                    _restoreResult.SetError(exception);
                }
            }
        }
        finally
        {
            try
            {
                // Close errors are ignored so they cannot replace the result.
                sourceClient.Close();
            }
            catch
            { }
        }
        return _restoreResult;
    }

    /// <summary>
    /// Writes the settings as tagged strings: tags 1 to 6 for server settings, 10 and 11 for the
    /// backup location, 20 to 22 for the storage account. Empty fields are omitted and a 0 tag ends
    /// the list. Summary, Remark and the storage password and domain go through
    /// StringCipher.Encrypt first.
    /// </summary>
    private void WriteLoginParams(BinaryMessage cmd)
    {
        if (!string.IsNullOrEmpty(this.AzureServerSettings.Label))
        {
            cmd.WriteByte(1);
            cmd.WriteString(this.AzureServerSettings.Label);
        }
        if (!string.IsNullOrEmpty(this.AzureServerSettings.Title))
        {
            cmd.WriteByte(2);
            cmd.WriteString(this.AzureServerSettings.Title);
        }
        if (!string.IsNullOrEmpty(this.AzureServerSettings.Summary))
        {
            cmd.WriteByte(3);
            cmd.WriteString(StringCipher.Encrypt(this.AzureServerSettings.Summary));
        }
        if (!string.IsNullOrEmpty(this.AzureServerSettings.Category))
        {
            cmd.WriteByte(4);
            cmd.WriteString(this.AzureServerSettings.Category);
        }
        if (!string.IsNullOrEmpty(this.AzureServerSettings.Reference))
        {
            cmd.WriteByte(5);
            cmd.WriteString(this.AzureServerSettings.Reference);
        }
        if (!string.IsNullOrEmpty(this.AzureServerSettings.Remark))
        {
            cmd.WriteByte(6);
            cmd.WriteString(StringCipher.Encrypt(this.AzureServerSettings.Remark));
        }
        if (!string.IsNullOrEmpty(this.BackupSettings.GetHost()))
        {
            cmd.WriteByte(10);
            cmd.WriteString(this.BackupSettings.GetHost());
        }
        if (!string.IsNullOrEmpty(this.BackupSettings.GetDatabase()))
        {
            cmd.WriteByte(11);
            cmd.WriteString(this.BackupSettings.GetDatabase());
        }
        if (!string.IsNullOrEmpty(this.AzureStorageSettings.GetUserName()))
        {
            cmd.WriteByte(20);
            cmd.WriteString(this.AzureStorageSettings.GetUserName());
        }
        if (!string.IsNullOrEmpty(this.AzureStorageSettings.GetPassword()))
        {
            cmd.WriteByte(21);
            cmd.WriteString(StringCipher.Encrypt(this.AzureStorageSettings.GetPassword()));
        }
        if (!string.IsNullOrEmpty(this.AzureStorageSettings.GetDomain()))
        {
            cmd.WriteByte(22);
            cmd.WriteString(StringCipher.Encrypt(this.AzureStorageSettings.GetDomain()));
        }
        cmd.WriteByte(0);
    }

    /// <summary>
    /// Replaces the local progress with the service's, reading the fields in the order the service
    /// writes them. The lock keeps Progress from copying a half-updated tracker.
    /// </summary>
    private void ReadProgress(BinaryMessage cmd)
    {
        lock (this._restoreProgress)
        {
            _restoreProgress.SetStage((ProgressStep)cmd.ReadInt32());
            _restoreProgress.completedStageWeight = cmd.ReadSingle();
            _restoreProgress.stageWeight = cmd.ReadSingle();
            _restoreProgress.stageWork = cmd.ReadSingle();
            _restoreProgress.stageProgress = cmd.ReadSingle();
            _restoreProgress.stageMultiplier = cmd.ReadSingle();
        }
    }

    /// <summary>
    /// Each flag is taken from its own byte and tested against its own bit. The error, the start
    /// and finish times and four durations then follow in that order.
    /// </summary>
    private JobStatus ReadRestoreResults(BinaryMessage cmd)
    {
        JobStatus restoreResult = new JobStatus();
        restoreResult.SetIsSucceeded((cmd.ReadByte() & 1) != 0);
        restoreResult.SetIsFaulted((cmd.ReadByte() & 2) != 0);
        restoreResult.SetIsCancelled((cmd.ReadByte() & 4) != 0);
        restoreResult.SetIsStarted((cmd.ReadByte() & 8) != 0);
        restoreResult.SetIsPaused((cmd.ReadByte() & 16) != 0);
        restoreResult.SetIsDisposed((cmd.ReadByte() & 32) != 0);
        restoreResult.SetError(cmd.ReadException());
        restoreResult.SetStartedAt(cmd.ReadDateTime());
        restoreResult.SetFinishedAt(cmd.ReadDateTime());
        restoreResult.SetWaitTime(cmd.ReadTimeSpan());
        restoreResult.SetActiveTime(cmd.ReadTimeSpan());
        restoreResult.SetTotalTime(cmd.ReadTimeSpan());
        restoreResult.SetPauseTime(cmd.ReadTimeSpan());
        return restoreResult;
    }
    #endregion
}
