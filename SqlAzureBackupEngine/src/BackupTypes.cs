/// <summary>
/// Where BackupJob writes the backup. The order matches the target list of the desktop wizard,
/// which casts the selected index to this type.
/// </summary>
public enum BackupTarget
{
    /// <summary>A database on a local SQL Server (command line: LS).</summary>
    Server,
    /// <summary>The remote backup service over TCP (command line: DS).</summary>
    DevartService,
    /// <summary>A .bacpac made by the DAC export service in blob storage (command line: AS).</summary>
    DACService,
    /// <summary>Schema and data scripts in a file or zip (command line: BF).</summary>
    Script
}

/// <summary>
/// Stage of a backup run; sent as a byte by the remote backup service.
/// </summary>
public enum ProgressStage
{
    None,
    TempCopy,
    SchemaRead,
    DataRead,
    DataReadForRestore,
    CopyingToCloud,
    BackupToDatabase
}

/// <summary>
/// What a backup run is doing within its stage; sent as a byte by the remote backup service.
/// </summary>
public enum ProgressContext
{
    Idle,
    Starting,
    ConnectToMaster,
    RequestDatabaseCopying,
    WaitDatabaseCopied,
    ReadServerInfo,
    ReadDatabaseInfo,
    ReadObjects,
    OptimizeMap,
    MapObjects,
    CloseConnections,
    CopyData,
    CreateSchemaSyncPlan,
    CreateSchemaSyncScript,
    CreateDataSyncPlan,
    CreateDataSyncScript,
    DropDatabaseCopy,
    Finished
}

/// <summary>
/// Step of a restore run; sent as an Int32 by the remote service.
/// </summary>
public enum ProgressStep
{
    None,
    ServerScript,
    SchemaScript,
    DataScript,
    Finalization
}

/// <summary>
/// Connection settings of a server: Label is the server (Data Source), Title the login, Summary
/// the password, Category the database, Reference a base connection string the fields are added
/// to, and Remark a full connection string that wins over all the fields.
/// </summary>
public sealed class StringHolder
{
    public string Label { get; set; }

    public string Title { get; set; }

    public string Summary { get; set; }

    public string Category { get; set; }

    public string Reference { get; set; }

    public string Remark { get; set; }
}
