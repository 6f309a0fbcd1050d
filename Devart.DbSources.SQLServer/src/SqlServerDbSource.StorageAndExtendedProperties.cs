/*
 * Reads SQL Server catalog data into entity objects: database rows, file groups, partition
 * schemes, partitions, and the extended properties of keys and indexes. The AddStorageTasks and
 * Create*Task methods wrap the storage loaders in LoadTask objects that report progress. Each
 * loader opens a connection, runs a version-dependent query, counts its rows for progress, reads
 * each row through a matching Read* helper, and publishes read-only collections on the schema.
 * LoadExtendedProperties and LinkChildObjects share two lookup dictionaries through the owning
 * job's Data slots. LinkChildObjects must run after LoadExtendedProperties has stored them, and
 * after tables, views, keys and indexes are available.
 */
using System;
using System.Collections.Generic;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using System.Data.SqlClient;
using Devart.Parallel;
using System.Data;

/// <summary>
/// SQL Server database source.
/// </summary>
public partial class SqlServerDbSource : ISqlDbSourceInternal {

  /// <summary>
  /// Reads database from a reader at the current position.
  /// </summary>
  private SqlDatabase ReadDatabase(SqlDataReader reader, bool shortCatalog, bool isSqlServerCe, bool loadVersion) {
    // The row layout depends on the flags. Columns 0 to 4 are always read. Columns 5 to 35 are
    // read only when shortCatalog is false, and columns 36 and 37 only when loadVersion is also
    // true.
    SqlDatabase ns = new SqlDatabase();
    ((ServerEntity) ns).SetServerInfo(this.Context);
    ((DbEntity) ns).ID = Convert.ToInt64(reader.GetValue(0));
    ((DbEntity) ns).Name = reader.GetString(1);
    ns.SetCompatibilityLevel(Convert.ToInt32(reader.GetValue(2)));
    // A null collation becomes an empty string rather than null, so callers never receive null
    // here.
    ns.SetCollationName(reader.IsDBNull(3) ? string.Empty : reader.GetString(3));
    int num = Convert.ToInt32(reader.GetValue(4));
    // In the short catalog, column 4 is a status bitmask, and the first matching bit wins. For
    // example, 640 (512 + 128) yields Recovering because bit 128 is tested before 512. A value
    // with none of the tested bits yields Online.
    if (shortCatalog) {
      if ((num & 128) != 0)
        ns.SetState(SqlDatabaseStates.Recovering);
      else if ((num & 256) != 0)
        ns.SetState(SqlDatabaseStates.Suspect);
      else if ((num & 512) != 0)
        ns.SetState(SqlDatabaseStates.Offline);
      else if ((num & 32768) != 0)
        ns.SetState(SqlDatabaseStates.Emergency);
      else
        ns.SetState(SqlDatabaseStates.Online);
      // The read-only bit is tested on its own, so a database can be both Offline and read-only.
      if ((num & 1024) != 0)
        ns.SetIsReadOnly(true);
    }
    else {
      // In the full catalog, column 4 is cast straight to SqlDatabaseStates, so its numeric values
      // must match that enum.
      ns.SetState((SqlDatabaseStates) num);
      // A null source database id is stored as 0.
      if (reader.IsDBNull(5))
        ns.SetSnapshotSourceId(0);
      else
        ns.SetSnapshotSourceId(Convert.ToInt32(reader.GetValue(5)));
      ns.SetIsReadOnly(Convert.ToBoolean(reader.GetValue(6)));
      if (!reader.IsDBNull(7)) {
        byte[] array = (byte[]) reader.GetValue(7);
      }
      // Nullable columns are skipped when null, which leaves the entity's default value in place.
      if (!reader.IsDBNull(8))
        ns.SetUserAccess((TargetKind) (int) reader.GetByte(8));
      // Each boolean column from 9 to 13 adds one flag, and a null or false value leaves that flag
      // clear. For example, only column 10 true gives Insert alone.
      PermissionFlags databaseOptions = 0;
      if (!reader.IsDBNull(9) && reader.GetBoolean(9))
        databaseOptions |= PermissionFlags.Select;
      if (!reader.IsDBNull(10) && reader.GetBoolean(10))
        databaseOptions |= PermissionFlags.Insert;
      if (!reader.IsDBNull(11) && reader.GetBoolean(11))
        databaseOptions |= PermissionFlags.Update;
      if (!reader.IsDBNull(12) && reader.GetBoolean(12))
        databaseOptions |= PermissionFlags.Delete;
      if (!reader.IsDBNull(13) && reader.GetBoolean(13))
        databaseOptions |= PermissionFlags.Execute;
      ns.SetAutoOptions(databaseOptions);
      if (!reader.IsDBNull(14))
        ns.SetSnapshotIsolationState((ServerRole) (int) reader.GetByte(14));
      if (!reader.IsDBNull(15))
        ns.SetReadCommittedSnapshot(reader.GetBoolean(15));
      if (!reader.IsDBNull(16))
        ns.SetRecoveryModel((AccessLevel) (int) reader.GetByte(16));
      if (!reader.IsDBNull(17))
        ns.SetPageVerifyOptions((IndexKind) (int) reader.GetByte(17));
      // Columns 18 to 26 map in order to the nine ObjectAttributes flags, from Flag1 through
      // Flag256.
      ObjectAttributes databasePermissions = 0;
      if (!reader.IsDBNull(18) && reader.GetBoolean(18))
        databasePermissions |= ObjectAttributes.Flag1;
      if (!reader.IsDBNull(19) && reader.GetBoolean(19))
        databasePermissions |= ObjectAttributes.Flag2;
      if (!reader.IsDBNull(20) && reader.GetBoolean(20))
        databasePermissions |= ObjectAttributes.Flag4;
      if (!reader.IsDBNull(21) && reader.GetBoolean(21))
        databasePermissions |= ObjectAttributes.Flag8;
      if (!reader.IsDBNull(22) && reader.GetBoolean(22))
        databasePermissions |= ObjectAttributes.Flag16;
      if (!reader.IsDBNull(23) && reader.GetBoolean(23))
        databasePermissions |= ObjectAttributes.Flag32;
      if (!reader.IsDBNull(24) && reader.GetBoolean(24))
        databasePermissions |= ObjectAttributes.Flag64;
      if (!reader.IsDBNull(25) && reader.GetBoolean(25))
        databasePermissions |= ObjectAttributes.Flag128;
      if (!reader.IsDBNull(26) && reader.GetBoolean(26))
        databasePermissions |= ObjectAttributes.Flag256;
      ns.SetSqlOptions(databasePermissions);
      // Columns 27 and 28 each add one flag, using the same null-or-false rule as above.
      AccessFlags databaseReadablePermissions = 0;
      if (!reader.IsDBNull(27) && reader.GetBoolean(27))
        databaseReadablePermissions |= AccessFlags.Read;
      if (!reader.IsDBNull(28) && reader.GetBoolean(28))
        databaseReadablePermissions |= AccessFlags.Write;
      ns.SetCursorOptions(databaseReadablePermissions);
      if (!reader.IsDBNull(29))
        ns.SetIsFulltextEnabled(reader.GetBoolean(29));
      ExecutionFlags databaseWritablePermissions = 0;
      if (!reader.IsDBNull(30) && reader.GetBoolean(30))
        databaseWritablePermissions |= ExecutionFlags.Read;
      if (!reader.IsDBNull(31) && reader.GetBoolean(31))
        databaseWritablePermissions |= ExecutionFlags.Write;
      ns.SetExternalAccessOptions(databaseWritablePermissions);
      // A null value leaves the parameterization mode unset. Otherwise true maps to On and false
      // to Off.
      if (!reader.IsDBNull(32))
        ns.SetParameterizationMode(reader.GetBoolean(32) ? ToggleMode.On : ToggleMode.Off);
      // Columns 33 to 35 are read without a null check, so the query must never return null there,
      // or the typed getters throw.
      ns.SetServiceBrokerId(reader.GetGuid(33));
      ns.SetIsBrokerEnabled(reader.GetBoolean(34));
      ns.SetIsDateCorrelationOn(reader.GetBoolean(35));
      // Columns 36 and 37 exist only when the caller asks for them, so loadVersion must match the
      // query that produced the reader.
      if (loadVersion) {
        if (!reader.IsDBNull(36))
          ns.SetIsEncrypted(reader.GetBoolean(36));
        if (!reader.IsDBNull(37))
          ns.SetHonorBrokerPriority(reader.GetBoolean(37));
      }
    }
    return ns;
  }

