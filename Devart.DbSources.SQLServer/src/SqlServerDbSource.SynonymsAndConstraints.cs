/*
 * Reads SQL Server catalog metadata (synonyms, check constraints, databases and their edition and
 * size settings) into entity collections, and links statistics columns and check constraints to
 * their owning tables. Each loader runs as a task built by a Create...Task method, which attaches
 * the loader delegate and a progress weight to the tracker. A loader gets its LoadContext from the
 * task, opens a connection, picks a catalog query by server version and counts its rows with
 * CountRows. It then reports progress per row and checks for cancellation between steps. Loaders
 * and link steps pass data through keyed LoadContext entries such as "check_constraints",
 * "statistics" and "statscolumns", so a link task must run after the task that fills its entry.
 * GetSaveTask, GetDatabases and FindDatabase fill and update the server's database collection.
 */
using System;
using System.Collections.Generic;
using Devart.DbEntities;
using Devart.Parallel;
using System.Data.SqlClient;
using Devart.DbSources.SQLServer;

public partial class SqlServerDbSource : ISqlDbSourceInternal
{
    #region Reading Bindings

    #region LinkStatsColumns

    /// <summary>
    /// Attaches the column collection read for each statistics object to that object, using two
    /// context entries: "statistics" maps table ID to that table's statistics, and "statscolumns"
    /// maps table ID to a map from statistics ID to columns. For example, statistics {7: [stat ID
    /// 3]} needs statscolumns[7][3]; a missing table entry or a missing statistics entry throws
    /// MetadataIntegrityException instead of leaving a statistics object without columns.
    /// </summary>
    protected object LinkStatsColumns(LoadTask asyncAction)
    {
      LoadContext exportData = LoadContext.GetContext(asyncAction);
      Dictionary<int, DbEntityCollection> statistics = (Dictionary<int, DbEntityCollection>)exportData["statistics"];
      Dictionary<int, Dictionary<int, DbEntityCollection>> statsColumns = (Dictionary<int, Dictionary<int, DbEntityCollection>>)exportData["statscolumns"];
      foreach (KeyValuePair<int, DbEntityCollection> item in statistics)
      {
        int tableID = item.Key;
        DbEntityCollection tableStatistics = item.Value;
        Dictionary<int, DbEntityCollection> columnsKeyedByStatID;
        if (!statsColumns.TryGetValue(tableID, out columnsKeyedByStatID))
          throw new MetadataIntegrityException(string.Format("No columns was read for statistics in a table/view with ID={0}.", tableID));
        for (int i = 0; i < tableStatistics.Count; i++)
        {
          Statistics stat = (Statistics)tableStatistics[i];
          DbEntityCollection statColumns;
          if (!columnsKeyedByStatID.TryGetValue((int)stat.ID, out statColumns))
            throw new MetadataIntegrityException(string.Format("No columns was read for the statistics [{0}] (ID={1}) in the table/view with ID={2}.", stat.Name, stat.ID, tableID));
          // The parent is assigned to the columns before the collection is stored on the
          // statistics object.
          AssignParent(stat, statColumns);
          stat.Columns = statColumns;
        }
      }
      return null;
    }

    /// <summary>
    /// Reads one statistics row by ordinal: table ID (returned through tableID), statistics ID,
    /// name and the nullable no-recompute flag. On SQL Server 2008 and later it also reads the
    /// has-filter flag and the filter text.
    /// </summary>
    private Statistics ReadStatistic(SqlDataReader dr, bool isSQLServer2005, bool isSQLServer2008, out int tableID)
    {
      int index = 0;

      Statistics statistics = new Statistics();
      statistics.SetServerInfo(Context);

      // Values go through Convert.ToInt32 on GetValue, so any integral column type from the query
      // is accepted.
      tableID = Convert.ToInt32(dr.GetValue(index++));
      statistics.ID = Convert.ToInt32(dr.GetValue(index++));
      statistics.Name = dr.GetString(index++);
      if (isSQLServer2005)
        throw new NotImplementedException();
      if (!dr.IsDBNull(index))
        statistics.NoRecompute = Convert.ToBoolean(dr.GetValue(index));
      // The index advances even when the value is NULL, so the columns read after it keep their
      // ordinals.
      index++;
      // The filter columns are read only from SQL Server 2008 on, the servers whose query returns
      // them.
      if (isSQLServer2008)
      {
        if (!dr.IsDBNull(index))
          statistics.HasFilter = (Convert.ToBoolean(dr.GetValue(index)));
        index++;
        if (!dr.IsDBNull(index))
          statistics.Filter = dr.GetString(index);
        index++;
      }
      return statistics;
    }

