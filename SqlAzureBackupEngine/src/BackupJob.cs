/*
 * Backs up a SQL Azure database in one of three ways, one run at a time, on a background task that
 * StartBackup creates and Run waits for. The direct path can copy the database first. It then
 * reads the schema and data through compare sessions and either writes them as scripts to a local
 * or blob-stored ZIP, replays them into a SQL Server database, or both. The DAC path exports a
 * BACPAC to blob storage, and the service path hands the whole job to a TCP endpoint and polls it.
 * Each path stores a JobRecord in m_Result, and m_Progress, locked on itself, holds the progress
 * that ProgressSnapshot copies out.
 */
extern alias DbSources;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net.Sockets;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using Devart;
using Devart.Parallel;
using Devart.Streams;
using Devart.DataCompare.SQLServer;
using Devart.DbSources.SQLServer;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents the SQL Azure backup engine.
/// </summary>
public sealed class BackupJob
{
    /// <summary>
    /// Runs one backup at a time, chosen by Target: scripts or server restore (Backup), a BACPAC
    /// export (Backup_DAC), or a remote service over TCP (Backup_Service). m_Task is non-null only
    /// while a run is in progress, and the m_* compare and sync fields exist only for the duration
    /// of one run.
    /// </summary>
    private AsyncTask m_Task;
    /// <summary>
    /// Built during the schema read and kept for the rest of the run. The same comparison drives
    /// the script output first and, once its target connection is switched, the server copy.
    /// Cleanup disposes it.
    /// </summary>
    private DatabaseComparison m_SchemaCompare;
    /// <summary>
    /// Non-null only while a schema plan or script is being produced. UpdateProgress polls it and
    /// Task_CancelRequested cancels it, so it is set and cleared under lock(this).
    /// </summary>
    private SchemaSynchronizer m_SchemaSynchronizer;
    /// <summary>
    /// Pairs the two data sources for the run. Its mapping options are changed in place between the
    /// script step and the server step; no second project is built.
    /// </summary>
    private SqlDataProject m_DataProject;
    /// <summary>
    /// Exists only while the data compare runs. It is disposed and nulled under lock(this) in a
    /// finally, so progress polling and cancellation see either a live session or null.
    /// </summary>
    private SqlDataCompareSession m_DataCompareSession;
    /// <summary>
    /// The single data compare result. Both SqlDataSyncSession instances reuse it, so the tables
    /// are read once even when scripts and a server copy are both produced.
    /// </summary>
    private DataCompareResult m_CompareResult;
    /// <summary>
    /// Has the same lifetime rule as m_SchemaSynchronizer, but covers the data script or data copy
    /// step.
    /// </summary>
    private SqlDataSyncSession m_DataSyncSession;
    /// <summary>
    /// Shared between the worker thread and callers of ProgressSnapshot. The object itself is the
    /// lock for every progress update, so it must never be replaced.
    /// </summary>
    private ProgressTracker m_Progress;
    /// <summary>
    /// StartBackup resets this to null, and the backup method assigns it just before it ends, so
    /// GetResult reports an error until a run has finished.
    /// </summary>
    private JobRecord m_Result;

    public BackupJob()
    {
        SourceSettings = new StringHolder();
        // Base connection text for the source. CreateSqlConnectionString starts from Reference
        // when no full connection string is set, so source connections ask for encryption unless
        // this is replaced.
        SourceSettings.Reference = "Encrypt=True;";
        TargetSettings = new StringHolder();
        StorageSettings = new ConnectionOptions();
        // In this class the flag selects ZIP output. It is on by default, and ValidateSettings
        // also turns it on when the file name ends with ".zip".
        StorageSettings.SetUseEncryption(true);
        // Both options start on, which passes the check in ValidateSettings that at least one of
        // schema or data is chosen.
        IncludeSchema = true;
        IncludeData = true;
        CloudSettings = new LoginCredentials();
        ServiceSettings = new ErrorDetails();
        // Created once and reused across runs, because other code locks on this instance.
        m_Progress = new ProgressTracker();
    }

    /// <summary>
    /// The location the backup is made to.
    /// </summary>
    public BackupTarget Target { get; set; }

    /// <summary>
    /// The connection options for the source SQL Azure server.
    /// </summary>
    public StringHolder SourceSettings { get; private set; }

    /// <summary>
    /// The connection options for the destination SQL Server.
    /// </summary>
    public StringHolder TargetSettings { get; private set; }

    /// <summary>
    /// The settings of the output location and file.
    /// </summary>
    public ConnectionOptions StorageSettings { get; private set; }

    /// <summary>
    /// The settings for the destination BLOB storage.
    /// </summary>
    public LoginCredentials CloudSettings { get; private set; }

    /// <summary>
    /// The service endpoint options.
    /// </summary>
    public ErrorDetails ServiceSettings { get; private set; }

    /// <summary>
    /// The option that specifies whether to back up the database schema.
    /// </summary>
    public bool IncludeSchema { get; set; }

    /// <summary>
    /// The option that specifies whether to back up the table data.
    /// </summary>
    public bool IncludeData { get; set; }

    /// <summary>
    /// The option that specifies whether to back up from a temporary copy of the database.
    /// </summary>
    public bool UseTempCopy { get; set; }

    /// <summary>
    /// Returns an object that contains the backup progress.
    /// </summary>
    public ProgressTracker ProgressSnapshot
    {
        get
        {
            // The worker thread writes these fields under the same lock, so the copy below never
            // mixes values from two different updates.
            lock (m_Progress)
            {
                // The sessions keep their own progress, and only this poll moves it into
                // taskProgress. Without the call the snapshot would show the value from the last
                // poll.
                UpdateProgress();

                // The caller gets a separate object that it can read without a lock while the
                // backup keeps changing m_Progress.
                ProgressTracker snapshot = new ProgressTracker();

                snapshot.SetStage(m_Progress.GetStage());
                snapshot.SetContext(m_Progress.GetContext());

                snapshot.task = m_Progress.task;
                snapshot.completedStageWeight = m_Progress.completedStageWeight;
                snapshot.stageWork = m_Progress.stageWork;
                snapshot.stageWeight = m_Progress.stageWeight;
                snapshot.taskProgress = m_Progress.taskProgress;
                snapshot.taskWeight = m_Progress.taskWeight;

                return snapshot;
            }
        }
    }

    /// <summary>
    /// Returns an object that contains the backup result.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// The backup has not been started or has not yet been completed.
    /// </exception>
    public JobRecord GetResult
    {
        get
        {
            // StartBackup sets m_Result to null and the worker assigns it only at the end, so a
            // null result with a live m_Task means the run is still going.
            if (m_Result == null)
            {
                if (m_Task == null)
                    throw new InvalidOperationException("The backup process has not yet been started.");
                else
                    throw new InvalidOperationException("The result will be available as soon as backup process is complete.");
            }

            return m_Result;
        }
    }

    /// <summary>
    /// Performs backup synchronously.
    /// </summary>
    /// <returns>An object that contains the backup result.</returns>
    public JobRecord Run()
    {
        // This early check runs without the lock so a second call fails before validation.
        // StartBackup repeats both checks under lock(this).
        CheckBackupNotRunning();
        // Called again inside StartBackup. The second pass sees a file name whose ".zip" suffix
        // has already been removed.
        ValidateSettings();
        IAsyncTask asyncTask = StartBackup();
        // The worker assigns m_Result before its task completes, so once the wait ends the field
        // holds this run's result.
        if (!asyncTask.IsCompleted)
            asyncTask.AsyncWaitHandle.WaitOne();
        return m_Result;
    }

    /// <summary>
    /// Starts backup asynchronously.
    /// </summary>
    /// <returns>An object that represents the asynchronous task.</returns>
    public IAsyncTask StartBackup()
    {
        // lock(this) makes the running check and the assignment of m_Task one atomic step, so two
        // concurrent callers cannot both start a run.
        lock (this)
        {
            CheckBackupNotRunning();
            ValidateSettings();
            // Clears the previous result so that GetResult reports an unfinished run instead of
            // returning stale data.
            m_Result = null;

            m_Progress.SetContext(ProgressContext.Starting);

            // Each service target has its own worker. Server and Script both use Backup, which
            // decides what to produce from StorageSettings and TargetSettings, not from Target.
            if (Target == BackupTarget.DACService)
                m_Task = new AsyncTask(Backup_DAC);
            else if (Target == BackupTarget.DevartService)
                m_Task = new AsyncTask(Backup_Service);
            else if (Target == BackupTarget.Server || Target == BackupTarget.Script)
                m_Task = new AsyncTask(Backup);
            // Task_CancelRequested passes the stop on to whichever inner task or session is
            // active. Task_Finalize clears m_Task when the task completes, which lets a new run
            // start.
            m_Task.SetCompletionCallback(Task_CancelRequested);
            m_Task.AddCompletedHandler(Task_Finalize);
            // The task starts while lock(this) is still held. Task_Finalize needs the same lock,
            // so it cannot clear m_Task before this method has returned it.
            m_Task.Start();
            return m_Task;
        }
    }