  private void PrepareCommand(SqlCommand command, SqlDatabase parent) {
  }

  /// <summary>
  /// Adds the tasks that load file groups, partition schemes and partitions.
  /// </summary>
  protected void AddStorageTasks(TaskJob task, SqlDatabase parent) {
    // Azure SQL Database is skipped entirely, so no storage tasks are added for it.
    if (serverInfo2.Edition != SqlServerEditions.Azure) {
      // One task loads both file groups and partition schemes, so it is added when either part is
      // missing. Partition schemes count only on versions that support partitions. For example,
      // file groups loaded and schemes missing on a partition-capable server still adds the task.
      if (!((DbEntity) parent).IsPartAvailable("FileGroups") || (SqlServerVersions.SupportsPartitions(serverInfo2.Version) && !((DbEntity) parent).IsPartAvailable("PartitionSchemes")))
        task.AddTask(CreateFileGroupTask());
      // Partitions get a separate task, which is added only on versions that support partitions
      // and only if partitions are not already available.
      if (SqlServerVersions.SupportsPartitions(serverInfo2.Version) && !((DbEntity) parent).IsPartAvailable("Partitions"))
        task.AddTask(CreatePartitionTask());
    }
  }

  /// <summary>
  /// Creates an asynchronous task that loads file groups.
  /// </summary>
  protected LoadTask CreateFileGroupTask() {
    // The task takes the loader, a progress accessor and the shared Scheduler. The tracker is then
    // attached with a weight of 20, while the partition task uses 10.
    LoadTask asyncTask = new LoadTask(new Func<LoadTask, object>(this.LoadFileGroups), new Func<LoadTask, object>(ProgressTracker.GetTrackerOf), Scheduler);
    ProgressTracker.Attach((IAsyncTask) asyncTask, 20f);
    return asyncTask;
  }

