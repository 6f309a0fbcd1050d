using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Devart.Parallel;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;

public partial class SqlServerDbSource : ISqlDbSourceInternal
{
  #region Methods

  /// <summary>
  /// Builds the task graph that loads the target database: each allowed object kind adds its loader
  /// tasks, then dependency edges are added so link steps run only after the tasks that fill the
  /// caches they read. Every loader shares one LoadContext, which is attached to the composite and
  /// to each subtask.
  /// </summary>
  private TaskJob CreateLoadTask(SqlDatabase targetDatabase, LoadOptions settings)
  {
    if (targetDatabase == null)
      throw new ArgumentNullException("targetDatabase");

    if (settings == null)
      throw new ArgumentNullException("settings");

    // The database must belong to this source's serverInfo, because the shared context uses
    // serverInfo as its tracker and the queries run against this source's connections.
    if (!targetDatabase.IsPartAvailable("Parent") || targetDatabase.Parent != serverInfo)
      throw new ArgumentException("The specified database does not belong to this data source.", "targetDatabase");

    // Progress of the composite is weighted from each subtask's attached weight. OnTaskCompleted
    // runs when the whole graph ends, including on abort.
    TaskJob async = new TaskJob(ProgressTracker.ComputeWeightedProgress, OnTaskCompleted);
    LoadContext state = new LoadContext
      {
        Connection = Context,
        Tracker = serverInfo,
        Schema = targetDatabase,
        Filters = settings,
        Definitions = new DefinitionCache()
      };

    // The edition task is added only when the server edition is Azure.
    if (serverInfo2.GetEdition() == SqlServerEditions.SQLAzure)
      async.Add(CreateEditionTask());

    // Each loader variable stays null when its kind is not allowed. The dependency section below
    // checks these nulls, so a skipped kind adds no edge.
    AsyncTask loginLoader = null;
    AsyncTask loginObjectPermissionLoader = null;
    if (settings.IsAllowed("Login"))
    {
      loginLoader = CreateLoginsTask();
      async.Add(loginLoader);

      loginObjectPermissionLoader = CreateLoginLinkTask();
      async.Add(loginObjectPermissionLoader);
    }

    AsyncTask userLoader = null;
    AsyncTask userPermissionLoader = null;
    if (settings.IsAllowed("User") || settings.IsAllowed("DatabaseRole") || settings.IsAllowed("ApplicationRole"))
    {
      userLoader = CreateUsersTask();
      async.Add(userLoader);

      userPermissionLoader = CreateReferencesTask();
      async.Add(userPermissionLoader);
    }
    else
    {
      // When principals are not loaded from the server, the database's existing users and roles
      // are put into the Principal cache. This lets the tasks that do run still resolve principals
      // by id.
      if (targetDatabase.IsPartSupportedAndAvailable("Users"))
        state.AddEntities(ColumnKeySet.Principal, targetDatabase.GetUsers());

      if (targetDatabase.IsPartSupportedAndAvailable("DatabaseRoles"))
        state.AddEntities(ColumnKeySet.Principal, targetDatabase.GetDatabaseRoles());

      if (targetDatabase.IsPartSupportedAndAvailable("ApplicationRoles"))
        state.AddEntities(ColumnKeySet.Principal, targetDatabase.GetApplicationRoles());
    }

    AsyncTask userRoleMemberLoader = null;
    if (settings.IsAllowed("DatabaseRole") || settings.IsAllowed("ApplicationRole"))
    {
      userRoleMemberLoader = CreateRoleMembersTask();
      async.Add(userRoleMemberLoader);
    }

    AsyncTask schemaLoader = null;
    AsyncTask schemaPermissionLoader = null;
    if (settings.IsAllowed("Schema"))
    {
      schemaLoader = CreateSchemaLoadTask();
      async.Add(schemaLoader);

      schemaPermissionLoader = CreateUserLoadTask();
      async.Add(schemaPermissionLoader);
    }

    AsyncTask definitionsLoader = null;
    if (settings.IsAllowed("Definition"))
    {
      definitionsLoader = CreateLoadTask();
      async.Add(definitionsLoader);
    }

    AsyncTask procedureLoader = null;
    if (settings.IsAllowed("Procedure") || settings.IsAllowed("Function"))
    {
      procedureLoader = CreateObjectsTask();
      async.Add(procedureLoader);
    }
    else
    {
      // When routines are not reloaded, the procedures and functions already held by the database
      // go into the Routine cache so later lookups still find them.
      if (targetDatabase.IsPartSupportedAndAvailable("Procedures"))
        state.AddEntities(ColumnKeySet.Routine, targetDatabase.GetProcedures());

      if (targetDatabase.IsPartSupportedAndAvailable("Functions"))
        state.AddEntities(ColumnKeySet.Routine, targetDatabase.GetFunctions());
    }

    AsyncTask parameterLoader = null;
    AsyncTask parameterExtPropertyLoader = null;
    AsyncTask parameterBodyLoader = null;
    if (settings.IsAllowed("Parameter"))
    {
      parameterLoader = CreateDefaultsTask();
      async.Add(parameterLoader);

      parameterExtPropertyLoader = CreateEmptyTask();
      async.Add(parameterExtPropertyLoader);

      parameterBodyLoader = CreateCompletionTask();
      async.Add(parameterBodyLoader);
    }

    AsyncTask functionLoader = null;
    if (settings.IsAllowed("Function"))
    {
      functionLoader = CreateSourceTask();
      async.Add(functionLoader);
    }

    AsyncTask synonymLoader = null;
    if (settings.IsAllowed("Synonym"))
    {
      synonymLoader = CreateStatisticsTask();
      async.Add(synonymLoader);
    }
    else if (targetDatabase.IsPartSupportedAndAvailable("Synonyms"))
    {
        state.AddEntities(ColumnKeySet.Routine, targetDatabase.GetSynonyms());
    }

    AsyncTask typeLoader = null;
    if (settings.IsAllowed("PrimitiveType"))
    {
      typeLoader = CreateLoadCollationsTask();
      async.Add(typeLoader);
    }

    // Both tasks in this block are created under the "PrimitiveType" setting, as is typeLoader
    // above.
    AsyncTask extPropertyLoader = null;
    AsyncTask permissionLoader = null;
    if (settings.IsAllowed("PrimitiveType"))
    {
      extPropertyLoader = CreateLoadUserTypesTask();
      async.Add(extPropertyLoader);

      permissionLoader = CreateLoadSystemTypesTask();
      async.Add(permissionLoader);
    }
    else if (targetDatabase.IsPartSupportedAndAvailable("Types"))
    {
        state.AddEntities(ColumnKeySet.Table, targetDatabase.GetTypes());
    }

    AsyncTask tableLoader = null;
    if (settings.IsAllowed("Table"))
    {
      tableLoader = CreateTablesTask();
      async.Add(tableLoader);
    }
    else if (targetDatabase.IsPartSupportedAndAvailable("Tables"))
    {
        state.AddEntities(ColumnKeySet.Routine, targetDatabase.GetTables());
        state.AddEntities(ColumnKeySet.Constraint, targetDatabase.GetTables());
    }

    AsyncTask tableTypeColumnLoader = null;
    if (settings.IsAllowed("PrimitiveType") || settings.IsAllowed("Function"))
    {
      tableTypeColumnLoader = CreateLoadFunctionsTask();
      async.Add(tableTypeColumnLoader);
    }
    else
    {
      // When neither types nor functions are reloaded, the tables behind existing table types and
      // table-valued functions are put into the Constraint cache so constraints can still attach
      // to them. A DbEntityNotFoundException from GetTable or GetTableType only skips that one
      // entry.
      if (targetDatabase.IsPartSupportedAndAvailable("Types"))
      {
        foreach (DataTypeBase type in targetDatabase.GetTypes())
        {
          if (type.EntityType == "TableType")
          {
            TableType tableType = (TableType)type;
            try
            {
              if (tableType.GetTable() != null)
                  state.AddEntity(ColumnKeySet.Constraint, (IDbEntity)tableType.GetTable());
            }
            catch (DbEntityNotFoundException)
            {
            }
          }
        }
      }

      if (targetDatabase.IsPartSupportedAndAvailable("Functions"))
      {
        foreach (SqlFunction function in targetDatabase.GetFunctions())
        {
          try
          {
            if (function.GetTableType() != null)
                state.AddEntity(ColumnKeySet.Constraint, (IDbEntity)function.GetTableType());
          }
          catch (DbEntityNotFoundException)
          {
          }
        }
      }
    }

    AsyncTask viewLoader = null;
    if (settings.IsAllowed("View"))
    {
      viewLoader = CreateViewsTask();
      async.Add(viewLoader);

    }
    else if (targetDatabase.IsPartSupportedAndAvailable("Views"))
    {
        state.AddEntities(ColumnKeySet.Routine, targetDatabase.GetViews());
        state.AddEntities(ColumnKeySet.Constraint, targetDatabase.GetViews());
    }

    AsyncTask columnLoader = null;
    AsyncTask columnExtPropertyLoader = null;
    AsyncTask columnTypeLoader = null;
    AsyncTask columnRestrictionLoader = null;
    if (settings.IsAllowed("Column"))
    {
      columnLoader = CreateColumnLoadTask();
      async.Add(columnLoader);

      columnExtPropertyLoader = CreateTypeLoadTask();
      async.Add(columnExtPropertyLoader);

      // Linking columns to data types is added only when types are loaded too, since it depends on
      // the type loaders.
      if (settings.IsAllowed("PrimitiveType"))
      {
        columnTypeLoader = CreateDataTypeLinkTask();
        async.Add(columnTypeLoader);
      }

      if (settings.IsAllowed("Default") || settings.IsAllowed("Rule"))
      {
        columnRestrictionLoader = CreateDefaultRuleTask();
        async.Add(columnRestrictionLoader);
      }
    }

    AsyncTask defaultConstraintLoader = null;
    AsyncTask defaultConstraintExtPropertyLoader = null;
    if (settings.IsAllowed("DefaultConstraint"))
    {
      defaultConstraintLoader = CreateDefaultConstraintsTask();
      async.Add(defaultConstraintLoader);

      defaultConstraintExtPropertyLoader = CreateBindConstraintsTask();
      async.Add(defaultConstraintExtPropertyLoader);
    }

    AsyncTask checkConstraintLoader = null;
    AsyncTask checkConstraintExtPropertyLoader = null;
    if (settings.IsAllowed("CheckConstraint"))
    {
      checkConstraintLoader = CreateCheckConstraintsTask();
      async.Add(checkConstraintLoader);

      checkConstraintExtPropertyLoader = CreateCheckConstraintsLinkTask();
      async.Add(checkConstraintExtPropertyLoader);
    }

    AsyncTask indexLoader = null;
    AsyncTask indexColumnLoader = null;
    AsyncTask indexExtPropertyLoader = null;
    AsyncTask indexCompressionLoader = null;
    AsyncTask fullTextIndexLoader = null;
    AsyncTask fullTextIndexColumnLoader = null;
    if (settings.IsAllowed("Index") || settings.IsAllowed("XmlIndex") ||
      settings.IsAllowed("SpatialIndex") || settings.IsAllowed("ColumnStoreIndex"))
    {
      indexLoader = CreateLoadColumnsTask();
      async.Add(indexLoader);

      indexColumnLoader = CreateLoadIndexesTask();
      async.Add(indexColumnLoader);

      indexExtPropertyLoader = CreateLoadKeysTask();
      async.Add(indexExtPropertyLoader);

      indexCompressionLoader = CreateLoadDependenciesTask();
      async.Add(indexCompressionLoader);

      // Full-text indexes are read only from SQL Server 2005 or later and never from Azure.
      if (settings.IsAllowed("FullTextIndex") && SqlServerSchema.IsSQLServer2005OrHigher(serverInfo2.GetVersion()) && serverInfo2.GetEdition() != SqlServerEditions.SQLAzure)
      {
        fullTextIndexLoader = CreateLoadDependencyGraphTask();
        async.Add(fullTextIndexLoader);

        fullTextIndexColumnLoader = CreateFinalizeTask();
        async.Add(fullTextIndexColumnLoader);
      }
    }

    AsyncTask statisticLoader = null;
    AsyncTask statisticColumnLoader = null;
    AsyncTask statisticColumnExtPropertyLoader = null;
    AsyncTask statisticColumnDefinitionLoader = null;
    if (settings.IsAllowed("Statistics"))
    {
        statisticLoader = CreateStatisticsLoadTask();
      async.Add(statisticLoader);

      statisticColumnLoader = CreateStatisticsLinkTask();
      async.Add(statisticColumnLoader);

      statisticColumnExtPropertyLoader = CreateStatsColumnsLoadTask();
      async.Add(statisticColumnExtPropertyLoader);

      statisticColumnDefinitionLoader = CreateStatsColumnsLinkTask();
      async.Add(statisticColumnDefinitionLoader);
    }

    AsyncTask foreignKeyLoader = null;
    AsyncTask foreignKeyColumnLoader = null;
    AsyncTask foreignKeyExtPropertyLoader = null;
    AsyncTask foreignKeyDeleteActionLoader = null;
    if (settings.IsAllowed("ForeignKey"))
    {
      foreignKeyLoader = CreateForeignKeysTask();
      async.Add(foreignKeyLoader);

      foreignKeyColumnLoader = CreateAttachForeignKeyCollectionsTask();
      async.Add(foreignKeyColumnLoader);

      foreignKeyExtPropertyLoader = CreateForeignKeyColumnsTask();
      async.Add(foreignKeyExtPropertyLoader);

      foreignKeyDeleteActionLoader = CreateLinkForeignKeyColumnsTask();
      async.Add(foreignKeyDeleteActionLoader);
    }

    AsyncTask triggerLoader = null;
    AsyncTask triggerBodyLoader = null;
    AsyncTask triggerExtPropertyLoader = null;
    if (settings.IsAllowed("DmlTrigger") || settings.IsAllowed("DdlTrigger"))
    {
      triggerLoader = CreateLoadTriggersTask();
      async.Add(triggerLoader);

      // The trigger events task is added only from SQL Server 2005 or later. Its dependency edge
      // below is added only when the task exists.
      if (SqlServerSchema.IsSQLServer2005OrHigher(serverInfo2.GetVersion()))
      {
          triggerBodyLoader = CreateLoadTriggerEventsTask();
          async.Add(triggerBodyLoader);
      }

      triggerExtPropertyLoader = CreateAssignTriggersTask();
      async.Add(triggerExtPropertyLoader);
    }

    AsyncTask schemaCollectionLoader = null;
    if (SqlServerSchema.IsSQLServer2005OrHigher(serverInfo2.GetVersion()) &&
      serverInfo2.GetEdition() != SqlServerEditions.SQLAzure && settings.IsAllowed("XmlSchemaCollection"))
    {
        schemaCollectionLoader = CreateXmlSchemaCollectionsTask();
      async.Add(schemaCollectionLoader);
    }

    AsyncTask permissionLoader1 = null;
    if (settings.IsAllowed("Permission"))
    {
        permissionLoader1 = CreatePermissionsTask();
      async.Add(permissionLoader1);
    }

    // The partition, partition scheme and file group tasks are added together when any one of the
    // three kinds is allowed.
    if (settings.IsAllowed("Partition") || settings.IsAllowed("PartitionScheme") || settings.IsAllowed("FileGroup"))
      AddStorageTasks(async, targetDatabase);

    if (settings.IsAllowed("SupportedCollations"))
        LoadCollationsIfMissing(async, serverInfo);

    if (settings.IsAllowed("BackupDirectory"))
      LoadBackupDirectoryIfMissing(async, serverInfo);

    // The edges start here. The call Add(task, dependency) makes task wait for dependency. Tasks
    // added with no edge can start at once, in parallel.
    if (columnExtPropertyLoader != null)
    {
      // columnLoader is not null here, because columnExtPropertyLoader is created only in the same
      // "Column" block.
      async.Add(columnExtPropertyLoader, columnLoader);

      if (tableLoader != null)
        async.Add(columnExtPropertyLoader, tableLoader);

      if (tableTypeColumnLoader != null)
        async.Add(columnExtPropertyLoader, tableTypeColumnLoader);

      if (viewLoader != null)
        async.Add(columnExtPropertyLoader, viewLoader);
    }

    if (columnTypeLoader != null)
    {
      async.Add(columnTypeLoader, columnLoader);

      if (typeLoader != null)
        async.Add(columnTypeLoader, typeLoader);

      if (extPropertyLoader != null)
        async.Add(columnTypeLoader, extPropertyLoader);
    }

    if (columnRestrictionLoader != null)
    {
      async.Add(columnRestrictionLoader, columnLoader);
    }

    // Default constraint linking waits for every source of owner objects and columns: tables,
    // table-type tables and the column pass.
    if (defaultConstraintExtPropertyLoader != null)
    {
      async.Add(defaultConstraintExtPropertyLoader, defaultConstraintLoader);

      if (tableLoader != null)
        async.Add(defaultConstraintExtPropertyLoader, tableLoader);

      if (tableTypeColumnLoader != null)
        async.Add(defaultConstraintExtPropertyLoader, tableTypeColumnLoader);

      if (columnExtPropertyLoader != null)
        async.Add(defaultConstraintExtPropertyLoader, columnExtPropertyLoader);
    }

    if (checkConstraintExtPropertyLoader != null)
    {
      async.Add(checkConstraintExtPropertyLoader, checkConstraintLoader);

      if (tableLoader != null)
        async.Add(checkConstraintExtPropertyLoader, tableLoader);

      if (tableTypeColumnLoader != null)
        async.Add(checkConstraintExtPropertyLoader, tableTypeColumnLoader);

      if (columnExtPropertyLoader != null)
        async.Add(checkConstraintExtPropertyLoader, columnExtPropertyLoader);
    }

    // Index linking waits for every loader that may produce an owner object: tables, views, user
    // types and routines.
    if (indexColumnLoader != null)
    {
      async.Add(indexColumnLoader, indexLoader);

      if (tableLoader != null)
        async.Add(indexColumnLoader, tableLoader);

      if (viewLoader != null)
        async.Add(indexColumnLoader, viewLoader);

      if (extPropertyLoader != null)
        async.Add(indexColumnLoader, extPropertyLoader);

      if (procedureLoader != null)
        async.Add(indexColumnLoader, procedureLoader);
    }

    // indexExtPropertyLoader is always set when indexCompressionLoader is, since both come from
    // the same index block.
    if (indexCompressionLoader != null)
    {
      if (indexLoader != null)
        async.Add(indexCompressionLoader, indexLoader);

      async.Add(indexCompressionLoader, indexExtPropertyLoader);
    }

    if (fullTextIndexColumnLoader != null)
    {
      async.Add(fullTextIndexColumnLoader, fullTextIndexLoader);
      if (indexColumnLoader != null)
        async.Add(fullTextIndexColumnLoader, indexColumnLoader);
    }

    // Statistics linking needs the Constraint cache filled by the table, view and routine loaders.
    // Owners missing from that cache are skipped silently in LinkStatistics.
    if (statisticColumnLoader != null)
    {
      async.Add(statisticColumnLoader, statisticLoader);
      if (tableLoader != null)
        async.Add(statisticColumnLoader, tableLoader);

      if (viewLoader != null)
        async.Add(statisticColumnLoader, viewLoader);

      if (procedureLoader != null)
        async.Add(statisticColumnLoader, procedureLoader);
    }

    // This pass waits for both the statistics load and the statistic-column load.
    if (statisticColumnDefinitionLoader != null)
    {
      if (statisticLoader != null)
        async.Add(statisticColumnDefinitionLoader, statisticLoader);

      async.Add(statisticColumnDefinitionLoader, statisticColumnExtPropertyLoader);
    }

    if (foreignKeyColumnLoader != null)
    {
      async.Add(foreignKeyColumnLoader, foreignKeyLoader);
      if (tableLoader != null)
        async.Add(foreignKeyColumnLoader, tableLoader);
    }

    if (foreignKeyDeleteActionLoader != null)
    {
      async.Add(foreignKeyDeleteActionLoader, foreignKeyExtPropertyLoader);
      if (foreignKeyLoader != null)
        async.Add(foreignKeyDeleteActionLoader, foreignKeyLoader);
    }

    // extPropertyLoader is set whenever permissionLoader is, since both are created under
    // "PrimitiveType".
    if (permissionLoader != null)
    {
      async.Add(permissionLoader, extPropertyLoader);
      if (tableTypeColumnLoader != null)
        async.Add(permissionLoader, tableTypeColumnLoader);
    }

    if (loginObjectPermissionLoader != null)
    {
      async.Add(loginObjectPermissionLoader, loginLoader);
      if (userLoader != null)
        async.Add(loginObjectPermissionLoader, userLoader);
    }

    if (userRoleMemberLoader != null && userLoader != null)
    {
      async.Add(userRoleMemberLoader, userLoader);
    }

    // procedureLoader may be null here, when only "Parameter" is allowed. Add receives that null
    // as it stands.
    if (parameterExtPropertyLoader != null)
    {
      async.Add(parameterExtPropertyLoader, procedureLoader);
      async.Add(parameterExtPropertyLoader, parameterLoader);
    }

    if (parameterBodyLoader != null)
    {
      async.Add(parameterBodyLoader, parameterLoader);

      if (typeLoader != null)
        async.Add(parameterBodyLoader, typeLoader);

      if (extPropertyLoader != null)
        async.Add(parameterBodyLoader, extPropertyLoader);
    }

    if (functionLoader != null)
    {
      if (procedureLoader != null)
        async.Add(functionLoader, procedureLoader);

      if (tableTypeColumnLoader != null)
        async.Add(functionLoader, tableTypeColumnLoader);
    }

    if (triggerBodyLoader != null)
    {
        async.Add(triggerBodyLoader, triggerLoader);
    }

    if (triggerExtPropertyLoader != null)
    {
        async.Add(triggerExtPropertyLoader, triggerLoader);
    }

    // Schema-level linking waits for every loader that creates schema-owned objects, so each
    // object's schema can be resolved.
    if (schemaPermissionLoader != null)
    {
      async.Add(schemaPermissionLoader, schemaLoader);

      if (procedureLoader != null)
        async.Add(schemaPermissionLoader, procedureLoader);

      if (tableLoader != null)
        async.Add(schemaPermissionLoader, tableLoader);

      if (viewLoader != null)
        async.Add(schemaPermissionLoader, viewLoader);

      if (synonymLoader != null)
        async.Add(schemaPermissionLoader, synonymLoader);

      if (extPropertyLoader != null)
        async.Add(schemaPermissionLoader, extPropertyLoader);
    }

    if (userPermissionLoader != null)
    {
      async.Add(userPermissionLoader, userLoader);
      if (schemaLoader != null)
        async.Add(userPermissionLoader, schemaLoader);

      if (procedureLoader != null)
        async.Add(userPermissionLoader, procedureLoader);

      if (triggerLoader != null)
        async.Add(userPermissionLoader, triggerLoader);

      if (tableLoader != null)
        async.Add(userPermissionLoader, tableLoader);

      if (viewLoader != null)
        async.Add(userPermissionLoader, viewLoader);

      if (synonymLoader != null)
        async.Add(userPermissionLoader, synonymLoader);

      if (extPropertyLoader != null)
        async.Add(userPermissionLoader, extPropertyLoader);
    }

    // Permissions are resolved last: they wait for every loader whose objects can be a grantee or
    // a securable.
    if (permissionLoader1 != null)
    {
      if (userLoader != null)
        async.Add(permissionLoader1, userLoader);

      if (loginLoader != null)
        async.Add(permissionLoader1, loginLoader);

      if (schemaLoader != null)
        async.Add(permissionLoader1, schemaLoader);

      if (procedureLoader != null)
        async.Add(permissionLoader1, procedureLoader);

      if (triggerLoader != null)
        async.Add(permissionLoader1, triggerLoader);

      if (tableLoader != null)
        async.Add(permissionLoader1, tableLoader);

      if (synonymLoader != null)
        async.Add(permissionLoader1, synonymLoader);

      if (viewLoader != null)
        async.Add(permissionLoader1, viewLoader);

      if (extPropertyLoader != null)
        async.Add(permissionLoader1, extPropertyLoader);

      if (columnLoader != null)
        async.Add(permissionLoader1, columnLoader);

      if (columnExtPropertyLoader != null)
        async.Add(permissionLoader1, columnExtPropertyLoader);

      if (schemaCollectionLoader != null)
        async.Add(permissionLoader1, schemaCollectionLoader);

      if (functionLoader != null)
        async.Add(permissionLoader1, functionLoader);
    }

    // Attaches the shared context to every subtask and to the composite, so each one can reach it
    // through LoadContext.GetContext.
    foreach (IAsyncTask extTask in async.GetTasks())
      state.Attach(extTask);

    state.Attach(async);

    return async;
  }