    /// <summary>
    /// Requests to stop backup, but does not wait the backup to be stopped.
    /// </summary>
    public void Cancel()
    {
        lock (this)
        {
            // This only sets the task state. The worker checks task.State between steps and
            // returns early, so the run stops at its next check, not at once.
            if (m_Task != null)
                m_Task.Cancel();
        }
    }

    /// <summary>
    /// Waits for the specified period for the backup to be completed.
    /// </summary>
    /// <param name="millisecondsTimeout">The period to wait specified in milliseconds</param>
    /// <returns><b>true</b> if the backup process is not running; otherwise, <b>false</b>.</returns>
    public bool WaitForCompletion(int millisecondsTimeout)
    {
        IAsyncTask asyncTask;
        lock (this)
        {
            // Copied under the lock because Task_Finalize nulls m_Task. The wait then happens
            // outside the lock, so Task_Finalize can still take it and finish.
            asyncTask = m_Task;
        }

        // A null task means no run is active, either never started or already finished and
        // cleared, and both count as complete.
        if (asyncTask == null || asyncTask.IsCompleted)
            return true;

        return asyncTask.AsyncWaitHandle.WaitOne(millisecondsTimeout);
    }

    /// <summary>
    /// Takes lock(this) for the session fields and then lock(m_Progress) for the values. Only the
    /// first non-null source in this fixed order is read. The ReadObjects case casts the registered
    /// task's AsyncState, which only holds because the code registers model-loading tasks under
    /// that context.
    /// </summary>
    private void UpdateProgress()
    {
        lock (this)
        {
            lock (m_Progress)
            {
                if (m_DataCompareSession != null)
                    m_Progress.taskProgress = m_DataCompareSession.GetProgress().Progress;
                else if (m_SchemaSynchronizer != null)
                    m_Progress.taskProgress = m_SchemaSynchronizer.GetProgress().Progress;
                else if (m_DataSyncSession != null)
                    m_Progress.taskProgress = m_DataSyncSession.GetProgress().TotalProgress;
                else if (m_Progress.task != null && m_Progress.GetContext() == ProgressContext.ReadObjects)
                    m_Progress.taskProgress = ((DbSources::ProgressTracker)m_Progress.task.AsyncState).GetProgress();
            }
        }
    }

    /// <summary>
    /// Stops the inner work: first the task registered in m_Progress, such as a model load or a
    /// plan step, then any schema synchronizer, compare session or sync session. The two locks are
    /// taken one after the other, never nested.
    /// </summary>
    private void Task_CancelRequested(AsyncTask task)
    {
        lock (m_Progress)
        {
            if (m_Progress.task != null)
                m_Progress.task.Cancel();
        }

        lock (this)
        {
            if (m_SchemaSynchronizer != null)
                m_SchemaSynchronizer.Cancel();
            if (m_DataCompareSession != null)
                m_DataCompareSession.Cancel();
            if (m_DataSyncSession != null)
                m_DataSyncSession.Cancel();
        }
    }

    /// <summary>
    /// Clearing m_Task under lock(this) is what allows StartBackup to accept a new run. The None
    /// stage and Idle context tell snapshot readers that nothing is running.
    /// </summary>
    private void Task_Finalize(object sender, EventArgs e)
    {
        lock (this)
        {
            m_Task = null;

            m_Progress.SetStage(ProgressStage.None);
            m_Progress.SetContext(ProgressContext.Idle);
        }
    }


    /// <summary>
    /// Not locked itself. StartBackup calls it under lock(this), and Run calls it without the lock
    /// only as an early check.
    /// </summary>
    private void CheckBackupNotRunning()
    {
        if (m_Task != null)
            throw new InvalidOperationException("The backup operation is in progress already.");
    }

    /// <summary>
    /// Checks that the backup options are correctly defined and initialized.
    /// </summary>
    /// <exception cref="InvalidOperationException">One of the options is not correct.</exception>
    public void ValidateSettings()
    {
        // The source server (Label), login (Title) and database (Category) are required for every
        // target, since each path connects to the source or sends these values on.
        if (string.IsNullOrEmpty(SourceSettings.Label))
            throw new InvalidOperationException("The SQL Azure server name is not defined.");
        if (string.IsNullOrEmpty(SourceSettings.Title))
            throw new InvalidOperationException("The login name for SQL Azure is not defined.");
        if (string.IsNullOrEmpty(SourceSettings.Category))
            throw new InvalidOperationException("The SQL Azure database to backup is not defined.");

        // The service path sends everything to the endpoint, so it needs the endpoint plus the
        // full blob storage settings that the service writes to.
        if (Target == BackupTarget.DevartService)
        {
            if (string.IsNullOrEmpty(ServiceSettings.GetMessage()))
                throw new InvalidOperationException("The Devart service url is not defined.");
            // The port comes from GetCode, and zero or a negative value is rejected.
            if (ServiceSettings.GetCode() <= 0)
                throw new InvalidOperationException("The Devart service adress port is not defined.");

            if (string.IsNullOrEmpty(CloudSettings.GetUserName()))
                throw new InvalidOperationException("The BLOB storage account is not defined.");
            if (string.IsNullOrEmpty(CloudSettings.GetPassword()))
                throw new InvalidOperationException("The BLOB storage access key is not defined.");
            if (string.IsNullOrEmpty(StorageSettings.GetHost()))
                throw new InvalidOperationException("The BLOB storage container is not defined.");
            if (string.IsNullOrEmpty(StorageSettings.GetDatabase()))
                throw new InvalidOperationException("The BLOB storage file name is not defined.");
        }
        else if (Target == BackupTarget.DACService)
        {
            // The DAC export needs the same storage account, key, container and file name as the
            // service path, but no endpoint.
            if (string.IsNullOrEmpty(CloudSettings.GetUserName()))
                throw new InvalidOperationException("The BLOB storage account is not defined.");
            if (string.IsNullOrEmpty(CloudSettings.GetPassword()))
                throw new InvalidOperationException("The BLOB storage access key is not defined.");
            if (string.IsNullOrEmpty(StorageSettings.GetHost()))
                throw new InvalidOperationException("The BLOB storage container is not defined.");
            if (string.IsNullOrEmpty(StorageSettings.GetDatabase()))
                throw new InvalidOperationException("The BLOB storage file name is not defined.");
        }
        else if (Target == BackupTarget.Script)
        {
            // For scripts, GetHost is the output directory and GetDatabase is the base file name,
            // the same pair that OpenOutputStream and Cleanup combine into paths.
            if (string.IsNullOrEmpty(StorageSettings.GetHost()))
                throw new InvalidOperationException("The directory is not defined.");
            if (string.IsNullOrEmpty(StorageSettings.GetDatabase()))
                throw new InvalidOperationException("The file name is not defined.");
        }
        else if (Target == BackupTarget.Server)
        {
            // A server name in TargetSettings is also what makes Backup run the server copy step,
            // whatever Target says.
            if (string.IsNullOrEmpty(TargetSettings.Label))
                throw new InvalidOperationException("The SQL Server server name is not defined.");
            // An empty login is valid: the copy then connects with Windows authentication.
            if (string.IsNullOrEmpty(TargetSettings.Category))
                throw new InvalidOperationException("The SQL Server database to backup is not defined.");
        }

        // At least one of schema or data is required. This also keeps the weight total in Backup
        // above zero.
        if (!IncludeSchema && !IncludeData)
            throw new InvalidOperationException("You must choose between backuping up database schema, table data, or schema + data.");

        // This changes the settings: a ".zip" suffix of any case is removed and ZIP output is
        // turned on, because every writer adds its own suffix. For example, "nightly.ZIP" becomes
        // "nightly" with the flag set.
        if (!string.IsNullOrEmpty(StorageSettings.GetDatabase()) && StorageSettings.GetDatabase().EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            StorageSettings.SetUseEncryption(true);
            StorageSettings.SetDatabase(StorageSettings.GetDatabase().Substring(0, StorageSettings.GetDatabase().Length - 4));
        }

        // Without ZIP output the synchronizers write plain files to the output directory
        // themselves, and the blob path always expects a stream, so cloud credentials are refused
        // in that case.
        if (!StorageSettings.GetUseEncryption())
        {
            if (CloudSettings.HasCredentials())
                throw new InvalidOperationException("The storing unZIPped scripts on cloud is not implemented.");
        }
    }


    /// <summary>
    /// When Remark is set it is used as the whole connection string. Otherwise the string starts
    /// from Reference and takes the server from Label and the login from Title and Summary. In both
    /// cases the catalog and application name are overwritten afterwards.
    /// </summary>
    private string CreateSqlConnectionString(StringHolder connectionOptions, string database)
    {
        SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
        if (!string.IsNullOrEmpty(connectionOptions.Remark))
            connectionString.ConnectionString = connectionOptions.Remark;
        else
        {
            if (!string.IsNullOrEmpty(connectionOptions.Reference))
                connectionString.ConnectionString = connectionOptions.Reference;

            connectionString.DataSource = connectionOptions.Label;
            // An empty login switches to Windows integrated security. A null password becomes an
            // empty string.
            if (string.IsNullOrEmpty(connectionOptions.Title))
                connectionString.IntegratedSecurity = true;
            else
            {
                connectionString.UserID = connectionOptions.Title;
                connectionString.Password = connectionOptions.Summary ?? string.Empty;
            }
        }

        // An explicit database name wins over Category. Callers pass "master" for server-level
        // commands and the current database name, possibly the temporary copy, for reads.
        connectionString.InitialCatalog = database ?? connectionOptions.Category;
        connectionString.ApplicationName = "sytaTor SQL Azure Backup";

        return connectionString.ToString();
    }