  /// <summary>
  /// Creates an asynchronous task that loads partitions.
  /// </summary>
  protected LoadTask CreatePartitionTask() {
    LoadTask asyncTask = new LoadTask(new Func<LoadTask, object>(this.LoadPartitions), new Func<LoadTask, object>(ProgressTracker.GetTrackerOf), Scheduler);
    ProgressTracker.Attach((IAsyncTask) asyncTask, 10f);
    return asyncTask;
  }

  /// <summary>
  /// Loads file groups.
  /// </summary>
  protected object LoadFileGroups(LoadTask task) {
    // The load context carries the schema that the loaded collections are attached to.
    LoadContext loadContext = LoadContext.GetContext((IAsyncTask) task);
    SqlConnection sqlConnection = OpenConnection();
    // The outer finally returns the connection through ReleaseConnection on every path, including
    // cancellation and exceptions.
    try {
    if ((task.State == TaskState.Cancelled))
      return null;
    SqlCommand sqlCommand = sqlConnection.CreateCommand();
    try {
      // The command is bound to the schema's database through UseDatabase before any query text is
      // set or run.
      this.UseDatabase(loadContext.Schema, sqlCommand);
      bool flag = SqlServerVersions.IsSql2000(serverInfo2.Version);
      // The legacy query returns only file groups, with the status bitmask. The catalog query also
      // returns partition schemes, and is ordered by data space id.
      sqlCommand.CommandText = flag ? "SELECT groupid, groupname, status FROM sysfilegroups WITH(NOLOCK)" : "SELECT\r\n  RTRIM(ds.type),\r\n  ds.data_space_id,\r\n  ds.name,\r\n  ds.is_default,\r\n  fg.filegroup_guid,\r\n  fg.is_read_only,\r\n  ps.function_id\r\nFROM sys.data_spaces ds WITH(NOLOCK)\r\nLEFT OUTER JOIN sys.filegroups fg WITH(NOLOCK)\r\n  ON ds.data_space_id = fg.data_space_id\r\nLEFT OUTER JOIN sys.partition_schemes ps WITH(NOLOCK)\r\n  ON ds.data_space_id = ps.data_space_id\r\nORDER BY ds.data_space_id ASC";
      // The rows are counted first to give a denominator for progress reporting.
      int num = this.CountRows(sqlCommand);
      if ((task.State == TaskState.Cancelled))
        return null;
      // An empty result still publishes empty collections, so the schema ends up with loaded but
      // empty parts rather than missing ones.
      if (num == 0) {
        loadContext.Schema.SetFileGroups((IDbEntityCollection) new DbEntityCollection());
        loadContext.Schema.SetPartitionSchemes((IDbEntityCollection) new DbEntityCollection());
        return null;
      }
      int num2 = 0;
      SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
      try {
        if ((task.State == TaskState.Cancelled)) {
          sqlCommand.Dispose();
          return null;
        }
        // The two collections stay writable while rows are added and are locked before they are
        // published.
        DbEntityCollection dbEntityCollection = new DbEntityCollection();
        dbEntityCollection.IsReadOnly = false;
        DbEntityCollection dbEntityCollection2 = new DbEntityCollection();
        dbEntityCollection2.IsReadOnly = false;
        while (sqlDataReader.Read()) {
          // On the legacy catalog every row is a file group, so the partition-scheme collection
          // stays empty.
          if (flag) {
            FileGroup sqlFileGroup = ReadFileGroup(sqlDataReader);
            ((DbEntity) sqlFileGroup).Parent = (IDbEntity) loadContext.Schema;
            dbEntityCollection.Add((IDbEntity) sqlFileGroup);
          }
          else {
            SqlContainedObject dataSpace = ReadDataSpace(sqlDataReader);
            ((DbEntity) dataSpace).Parent = (IDbEntity) loadContext.Schema;
            // Rows are routed by the EntityType of the object that ReadDataSpace built.
            if (((DbEntity) dataSpace).EntityType == "PartitionScheme")
              dbEntityCollection2.Add((IDbEntity) dataSpace);
            else
              dbEntityCollection.Add((IDbEntity) dataSpace);
          }
          // Progress is the fraction of rows read so far. For example, the 10th of 40 rows reports
          // 0.25.
          ProgressTracker.SetProgress((IAsyncTask) task, (float) (++num2) / (float) num);
          // Cancelling mid-loop returns before anything is published, so the schema keeps whatever
          // file groups it had before.
          if ((task.State == TaskState.Cancelled)) {
            sqlCommand.Dispose();
            return null;
          }
        }
        // Both collections are locked and published only after every row has been read.
        dbEntityCollection.IsReadOnly = true;
        loadContext.Schema.SetFileGroups((IDbEntityCollection) dbEntityCollection);
        dbEntityCollection2.IsReadOnly = true;
        loadContext.Schema.SetPartitionSchemes((IDbEntityCollection) dbEntityCollection2);
      }
      finally {
        if (sqlDataReader != null)
          sqlDataReader.Dispose();
      }
    }
    finally {
      if (sqlCommand != null)
        sqlCommand.Dispose();
    }
    }
    finally {
      this.ReleaseConnection(sqlConnection);
    }
    return null;
  }