    /// <summary>
    /// Reads one statistics-column row by ordinal: table ID and statistics ID come back through the
    /// out parameters and are the keys that LinkStatsColumns looks up; the next two values become
    /// the entity ID and the column ID.
    /// </summary>
    protected IndexColumn ReadStatsColumn(SqlDataReader dr, bool isSQLServer2005, out int tableID, out int statisticsID)
    {
      int index = 0;

      tableID = Convert.ToInt32(dr.GetValue(index++));
      statisticsID = Convert.ToInt32(dr.GetValue(index++));
      IndexColumn statColumn = new IndexColumn();
      statColumn.SetServerInfo(Context);
      statColumn.ID = Convert.ToInt32(dr.GetValue(index++));
      statColumn.SetColumnId(Convert.ToInt32(dr.GetValue(index++)));
      // Statistics columns are always marked ascending and not included, because the row carries
      // no sort or include information.
      statColumn.SetSortOrder(Devart.DbEntities.SortOrder.Ascending);
      statColumn.SetIsIncluded(false);
      return statColumn;
    }

    #endregion

    #region Synonyms
    /// <summary>
    /// Builds the synonyms loading task with a progress weight of 25.
    /// </summary>
    protected LoadTask CreateSynonymsTask()
    {
      LoadTask synonymsTask = new LoadTask(new Func<LoadTask, object>(this.LoadSynonyms), new Func<LoadTask, object>(ProgressTracker.GetTrackerOf), Scheduler);
      ProgressTracker.Attach(synonymsTask, 25f);
      return synonymsTask;
    }

    /// <summary>
    /// Reads all user-defined synonyms (is_ms_shipped = 0) of the context's database into one
    /// read-only collection whose parent is that database. Cancellation is checked after opening,
    /// after switching database, after counting, after opening the reader and after every row; any
    /// cancelled exit returns null before the collection is stored or registered.
    /// </summary>
    private object LoadSynonyms(LoadTask asyncAction)
    {
      LoadContext exportData = LoadContext.GetContext(asyncAction);
      SqlDatabase database = exportData.Schema;
      SqlConnection conn = OpenConnection();
      try
      {
        if ((asyncAction.State == TaskState.Cancelled))
          return null;
        using (SqlCommand cmd = conn.CreateCommand())
        {
          // UseDatabase switches the command to the context's database first, because sys.synonyms
          // lists only the objects of the current database.
          UseDatabase(exportData.Schema, cmd);

          if ((asyncAction.State == TaskState.Cancelled))
            return null;

          cmd.CommandText = @"SELECT
  name
 ,[object_id]
 ,principal_id
 ,[schema_id]
 ,base_object_name
FROM sys.synonyms WITH (NOLOCK)
WHERE is_ms_shipped = 0";

          // The row count is the denominator of the progress fraction.
          int maxRecords = CountRows(cmd);

          if ((asyncAction.State == TaskState.Cancelled))
            return null;
          // With no synonyms an empty collection is still stored, but the connection is released
          // and the method returns before AddEntities runs.
          if (maxRecords == 0)
          {
            database.SetSynonyms(new DbEntityCollection());
            return null;
          }
          int processedRecords = 0;
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            if ((asyncAction.State == TaskState.Cancelled))
            {
              cmd.Dispose();
              return null;
            }
            DbEntityCollection synonyms = new DbEntityCollection();
            synonyms.IsReadOnly = false;
            while (dr.Read())
            {
              Synonym synonym = ReadSynonym(dr);
              synonym.Parent = database;
              synonyms.Add(synonym);
              // Progress is the number of rows read over the count: with 4 rows it goes 0.25, 0.5,
              // 0.75, 1.0.
              ProgressTracker.SetProgress(asyncAction, (float)(++processedRecords) / maxRecords);
              if ((asyncAction.State == TaskState.Cancelled))
              {
                cmd.Dispose();
                return null;
              }
            }
            // The collection stays writable only while it is being filled and is sealed before it
            // is handed to the database.
            synonyms.IsReadOnly = true;
            database.SetSynonyms(synonyms);
          }
        }
      }
      finally
      {
        ReleaseConnection(conn);
      }