    #region Backup_Direct

    /// <summary>
    /// Runs up to four weighted stages: an optional temporary copy, a schema read, a data read,
    /// then script output and/or a server copy. A file name in StorageSettings turns on the
    /// scripts, and a server name in TargetSettings turns on the copy. Every exception is stored in
    /// the JobRecord rather than thrown. After a cancellation the method returns null early, and
    /// the outer finally still stores the result and calls Cleanup.
    /// </summary>
    private object Backup(AsyncTask task)
    {
        JobRecord result = new JobRecord();
        result.SetStartedAt(DateTime.Now);

        string sourceDatabase = SourceSettings.Category;
        bool destinationAssigned = !string.IsNullOrEmpty(StorageSettings.GetDatabase());
        bool needServerCreateScript = !string.IsNullOrEmpty(TargetSettings.Label);
        // With both outputs the data is read once in restore mode and reused for the scripts and
        // the copy. The flag also changes the weights and the point where the temporary copy is
        // dropped.
        bool needRestoreScript = destinationAssigned && needServerCreateScript;

        SqlDatabase database = null;
        // Reused as the start time of each stage. The durations are stored with the SetWaitTime,
        // SetActiveTime, SetTotalTime, SetPauseTime and SetIdleTime calls.
        DateTime time;

        string tempDatabase = null;
        try
        {
            // Raw weights are summed and each is divided by the total, so the stage shares add up
            // to 1. For schema and data written to a script only, the total is 10 + 1 + (1 + 210)
            // = 222 and the script stage gets 211/222 ≈ 0.95. Adding a server copy gives 10 + 200
            // + 21 + 520 = 751.
            float tempCopyWeight = 0;
            float schemaReadWeight = 0;
            float dataReadWeight = 0;
            float scriptWeight = 0;
            float serverCopyWeight = 0;
            if (UseTempCopy)
                tempCopyWeight = 100;
            if (IncludeSchema)
                schemaReadWeight = 10;
            if (IncludeData)
                dataReadWeight = needRestoreScript ? 200 : 1;
            if (destinationAssigned)
            {
                if (IncludeSchema)
                    scriptWeight += 1;
                if (IncludeData)
                    scriptWeight += needRestoreScript ? 20 : 210;
            }
            if (needServerCreateScript)
            {
                if (IncludeSchema)
                    serverCopyWeight += 20;
                if (IncludeData)
                    serverCopyWeight += needRestoreScript ? 500 : 600;
            }
            // The total is never zero here, because ValidateSettings requires schema (10) or data
            // (at least 1).
            float totalWeight = tempCopyWeight + schemaReadWeight + dataReadWeight + scriptWeight + serverCopyWeight;
            tempCopyWeight /= totalWeight;
            schemaReadWeight /= totalWeight;
            dataReadWeight /= totalWeight;
            scriptWeight /= totalWeight;
            serverCopyWeight /= totalWeight;

            try
            {
                if (UseTempCopy)
                {
                    m_Progress.AdvanceStage(ProgressStage.TempCopy, tempCopyWeight);
                    m_Progress.BeginTask(null, 1);

                    // The copy is named after the source with "_TMP" and a random number padded to
                    // six digits. For example, "Sales" and 4211 give "Sales_TMP004211".
                    string tempDatabase2 = sourceDatabase + "_TMP" + new Random(Environment.TickCount).Next(0, 999999).ToString().PadLeft(6, '0');
                    time = DateTime.Now;
                    CreateDBCopy(task, sourceDatabase, tempDatabase2);
                    result.SetWaitTime(DateTime.Now - time);

                    // From here on, every read uses the copy. tempDatabase remembers it for the
                    // drop in the finally blocks.
                    sourceDatabase = tempDatabase2;
                    tempDatabase = tempDatabase2;

                    m_Progress.CompleteTask();
                }

                // Built after the optional copy so that it names the copy, not the original
                // database.
                string sourceConnectionString = CreateSqlConnectionString(SourceSettings, sourceDatabase);
                
                // Each cancellation check ends the work early. The finally blocks still drop the
                // copy and record the result.
                if (task.State == TaskState.Cancelled)
                    return null;

                if (IncludeSchema)
                {
                    m_Progress.AdvanceStage(ProgressStage.SchemaRead, schemaReadWeight);
                    time = DateTime.Now;

                    // Both schema sources share one connection string. The first loads the model.
                    // The second only reads server info here and becomes the comparison's target,
                    // whose connection is later switched to the destination server.
                    SqlSchemaSource sourceSchemaSource = new SqlSchemaSource();
                    SqlSchemaSource sourceSchemaSource2 = new SqlSchemaSource();
                    sourceSchemaSource.ConnectionString = sourceConnectionString;
                    sourceSchemaSource2.ConnectionString = sourceConnectionString;

                    m_Progress.SetContext(ProgressContext.ReadServerInfo);
                    SqlServerInfo sourceServerInfo = sourceSchemaSource.GetInfo();

                    if (task.State == TaskState.Cancelled)
                        return null;

                    // Only SQL Azure sources are accepted, and the check runs before any model
                    // loading.
                    if (sourceServerInfo.Edition != SqlServerEditions.Azure)
                        throw new InvalidOperationException("The source server must be SQL Azure.");

                    sourceSchemaSource2.GetInfo();

                    if (task.State == TaskState.Cancelled)
                        return null;

                    m_Progress.SetContext(ProgressContext.ReadDatabaseInfo);
                    // The database object found here is used later by the data mapping and is
                    // renamed before the script and copy output.
                    database = sourceSchemaSource.FindDatabase(sourceDatabase);

                    if (task.State == TaskState.Cancelled)
                        return null;

                    // Starting the load and registering it in m_Progress happen under one lock, so
                    // UpdateProgress never sees ReadObjects without the task whose AsyncState it
                    // casts.
                    IAsyncTask task2;
                    lock (m_Progress)
                    {
                        task2 = sourceSchemaSource.LoadAsync(database);
                        m_Progress.SetContext(ProgressContext.ReadObjects);
                        m_Progress.BeginTask(task2, 1);
                    }
                    task2.AsyncWaitHandle.WaitOne();
                    lock (m_Progress)
                    {
                        m_Progress.CompleteTask();
                    }

                    // If the run was cancelled, a load that did not complete is not treated as an
                    // error; a later cancellation check returns instead.
                    if (task.State != TaskState.Cancelled && task2.State != TaskState.Completed)
                        throw new InvalidOperationException(string.Format("Failed read database model objects: {0}", task2.Error.Message), task2.Error);

                    m_SchemaCompare = new DatabaseComparison(sourceSchemaSource, sourceSchemaSource2);
                    // Maps the source database with null as its counterpart. WaitForMapping blocks
                    // until that mapping is done.
                    m_SchemaCompare.GetMapping().Map(database, null);
                    m_Progress.SetContext(ProgressContext.OptimizeMap);
                    m_SchemaCompare.WaitForMapping();

                    if (task.State == TaskState.Cancelled)
                        return null;

                    m_Progress.SetContext(ProgressContext.MapObjects);
                    m_SchemaCompare.LoadObjects();

                    if (task.State == TaskState.Cancelled)
                        return null;

                    m_Progress.SetContext(ProgressContext.CloseConnections);
                    sourceSchemaSource.Disconnect();
                    sourceSchemaSource2.Disconnect();

                    // The schema read time is recorded through SetActiveTime.
                    result.SetActiveTime(DateTime.Now - time);
                }

                if (task.State == TaskState.Cancelled)
                    return null;

                if (IncludeData)
                {
                    // The stage differs in restore mode so that progress readers can tell the two
                    // reads apart.
                    m_Progress.AdvanceStage(needRestoreScript ? ProgressStage.DataReadForRestore : ProgressStage.DataRead, dataReadWeight);
                    time = DateTime.Now;

                    // As in the schema path, two data sources share the source connection. The
                    // second becomes the project's target and is later pointed at the destination
                    // server.
                    SqlLiveDbDataSource sourceDataSource = new SqlLiveDbDataSource();
                    SqlLiveDbDataSource sourceDataSource2 = new SqlLiveDbDataSource();
                    ((SqlServerDbSource)sourceDataSource).ConnectionString = sourceConnectionString;
                    ((SqlServerDbSource)sourceDataSource2).ConnectionString = sourceConnectionString;

                    // When the schema is already loaded, its model is copied and nothing is
                    // queried again. Otherwise only the table structure is read, and that read
                    // carries part of the stage weight.
                    if (IncludeSchema)
                        ((ISqlDbSourceInternal)sourceDataSource).CopyFrom((ISqlDbSource)m_SchemaCompare.GetSource());
                    else
                    {
                        m_Progress.SetContext(ProgressContext.ReadDatabaseInfo);
                        database = ((SqlServerDbSource)sourceDataSource).FindDatabase(sourceDatabase);

                        IAsyncTask task2;
                        lock (m_Progress)
                        {
                            task2 = sourceDataSource.StartReadTableEntities(database, TableEntities.TablesStructure);
                            m_Progress.SetContext(ProgressContext.ReadObjects);
                            // Weight split within the stage: in restore mode the structure read
                            // gets 0.01 and the compare 0.99. Without restore mode the read gets 1
                            // and the compare 0. When the schema was loaded, the compare alone
                            // gets 1.
                            m_Progress.BeginTask(task2, needRestoreScript ? 0.01f : 1);
                        }
                        task2.AsyncWaitHandle.WaitOne();
                        lock (m_Progress)
                        {
                            m_Progress.CompleteTask();
                        }

                        if (task.State != TaskState.Cancelled && task2.State != TaskState.Completed)
                            throw new InvalidOperationException(string.Format("Failed read database model tables: {0}", task2.Error.Message), task2.Error);
                    }
                    ((ISqlDbSourceInternal)sourceDataSource2).CopyFrom(sourceDataSource);

                    if (task.State == TaskState.Cancelled)
                        return null;

                    m_DataProject = new SqlDataProject(sourceDataSource, sourceDataSource2);
                    // Maps the database to itself, so each table in the first source is paired
                    // with the same table in the second source.
                    SqlDatabasePair sourceDatabasePair = m_DataProject.Mapping.Map(database, database);

                    m_Progress.SetContext(ProgressContext.MapObjects);
                    sourceDatabasePair.SchemaMapping.DoMapping();
                    sourceDatabasePair.TableMapping.DoMapping();

                    if (task.State == TaskState.Cancelled)
                        return null;

                    m_DataProject.Mapping.OptionsStorage.Overwrite.Set(sourceDatabasePair, true);
                    // Scripting mode is on only when the data is not also going to a server. The
                    // other options apply to every run.
                    m_DataProject.Mapping.OptionsStorage.ScriptingMode.Set(sourceDatabasePair, !needRestoreScript);
                    m_DataProject.Mapping.OptionsStorage.ForceTruncate.Set(sourceDatabasePair, true);
                    m_DataProject.Mapping.OptionsStorage.SafeAzureSupport.Set(sourceDatabasePair, true);
                    m_DataProject.Mapping.OptionsStorage.SafeDropSystemNamed.Set(sourceDatabasePair, true);
                    m_DataProject.Mapping.OptionsStorage.ShowIncompatible.Set(sourceDatabasePair, false);
                    m_DataProject.Mapping.OptionsStorage.ExcludeComputed.Set(sourceDatabasePair, true);
                    m_DataProject.Mapping.OptionsStorage.ExcludeRowVersion.Set(sourceDatabasePair, true);
                    m_DataProject.Mapping.OptionsStorage.CompressCache.Set(sourceDatabasePair, true);
                    m_DataProject.Mapping.OptionsStorage.IncludeHeader.Set(sourceDatabasePair, false);

                    m_DataCompareSession = new SqlDataCompareSession(m_DataProject);
                    try
                    {
                        IAsyncTask task2;
                        lock (m_Progress)
                        {
                            m_Progress.SetContext(ProgressContext.CopyData);
                            task2 = m_DataCompareSession.StartCompare();
                            m_Progress.BeginTask(task2, IncludeSchema ? 1 : (needRestoreScript ? 0.99f : 0));
                        }
                        task2.AsyncWaitHandle.WaitOne();
                        lock (m_Progress)
                        {
                            m_Progress.CompleteTask();
                        }
                        // Kept in a field because the script step and the server step each build a
                        // sync session from this same result.
                        m_CompareResult = (DataCompareResult)task2.Result;

                        if (task.State != TaskState.Cancelled && task2.State != TaskState.Completed)
                            throw new InvalidOperationException(string.Format("Failed to download data from tables: {0}", task2.Error.Message), task2.Error);
                    }
                    finally
                    {
                        // Disposed and nulled under lock(this) so that UpdateProgress and
                        // Task_CancelRequested never use a disposed session.
                        lock (this)
                        {
                            m_DataCompareSession.Dispose();
                            m_DataCompareSession = null;
                        }
                    }

                    m_Progress.SetContext(ProgressContext.CloseConnections);
                    ((SqlServerDbSource)sourceDataSource).Disconnect();
                    ((SqlServerDbSource)sourceDataSource2).Disconnect();

                    // The data read time is recorded through SetTotalTime.
                    result.SetTotalTime(DateTime.Now - time);
                }

                if (task.State == TaskState.Cancelled)
                    return null;
            }
            finally
            {
                // When both outputs are requested, the temporary copy is dropped here, right after
                // reading. In every other case it stays until the outer finally further down.
                if (UseTempCopy)
                {
                    if (needRestoreScript && tempDatabase != null)
                        DropDBCopy(tempDatabase);
                }
            }

            try
            {
                if (destinationAssigned)
                {
                    m_Progress.AdvanceStage(ProgressStage.CopyingToCloud, scriptWeight);
                    time = DateTime.Now;

                    // Puts the original name back on the model so the scripts refer to the source
                    // database, not the temporary copy.
                    if (UseTempCopy)
                        database.Name = SourceSettings.Category;
                    // For cloud output the container holds the blob client, blob container, blob
                    // and blob stream, followed by the ZipStream. For local ZIP output it holds
                    // only the ZipStream, and for plain files it stays empty.
                    List<object> container = new List<object>();
                    OpenOutputStream(container);
                    bool scriptsWritten = false;
                    try
                    {
                        if (task.State == TaskState.Cancelled)
                            return null;


                        if (IncludeSchema)
                        {
                            // Mapping 0 is the single mapped database. These settings write a
                            // script without touching any database, and with ZIP output the script
                            // is added to the archive.
                            m_SchemaCompare.GetOptions().syncDatabase.Set(m_SchemaCompare.GetMapping()[0], false);
                            m_SchemaCompare.GetOptions().saveSyncScript.Set(m_SchemaCompare.GetMapping()[0], true);
                            m_SchemaCompare.GetOptions().outputDirectory.Set(m_SchemaCompare.GetMapping()[0], StorageSettings.GetHost());
                            m_SchemaCompare.GetOptions().outputFileName.Set(m_SchemaCompare.GetMapping()[0], StorageSettings.GetDatabase());
                            if (StorageSettings.GetUseEncryption())
                            {
                                m_SchemaCompare.GetOptions().zipOutput.Set(m_SchemaCompare.GetMapping()[0], true);
                                m_SchemaCompare.GetOptions().appendOutput.Set(m_SchemaCompare.GetMapping()[0], true);
                            }

                            m_SchemaSynchronizer = new SchemaSynchronizer(m_SchemaCompare);
                            try
                            {
                                IAsyncTask task2;
                                lock (m_Progress)
                                {
                                    m_Progress.SetContext(ProgressContext.CreateSchemaSyncPlan);
                                    task2 = m_SchemaSynchronizer.StartPrepare();
                                    // The plan task goes straight into m_Progress.task without
                                    // BeginTask. Task_CancelRequested can therefore cancel it, but
                                    // it adds nothing to the stage's progress.
                                    m_Progress.task = task2;
                                }
                                if (task2 != null)
                                    task2.AsyncWaitHandle.WaitOne();
                                lock (m_Progress)
                                {
                                    m_Progress.task = null;
                                }

                                if (task.State != TaskState.Cancelled && task2.State != TaskState.Completed)
                                    throw new InvalidOperationException(string.Format("Failed to build schema synchronization plan: {0}", task2.Error.Message), task2.Error);

                                if (task.State == TaskState.Cancelled)
                                    return null;

                                IAsyncTask task3;
                                lock (m_Progress)
                                {
                                    m_Progress.SetContext(ProgressContext.CreateSchemaSyncScript);
                                    // The last entry is the ZipStream. Without ZIP output nothing
                                    // is set, and the synchronizer writes to the directory and
                                    // file name set above.
                                    if (container.Count > 0)
                                        m_SchemaSynchronizer.SetOutputTarget(container[container.Count - 1]);
                                    task3 = m_SchemaSynchronizer.StartSynchronize();
                                    // The schema script takes 0.05 of the stage and the data
                                    // script 0.95.
                                    m_Progress.BeginTask(task3, 0.05f);
                                }
                                task3.AsyncWaitHandle.WaitOne();
                                lock (m_Progress)
                                {
                                    m_Progress.CompleteTask();
                                }

                                if (task.State != TaskState.Cancelled)
                                {
                                    ComparisonReport taskResult = (ComparisonReport)task3.Result;
                                    // Only the first reported error is passed on as the inner
                                    // exception.
                                    if (!taskResult.IsSuccessful)
                                        throw new InvalidOperationException(string.Format("Failed to build schema synchronization script: {0}", taskResult.Errors[0].Exception.Message), taskResult.Errors[0].Exception);
                                }
                            }
                            finally
                            {
                                lock (this)
                                {
                                    // Releases the output target before the field is cleared, so
                                    // the synchronizer drops its reference to the stream that
                                    // CloseOutputStream closes.
                                    m_SchemaSynchronizer.SetOutputTarget(null);
                                    m_SchemaSynchronizer = null;
                                }
                            }
                        }
                        
                        if (task.State == TaskState.Cancelled)
                            return null;


                        if (IncludeData)
                        {
                            m_DataProject.Mapping.OptionsStorage.SyncDatabase.Set(m_DataProject.Mapping[0], false);
                            m_DataProject.Mapping.OptionsStorage.SaveSyncScript.Set(m_DataProject.Mapping[0], true);
                            m_DataProject.Mapping.OptionsStorage.OutputDirectory.Set(m_DataProject.Mapping[0], StorageSettings.GetHost());
                            // The data script's file name gets "_data.sql". With ZIP output,
                            // ZipName is the bare file name and appending is on, so the data
                            // script joins the schema script in one archive.
                            m_DataProject.Mapping.OptionsStorage.OutputFileName.Set(m_DataProject.Mapping[0], StorageSettings.GetDatabase() + "_data.sql");
                            if (StorageSettings.GetUseEncryption())
                            {
                                m_DataProject.Mapping.OptionsStorage.ZipOutput.Set(m_DataProject.Mapping[0], true);
                                m_DataProject.Mapping.OptionsStorage.ZipName.Set(m_DataProject.Mapping[0], StorageSettings.GetDatabase());
                                m_DataProject.Mapping.OptionsStorage.AppendOutput.Set(m_DataProject.Mapping[0], true);
                            }

                            // Built from the stored compare result, so the data is not read from
                            // the source again.
                            m_DataSyncSession = new SqlDataSyncSession(m_DataProject, m_CompareResult);

                            try
                            {
                                // A data plan is prepared only when no schema was scripted in this
                                // step. With schema, the synchronize call starts directly.
                                if (!IncludeSchema)
                                {
                                    IAsyncTask task2;
                                    lock (m_Progress)
                                    {
                                        m_Progress.SetContext(ProgressContext.CreateDataSyncPlan);
                                        task2 = m_DataSyncSession.StartPrepare();
                                        m_Progress.task = task2;
                                    }
                                    task2.AsyncWaitHandle.WaitOne();
                                    lock (m_Progress)
                                    {
                                        m_Progress.task = null;
                                    }

                                    if (task.State != TaskState.Cancelled && task2.State != TaskState.Completed)
                                        throw new InvalidOperationException(string.Format("Failed to build data synchronization plan: {0}", task2.Error.Message), task2.Error);
                                }

                                if (task.State == TaskState.Cancelled)
                                    return null;

                                IAsyncTask task3;
                                lock (m_Progress)
                                {
                                    m_Progress.SetContext(ProgressContext.CreateDataSyncScript);
                                    // Hands the data session the same ZipStream the schema
                                    // synchronizer used.
                                    if (container.Count > 0)
                                        m_DataSyncSession.SetPackageObject(container[container.Count - 1]);
                                    task3 = m_DataSyncSession.StartSynchronize();
                                    m_Progress.BeginTask(task3, 0.95f);
                                }
                                task3.AsyncWaitHandle.WaitOne();
                                lock (m_Progress)
                                {
                                    m_Progress.CompleteTask();
                                }

                                if (task.State != TaskState.Cancelled)
                                {
                                    SqlDataSyncSessionResult result2 = (SqlDataSyncSessionResult)task3.Result;
                                    if (result2.IsFailed)
                                        throw new InvalidOperationException(string.Format("Failed to build data synchronization script: {0}", result2.Errors[0].Error.Message), result2.Errors[0].Error);
                                }
                            }
                            finally
                            {
                                lock (this)
                                {
                                    // Releases the package object before nulling, for the same
                                    // reason as the schema synchronizer above.
                                    m_DataSyncSession.SetPackageObject(null);
                                    m_DataSyncSession = null;
                                }
                            }
                        }

                        if (task.State == TaskState.Cancelled)
                            return null;
                        // Set only after both scripts are written and no cancellation was seen.
                        // The catch below uses it to decide whether a close error is rethrown.
                        scriptsWritten = true;
                    }
                    finally
                    {
                        try
                        {
                            CloseOutputStream(container);
                        }
                        catch
                        {
                            // Only a run that stops anyway drops the error; otherwise the backup
                            // is incomplete and the run fails.
                            if (scriptsWritten)
                                throw;
                        }
                    }

                    result.SetPauseTime(DateTime.Now - time);

                    // Cleanup checks this flag: once it is set, the local output files are kept. A
                    // run that stops before this point has its local files deleted.
                    result.SetIsCancelled(true);
                }

                if (task.State == TaskState.Cancelled)
                    return null;

                if (needServerCreateScript)
                {
                    m_Progress.AdvanceStage(ProgressStage.BackupToDatabase, serverCopyWeight);
                    time = DateTime.Now;

                    // The destination database is named from TargetSettings.Category, or from the
                    // source database name when that is empty.
                    database.Name = string.IsNullOrEmpty(TargetSettings.Category) ? SourceSettings.Category : TargetSettings.Category;

                    m_Progress.SetContext(ProgressContext.ReadServerInfo);
                    // Connects to master only to read the destination server's version and
                    // edition. These are written into the loaded model so the generated statements
                    // target that server.
                    string targetConnectionString = CreateSqlConnectionString(TargetSettings, "master");
                    SqlServerDbSource targetSchemaSource = new SqlServerDbSource();
                    try
                    {
                        targetSchemaSource.ConnectionString = targetConnectionString;
                        SqlServerInfo targetServerInfo = targetSchemaSource.GetInfo();
                        ((SqlServerInfo)database.Parent).GetServerInfo().SetVersionInfo(targetServerInfo.GetServerInfo().Version, targetServerInfo.Edition);
                    }
                    finally
                    {
                        if (targetSchemaSource != null)
                            ((IDisposable)targetSchemaSource).Dispose();
                    }

                    if (task.State == TaskState.Cancelled)
                        return null;

                    if (IncludeSchema)
                    {
                        // Reuses the schema comparison: script saving off, database sync on, and
                        // the target source switched to the destination connection.
                        m_SchemaCompare.GetOptions().saveSyncScript.Set(m_SchemaCompare.GetMapping()[0], false);
                        m_SchemaCompare.GetOptions().syncDatabase.Set(m_SchemaCompare.GetMapping()[0], true);
                        ((ISqlDbSource)m_SchemaCompare.GetTarget()).ConnectionString = targetConnectionString;

                        m_SchemaSynchronizer = new SchemaSynchronizer(m_SchemaCompare);
                        try
                        {
                            IAsyncTask task2;
                            lock (m_Progress)
                            {
                                m_Progress.SetContext(ProgressContext.CreateSchemaSyncPlan);
                                task2 = m_SchemaSynchronizer.StartPrepare();
                                m_Progress.task = task2;
                            }
                            task2.AsyncWaitHandle.WaitOne();
                            lock (m_Progress)
                            {
                                m_Progress.task = null;
                            }

                            if (task.State != TaskState.Cancelled && task2.State != TaskState.Completed)
                                throw new InvalidOperationException(string.Format("Failed to build schema synchronization plan: {0}", task2.Error.Message), task2.Error);

                            if (task.State == TaskState.Cancelled)
                                return null;

                            IAsyncTask task3;
                            lock (m_Progress)
                            {
                                m_Progress.SetContext(ProgressContext.CreateSchemaSyncScript);
                                task3 = m_SchemaSynchronizer.StartSynchronize();
                                m_Progress.BeginTask(task3, 0.05f);
                            }
                            task3.AsyncWaitHandle.WaitOne();
                            lock (m_Progress)
                            {
                                m_Progress.CompleteTask();
                            }

                            if (task.State != TaskState.Cancelled)
                            {
                                ComparisonReport taskResult = (ComparisonReport)task3.Result;
                                if (!taskResult.IsSuccessful)
                                    throw new InvalidOperationException(string.Format("Failed to copy database schema: {0}", taskResult.Errors[0].Exception.Message), taskResult.Errors[0].Exception);
                            }
                        }
                        finally
                        {
                            // Only nulled here, because no output target was set for the server
                            // copy.
                            lock (this)
                            {
                                m_SchemaSynchronizer = null;
                            }
                        }
                    }

                    if (task.State == TaskState.Cancelled)
                        return null;


                    if (IncludeData)
                    {
                        // The data project is switched the same way: sync on, script saving off,
                        // and the target pointed at the destination server.
                        m_DataProject.Mapping.OptionsStorage.SaveSyncScript.Set(m_DataProject.Mapping[0], false);
                        m_DataProject.Mapping.OptionsStorage.SyncDatabase.Set(m_DataProject.Mapping[0], true);
                        ((ISqlDbSource)m_DataProject.Target).ConnectionString = targetConnectionString;

                        m_DataSyncSession = new SqlDataSyncSession(m_DataProject, m_CompareResult);
                        try
                        {
                            if (!IncludeSchema)
                            {
                                IAsyncTask task2;
                                lock (m_Progress)
                                {
                                    m_Progress.SetContext(ProgressContext.CreateDataSyncPlan);
                                    task2 = m_DataSyncSession.StartPrepare();
                                    m_Progress.task = task2;
                                }
                                task2.AsyncWaitHandle.WaitOne();
                                lock (m_Progress)
                                {
                                    m_Progress.task = null;
                                }

                                if (task.State != TaskState.Cancelled && task2.State != TaskState.Completed)
                                    throw new InvalidOperationException(string.Format("Failed to build data synchronization plan: {0}", task2.Error.Message), task2.Error);
                            }

                            if (task.State == TaskState.Cancelled)
                                return null;

                            IAsyncTask task3;
                            lock (m_Progress)
                            {
                                m_Progress.SetContext(ProgressContext.CreateDataSyncScript);
                                task3 = m_DataSyncSession.StartSynchronize();
                                m_Progress.BeginTask(task3, 0.95f);
                            }
                            task3.AsyncWaitHandle.WaitOne();
                            lock (m_Progress)
                            {
                                m_Progress.CompleteTask();
                            }

                            if (task.State != TaskState.Cancelled)
                            {
                                SqlDataSyncSessionResult result2 = (SqlDataSyncSessionResult)task3.Result;
                                if (result2.IsFailed)
                                    throw new InvalidOperationException(string.Format("Failed to copy table data: {0}", result2.Errors[0].Error.Message), result2.Errors[0].Error);
                            }
                        }
                        finally
                        {
                            lock (this)
                            {
                                m_DataSyncSession = null;
                            }
                        }
                    }

                    // Records the copy duration. The started flag is set only after the copy step
                    // has finished.
                    result.SetIdleTime(DateTime.Now - time);

                    result.SetIsStarted(true);
                }
            }
            finally
            {
                // Drops the temporary copy when it was not already dropped after reading, whether
                // the output succeeded or not.
                if (UseTempCopy && !needRestoreScript && tempDatabase != null)
                    DropDBCopy(tempDatabase);
            }
        }
        catch (Exception exception)
        {
            // Errors end up in the result, so Run and GetResult return a record instead of the
            // exception propagating.
            result.SetError(exception);
        }
        finally
        {
            m_Progress.SetContext(ProgressContext.Finished);
            m_Progress.SetStage(ProgressStage.None);

            // A cancelled run is marked with SetIsFaulted. Otherwise the run counts as completed
            // exactly when no error was stored.
            if (task.State == TaskState.Cancelled)
                result.SetIsFaulted(true);
            else
                result.SetIsCompleted(result.GetError() == null);

            result.SetFinishedAt(DateTime.Now);
            // Assigned before Cleanup because Cleanup reads m_Result to decide which files to
            // delete.
            m_Result = result;

            Cleanup();
        }