  /// <summary>
  /// Loads partitions.
  /// </summary>
  protected object LoadPartitions(LoadTask task) {
    LoadContext loadContext = LoadContext.GetContext((IAsyncTask) task);
    SqlConnection sqlConnection = OpenConnection();
    try {
    if ((task.State == TaskState.Cancelled))
      return null;
    SqlCommand sqlCommand = sqlConnection.CreateCommand();
    try {
      this.UseDatabase(loadContext.Schema, sqlCommand);
      // The same flag chooses the query and tells ReadPartition whether column 4 exists.
      bool flag = SqlServerVersions.LacksDataCompression(serverInfo2.Version);
      // Both queries keep only rows with a nonzero index_id whose object type is U or V. They sort
      // by object, then index, then partition number.
      sqlCommand.CommandText = flag ? "SELECT\r\n  p.partition_id,\r\n  p.partition_number,\r\n  p.object_id,\r\n  p.index_id\r\nFROM sys.partitions p WITH(NOLOCK)\r\nJOIN sys.objects o WITH(NOLOCK)\r\n  ON p.object_id = o.object_id\r\nWHERE p.index_id <> 0 AND RTRIM(o.type) IN ('U', 'V')\r\nORDER BY p.object_id ASC, p.index_id ASC, p.partition_number ASC" : "SELECT\r\n  p.partition_id,\r\n  p.partition_number,\r\n  p.object_id,\r\n  p.index_id,\r\n  p.data_compression\r\nFROM sys.partitions p WITH(NOLOCK)\r\nJOIN sys.objects o WITH(NOLOCK)\r\n  ON p.object_id = o.object_id\r\nWHERE p.index_id <> 0 AND RTRIM(o.type) IN ('U', 'V')\r\nORDER BY p.object_id ASC, p.index_id ASC, p.partition_number ASC";
      int num = this.CountRows(sqlCommand);
      if ((task.State == TaskState.Cancelled))
        return null;
      // An empty result still publishes an empty partition collection.
      if (num == 0) {
        loadContext.Schema.SetPartitions((IDbEntityCollection) new DbEntityCollection());
        return null;
      }
      int num2 = 0;
      SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
      try {
        if ((task.State == TaskState.Cancelled)) {
          sqlCommand.Dispose();
          return null;
        }
        DbEntityCollection dbEntityCollection = new DbEntityCollection();
        dbEntityCollection.IsReadOnly = false;
        while (sqlDataReader.Read()) {
          // Every partition is parented to the schema, not to its table. The table and the index
          // are recorded only as ids.
          TablePartition sqlPartition = ReadPartition(sqlDataReader, flag);
          ((DbEntity) sqlPartition).Parent = (IDbEntity) loadContext.Schema;
          dbEntityCollection.Add((IDbEntity) sqlPartition);
          ProgressTracker.SetProgress((IAsyncTask) task, (float) (++num2) / (float) num);
          if ((task.State == TaskState.Cancelled)) {
            sqlCommand.Dispose();
            return null;
          }
        }
        dbEntityCollection.IsReadOnly = true;
        loadContext.Schema.SetPartitions((IDbEntityCollection) dbEntityCollection);
      }
      finally {
        if (sqlDataReader != null)
          sqlDataReader.Dispose();
      }
    }
    finally {
      if (sqlCommand != null)
        sqlCommand.Dispose();
    }
    }
    finally {
      this.ReleaseConnection(sqlConnection);
    }
    return null;
  }