  /// <summary>
  /// Runs once the whole graph ends. The definition cache is always told to finish writing, but it
  /// is disposed only when the graph was not aborted. The context is always disposed.
  /// </summary>
  private void OnTaskCompleted(TaskJob async, TaskState completedReason)
  {
      LoadContext s = LoadContext.GetContext(async);

    if (s.Definitions != null)
    {
      s.Definitions.FinishWriting();
      if (completedReason != TaskState.Aborted)
        s.Definitions.Dispose();
    }

    s.Dispose();
  }

  /// <summary>
  /// Sets parent as the Parent of every entity in children, overwriting any earlier parent.
  /// </summary>
  private static void AssignParent(IDbEntity parent, IDbEntityCollection children)
  {
    foreach (DbEntity entity in children)
    {
      entity.Parent = parent;
    }
  }

  /// <summary>
  /// The statistics query gets weight 10 and runs on this source's Scheduler. The link steps get
  /// weight 1 and run on the default scheduler, because they only work on memory.
  /// </summary>
  protected AsyncTask CreateStatisticsLoadTask()
  {
      AsyncTask result = new AsyncTask(LoadStatistics2, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(result, 10);
    return result;
  }

  protected AsyncTask CreateStatisticsLinkTask()
  {
    AsyncTask result = new AsyncTask(LinkStatistics, ProgressTracker.GetTrackerOf, TaskScheduler.GetDefault());
    ProgressTracker.Attach(result, 1);
    return result;
  }

  protected AsyncTask CreateStatsColumnsLoadTask()
  {
    AsyncTask result = new AsyncTask(LoadStatsColumns, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(result, 10);
    return result;
  }

  protected AsyncTask CreateStatsColumnsLinkTask()
  {
    AsyncTask result = new AsyncTask(LoadStatistics, ProgressTracker.GetTrackerOf, TaskScheduler.GetDefault());
    ProgressTracker.Attach(result, 1);
    return result;
  }

  /// <summary>
  /// Reads user-created statistics of tables, views and table-valued functions, grouped by owner
  /// object id, into the "statistics" context entry. The dictionary is stored before any query
  /// runs, so LinkStatistics gets a dictionary even after an early return; it may be empty.
  /// </summary>
  protected object LoadStatistics2(AsyncTask async)
  {
    LoadContext state = LoadContext.GetContext(async);
    Dictionary<int, DbEntityCollection> statistics = new Dictionary<int, DbEntityCollection>();
    state.Set("statistics", (object)statistics);

    SqlConnection cnn = OpenConnection2();
    try
    {
      if (async.IsAborted())
        return null;
      using (SqlCommand command = cnn.CreateCommand())
      {
        UseDatabase(state.Schema, command);
        if (async.IsAborted())
          return null;

        bool azure = SqlServerSchema.IsAzure(serverInfo2.GetVersion());
        bool sqlServer2008OrHigher = SqlServerSchema.IsSQLServer2008OrHigher(serverInfo2.GetVersion());

        // This branch throws when the server is Azure.
        if (azure)
          throw new NotImplementedException();
        else if (sqlServer2008OrHigher)
          command.CommandText =
            "SELECT\r\n" +
            "  s.object_id,\r\n" +
            "  s.stats_id,\r\n" +
            "  s.name,\r\n" +
            "  s.no_recompute\r\n" +
            "FROM sys.stats s WITH(NOLOCK)\r\n" +
            "INNER JOIN sys.objects o WITH(NOLOCK)\r\n" +
            "  ON s.object_id = o.object_id\r\n" +
            "WHERE\r\n" +
            "  s.auto_created = 0 AND s.user_created <> 0\r\n" +
            "  AND RTRIM(o.type) IN ('U','V','TF')\r\n" +
            "ORDER BY\r\n" +
            "  s.object_id ASC,\r\n" +
            "  s.stats_id ASC";
        else
          command.CommandText =
            "SELECT\r\n" +
            "  s.object_id,\r\n" +
            "  s.stats_id,\r\n" +
            "  s.name,\r\n" +
            "  s.no_recompute,\r\n" +
            "  s.has_filter,\r\n" +
            "  s.filter_definition\r\n" +
            "FROM sys.stats s WITH(NOLOCK)\r\n" +
            "INNER JOIN sys.objects o WITH(NOLOCK)\r\n" +
            "  ON s.object_id = o.object_id\r\n" +
            "WHERE\r\n" +
            "  s.auto_created = 0 AND s.user_created <> 0\r\n" +
            "  AND RTRIM(o.type) IN ('U','V','TF')\r\n" +
            "ORDER BY\r\n" +
            "  s.object_id ASC,\r\n" +
            "  s.stats_id ASC";

        // The row count is taken first so progress can be shown as a fraction. When there are no
        // rows, the method returns without reading.
        int total = CountRows(command);
        if (async.IsAborted())
          return null;
        if (total == 0)
          return null;

        int n = 0;

        using (SqlDataReader reader = command.ExecuteReader())
        {
          int last = -1;
          DbEntityCollection collection = null;

          if (async.IsAborted())
          {
            command.Dispose();
            return null;
          }

          while (reader.Read())
          {
            int scope;
            Statistics entity = ReadStatistic(reader, azure, sqlServer2008OrHigher, out scope);

            // Rows are ordered by object_id, so a change in owner id starts a new collection. Each
            // owner gets exactly one collection.
            if (last != scope)
            {
              last = scope;
              collection = new DbEntityCollection();
              statistics[scope] = collection;
            }

            {
              // Collections are left read-only between additions.
              collection.IsReadOnly = false;
              collection.Add((IDbEntity)entity);
              collection.IsReadOnly = true;
            }

            ProgressTracker.SetProgress(async, (n += 1) / (float)total);

            if (async.IsAborted())
            {
              command.Dispose();
              return null;
            }
          }
        }
      }
    }
    finally
    {
      ReleaseConnection(cnn);
    }

    return null;
  }

  /// <summary>
  /// Attaches each statistics collection to its table or view from the Constraint cache and sets
  /// the parent of each statistic. Owners that are not found, or that are neither a table nor a
  /// view, are skipped. The lock is held on the shared cache dictionary while linking.
  /// </summary>
  protected object LinkStatistics(AsyncTask async)
  {
    LoadContext state = LoadContext.GetContext(async);
    Dictionary<int, DbEntityCollection> statistics = (Dictionary<int, DbEntityCollection>)state.Get("statistics");
    Dictionary<int, IDbEntity> objects = state.GetEntityCache(ColumnKeySet.Constraint);

    lock (objects)
    {
      int i = 0;
      foreach (KeyValuePair<int, DbEntityCollection> pair in statistics)
      {
        if (async.IsAborted())
          return null;

        // Progress is measured before each item, so it runs from 0 up to (count-1)/count. For
        // example, 4 owners give 0, 0.25, 0.5 and 0.75.
        ProgressTracker.SetProgress(async, (float)i++ / (float)statistics.Count);

        int scope = pair.Key;
        DbEntityCollection collection = pair.Value;

        IDbEntity objectEntity;
        if (objects.TryGetValue(scope, out objectEntity))
        {
          SqlTable table = objectEntity as SqlTable;
          if (table != null)
          {
            table.SetStatistics(collection);
            AssignParent(table, collection);
          }
          else
          {
            ViewEntity view = objectEntity as ViewEntity;
            if (view != null)
            {
              view.SetStatistics(collection);
              AssignParent(view, collection);
            }
          }
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Reads the columns of user-created statistics into the "statscolumns" context entry, nested as
  /// object id, then stats id, then the column collection. The column order follows
  /// stats_column_id.
  /// </summary>
  protected object LoadStatsColumns(AsyncTask async)
  {
    LoadContext state = LoadContext.GetContext(async);
    Dictionary<int, Dictionary<int, DbEntityCollection>> statisticColumns = new Dictionary<int, Dictionary<int, DbEntityCollection>>();
    state.Set("statscolumns", (object)statisticColumns);

    SqlConnection cnn = OpenConnection2();
    try
    {
      if (async.IsAborted())
        return null;
      using (SqlCommand command = cnn.CreateCommand())
      {
        UseDatabase(state.Schema, command);
        if (async.IsAborted())
          return null;

        bool azure = SqlServerSchema.IsAzure(serverInfo2.GetVersion());

        if (azure)
          throw new NotImplementedException();

        command.CommandText =
          "SELECT\r\n" +
          "  c.object_id,\r\n" +
          "  c.stats_id,\r\n" +
          "  c.stats_column_id,\r\n" +
          "  c.column_id\r\n" +
          "FROM sys.stats_columns c WITH(NOLOCK)\r\n" +
          "INNER JOIN sys.stats s WITH(NOLOCK)\r\n" +
          "  ON c.object_id = s.object_id AND c.stats_id = s.stats_id\r\n" +
          "INNER JOIN sys.objects o WITH(NOLOCK)\r\n" +
          "  ON c.object_id = o.object_id\r\n" +
          "WHERE\r\n" +
          "  s.auto_created = 0 AND s.user_created <> 0\r\n" +
          "  AND RTRIM(o.type) IN ('U','V','TF')\r\n" +
          "ORDER BY\r\n" +
          "  c.object_id ASC,\r\n" +
          "  c.stats_id ASC,\r\n" +
          "  c.stats_column_id ASC";

        int total = CountRows(command);
        if (async.IsAborted())
          return null;
        if (total == 0)
          return null;

        int n = 0;

        using (SqlDataReader reader = command.ExecuteReader())
        {
          if (async.IsAborted())
          {
            command.Dispose();
            return null;
          }

          int lastScope = -1;
          int lastStatisticScope = -1;

          Dictionary<int, DbEntityCollection> byStatistic = null;
          DbEntityCollection byStatisticColumn = null;

          while (reader.Read())
          {
            int scope, statisticScope;
            IndexColumn entity = ReadIndexColumn(reader, azure, out scope, out statisticScope);

            // The query orders rows by object_id and then by stats_id, so each key is met in one
            // unbroken run. Because of that ordering, Add never sees a duplicate. The -1 reset
            // forces a new inner collection for the first statistic of each object.
            if (lastScope != scope)
            {
              lastScope = scope;
              lastStatisticScope = -1;
              byStatistic = new Dictionary<int, DbEntityCollection>();
              statisticColumns.Add(scope, byStatistic);
              byStatisticColumn = null;
            }

            if (lastStatisticScope != statisticScope)
            {
              lastStatisticScope = statisticScope;
              byStatisticColumn = new DbEntityCollection();
              byStatistic.Add(statisticScope, byStatisticColumn);
            }

            {
              byStatisticColumn.IsReadOnly = false;
              byStatisticColumn.Add((IDbEntity)entity);
              byStatisticColumn.IsReadOnly = true;
            }

            ProgressTracker.SetProgress(async, (n += 1) / (float)total);

            if (async.IsAborted())
            {
              command.Dispose();
              return null;
            }
          }
        }
      }
    }
    finally
    {
      ReleaseConnection(cnn);
    }

    return null;
  }

  #endregion
}