        return m_Result;
    }

    #endregion

    #region Backup_DAC

    /// <summary>
    /// Exports the database as a BACPAC to blob storage through DACService, with an optional
    /// temporary copy first. The two stages get raw weights of 50 each rather than fractions. An
    /// error is stored in the result and then rethrown, and the finally block always drops the copy
    /// and stores the result.
    /// </summary>
    private object Backup_DAC(AsyncTask task)
    {
        JobRecord result = new JobRecord();
        result.SetStartedAt(DateTime.Now);

        string sourceDatabase = SourceSettings.Category;

        string tempDatabase = null;
        try
        {
            try
            {
                if (UseTempCopy)
                {
                    m_Progress.AdvanceStage(ProgressStage.TempCopy, 50);
                    m_Progress.BeginTask(null, 1);

                    string tempDatabase2 = sourceDatabase + "_TMP" + new Random(Environment.TickCount).Next(0, 999999).ToString().PadLeft(6, '0');
                    DateTime time = DateTime.Now;
                    CreateDBCopy(task, sourceDatabase, tempDatabase2);
                    result.SetWaitTime(DateTime.Now - time);

                    sourceDatabase = tempDatabase2;
                    tempDatabase = tempDatabase2;

                    m_Progress.CompleteTask();
                }

                m_Progress.AdvanceStage(ProgressStage.CopyingToCloud, 50);

                // The export uses the source login and database directly, not
                // CreateSqlConnectionString, so Reference and Remark have no effect on this path.
                DACService service = new DACService();
                Devart.DACWebService.ConnectionInfo connectionInfo = new Devart.DACWebService.ConnectionInfo();
                connectionInfo.ServerName = SourceSettings.Label;
                connectionInfo.UserName = SourceSettings.Title;
                connectionInfo.Password = SourceSettings.Summary;
                connectionInfo.DatabaseName = sourceDatabase;
                Devart.StorageSettings settings = new Devart.StorageSettings();
                // A trailing ".bacpac" (case-sensitive) is removed and then added back in the URL,
                // so "db.bacpac" and "db" both export to ".../db.bacpac".
                string fileName = StorageSettings.GetDatabase();
                if (fileName.EndsWith(".bacpac"))
                    fileName = fileName.Substring(0, fileName.Length - 7);
                // The account name picks the blob host, GetHost gives the container and the file
                // name gives the blob.
                settings.BlobUrl = string.Format("http://{0}.blob.core.windows.net/{1}/{2}.bacpac", CloudSettings.GetUserName(), StorageSettings.GetHost(), fileName);
                settings.AccessKey = CloudSettings.GetPassword();
                // GetRememberMe chooses whether the key is sent as a storage account key or as a
                // shared access key.
                settings.AccessKeyType = CloudSettings.GetRememberMe() ? DACService.StorageAccessKey : DACService.SharedAccessKey;
                // The list is thrown away. The call only creates the container when it is missing.
                CreateContainer(new List<object>(), CloudSettings, StorageSettings.GetHost());
                service.Export(connectionInfo, settings);
            }
            catch (Exception exception)
            {
                result.SetError(exception);
                throw;
            }
        }
        finally
        {
            m_Progress.CompleteTask();
            // The copy is dropped whether the export succeeded or failed.
            if (UseTempCopy && tempDatabase != null)
                DropDBCopy(tempDatabase);
            result.SetIsCompleted(result.GetError() == null);
            result.SetFinishedAt(DateTime.Now);
            m_Result = result;
        }