  /// <summary>
  /// Reads a file group from a reader at the current position.
  /// </summary>
  protected FileGroup ReadFileGroup(SqlDataReader reader) {
    // Builds a file group from the legacy catalog: column 0 is the id, column 1 the name and
    // column 2 the status.
    FileGroup sqlFileGroup = new FileGroup();
    ((ServerEntity) sqlFileGroup).SetServerInfo(this.Context);
    ((DbEntity) sqlFileGroup).ID = (long) Convert.ToInt32(reader.GetValue(0));
    ((DbEntity) sqlFileGroup).Name = reader.GetString(1);
    int num = Convert.ToInt32(reader.GetValue(2));
    // Bit 16 marks the default group and bit 8 marks a read-only group. For example, status 24
    // sets both.
    sqlFileGroup.SetIsDefault((num & 16) != 0);
    sqlFileGroup.SetIsReadOnly((num & 8) != 0);
    // The legacy status bitmask is not tested for filestream, so the flag is always false on this
    // path.
    sqlFileGroup.SetIsFilestreamGroup(false);
    return sqlFileGroup;
  }

  /// <summary>
  /// Reads a file group or a partition scheme from a reader at the current position.
  /// </summary>
  protected SqlContainedObject ReadDataSpace(SqlDataReader reader) {
    // Column 0 is trimmed in SQL, so the comparisons below can match the exact two-letter codes.
    string str = reader.GetString(0);
    PartitionScheme partitionScheme;
    if (str == "PS") {
      partitionScheme = new PartitionScheme();
      ((ServerEntity) partitionScheme).SetServerInfo(this.Context);
      ((DbEntity) partitionScheme).ID = (long) Convert.ToInt32(reader.GetValue(1));
      ((DbEntity) partitionScheme).Name = reader.GetString(2);
      // Only partition schemes read column 6, which is the partition function id from the
      // partition_schemes join.
      partitionScheme.SetFunctionId(Convert.ToInt32(reader.GetValue(6)));
      return (SqlContainedObject) partitionScheme;
    }
    // Both FD and FG produce a FileGroup, and FD marks it as a filestream group. Any other code
    // throws, which aborts the whole load.
    bool flag = str == "FD";
    if (!flag && str != "FG")
      throw new InvalidOperationException(string.Format("Unexpected data space of type '{0}'.", (object) str));
    FileGroup sqlFileGroup = new FileGroup();
    ((ServerEntity) sqlFileGroup).SetServerInfo(this.Context);
    ((DbEntity) sqlFileGroup).ID = (long) Convert.ToInt32(reader.GetValue(1));
    ((DbEntity) sqlFileGroup).Name = reader.GetString(2);
    sqlFileGroup.SetIsDefault(Convert.ToBoolean(reader.GetValue(3)));
    // The guid comes from a left join and may be null. In that case the file group's guid is left
    // unset.
    if (!reader.IsDBNull(4))
      sqlFileGroup.SetGuid(reader.GetGuid(4));
    sqlFileGroup.SetIsReadOnly(Convert.ToBoolean(reader.GetValue(5)));
    sqlFileGroup.SetIsFilestreamGroup(flag);
    return (SqlContainedObject) sqlFileGroup;
  }

  /// <summary>
  /// Reads a partition from a reader at the current position.
  /// </summary>
  protected TablePartition ReadPartition(SqlDataReader reader, bool noDataCompression) {
    // Column order is partition id, partition number, object id, index id and, when present, data
    // compression.
    TablePartition sqlPartition = new TablePartition();
    ((ServerEntity) sqlPartition).SetServerInfo(this.Context);
    ((DbEntity) sqlPartition).ID = Convert.ToInt64(reader.GetValue(0));
    sqlPartition.SetOrdinal(Convert.ToInt32(reader.GetValue(1)));
    sqlPartition.SetTableId(Convert.ToInt32(reader.GetValue(2)));
    sqlPartition.SetIndexId(Convert.ToInt32(reader.GetValue(3)));
    // When the query has no data_compression column, SourceRole.Primary is used as the value
    // instead of reading column 4.
    sqlPartition.SetDataCompression(noDataCompression ? SourceRole.Primary : (SourceRole) Convert.ToInt32(reader.GetValue(4)));
    return sqlPartition;
  }