      // Registration with the context happens after the connection is released and only on the
      // path that read every row.
      exportData.AddEntities(EntityKind.Routine, database.Synonyms);
      return null;
    }

    /// <summary>
    /// Maps the synonym query's columns by ordinal: 0 name, 1 object ID, 2 nullable principal ID
    /// (SetEntityId is called only when it is not NULL), 3 schema ID, 4 base object name stored as
    /// EntityName.
    /// </summary>
    private Synonym ReadSynonym(SqlDataReader dr)
    {
      Synonym synonym = new Synonym();
      synonym.SetServerInfo(Context);

      synonym.Name = dr.GetString(0);
      synonym.ID = dr.GetInt32(1);
      if (!dr.IsDBNull(2))
        synonym.SetEntityId(dr.GetInt32(2));
      synonym.SetSchemaId(dr.GetInt32(3));
      synonym.EntityName = dr.GetString(4);
      return synonym;
    }
    #endregion
    
    #region CheckConstraints

    protected bool NeedsCheckConstraints(SqlDatabase sourceDatabase)
    {
      // This flag becomes true as soon as one table has not yet loaded its check constraints. With
      // no tables part, the result is false.
      bool needsCheckConstraints = false;
      if (sourceDatabase.IsPartAvailable("Tables"))
      {
        IDbEntityCollection list = sourceDatabase.Tables;
        for (int i = 0; i < list.Count; i++)
        {
          if (!list[i].IsPartAvailable("CheckConstraints"))
          {
            needsCheckConstraints = true;
            break;
          }
        }
      }
      return needsCheckConstraints;
    }

    /// <summary>
    /// The load task stores its results under "check_constraints", and the link task built below
    /// reads that entry, so the link task has to run after this one.
    /// </summary>
    protected LoadTask CreateCheckConstraintsTask()
    {
      LoadTask readCheckConstraintTask = new LoadTask(new Func<LoadTask, object>(LoadCheckConstraints), new Func<LoadTask, object>(ProgressTracker.GetTrackerOf), Scheduler);
      ProgressTracker.Attach(readCheckConstraintTask, 25f);
      return readCheckConstraintTask;
    }

    protected LoadTask CreateCheckConstraintsLinkTask()
    {
      LoadTask linkCheckConstraintTask = new LoadTask(new Func<LoadTask, object>(LinkCheckConstraints), new Func<LoadTask, object>(ProgressTracker.GetTrackerOf), Scheduler);
      ProgressTracker.Attach(linkCheckConstraintTask, 25f);
      return linkCheckConstraintTask;
    }

    /// <summary>
    /// Reads check constraints and groups them per parent table in a dictionary keyed by table ID.
    /// The dictionary is stored in the context before the connection is opened, so
    /// LinkCheckConstraints still finds the entry, empty or partly filled, when this method returns
    /// early on cancellation or on zero rows.
    /// </summary>
    protected object LoadCheckConstraints(LoadTask asyncAction)
    {
      LoadContext context = LoadContext.GetContext(asyncAction);
      SqlDatabase db = context.Schema;
      Dictionary<int, DbEntityCollection> checkConstraintList = new Dictionary<int, DbEntityCollection>();
      context["check_constraints"] = checkConstraintList;
      SqlConnection conn = OpenConnection();
      try
      {
        if ((asyncAction.State == TaskState.Cancelled))
          return null;

        using (SqlCommand cmd = conn.CreateCommand())
        {
          UseDatabase(db, cmd);
          if ((asyncAction.State == TaskState.Cancelled))
            return null;
          // SQL Server 2000 uses sysobjects joined with sysconstraints, where xtype 'C' selects
          // check constraints; later versions use sys.check_constraints, which also returns the
          // definition and flags. ReadCheckConstraint gets the same flag to know which column
          // layout to expect.
          bool compatWith2000 = SqlServerVersions.IsSql2000(serverInfo2.Version);

          cmd.CommandText =  compatWith2000 ?
            @"SELECT
 o.name,
 o.id,
 o.parent_obj,
 c.colid,
 o.status
FROM sysobjects o WITH(NOLOCK)
JOIN sysconstraints c WITH(NOLOCK)
  ON o.id = c.constid
WHERE RTRIM(xtype)='C'
ORDER BY o.parent_obj ASC, o.name ASC"
            :
 @"SELECT
  name
 ,[object_id]
 ,parent_object_id
 ,parent_column_id
 ,is_disabled
 ,is_not_for_replication
 ,is_not_trusted
 ,[definition]
 ,uses_database_collation
 ,is_system_named
FROM sys.check_constraints WITH (NOLOCK)
ORDER BY parent_object_id, parent_column_id";
          int maxRecords = CountRows(cmd);

          if ((asyncAction.State == TaskState.Cancelled))
            return null;

          if (maxRecords == 0)
            return null;

          int processedRecords = 0;

          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            if ((asyncAction.State == TaskState.Cancelled))
            {
              cmd.Dispose();
              return null;
            }

            int tableID;
            // Grouping depends on both queries sorting by parent table first: a new collection
            // starts whenever the table ID changes. Rows with parent IDs 5, 5, 9 give {5: [a, b],
            // 9: [c]}; if one table's rows were not adjacent, its later group would replace the
            // earlier one in the dictionary.
            int curTableID = -1;

            DbEntityCollection temp = null;
            while (dr.Read())
            {
              CheckConstraintEntity cc = ReadCheckConstraint(dr, compatWith2000, out tableID);
              if (curTableID != tableID)
              {
                curTableID = tableID;
                temp = new DbEntityCollection();
                checkConstraintList[tableID] = temp;
              }
              // Each collection is unlocked only around a single Add, so it is read-only whenever
              // it is not being appended to.
              temp.IsReadOnly = false;
              temp.Add(cc);
              temp.IsReadOnly = true;
              ProgressTracker.SetProgress(asyncAction, (float)(++processedRecords) / maxRecords);
              if ((asyncAction.State == TaskState.Cancelled))
              {
                cmd.Dispose();
                return null;
              }
            }
          }
        }
      }
      finally
      {
        ReleaseConnection(conn);
      }
      // All grouped constraints are registered with the context after the connection is released.
      foreach (DbEntityCollection checkConstraints in checkConstraintList.Values)
      {
        context.AddEntities(EntityKind.Routine, checkConstraints);
      }
      return null;
    }

    /// <summary>
    /// Maps a check-constraint row for either query layout; the first four ordinals (name, ID,
    /// parent table ID returned through tableID, column ID) are shared by both queries.
    /// </summary>
    protected CheckConstraintEntity ReadCheckConstraint(SqlDataReader dr, bool isSql2000, out int tableID)
    {
      CheckConstraintEntity cc = new CheckConstraintEntity();
      cc.SetServerInfo(Context);
      cc.Name = dr.GetString(0);
      cc.ID = dr.GetInt32(1);
      tableID = dr.GetInt32(2);
      cc.ColumnId = Convert.ToInt32(dr.GetValue(3));
      if (isSql2000)
      {
        // On SQL Server 2000 the status value is a bit set: a constraint counts as enabled when
        // bit 256 is clear and as system-named when bit 4 is set. For example, status 260 (256 +
        // 4) gives disabled and system-named.
        int flags = Convert.ToInt32(dr.GetValue(4));
        cc.IsEnabled = (flags & 256) == 0;
        cc.IsSystemNamed = (flags & 4) != 0;
      }
      else
      {
        // The newer layout stores is_disabled, so enabled is its negation; the definition and the
        // collation flag are read only when they are not NULL.
        cc.IsEnabled = !dr.GetBoolean(4);
        cc.IsNotForReplication = dr.GetBoolean(5);
        cc.IsNotTrusted = dr.GetBoolean(6);
        if (!dr.IsDBNull(7))
          cc.Expression = dr.GetString(7);
        if (!dr.IsDBNull(8))
          cc.UsesDatabaseCollation = dr.GetBoolean(8);
        cc.IsSystemNamed = dr.GetBoolean(9);
      }
      return cc;
    }

    /// <summary>
    /// Moves each table's grouped check constraints onto the matching table from the context's
    /// entity cache, sets each constraint's parent, and resolves its column when ColumnId is
    /// positive. Groups whose table ID is missing from the cache are skipped.
    /// </summary>
    protected object LinkCheckConstraints(LoadTask asyncAction)
    {
      LoadContext context = LoadContext.GetContext(asyncAction);
      Dictionary<int, DbEntityCollection> checkConstraintList = (Dictionary<int, DbEntityCollection>)context["check_constraints"];
      Dictionary<int, IDbEntity> tables = context.GetEntityCache(EntityKind.Constraint);
      IDbEntity entity;
      // The cache dictionary is locked for the whole pass so that lookups and table updates do not
      // interleave with other users of the cache.
      lock (tables)
      {
        foreach (KeyValuePair<int, DbEntityCollection> item in checkConstraintList)
        {
          if (tables.TryGetValue(item.Key, out entity))
          {
            item.Value.IsReadOnly = true;
            SqlTable table = (SqlTable)entity;
            table.SetCheckConstraints(item.Value);

            foreach (CheckConstraintEntity checkConstraint in item.Value)
            {
              if (checkConstraint.ColumnId > 0)
              {
                // 0 can be for table level constraints
                checkConstraint.Column = (SqlColumn)table.Columns.GetEntityByID(checkConstraint.ColumnId);
              }
              checkConstraint.Parent = table;
            }
          }
        }
      }
      // Clearing the dictionary drops the context's references to the constraints once they belong
      // to their tables.
      checkConstraintList.Clear();
      return null;
    }
    #endregion

    #region Databases

    /// <summary>
    /// Reads one database by exact name with the version-specific query and returns it, adding it
    /// to the server's Databases collection or replacing the entry that has the same ID. An empty
    /// name throws ArgumentNullException as well as a null one; a name with no matching row throws
    /// InvalidOperationException.
    /// </summary>
    public SqlDatabase FindDatabase(string databaseName)
    {
      if (string.IsNullOrEmpty(databaseName))
        throw new ArgumentNullException("databaseName");

      GetInfo();
      SqlConnection conn = OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          // SQL Server 2000 is checked first, then 2005; any other version gets the longest column
          // list, which adds is_encrypted and is_honor_broker_priority_on. ReadDatabase receives
          // the same three flags to know which columns are present.
          bool isSQLServer2000 = SqlServerVersions.IsSql2000(serverInfo2.Version);
          bool isSQLServer2005 = SqlServerVersions.IsSql2005(serverInfo2.Version);
          bool isSQLServer2008 = SqlServerVersions.IsSql2008(serverInfo2.Version);
          string sql = null;
          if (isSQLServer2000)
          {
            sql =
@"SELECT
  dbid
, name
, cmptlevel
, DATABASEPROPERTYEX(name, 'Collation')
, status
FROM
  master.dbo.sysdatabases WITH(NOLOCK)";
          }
          else
          if (isSQLServer2005)
          {
            sql =
@"SELECT
  database_id
 ,name
 ,[compatibility_level]
 ,collation_name
 ,[state]
 ,source_database_id
 ,is_read_only
 ,owner_sid
 ,user_access
 ,is_auto_close_on
 ,is_auto_shrink_on
 ,is_auto_create_stats_on
 ,is_auto_update_stats_on
 ,is_auto_update_stats_async_on
 ,snapshot_isolation_state
 ,is_read_committed_snapshot_on
 ,recovery_model
 ,page_verify_option
 ,is_ansi_null_default_on
 ,is_ansi_nulls_on
 ,is_ansi_padding_on
 ,is_ansi_warnings_on
 ,is_arithabort_on
 ,is_concat_null_yields_null_on
 ,is_numeric_roundabort_on
 ,is_quoted_identifier_on
 ,is_recursive_triggers_on
 ,is_cursor_close_on_commit_on
 ,is_local_cursor_default
 ,is_fulltext_enabled
 ,is_trustworthy_on
 ,is_db_chaining_on
 ,is_parameterization_forced
 ,service_broker_guid
 ,is_broker_enabled
 ,is_date_correlation_on
FROM sys.databases WITH (NOLOCK)";
          }
          else
          {
            sql =
@"SELECT
  database_id
 ,name
 ,[compatibility_level]
 ,collation_name
 ,[state]
 ,source_database_id
 ,is_read_only
 ,owner_sid
 ,user_access
 ,is_auto_close_on
 ,is_auto_shrink_on
 ,is_auto_create_stats_on
 ,is_auto_update_stats_on
 ,is_auto_update_stats_async_on
 ,snapshot_isolation_state
 ,is_read_committed_snapshot_on
 ,recovery_model
 ,page_verify_option
 ,is_ansi_null_default_on
 ,is_ansi_nulls_on
 ,is_ansi_padding_on
 ,is_ansi_warnings_on
 ,is_arithabort_on
 ,is_concat_null_yields_null_on
 ,is_numeric_roundabort_on
 ,is_quoted_identifier_on
 ,is_recursive_triggers_on
 ,is_cursor_close_on_commit_on
 ,is_local_cursor_default
 ,is_fulltext_enabled
 ,is_trustworthy_on
 ,is_db_chaining_on
 ,is_parameterization_forced
 ,service_broker_guid
 ,is_broker_enabled
 ,is_date_correlation_on
 ,is_encrypted
 ,is_honor_broker_priority_on
FROM sys.databases WITH (NOLOCK)";
          }
          // The name is passed as a parameter, not formatted into the SQL text.
          cmd.CommandText = sql + @"WHERE name = @findDatabaseName";
          cmd.Parameters.AddWithValue("@findDatabaseName", databaseName);

          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            // Only the first matching row is read.
            if (!dr.Read())
              throw new InvalidOperationException(string.Format("The database '{0}' does not exist or is not accessible.", databaseName));
            SqlDatabase db = ReadDatabase(dr, isSQLServer2000, isSQLServer2005, isSQLServer2008);
            db.Parent = serverInfo;
            PrepareCommand(cmd, db);
            // The server object is locked so that checking, creating and replacing the Databases
            // part happen as one step for callers of this method.
            lock (serverInfo)
            {
              DbEntityCollection databaseCollection;
              if (serverInfo.IsPartAvailable("Databases"))
              {
                databaseCollection = (DbEntityCollection)serverInfo.Databases;
                lock (databaseCollection)
                {
                  // An entry with the same ID is removed first, so repeated calls refresh the
                  // database instead of adding a duplicate.
                  IDbEntity dbEntity = databaseCollection.GetEntityByID(db.ID);
                  if (dbEntity != null)
                  {
                    databaseCollection.IsReadOnly = false;
                    databaseCollection.Remove(dbEntity);
                    databaseCollection.IsReadOnly = true;
                  }
                }
              }
              else
              {
                // When the Databases part has not been loaded yet, a new collection holding just
                // this database becomes the server's collection.
                databaseCollection = new DbEntityCollection();
                serverInfo.SetDatabases(databaseCollection);
              }
              lock (databaseCollection)
              {
                databaseCollection.IsReadOnly = false;
                databaseCollection.Add(db);
                databaseCollection.IsReadOnly = true;
              }
              return db;
            }
          }
        }
      }
      finally
      {
        ReleaseConnection(conn);
      }
    }

    /// <summary>
    /// Starts a fresh load through GetSaveTask, blocks until it ends and returns the server's
    /// databases as a typed list. A faulted task throws InvalidOperationException with the task
    /// error as the inner exception.
    /// </summary>
    public IList<SqlDatabase> GetDatabases()
    {
      Devart.Parallel.IAsyncTask task = GetSaveTask();
      // The wait handle is used only when the task has not already completed.
      if (!((System.IAsyncResult)task).IsCompleted)
        ((System.IAsyncResult)task).AsyncWaitHandle.WaitOne();
      if (task.State == Devart.Parallel.TaskState.Faulted)
        throw new InvalidOperationException("Failed read databases.", task.Error);
      IDbEntityCollection databases = serverInfo.Databases;
      List<SqlDatabase> result = new List<SqlDatabase>(databases.Count);
      for (int i = 0; i < databases.Count; i++)
        result.Add((SqlDatabase)databases[i]);
      return result;
    }

    /// <summary>
    /// Builds and starts a task job that loads the server's databases, and first reads server info
    /// when none is loaded yet. The job's progress is the weighted progress of its tasks, and the
    /// job is stored as currentTask.
    /// </summary>
    public Devart.Parallel.IAsyncTask GetSaveTask()
    {
      lock (this)
      {
        // The lock on this and EnsureNoConcurrentRead together guard against starting a second
        // load while one is running.
        EnsureNoConcurrentRead();
        TaskJob serverRoot = new TaskJob(new Func<TaskJob, object>(ProgressTracker.ComputeWeightedProgress));
        LoadTask readServerInfoTask = null;

        if (serverInfo == null)
        {
          readServerInfoTask = CreateServerInfoTask();
          serverRoot.AddTask(readServerInfoTask);
        }
        
        LoadTask result = CreateDatabasesTask();
        serverRoot.AddTask(result);

        // With a server-info task present, the databases task is made dependent on it, because
        // LoadDatabases reads serverInfo and serverInfo2.
        if (readServerInfoTask != null)
        {
          serverRoot.AddDependency(result, readServerInfoTask);
        }

        currentTask = serverRoot;
        serverRoot.Start();
        return serverRoot;
      }
    }

    /// <summary>
    /// Falls back to the core scheduler when Scheduler is null, so the task always has a scheduler.
    /// </summary>
    protected LoadTask CreateDatabasesTask()
    {
      AsyncTask readDatabasesAction = new AsyncTask(new Func<AsyncTask, object>(LoadDatabases), new Func<AsyncTask, object>(ProgressTracker.GetTrackerOf), Scheduler ?? TaskScheduler.GetCoreScheduler());
      ProgressTracker.Attach(readDatabasesAction, 20f);
      return readDatabasesAction;
    }

    /// <summary>
    /// Builds the task that reads the context database's edition and maximum size, with a progress
    /// weight of 20 and the same scheduler fallback as the databases task.
    /// </summary>
    private LoadTask CreateEditionTask()
    {
      AsyncTask action = new AsyncTask(new Func<AsyncTask, object>(LoadDatabaseEdition), new Func<AsyncTask, object>(ProgressTracker.GetTrackerOf), Scheduler ?? TaskScheduler.GetCoreScheduler());
      ProgressTracker.Attach(action, 20f);
      return action;
    }

    /// <summary>
    /// Reads the Edition and MaxSizeInBytes properties of the context's database and stores those
    /// values that match a known case; other values leave the database unchanged.
    /// </summary>
    private object LoadDatabaseEdition(LoadTask asyncAction)
    {
      SqlDatabase db = LoadContext.GetContext(asyncAction).Schema;
      SqlConnection conn = OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          // The name is formatted into an N'...' literal with each single quote doubled, so a name
          // such as O'Brien stays one literal.
          cmd.CommandText = string.Format("SELECT DATABASEPROPERTYEX (N'{0}','Edition'), DATABASEPROPERTYEX (N'{0}','MaxSizeInBytes')", db.Name.Replace("'","''"));

          using (var dr = cmd.ExecuteReader())
          {
            if (dr.Read())
            {
              if (!dr.IsDBNull(0))
              {
                string str = dr.GetString(0).ToLowerInvariant();
                // The edition text is lowercased before matching, so "Web" and "WEB" both match
                // "web".
                switch (str)
                {
                  case "web":
                    db.SetEdition((ToggleState)0);
                    break;
                  case "business":
                    db.SetEdition((ToggleState)1);
                    break;
                  }
              }
              if (!dr.IsDBNull(1))
              {
                long size = Convert.ToInt64(dr.GetValue(1));
                // Only exact byte counts are mapped: 1073741824 is 2^30 bytes (1 GiB), and the
                // next cases are 5, 10, 20, 30 and 40 times that, mapped to values 0 to 5 in that
                // order.
                switch (size)
                {
                  case 1073741824:
                    db.SetMaxSize((CollectionKind)0);
                    break;
                  case 5368709120:
                    db.SetMaxSize((CollectionKind)1);
                    break;
                  case 10737418240:
                    db.SetMaxSize((CollectionKind)2);
                    break;
                  case 21474836480:
                    db.SetMaxSize((CollectionKind)3);
                    break;
                  case 32212254720:
                    db.SetMaxSize((CollectionKind)4);
                    break;
                  case 42949672960:
                    db.SetMaxSize((CollectionKind)5);
                    break;
                }
              }
            }
          }
        }
      }
      finally
      {
        ReleaseConnection(conn);
      }
      return null;
    }

    /// <summary>
    /// Reads every database on the server, ordered by name, with the version-specific query, stores
    /// them as the server's read-only Databases collection, and then calls PrepareCommand for each
    /// one. Zero rows store an empty collection; cancellation returns null before the collection is
    /// stored.
    /// </summary>
    protected object LoadDatabases(LoadTask asyncAction)
    {
      SqlConnection conn = OpenConnection();
      try
      {
        if ((asyncAction.State == TaskState.Cancelled))
          return null;

        // The command is disposed in the outer finally rather than in a using block, so it stays
        // available for the PrepareCommand loop after the reader is closed.
        SqlCommand cmd = conn.CreateCommand();
        try
        {
          bool isSql2000 = SqlServerVersions.IsSql2000(serverInfo2.Version);
          bool isSql2005 = SqlServerVersions.IsSql2005(serverInfo2.Version);
          bool isSql2008 = SqlServerVersions.IsSql2008(serverInfo2.Version);
          string sql = null;
          if (isSql2000)
          {
            sql =
@"SELECT
  dbid
, name
, cmptlevel
, DATABASEPROPERTYEX(name, 'Collation')
, status
FROM
  master.dbo.sysdatabases WITH(NOLOCK)";
          }
          else
          if (isSql2005)
          {
            sql =
@"SELECT
  database_id
 ,name
 ,[compatibility_level]
 ,collation_name
 ,[state]
 ,source_database_id
 ,is_read_only
 ,owner_sid
 ,user_access
 ,is_auto_close_on
 ,is_auto_shrink_on
 ,is_auto_create_stats_on
 ,is_auto_update_stats_on
 ,is_auto_update_stats_async_on
 ,snapshot_isolation_state
 ,is_read_committed_snapshot_on
 ,recovery_model
 ,page_verify_option
 ,is_ansi_null_default_on
 ,is_ansi_nulls_on
 ,is_ansi_padding_on
 ,is_ansi_warnings_on
 ,is_arithabort_on
 ,is_concat_null_yields_null_on
 ,is_numeric_roundabort_on
 ,is_quoted_identifier_on
 ,is_recursive_triggers_on
 ,is_cursor_close_on_commit_on
 ,is_local_cursor_default
 ,is_fulltext_enabled
 ,is_trustworthy_on
 ,is_db_chaining_on
 ,is_parameterization_forced
 ,service_broker_guid
 ,is_broker_enabled
 ,is_date_correlation_on
FROM sys.databases WITH (NOLOCK)";
          }
          else
          {
            sql =
@"SELECT
  database_id
 ,name
 ,[compatibility_level]
 ,collation_name
 ,[state]
 ,source_database_id
 ,is_read_only
 ,owner_sid
 ,user_access
 ,is_auto_close_on
 ,is_auto_shrink_on
 ,is_auto_create_stats_on
 ,is_auto_update_stats_on
 ,is_auto_update_stats_async_on
 ,snapshot_isolation_state
 ,is_read_committed_snapshot_on
 ,recovery_model
 ,page_verify_option
 ,is_ansi_null_default_on
 ,is_ansi_nulls_on
 ,is_ansi_padding_on
 ,is_ansi_warnings_on
 ,is_arithabort_on
 ,is_concat_null_yields_null_on
 ,is_numeric_roundabort_on
 ,is_quoted_identifier_on
 ,is_recursive_triggers_on
 ,is_cursor_close_on_commit_on
 ,is_local_cursor_default
 ,is_fulltext_enabled
 ,is_trustworthy_on
 ,is_db_chaining_on
 ,is_parameterization_forced
 ,service_broker_guid
 ,is_broker_enabled
 ,is_date_correlation_on
 ,is_encrypted
 ,is_honor_broker_priority_on
FROM sys.databases WITH (NOLOCK)";
          }
          // The same column lists as FindDatabase are reused; only the trailing clause differs.
          cmd.CommandText = sql + @"ORDER BY name ASC";
          int maxRecords = CountRows(cmd);
          if ((asyncAction.State == TaskState.Cancelled))
            return null;
          if (maxRecords == 0)
          {
            serverInfo.SetDatabases(new DbEntityCollection());
            return null;
          }
          int processedRecords = 0;
          // The reader is closed in its own finally before the PrepareCommand loop runs on the
          // same command.
          SqlDataReader dr = cmd.ExecuteReader();
          try
          {
            if ((asyncAction.State == TaskState.Cancelled))
            {
              cmd.Dispose();
              return null;
            }
            DbEntityCollection databaseCollection = new DbEntityCollection();
            databaseCollection.IsReadOnly = false;
            while (dr.Read())
            {
              SqlDatabase db = ReadDatabase(dr, isSql2000, isSql2005, isSql2008);
              db.Parent = serverInfo;
              databaseCollection.Add(db);
              ProgressTracker.SetProgress(asyncAction, (float)(++processedRecords) / maxRecords);
              if ((asyncAction.State == TaskState.Cancelled))
              {
                cmd.Dispose();
                return null;
              }
            }
            // The collection is sealed before it is published on the server object.
            databaseCollection.IsReadOnly = true;
            serverInfo.SetDatabases(databaseCollection);
          }
          finally
          {
            dr.Close();
          }
          // The loop walks serverInfo.Databases, the collection just stored, so it sees exactly
          // the databases read above.
          foreach (SqlDatabase db in serverInfo.Databases)
          {
            PrepareCommand(cmd, db);
          }
        }
        finally
        {
          cmd.Dispose();
        }
      }
      finally
      {
        ReleaseConnection(conn);
      }

      return null;
    }
    #endregion

    #endregion
}