        return m_Result;
    }

    #endregion

    #region DatabaseCopy

    /// <summary>
    /// Runs CREATE DATABASE ... AS COPY OF on master, then polls once a second until the copy
    /// leaves the copying state, writing its progress into taskProgress. If the copy was created
    /// but never confirmed, because of an error or a cancellation, the finally block drops it.
    /// </summary>
    private void CreateDBCopy(AsyncTask asyncTask, string sourceDatabase, string tempDatabase)
    {
        bool created = false;
        bool successful = false;
        try
        {
            string masterConnectionString = CreateSqlConnectionString(SourceSettings, "master");

            using (SqlConnection masterConnection = new SqlConnection(masterConnectionString))
            {
                m_Progress.SetContext(ProgressContext.ConnectToMaster);

                masterConnection.Open();

                if (asyncTask.State == TaskState.Cancelled)
                    return;

                using (SqlCommand command = masterConnection.CreateCommand())
                {
                    // Both names are quoted with SqlIdentifier.Quote, since database names cannot
                    // be passed as parameters in this statement.
                    command.CommandText = "CREATE DATABASE " + SqlIdentifier.Quote(tempDatabase)
                        + " AS COPY OF " + SqlIdentifier.Quote(sourceDatabase);
                    
                    try
                    {
                        m_Progress.SetContext(ProgressContext.RequestDatabaseCopying);
                        command.ExecuteNonQuery();
                    }
                    catch (Exception exception)
                    {
                        // The wrapped message includes the failed statement text.
                        throw new InvalidOperationException("Failed to create a temporary copy of the database:\r\n" + exception.Message +
                          "\r\nQuery: " + command.CommandText, exception);
                    }

                    // From here on, the finally block is responsible for removing the copy if it
                    // does not end up online.
                    created = true;

                    if (asyncTask.State == TaskState.Cancelled)
                        return;

                    // The LEFT OUTER JOIN keeps the database row even without a matching copy row.
                    // The copy columns are then NULL and are read below as 0 or an empty string.
                    command.CommandText = "SELECT\r\n" +
                      "  d.state,\r\n" +
                      "  c.percent_complete,\r\n" +
                      "  c.error_code,\r\n" +
                      "  c.error_desc\r\n" +
                      "FROM sys.databases d\r\n" +
                      "LEFT OUTER JOIN sys.dm_database_copies c\r\n" +
                      "  ON d.database_id = c.database_id\r\n" +
                      "WHERE\r\n" +
                      "  d.name = @name";
                    command.Parameters.AddWithValue("@name", tempDatabase);

                    m_Progress.SetContext(ProgressContext.WaitDatabaseCopied);

                    // Sleeps before each query. A cancellation also ends the loop with successful
                    // still false, so the finally block drops the copy.
                    while (!successful && asyncTask.State != TaskState.Cancelled)
                    {
                        System.Threading.Thread.Sleep(1000);
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read() && asyncTask.State != TaskState.Cancelled)
                            {
                                SqlDatabaseStates state = (SqlDatabaseStates)Convert.ToInt32(reader.GetValue(0));
                                if (state == SqlDatabaseStates.Copying)
                                {
                                    float progress = reader.IsDBNull(1) ? 0 : Convert.ToSingle(reader.GetValue(1));
                                    // percent_complete runs from 0 to 100 and is scaled to a
                                    // fraction. For example, 37.5 becomes 0.375.
                                    m_Progress.taskProgress = progress * 0.01f;
                                    int errorCode = reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader.GetValue(2));
                                    string errorDesc = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
                                    if (errorCode != 0)
                                        throw new InvalidOperationException("The creation of a temporary copy of the database has failed (code = " + errorCode + "): " + errorDesc);
                                }
                                else
                                {
                                    // Any state other than copying ends the polling. Only the
                                    // online state returns normally; any other state throws with
                                    // its name in the message.
                                    successful = true;
                                    if (state != SqlDatabaseStates.Online)
                                        throw new InvalidOperationException("The creation of a temporary copy of the database has failed, because the copy has '" + state + "' state.");
                                }
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            if (created && !successful)
                DropDBCopy(tempDatabase);
        }
    }

    /// <summary>
    /// Any failure is swallowed, so a failed drop never replaces the run's own result or error.
    /// </summary>
    private void DropDBCopy(string tempDatabase)
    {
        try
        {
            m_Progress.SetContext(ProgressContext.DropDatabaseCopy);

            string connectionString = CreateSqlConnectionString(SourceSettings, "master");

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "DROP DATABASE " + SqlIdentifier.Quote(tempDatabase); 
                    command.ExecuteNonQuery(); 
                }
            }
        }
        catch
        { }
    }