  /// <summary>
  /// Loads extended properties of keys and indexes of a database.
  /// </summary>
  /// <param name="task" >Asynchronous task</param>
  /// <returns>null</returns>
  protected object LoadExtendedProperties(LoadTask task) {
    // The task items are expected to hold the owning job at index 0 and the database at index 1.
    TaskJob owner = (TaskJob) task.Items[0];
    SqlDatabase database = (SqlDatabase) task.Items[1];
    var objectProperties = new Dictionary<int, DbEntityCollection>();
    var indexProperties = new Dictionary<int, Dictionary<int, DbEntityCollection>>();
    // The dictionaries are stored under a lock on the job's Data, and before the query runs. This
    // means LinkChildObjects finds them even when this load is cancelled or returns no rows.
    lock (owner.Data) {
      owner.Data[83] = objectProperties;
      owner.Data[84] = indexProperties;
    }

    SqlConnection sqlConnection = OpenConnection();
    try {
    if ((task.State == TaskState.Cancelled))
      return null;
    SqlCommand sqlCommand = sqlConnection.CreateCommand();
    try {
      UseDatabase(database, sqlCommand);
      // The two queries return the same column layout, but their class codes differ: 3 and 6 in
      // the legacy catalog, 1 and 7 otherwise.
      bool legacyCatalog = SqlServerVersions.IsSql2000(serverInfo2.Version);
      sqlCommand.CommandText = legacyCatalog
        ? @"SELECT
  e.type,
  e.id,
  e.smallid,
  RTRIM(o.xtype),
  o.parent_obj,
  e.name,
  SQL_VARIANT_PROPERTY(e.value,'BaseType'),
  SQL_VARIANT_PROPERTY(e.value,'Precision'),
  SQL_VARIANT_PROPERTY(e.value,'Scale'),
  SQL_VARIANT_PROPERTY(e.value,'MaxLength'),
  SQL_VARIANT_PROPERTY(e.value,'Collation'),
  e.value
FROM sysproperties e WITH(NOLOCK)
LEFT OUTER JOIN sysobjects o WITH(NOLOCK)
 ON e.id = o.id AND RTRIM(o.xtype) IN ('F','PK','UQ')
WHERE (e.type = 3 AND o.id IS NOT NULL) OR e.type = 6"
        : @"SELECT
  e.class,
  e.major_id,
  e.minor_id,
  RTRIM(o.type) AS type,
  o.parent_object_id,
  e.name,
  SQL_VARIANT_PROPERTY(e.value,'BaseType'),
  SQL_VARIANT_PROPERTY(e.value,'Precision'),
  SQL_VARIANT_PROPERTY(e.value,'Scale'),
  SQL_VARIANT_PROPERTY(e.value,'MaxLength'),
  SQL_VARIANT_PROPERTY(e.value,'Collation'),
  e.value
FROM sys.extended_properties e WITH(NOLOCK)
LEFT OUTER JOIN sys.objects o WITH(NOLOCK)
 ON e.major_id = o.object_id AND type IN ('F','PK','UQ')
WHERE (e.class = 1 AND o.object_id IS NOT NULL) OR e.class = 7";
      int count = this.CountRows(sqlCommand);
      if ((task.State == TaskState.Cancelled))
        return null;
      // With no rows, both dictionaries stay registered but empty.
      if (count == 0)
        return null;
      int loadedAll = 0;
      SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
      try {
        if ((task.State == TaskState.Cancelled)) {
          sqlCommand.Dispose();
          return null;
        }
        while (sqlDataReader.Read()) {
          char entityType;
          int entityId;
          int parentEntityId;
          // ReadExtendedProperty reports which dictionary the property belongs in and the ids to
          // file it under.
          var exprProp = ReadExtendedProperty(sqlDataReader, legacyCatalog, out entityType, out entityId, out parentEntityId);
          DbEntityCollection collection = null;
          // 'O' properties are keyed by object id. 'I' properties are keyed by the table or view
          // id and then the index id. For example, major_id 100 and minor_id 2 go under
          // indexProperties[100][2].
          switch (entityType) {
            case 'O':
              if (!objectProperties.TryGetValue(entityId, out collection)) {
                collection = new DbEntityCollection();
                objectProperties.Add(entityId, collection);
              }
              break;
            case 'I':
              Dictionary<int, DbEntityCollection> dictionary;
              if (!indexProperties.TryGetValue(entityId, out dictionary)) {
                dictionary = new Dictionary<int, DbEntityCollection>();
                indexProperties.Add(entityId, dictionary);
              }

              if (!dictionary.TryGetValue(parentEntityId, out collection)) {
                collection = new DbEntityCollection();
                dictionary.Add(parentEntityId, collection);
              }

              break;
          }
          // Each collection is unlocked only for the single add and locked again right after, so
          // it is read-only between rows.
          if (collection != null) {
            collection.IsReadOnly = false;
            collection.Add((IDbEntity) exprProp);
            collection.IsReadOnly = true;
          }

          // Progress advances once per row, whichever dictionary the row went into.
          ProgressTracker.SetProgress((IAsyncTask) task, (float) (++loadedAll) / (float) count);
          if (!(task.State == TaskState.Cancelled))
            continue;
          sqlCommand.Dispose();
          return null;
        }
      }
      finally {
        if (sqlDataReader != null)
          sqlDataReader.Dispose();
      }
    }
    finally {
      if (sqlCommand != null)
        sqlCommand.Dispose();
    }
    }
    finally {
      this.ReleaseConnection(sqlConnection);
    }
    return null;
  }

  /// <summary>
  /// Assigns the loaded extended properties to keys and indexes of tables and views.
  /// </summary>
  /// <param name="task" >Asynchronous task</param>
  /// <returns>null</returns>
  protected object LinkChildObjects(LoadTask task) {
    // Expects the same item layout as LoadExtendedProperties, and reads the dictionaries it stored
    // under the same Data slots.
    TaskJob owner = (TaskJob) task.Items[0];
    SqlDatabase database = (SqlDatabase) task.Items[1];
    Dictionary<int, DbEntityCollection> objectProperties;
    Dictionary<int, Dictionary<int, DbEntityCollection>> indexProperties;
    lock (owner.Data) {
      objectProperties = (Dictionary<int, DbEntityCollection>) owner.Data[83];
      indexProperties = (Dictionary<int, Dictionary<int, DbEntityCollection>>) owner.Data[84];
    }

    // Tables and views are processed only if they were loaded. Each key or index within them is
    // handled only if that part is available.
    if (((DbEntity) database).IsPartAvailable("Tables")) {
      IDbEntityCollection dbEntityCollections = database.Tables;
      for (int i = 0; i < dbEntityCollections.Count; i++) {
        SqlTable sqlTable = (SqlTable) dbEntityCollections[i];
        if (((DbEntity) sqlTable).IsPartAvailable("UniqueKeys")) {
          IDbEntityCollection uniqueKeys = sqlTable.UniqueKeys;
          for (int k = 0; k < uniqueKeys.Count; k++) {
            UniqueKey sqlUniqueKey = (UniqueKey) uniqueKeys[k];
            DbEntityCollection properties;
            // Keys are matched by object id, cast to int to fit the dictionary keys. A key with no
            // properties gets an empty collection, so every visited key ends up with a non-null
            // collection.
            if (!objectProperties.TryGetValue((int) ((DbEntity) sqlUniqueKey).ID, out properties))
              properties = new DbEntityCollection();
            else {
              // Properties were read with no parent, so each one is parented to the key it has
              // just been matched to.
              for (int index = 0; index < properties.Count; ++index)
                ((DbEntity) properties[index]).Parent = (IDbEntity) sqlUniqueKey;
            }

            ((SqlObjectBase) sqlUniqueKey).SetExtendedProperties((IDbEntityCollection) properties);
          }
        }

        if (((DbEntity) sqlTable).IsPartAvailable("ForeignKeys")) {
          IDbEntityCollection foreignKeys = sqlTable.ForeignKeys;
          for (int m = 0; m < foreignKeys.Count; m++) {
            SqlForeignKey sqlForeignKey = (SqlForeignKey) foreignKeys[m];
            DbEntityCollection properties;
            if (!objectProperties.TryGetValue((int) ((DbEntity) sqlForeignKey).ID, out properties))
              properties = new DbEntityCollection();
            else {
              for (int index = 0; index < properties.Count; ++index)
                ((DbEntity) properties[index]).Parent = (IDbEntity) sqlForeignKey;
            }

            ((SqlObjectBase) sqlForeignKey).SetExtendedProperties((IDbEntityCollection) properties);
          }
        }

        if (((DbEntity) sqlTable).IsPartAvailable("Indexes")) {
          IDbEntityCollection indices = sqlTable.Indexes;
          // The table's inner dictionary of index properties is looked up once. If the table has
          // none, it stays null, and every index then gets an empty collection.
          indexProperties.TryGetValue((int) ((DbEntity) sqlTable).ID, out var extendedPropertyOfRelatedEntity);
          for (int n = 0; n < indices.Count; n++) {
            SqlIndex sqlIndex = (SqlIndex) indices[n];
            // Indexes that do not support ID are skipped and keep whatever extended properties
            // they had.
            if (!((DbEntity) sqlIndex).IsPartSupported("ID"))
              continue;
            if (extendedPropertyOfRelatedEntity == null || !extendedPropertyOfRelatedEntity.TryGetValue((int) ((DbEntity) sqlIndex).ID, out var properties)) {
              properties = new DbEntityCollection();
            } else {
              for (int index = 0; index < properties.Count; ++index)
                ((DbEntity) properties[index]).Parent = (IDbEntity) sqlIndex;
            }

            ((SqlObjectBase) sqlIndex).SetExtendedProperties((IDbEntityCollection) properties);
          }
        }
      }
    }