    #endregion

    #region Cloud upload

    /// <summary>
    /// Fills the container in a fixed order, and CreateBlob, FinalizeContainer and
    /// UpdateBlobMetaData read it by index: client 0, blob container 1, blob 2, blob stream 3. The
    /// ZipStream over the chosen stream is always added last.
    /// </summary>
    internal void OpenOutputStream(IList<object> container)
    {
        if (CloudSettings.HasCredentials())
            CreateContainer(container, CloudSettings, StorageSettings.GetHost());
        if (StorageSettings.GetUseEncryption())
        {
            Stream stream;
            if (CloudSettings.HasCredentials())
            {
                string fileName = StorageSettings.GetDatabase();
                // ".zip" is added when missing. ValidateSettings has usually removed it already,
                // so it is normally added here.
                if (!fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    fileName = fileName + ".zip";
                stream = CreateBlob(container, fileName);
            }
            else
            {
                string fileName = Path.Combine(StorageSettings.GetHost(), StorageSettings.GetDatabase());
                if (!fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    fileName = fileName + ".zip";
                // An existing file loses its read-only attribute and is deleted first, since
                // File.Create fails on a read-only file.
                if (File.Exists(fileName))
                {
                    RemoveReadOnlyAttribute(fileName);
                    File.Delete(fileName);
                }
                stream = File.Create(fileName);
            }
            ZipStream zipStream = new ZipStream(stream);
            container.Add(zipStream);
        }
    }

    /// <summary>
    /// The order matters. The ZIP is closed first so its last data reaches the blob stream. The
    /// blob stream is then closed before the properties and metadata are sent, and the ZipStream is
    /// disposed last.
    /// </summary>
    internal void CloseOutputStream(IList<object> container)
    {
        if (container.Count > 0)
        {
            if (StorageSettings.GetUseEncryption())
            {
                ZipStream zipStream = (ZipStream)container[container.Count - 1];
                zipStream.Close();
            }
            if (CloudSettings.HasCredentials())
            {
                FinalizeContainer(container);
                UpdateBlobMetaData(container);
            }
            if (StorageSettings.GetUseEncryption())
            {
                ZipStream zipStream = (ZipStream)container[container.Count - 1];
                zipStream.Dispose();
            }
            container.Clear();
        }
    }

    /// <summary>
    /// Clears only the read-only bit and leaves the other attributes as they are.
    /// </summary>
    private static void RemoveReadOnlyAttribute(string fileName)
    {
        if (File.Exists(fileName))
        {
            FileAttributes attributes = File.GetAttributes(fileName);
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                attributes = attributes & ~FileAttributes.ReadOnly;
                File.SetAttributes(fileName, attributes);
            }
        }
    }

    /// <summary>
    /// Errors are ignored, so Cleanup can try every file even if one delete fails.
    /// </summary>
    private static void DeleteFile(string fileName)
    {
        try
        {
            if (File.Exists(fileName))
            {
                RemoveReadOnlyAttribute(fileName);
                File.Delete(fileName);
            }
        }
        catch
        { }
    }

    /// <summary>
    /// The container name is lower-cased because blob container names must be lowercase. The
    /// account is created for HTTPS access, and the container is created only when it does not
    /// exist yet.
    /// </summary>
    private void CreateContainer(IList<object> container, LoginCredentials storageOptions, string containerName)
    {
        CloudStorageAccount account = null;

        StorageCredentialsAccountAndKey credentials = new StorageCredentialsAccountAndKey(storageOptions.GetUserName(), storageOptions.GetPassword());
        account = new CloudStorageAccount(credentials, true);
        CloudBlobClient blobClient = account.CreateCloudBlobClient();

        CloudBlobContainer blobContainer = blobClient.GetContainerReference(containerName.ToLowerInvariant());
        blobContainer.CreateIfNotExist();

        container.Add(blobClient);
        container.Add(blobContainer);
    }

    /// <summary>
    /// Needs CreateContainer to have filled index 1 first. Any existing blob is deleted, and the
    /// timestamp metadata and ZIP content type are set before writing starts.
    /// </summary>
    private Stream CreateBlob(IList<object> container, string blobName)
    {
        CloudBlobContainer blobContainer = (CloudBlobContainer)container[1];
        CloudBlob blob = blobContainer.GetBlobReference(blobName);
        blob.DeleteIfExists();

        // The timestamp uses UTC in the universal sortable format.
        blob.Metadata["Timestamp"] = DateTime.UtcNow.ToString("u");
        blob.Properties.ContentType = "application/zip";
        container.Add(blob);

        BlobStream blobStream = blob.OpenWrite();
        container.Add(blobStream);

        return blobStream;
    }

    private void FinalizeContainer(IList<object> container)
    {
        // Index 3 is the blob stream added by CreateBlob.
        BlobStream blobStream = (BlobStream)container[3];
        blobStream.Close();
        blobStream.Dispose();
    }

    /// <summary>
    /// Runs after the upload stream has closed. It stores what the archive holds and the source
    /// connection details, with the password passed through StringCipher.Encrypt, then sends the
    /// properties and metadata.
    /// </summary>
    private void UpdateBlobMetaData(IList<object> container)
    {
        CloudBlob blob = (CloudBlob) container[2];

        blob.Metadata["HasSchema"] = IncludeSchema.ToString();
        blob.Metadata["HasData"] = IncludeData.ToString();

        blob.Metadata["Server"] = SourceSettings.Label;
        blob.Metadata["Login"] = SourceSettings.Title;
        blob.Metadata["Password"] = StringCipher.Encrypt(SourceSettings.Summary);
        blob.Metadata["Database"] = SourceSettings.Category;

        blob.SetProperties();
        blob.SetMetadata(); 
    }

    #endregion

    /// <summary>
    /// Disposes the run's compare objects one by one, ignoring errors, and nulls them so the next
    /// run starts fresh. It then deletes local output files unless the result's cancelled flag was
    /// set, which Backup does only after the scripts are written and closed.
    /// </summary>
    private void Cleanup()
    {
        if (m_CompareResult != null)
        {
            try
            {
                m_CompareResult.Dispose();
            }
            catch { }
            m_CompareResult = null;
        }

        if (m_DataProject != null)
        {
            try
            {
                m_DataProject.Dispose();
            }
            catch { }
            m_DataProject = null;
        }

        if (m_SchemaCompare != null)
        {
            try
            {
                m_SchemaCompare.Dispose();
            }
            catch { }
            m_SchemaCompare = null;
        }

        // Applies only to local output that has a file name. Files of runs that used cloud
        // credentials are never touched.
        if (m_Result != null && !string.IsNullOrEmpty(StorageSettings.GetDatabase()) && !m_Result.GetIsCancelled() && !CloudSettings.HasCredentials())
        {
            if (StorageSettings.GetUseEncryption())
                DeleteFile(Path.Combine(StorageSettings.GetHost(), StorageSettings.GetDatabase() + ".zip"));
            else
            {
                if (IncludeSchema)
                {
                    DeleteFile(Path.Combine(StorageSettings.GetHost(), StorageSettings.GetDatabase() + "_server.sql"));
                    DeleteFile(Path.Combine(StorageSettings.GetHost(), StorageSettings.GetDatabase() + "_schema.sql"));
                }
                if (IncludeData)
                    DeleteFile(Path.Combine(StorageSettings.GetHost(), StorageSettings.GetDatabase() + "_data.sql"));
                DeleteFile(Path.Combine(StorageSettings.GetHost(), StorageSettings.GetDatabase() + "_readme.txt"));
            }
            // The restore executable path is deleted whether or not ZIP output was used.
            DeleteFile(Path.Combine(StorageSettings.GetHost(), StorageSettings.GetDatabase() + "_restore.exe"));
        }
    }


    #region Backup_Service

    /// <summary>
    /// Runs the whole backup on a remote service over TCP using BinaryMessage. One request carries
    /// the flags and settings. The method then polls every 500 ms with a status or cancel message
    /// until the service sends a result or an error. An error before any result arrives becomes a
    /// new JobRecord that holds only that error.
    /// </summary>
    private object Backup_Service(AsyncTask task)
    {
        TcpClient client = new TcpClient();
        client.ExclusiveAddressUse = false;
        try
        {
            try
            {
                try
                {
                    // GetMessage is the host and GetCode the port, the pair that ValidateSettings
                    // requires for this target.
                    client.Connect(ServiceSettings.GetMessage(), ServiceSettings.GetCode());
                }
                catch
                {
                    throw;
                }

                using (NetworkStream networkStream = client.GetStream())
                {
                    // A new id for each run. Every later message repeats it so the service can
                    // match the polls to this request.
                    Guid clientId = Guid.NewGuid();
                    BinaryMessage protocol = new BinaryMessage();
                    int flags = 0;
                    // The flags form a bitmask: schema 0x01, data 0x02, temporary copy 0x04.
                    // Schema and data without a copy give 0x03.
                    if (IncludeSchema)
                        flags |= 0x01;
                    if (IncludeData)
                        flags |= 0x02;
                    if (UseTempCopy)
                        flags |= 0x04;
                    protocol.BeginMessage(1, flags);
                    protocol.WriteGuid(clientId);
                    CompleteCommand(protocol);
                    protocol.Send(networkStream);
                    protocol.Receive(networkStream);

                    // A reply with SourceId 1 accepts the request. Any other reply carries an
                    // exception, which is wrapped and thrown.
                    if (protocol.SourceId != 1)
                    {
                        Exception error = protocol.ReadException();
                        throw new InvalidOperationException("The Azure service has rejected the backup request:\r\n" + error.Message, error);
                    }

                    while (true)
                    {
                        // After a cancellation the loop keeps polling but sends message 4 instead
                        // of 3. It still ends only when the service returns a result or an error.
                        if (task.State == TaskState.Cancelled)
                        {
                            protocol.BeginMessage(4, 0);
                            protocol.WriteGuid(clientId);
                            protocol.Send(networkStream);
                        }
                        else
                        {
                            protocol.BeginMessage(3, 0);
                            protocol.WriteGuid(clientId);
                            protocol.Send(networkStream);
                        }

                        protocol.Receive(networkStream);

                        // Reply ids: 3 carries progress, 4 the final result and -1 an error. Any
                        // other id is ignored and polling continues.
                        if (protocol.SourceId == 3)
                            ReceiveProgress(protocol);

                        else if (protocol.SourceId == 4)
                        {
                            m_Result = ReceiveResult(protocol);
                            break;
                        }
                        else if (protocol.SourceId == -1)
                        {
                            Exception exception = protocol.ReadException();
                            throw new InvalidOperationException("The Azure service returned an error:\r\n" + exception.Message, exception);
                        }

                        System.Threading.Thread.Sleep(500);
                    }

                    // Message 0 is sent once the result has arrived, before the stream is
                    // disposed.
                    protocol.BeginMessage(0, 0);
                    protocol.Send(networkStream);
                }
            }
            catch (Exception exception)
            {
                // A result that arrived before a later failure is kept rather than replaced by the
                // error.
                if (m_Result == null)
                {
                    m_Result = new JobRecord();
                    m_Result.SetError(exception);
                }
            }
        }
        finally
        {
            try
            {
                // Errors while closing are ignored so they do not hide the result.
                client.Close();
            }
            catch { }
        }

        return m_Result;
    }

    /// <summary>
    /// Appends the settings as a tag byte followed by a value, skipping empty values. The source
    /// password, Remark, storage key and domain go through StringCipher.Encrypt. Tag 0 ends the
    /// list, and the order must match what the service reads.
    /// </summary>
    private void CompleteCommand(BinaryMessage protocol)
    {
        if (!string.IsNullOrEmpty(SourceSettings.Label))
        {
            protocol.WriteByte(1);
            protocol.WriteString(SourceSettings.Label);
        }
        if (!string.IsNullOrEmpty(SourceSettings.Title))
        {
            protocol.WriteByte(2);
            protocol.WriteString(SourceSettings.Title);
        }
        if (!string.IsNullOrEmpty(SourceSettings.Summary))
        {
            protocol.WriteByte(3);
            protocol.WriteString(StringCipher.Encrypt(SourceSettings.Summary));
        }
        if (!string.IsNullOrEmpty(SourceSettings.Category))
        {
            protocol.WriteByte(4);
            protocol.WriteString(SourceSettings.Category);
        }
        if (!string.IsNullOrEmpty(SourceSettings.Reference))
        {
            protocol.WriteByte(5);
            protocol.WriteString(SourceSettings.Reference);
        }
        if (!string.IsNullOrEmpty(SourceSettings.Remark))
        {
            protocol.WriteByte(6);
            protocol.WriteString(StringCipher.Encrypt(SourceSettings.Remark));
        }
        // Tag 7 is always sent, with a fixed byte as its value.
        protocol.WriteByte(7);
        protocol.WriteByte(3);
        if (!string.IsNullOrEmpty(StorageSettings.GetHost()))
        {
            protocol.WriteByte(10);
            protocol.WriteString(StorageSettings.GetHost());
        }
        if (!string.IsNullOrEmpty(StorageSettings.GetDatabase()))
        {
            protocol.WriteByte(11);
            protocol.WriteString(StorageSettings.GetDatabase());
        }
        if (!string.IsNullOrEmpty(StorageSettings.GetUser()))
        {
            protocol.WriteByte(12);
            protocol.WriteString(StorageSettings.GetUser());
        }
        if (!string.IsNullOrEmpty(CloudSettings.GetUserName()))
        {
            protocol.WriteByte(20);
            protocol.WriteString(CloudSettings.GetUserName());
        }
        if (!string.IsNullOrEmpty(CloudSettings.GetPassword()))
        {
            protocol.WriteByte(21);
            protocol.WriteString(StringCipher.Encrypt(CloudSettings.GetPassword()));
        }
        if (!string.IsNullOrEmpty(CloudSettings.GetDomain()))
        {
            protocol.WriteByte(22);
            protocol.WriteString(StringCipher.Encrypt(CloudSettings.GetDomain()));
        }
        if (!string.IsNullOrEmpty(CloudSettings.GetDomain()))
        {
            protocol.WriteByte(23);
            protocol.WriteByte(CloudSettings.GetRememberMe() ? (byte)0x01 : (byte)0x00);
        }
        protocol.WriteByte(0);
    }

    /// <summary>
    /// Reads two bytes and five floats in the order the service writes them. All of them are
    /// written under the m_Progress lock, so a snapshot never mixes old and new values.
    /// </summary>
    private void ReceiveProgress(BinaryMessage protocol)
    {
        lock (m_Progress)
        {
            m_Progress.SetStage((ProgressStage)protocol.ReadByte());
            m_Progress.SetContext((ProgressContext)protocol.ReadByte());
            m_Progress.completedStageWeight = protocol.ReadSingle();
            m_Progress.stageWeight = protocol.ReadSingle();
            m_Progress.stageWork = protocol.ReadSingle();
            m_Progress.taskProgress = protocol.ReadSingle();
            m_Progress.taskWeight = protocol.ReadSingle();
        }
    }

    /// <summary>
    /// The fields are read strictly in the order the service writes them, and any change on one
    /// side must be made on the other.
    /// </summary>
    private JobRecord ReceiveResult(BinaryMessage protocol)
    {
        JobRecord result = new JobRecord();
        result.SetIsCompleted((protocol.ReadByte() & 1) != 0);
        result.SetIsFaulted((protocol.ReadByte() & 2) != 0);
        result.SetIsCancelled((protocol.ReadByte() & 4) != 0);
        result.SetIsStarted((protocol.ReadByte() & 8) != 0);
        result.SetError(protocol.ReadException());
        result.SetStartedAt(protocol.ReadDateTime());
        result.SetFinishedAt(protocol.ReadDateTime());
        result.SetWaitTime(protocol.ReadTimeSpan());
        result.SetActiveTime(protocol.ReadTimeSpan());
        result.SetTotalTime(protocol.ReadTimeSpan());
        result.SetPauseTime(protocol.ReadTimeSpan());
        result.SetIdleTime(protocol.ReadTimeSpan());
        return result;
    }

    #endregion
}