    // For views only indexes are linked, using the same two-level lookup by view id and then index
    // id.
    if (((DbEntity) database).IsPartAvailable("Views")) {
      IDbEntityCollection dbEntityCollections = database.Views;
      for (int i = 0; i < dbEntityCollections.Count; i++) {
        ViewEntity sqlView = (ViewEntity) dbEntityCollections[i];
        if (((DbEntity) sqlView).IsPartAvailable("Indexes")) {
          IDbEntityCollection indexes = ((IDbTableEntity)sqlView).Indexes;
          indexProperties.TryGetValue((int) ((DbEntity) sqlView).ID, out var extendedPropertyOfRelatedEntity);
          for (int k = 0; k < indexes.Count; k++) {
            SqlIndex sqlIndex = (SqlIndex) indexes[k];
            if (!((DbEntity) sqlIndex).IsPartSupported("ID"))
              continue;
            if (extendedPropertyOfRelatedEntity == null || !extendedPropertyOfRelatedEntity.TryGetValue((int) ((DbEntity) sqlIndex).ID, out var properties)) {
              properties = new DbEntityCollection();
            } else {
              for (int index = 0; index < properties.Count; ++index)
                ((DbEntity) properties[index]).Parent = (IDbEntity) sqlIndex;
            }

            ((SqlObjectBase) sqlIndex).SetExtendedProperties((IDbEntityCollection) properties);
          }
        }
      }
    }

    // The dictionaries are cleared after linking. A second run of LinkChildObjects would therefore
    // give every key and index an empty collection.
    objectProperties.Clear();
    indexProperties.Clear();
    return null;
  }

  /// <summary>
  /// Reads an extended property from a reader at the current position.
  /// </summary>
  /// <param name="reader">SQL data reader</param>
  /// <param name="legacyCatalog">The legacy system tables are queried</param>
  /// <param name="entityType">Kind of the entity that owns this property</param>
  /// <param name="entityId">ID of the entity that owns this property</param>
  /// <param name="parentEntityId">ID of the related entity with which this property is associated</param>
  /// <returns>Extended property</returns>
  protected SqlExtendedProperty ReadExtendedProperty(SqlDataReader reader, bool legacyCatalog, out char entityType, out int entityId, out int parentEntityId) {
    SqlExtendedProperty entityExtendedProperty = new SqlExtendedProperty();
    ((ServerEntity) entityExtendedProperty).SetServerInfo(this.Context);
    ((DbEntity) entityExtendedProperty).Name = reader.GetString(5);
    // The reader is passed offset 6, which is the first of the variant metadata columns; the value
    // itself is in column 11.
    entityExtendedProperty.SetValue(this.ReadVariantValue(reader, 6));
    int num1 = Convert.ToInt32(reader.GetValue(0));
    // Class 6 in the legacy catalog or class 7 otherwise marks an index property. Column 1 is the
    // table or view id and column 2 is the index id.
    if (legacyCatalog && num1 == 6 || !legacyCatalog && num1 == 7) {
      int num2 = Convert.ToInt32(reader.GetValue(1));
      int num3 = Convert.ToInt32(reader.GetValue(2));
      entityType = 'I';
      entityId = num2;
      parentEntityId = num3;
    }
    else {
      // Only class 3 (legacy) or class 1 is accepted here. Any other class throws, ending the
      // load.
      if (!legacyCatalog && num1 != 1 || legacyCatalog && num1 != 3)
        throw new InvalidOperationException(string.Format("Unexpected class ID of '{0}' occurred while reading of extended properties.", (object) num1));
      int num2 = Convert.ToInt32(reader.GetValue(4));
      int num3 = Convert.ToInt32(reader.GetValue(1));
      entityType = 'O';
      entityId = num3;
      // Object properties need only the object id from column 1, so parentEntityId is set to -1.
      parentEntityId = -1;
    }
    return entityExtendedProperty;
  }
}
