/*
 * Builds the dependency graph of metadata-loading tasks for one SQL Server database, and
 * implements the statistics loaders that graph can schedule. CreateLoadTask adds a loader for each
 * allowed entity kind. For several kinds that are not reloaded, it seeds a shared LoadContext with
 * the entities already on the database, so that link steps can still resolve them. It then orders
 * each link task after the loaders whose output it reads. Loaders pass data to link tasks through
 * string keys on the context: LoadStatistics and LoadStatsColumns fill dictionaries keyed by
 * object_id, and LinkStatistics attaches the grouped collections to tables and views found in the
 * context's Constraint cache. OnTaskCompleted runs when the whole job ends and disposes the
 * context.
 */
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
  /// Turns the LoadOptions filter into a TaskJob whose tasks share one LoadContext. Arguments are
  /// validated before anything is created, so a bad call leaves no partial job behind.
  /// </summary>
  private TaskJob CreateLoadTask(SqlDatabase targetDatabase, LoadOptions settings)
  {
    if (targetDatabase == null)
      throw new ArgumentNullException("targetDatabase");

    if (settings == null)
      throw new ArgumentNullException("settings");

    // IsPartAvailable("Parent") is tested first, so Parent is only read when that part is loaded.
    // The database must hang off this source's serverInfo, or it is rejected as foreign.
    if (!targetDatabase.IsPartAvailable("Parent") || targetDatabase.Parent != serverInfo)
      throw new ArgumentException("The specified database does not belong to this data source.", "targetDatabase");

    // Progress of the job is combined from the per-task values using the weights given to
    // ProgressTracker.Attach, such as 10 for a statistics load and 1 for its link step.
    // OnTaskCompleted is called when the job finishes.
    TaskJob async = new TaskJob(ProgressTracker.ComputeWeightedProgress, OnTaskCompleted);
    // One context carries the connection, the target database, the filter and a fresh
    // DefinitionCache. Every task is attached to it at the end of this method.
    LoadContext state = new LoadContext
      {
        Connection = Context,
        Tracker = serverInfo,
        Schema = targetDatabase,
        Filters = settings,
        Definitions = new DefinitionCache()
      };

    // The edition task is added only for the Azure edition.
    if (serverInfo2.Edition == SqlServerEditions.Azure)
      async.AddTask(CreateEditionTask());

    // Each loader variable stays null when its kind is not allowed. The dependency section below
    // tests these nulls, so only tasks that exist are ever linked.
    LoadTask loginLoader = null;
    LoadTask loginObjectPermissionLoader = null;
    if (settings.IsAllowed("Login"))
    {
      loginLoader = CreateLoginsTask();
      async.AddTask(loginLoader);

      loginObjectPermissionLoader = CreateLoginLinkTask();
      async.AddTask(loginObjectPermissionLoader);
    }

    LoadTask userLoader = null;
    LoadTask userPermissionLoader = null;
    // A single users task and a single references task serve users, database roles and application
    // roles alike. When none of the three is allowed, the principals already on the database are
    // put in the context under Principal instead, so later tasks can find them without a reload.
    if (settings.IsAllowed("User") || settings.IsAllowed("DatabaseRole") || settings.IsAllowed("ApplicationRole"))
    {
      userLoader = CreateUsersTask();
      async.AddTask(userLoader);

      userPermissionLoader = CreateReferencesTask();
      async.AddTask(userPermissionLoader);
    }
    else
    {
      // IsPartSupportedAndAvailable guards each collection, so a part that is unsupported or not
      // loaded is not read and simply adds nothing.
      if (targetDatabase.IsPartSupportedAndAvailable("Users"))
        state.AddEntities(EntityKind.Principal, targetDatabase.Users);

      if (targetDatabase.IsPartSupportedAndAvailable("DatabaseRoles"))
        state.AddEntities(EntityKind.Principal, targetDatabase.DatabaseRoles);

      if (targetDatabase.IsPartSupportedAndAvailable("ApplicationRoles"))
        state.AddEntities(EntityKind.Principal, targetDatabase.ApplicationRoles);
    }

    LoadTask userRoleMemberLoader = null;
    if (settings.IsAllowed("DatabaseRole") || settings.IsAllowed("ApplicationRole"))
    {
      userRoleMemberLoader = CreateRoleMembersTask();
      async.AddTask(userRoleMemberLoader);
    }

    LoadTask schemaLoader = null;
    LoadTask schemaPermissionLoader = null;
    if (settings.IsAllowed("Schema"))
    {
      schemaLoader = CreateSchemaLoadTask();
      async.AddTask(schemaLoader);

      schemaPermissionLoader = CreateUserLoadTask();
      async.AddTask(schemaPermissionLoader);
    }

    LoadTask definitionsLoader = null;
    if (settings.IsAllowed("Definition"))
    {
      definitionsLoader = CreateLoadTask();
      async.AddTask(definitionsLoader);
    }

    LoadTask procedureLoader = null;
    // Procedures and functions share one routines task. Otherwise the existing ones are seeded
    // under the Routine kind.
    if (settings.IsAllowed("Procedure") || settings.IsAllowed("Function"))
    {
      procedureLoader = CreateRoutinesTask();
      async.AddTask(procedureLoader);
    }
    else
    {
      if (targetDatabase.IsPartSupportedAndAvailable("Proceures"))
        state.AddEntities(EntityKind.Routine, targetDatabase.Procedures);

      if (targetDatabase.IsPartSupportedAndAvailable("Functions"))
        state.AddEntities(EntityKind.Routine, targetDatabase.Functions);
    }

    LoadTask parameterLoader = null;
    LoadTask parameterExtPropertyLoader = null;
    LoadTask parameterBodyLoader = null;
    if (settings.IsAllowed("Parameter"))
    {
      parameterLoader = CreateParametersTask();
      async.AddTask(parameterLoader);

      parameterExtPropertyLoader = CreateParameterLinkTask();
      async.AddTask(parameterExtPropertyLoader);

      parameterBodyLoader = CreateParameterTypesTask();
      async.AddTask(parameterBodyLoader);
    }

    LoadTask functionLoader = null;
    // The table-function tables task is added only for Function; allowing just Procedure does not
    // create it.
    if (settings.IsAllowed("Function"))
    {
      functionLoader = CreateTableFunctionTablesTask();
      async.AddTask(functionLoader);
    }

    LoadTask synonymLoader = null;
    // When synonyms are not reloaded, the existing ones are seeded under the Routine kind.
    if (settings.IsAllowed("Synonym"))
    {
      synonymLoader = CreateSynonymsTask();
      async.AddTask(synonymLoader);
    }
    else if (targetDatabase.IsPartSupportedAndAvailable("Synonyms"))
    {
        state.AddEntities(EntityKind.Routine, targetDatabase.Synonyms);
    }

    LoadTask typeLoader = null;
    // The collations task goes into typeLoader. The next block tests the same PrimitiveType flag,
    // putting the CreateLoadUserTypesTask result into extPropertyLoader and the
    // CreateLoadSystemTypesTask result into permissionLoader.
    if (settings.IsAllowed("PrimitiveType"))
    {
      typeLoader = CreateLoadCollationsTask();
      async.AddTask(typeLoader);
    }

    LoadTask extPropertyLoader = null;
    LoadTask permissionLoader = null;
    if (settings.IsAllowed("PrimitiveType"))
    {
      extPropertyLoader = CreateLoadUserTypesTask();
      async.AddTask(extPropertyLoader);

      permissionLoader = CreateLoadSystemTypesTask();
      async.AddTask(permissionLoader);
    }
    else if (targetDatabase.IsPartSupportedAndAvailable("Types"))
    {
        // Existing types are seeded under the Table kind when types are not reloaded.
        state.AddEntities(EntityKind.Table, targetDatabase.Types);
    }

    LoadTask tableLoader = null;
    // Existing tables are seeded under both the Routine and the Constraint kinds, so a lookup in
    // either cache finds them. LinkStatistics, for one, reads the Constraint cache.
    if (settings.IsAllowed("Table"))
    {
      tableLoader = CreateLoadTablesTask();
      async.AddTask(tableLoader);
    }
    else if (targetDatabase.IsPartSupportedAndAvailable("Tables"))
    {
        state.AddEntities(EntityKind.Routine, targetDatabase.Tables);
        state.AddEntities(EntityKind.Constraint, targetDatabase.Tables);
    }

    LoadTask tableTypeColumnLoader = null;
    // CreateLoadFunctionsTask is used for either PrimitiveType or Function. Otherwise, the tables
    // behind table types and function outputs are seeded one by one under Constraint.
    if (settings.IsAllowed("PrimitiveType") || settings.IsAllowed("Function"))
    {
      tableTypeColumnLoader = CreateLoadFunctionsTask();
      async.AddTask(tableTypeColumnLoader);
    }
    else
    {
      if (targetDatabase.IsPartSupportedAndAvailable("Types"))
      {
        foreach (DataTypeBase type in targetDatabase.Types)
        {
          // Only entries whose EntityType is "TableType" are cast, so the cast to TableType
          // matches the checked kind.
          if (type.EntityType == "TableType")
          {
            TableType tableType = (TableType)type;
            // A DbEntityNotFoundException from GetTable is swallowed. One unresolved table type
            // then contributes nothing instead of aborting the whole job build.
            try
            {
              if (tableType.GetTable() != null)
                  state.AddEntity(EntityKind.Constraint, (IDbEntity)tableType.GetTable());
            }
            catch (DbEntityNotFoundException)
            {
            }
          }
        }
      }

      if (targetDatabase.IsPartSupportedAndAvailable("Functions"))
      {
        foreach (SqlFunction function in targetDatabase.Functions)
        {
          // As with table types, a function whose output table cannot be resolved is skipped
          // through the empty catch.
          try
          {
            if (function.OutputTable() != null)
                state.AddEntity(EntityKind.Constraint, (IDbEntity)function.OutputTable());
          }
          catch (DbEntityNotFoundException)
          {
          }
        }
      }
    }

    LoadTask viewLoader = null;
    // When views are not reloaded, existing views are seeded under both Routine and Constraint,
    // the same way as tables.
    if (settings.IsAllowed("View"))
    {
      viewLoader = CreateViewsTask();
      async.AddTask(viewLoader);

    }
    else if (targetDatabase.IsPartSupportedAndAvailable("Views"))
    {
        state.AddEntities(EntityKind.Routine, targetDatabase.Views);
        state.AddEntities(EntityKind.Constraint, targetDatabase.Views);
    }

    LoadTask columnLoader = null;
    LoadTask columnExtPropertyLoader = null;
    LoadTask columnTypeLoader = null;
    LoadTask columnRestrictionLoader = null;
    // Column link tasks exist only when Column is allowed. The type-link step also needs
    // PrimitiveType, and the default/rule step needs Default or Rule.
    if (settings.IsAllowed("Column"))
    {
      columnLoader = CreateColumnLoadTask();
      async.AddTask(columnLoader);

      columnExtPropertyLoader = CreateColumnLinkTask();
      async.AddTask(columnExtPropertyLoader);

      if (settings.IsAllowed("PrimitiveType"))
      {
        columnTypeLoader = CreateDataTypeLinkTask();
        async.AddTask(columnTypeLoader);
      }

      if (settings.IsAllowed("Default") || settings.IsAllowed("Rule"))
      {
        columnRestrictionLoader = CreateDefaultRuleTask();
        async.AddTask(columnRestrictionLoader);
      }
    }

    LoadTask defaultConstraintLoader = null;
    LoadTask defaultConstraintExtPropertyLoader = null;
    if (settings.IsAllowed("DefaultConstraint"))
    {
      defaultConstraintLoader = CreateDefaultConstraintsTask();
      async.AddTask(defaultConstraintLoader);

      defaultConstraintExtPropertyLoader = CreateBindConstraintsTask();
      async.AddTask(defaultConstraintExtPropertyLoader);
    }

    LoadTask checkConstraintLoader = null;
    LoadTask checkConstraintExtPropertyLoader = null;
    if (settings.IsAllowed("CheckConstraint"))
    {
      checkConstraintLoader = CreateCheckConstraintsTask();
      async.AddTask(checkConstraintLoader);

      checkConstraintExtPropertyLoader = CreateCheckConstraintsLinkTask();
      async.AddTask(checkConstraintExtPropertyLoader);
    }

    LoadTask indexLoader = null;
    LoadTask indexColumnLoader = null;
    LoadTask indexExtPropertyLoader = null;
    LoadTask indexCompressionLoader = null;
    LoadTask fullTextIndexLoader = null;
    LoadTask fullTextIndexColumnLoader = null;
    // Any of the four index kinds creates the same four index tasks. The two full-text tasks
    // additionally need FullTextIndex, a 2005-or-later version and a non-Azure edition.
    if (settings.IsAllowed("Index") || settings.IsAllowed("XmlIndex") ||
      settings.IsAllowed("SpatialIndex") || settings.IsAllowed("ColumnStoreIndex"))
    {
      indexLoader = CreateIndexesTask();
      async.AddTask(indexLoader);

      indexColumnLoader = CreateIndexLinkTask();
      async.AddTask(indexColumnLoader);

      indexExtPropertyLoader = CreateIndexColumnsTask();
      async.AddTask(indexExtPropertyLoader);

      indexCompressionLoader = CreateIndexColumnLinkTask();
      async.AddTask(indexCompressionLoader);

      if (settings.IsAllowed("FullTextIndex") && SqlServerVersions.IsSql2005OrLater(serverInfo2.Version) && serverInfo2.Edition != SqlServerEditions.Azure)
      {
        fullTextIndexLoader = CreateFullTextIndexesTask();
        async.AddTask(fullTextIndexLoader);

        fullTextIndexColumnLoader = CreateFullTextIndexLinkTask();
        async.AddTask(fullTextIndexColumnLoader);
      }
    }

    LoadTask statisticLoader = null;
    LoadTask statisticColumnLoader = null;
    LoadTask statisticColumnExtPropertyLoader = null;
    LoadTask statisticColumnDefinitionLoader = null;
    // Statistics use four tasks: a load and a link for the statistics themselves, and a load and a
    // link for their columns. Each load has weight 10 and each link has weight 1.
    if (settings.IsAllowed("Statistics"))
    {
        statisticLoader = CreateStatisticsLoadTask();
      async.AddTask(statisticLoader);

      statisticColumnLoader = CreateStatisticsLinkTask();
      async.AddTask(statisticColumnLoader);

      statisticColumnExtPropertyLoader = CreateStatsColumnsLoadTask();
      async.AddTask(statisticColumnExtPropertyLoader);

      statisticColumnDefinitionLoader = CreateStatsColumnsLinkTask();
      async.AddTask(statisticColumnDefinitionLoader);
    }

    LoadTask foreignKeyLoader = null;
    LoadTask foreignKeyColumnLoader = null;
    LoadTask foreignKeyExtPropertyLoader = null;
    LoadTask foreignKeyDeleteActionLoader = null;
    if (settings.IsAllowed("ForeignKey"))
    {
      foreignKeyLoader = CreateForeignKeysTask();
      async.AddTask(foreignKeyLoader);

      foreignKeyColumnLoader = CreateAttachForeignKeyCollectionsTask();
      async.AddTask(foreignKeyColumnLoader);

      foreignKeyExtPropertyLoader = CreateForeignKeyColumnsTask();
      async.AddTask(foreignKeyExtPropertyLoader);

      foreignKeyDeleteActionLoader = CreateLinkForeignKeyColumnsTask();
      async.AddTask(foreignKeyDeleteActionLoader);
    }

    LoadTask triggerLoader = null;
    LoadTask triggerBodyLoader = null;
    LoadTask triggerExtPropertyLoader = null;
    if (settings.IsAllowed("DmlTrigger") || settings.IsAllowed("DdlTrigger"))
    {
      triggerLoader = CreateLoadTriggersTask();
      async.AddTask(triggerLoader);

      // The trigger-events task is created only on 2005 or later. Its dependency is therefore
      // added further down only when it exists.
      if (SqlServerVersions.IsSql2005OrLater(serverInfo2.Version))
      {
          triggerBodyLoader = CreateLoadTriggerEventsTask();
          async.AddTask(triggerBodyLoader);
      }

      triggerExtPropertyLoader = CreateAssignTriggersTask();
      async.AddTask(triggerExtPropertyLoader);
    }

    LoadTask schemaCollectionLoader = null;
    // XML schema collections are loaded only on 2005 or later and outside Azure, even when the
    // filter allows them.
    if (SqlServerVersions.IsSql2005OrLater(serverInfo2.Version) &&
      serverInfo2.Edition != SqlServerEditions.Azure && settings.IsAllowed("XmlSchemaCollection"))
    {
        schemaCollectionLoader = CreateXmlSchemaCollectionsTask();
      async.AddTask(schemaCollectionLoader);
    }

    LoadTask permissionLoader1 = null;
    if (settings.IsAllowed("Permission"))
    {
        permissionLoader1 = CreatePermissionsTask();
      async.AddTask(permissionLoader1);
    }

    // Partitions, partition schemes and filegroups share AddStorageTasks, which receives the job
    // and adds to it directly.
    if (settings.IsAllowed("Partition") || settings.IsAllowed("PartitionScheme") || settings.IsAllowed("FileGroup"))
      AddStorageTasks(async, targetDatabase);

    // These two helpers receive serverInfo rather than the database, and add their tasks to the
    // job themselves.
    if (settings.IsAllowed("SupportedCollations"))
        LoadCollationsIfMissing(async, serverInfo);

    if (settings.IsAllowed("BackupDirectory"))
      LoadBackupDirectoryIfMissing(async, serverInfo);

    // In every AddDependency call, the first task must follow the second. For example,
    // statisticColumnLoader runs LinkStatistics, which reads the dictionary that LoadStatistics
    // stores, so it is made to follow statisticLoader. columnLoader is non-null here because it is
    // created together with columnExtPropertyLoader.
    if (columnExtPropertyLoader != null)
    {
      async.AddDependency(columnExtPropertyLoader, columnLoader);

      if (tableLoader != null)
        async.AddDependency(columnExtPropertyLoader, tableLoader);

      if (tableTypeColumnLoader != null)
        async.AddDependency(columnExtPropertyLoader, tableTypeColumnLoader);

      if (viewLoader != null)
        async.AddDependency(columnExtPropertyLoader, viewLoader);
    }

    // Column type linking follows the column load and both type loaders that exist.
    if (columnTypeLoader != null)
    {
      async.AddDependency(columnTypeLoader, columnLoader);

      if (typeLoader != null)
        async.AddDependency(columnTypeLoader, typeLoader);

      if (extPropertyLoader != null)
        async.AddDependency(columnTypeLoader, extPropertyLoader);
    }

    if (columnRestrictionLoader != null)
    {
      async.AddDependency(columnRestrictionLoader, columnLoader);
    }

    // Default-constraint linking follows its own loader, the table and table-type/function
    // loaders, and the column link step, so columns are already attached when it runs.
    if (defaultConstraintExtPropertyLoader != null)
    {
      async.AddDependency(defaultConstraintExtPropertyLoader, defaultConstraintLoader);

      if (tableLoader != null)
        async.AddDependency(defaultConstraintExtPropertyLoader, tableLoader);

      if (tableTypeColumnLoader != null)
        async.AddDependency(defaultConstraintExtPropertyLoader, tableTypeColumnLoader);

      if (columnExtPropertyLoader != null)
        async.AddDependency(defaultConstraintExtPropertyLoader, columnExtPropertyLoader);
    }

    // Check-constraint linking uses the same ordering as default constraints.
    if (checkConstraintExtPropertyLoader != null)
    {
      async.AddDependency(checkConstraintExtPropertyLoader, checkConstraintLoader);

      if (tableLoader != null)
        async.AddDependency(checkConstraintExtPropertyLoader, tableLoader);

      if (tableTypeColumnLoader != null)
        async.AddDependency(checkConstraintExtPropertyLoader, tableTypeColumnLoader);

      if (columnExtPropertyLoader != null)
        async.AddDependency(checkConstraintExtPropertyLoader, columnExtPropertyLoader);
    }

    // Index linking follows the index load and every object loader that can own an index: tables,
    // views, user types (extPropertyLoader) and routines.
    if (indexColumnLoader != null)
    {
      async.AddDependency(indexColumnLoader, indexLoader);

      if (tableLoader != null)
        async.AddDependency(indexColumnLoader, tableLoader);

      if (viewLoader != null)
        async.AddDependency(indexColumnLoader, viewLoader);

      if (extPropertyLoader != null)
        async.AddDependency(indexColumnLoader, extPropertyLoader);

      if (procedureLoader != null)
        async.AddDependency(indexColumnLoader, procedureLoader);
    }

    // indexExtPropertyLoader is created in the same block as indexCompressionLoader, so it is
    // non-null here.
    if (indexCompressionLoader != null)
    {
      if (indexLoader != null)
        async.AddDependency(indexCompressionLoader, indexLoader);

      async.AddDependency(indexCompressionLoader, indexExtPropertyLoader);
    }

    // fullTextIndexLoader is created alongside the full-text link task, and indexColumnLoader
    // always exists when full-text tasks do.
    if (fullTextIndexColumnLoader != null)
    {
      async.AddDependency(fullTextIndexColumnLoader, fullTextIndexLoader);
      if (indexColumnLoader != null)
        async.AddDependency(fullTextIndexColumnLoader, indexColumnLoader);
    }

    // Statistics linking follows tables, views and routines when they are reloaded. When they are
    // seeded instead, they are already in the Constraint cache before any task runs.
    if (statisticColumnLoader != null)
    {
      async.AddDependency(statisticColumnLoader, statisticLoader);
      if (tableLoader != null)
        async.AddDependency(statisticColumnLoader, tableLoader);

      if (viewLoader != null)
        async.AddDependency(statisticColumnLoader, viewLoader);

      if (procedureLoader != null)
        async.AddDependency(statisticColumnLoader, procedureLoader);
    }

    // statisticColumnExtPropertyLoader is created in the same block as this link task, so it is
    // non-null here.
    if (statisticColumnDefinitionLoader != null)
    {
      if (statisticLoader != null)
        async.AddDependency(statisticColumnDefinitionLoader, statisticLoader);

      async.AddDependency(statisticColumnDefinitionLoader, statisticColumnExtPropertyLoader);
    }

    if (foreignKeyColumnLoader != null)
    {
      async.AddDependency(foreignKeyColumnLoader, foreignKeyLoader);
      if (tableLoader != null)
        async.AddDependency(foreignKeyColumnLoader, tableLoader);
    }

    if (foreignKeyDeleteActionLoader != null)
    {
      async.AddDependency(foreignKeyDeleteActionLoader, foreignKeyExtPropertyLoader);
      if (foreignKeyLoader != null)
        async.AddDependency(foreignKeyDeleteActionLoader, foreignKeyLoader);
    }

    // permissionLoader (system types) follows extPropertyLoader (user types). Both are created in
    // the same PrimitiveType block.
    if (permissionLoader != null)
    {
      async.AddDependency(permissionLoader, extPropertyLoader);
      if (tableTypeColumnLoader != null)
        async.AddDependency(permissionLoader, tableTypeColumnLoader);
    }

    if (loginObjectPermissionLoader != null)
    {
      async.AddDependency(loginObjectPermissionLoader, loginLoader);
      if (userLoader != null)
        async.AddDependency(loginObjectPermissionLoader, userLoader);
    }

    // userRoleMemberLoader is created only when a role kind is allowed, and that also creates
    // userLoader.
    if (userRoleMemberLoader != null && userLoader != null)
    {
      async.AddDependency(userRoleMemberLoader, userLoader);
    }

    if (parameterExtPropertyLoader != null)
    {
      async.AddDependency(parameterExtPropertyLoader, procedureLoader);
      async.AddDependency(parameterExtPropertyLoader, parameterLoader);
    }

    if (parameterBodyLoader != null)
    {
      async.AddDependency(parameterBodyLoader, parameterLoader);

      if (typeLoader != null)
        async.AddDependency(parameterBodyLoader, typeLoader);

      if (extPropertyLoader != null)
        async.AddDependency(parameterBodyLoader, extPropertyLoader);
    }

    if (functionLoader != null)
    {
      if (procedureLoader != null)
        async.AddDependency(functionLoader, procedureLoader);

      if (tableTypeColumnLoader != null)
        async.AddDependency(functionLoader, tableTypeColumnLoader);
    }

    if (triggerBodyLoader != null)
    {
        async.AddDependency(triggerBodyLoader, triggerLoader);
    }

    if (triggerExtPropertyLoader != null)
    {
        async.AddDependency(triggerExtPropertyLoader, triggerLoader);
    }

    // schemaPermissionLoader holds the CreateUserLoadTask result. It follows the schema load and
    // each object loader that exists.
    if (schemaPermissionLoader != null)
    {
      async.AddDependency(schemaPermissionLoader, schemaLoader);

      if (procedureLoader != null)
        async.AddDependency(schemaPermissionLoader, procedureLoader);

      if (tableLoader != null)
        async.AddDependency(schemaPermissionLoader, tableLoader);

      if (viewLoader != null)
        async.AddDependency(schemaPermissionLoader, viewLoader);

      if (synonymLoader != null)
        async.AddDependency(schemaPermissionLoader, synonymLoader);

      if (extPropertyLoader != null)
        async.AddDependency(schemaPermissionLoader, extPropertyLoader);
    }

    if (userPermissionLoader != null)
    {
      async.AddDependency(userPermissionLoader, userLoader);
      if (schemaLoader != null)
        async.AddDependency(userPermissionLoader, schemaLoader);

      if (procedureLoader != null)
        async.AddDependency(userPermissionLoader, procedureLoader);

      if (triggerLoader != null)
        async.AddDependency(userPermissionLoader, triggerLoader);

      if (tableLoader != null)
        async.AddDependency(userPermissionLoader, tableLoader);

      if (viewLoader != null)
        async.AddDependency(userPermissionLoader, viewLoader);

      if (synonymLoader != null)
        async.AddDependency(userPermissionLoader, synonymLoader);

      if (extPropertyLoader != null)
        async.AddDependency(userPermissionLoader, extPropertyLoader);
    }

    // The permissions task follows every principal, schema, object, column and XML schema
    // collection loader that exists, which places it after most of the graph.
    if (permissionLoader1 != null)
    {
      if (userLoader != null)
        async.AddDependency(permissionLoader1, userLoader);

      if (loginLoader != null)
        async.AddDependency(permissionLoader1, loginLoader);

      if (schemaLoader != null)
        async.AddDependency(permissionLoader1, schemaLoader);

      if (procedureLoader != null)
        async.AddDependency(permissionLoader1, procedureLoader);

      if (triggerLoader != null)
        async.AddDependency(permissionLoader1, triggerLoader);

      if (tableLoader != null)
        async.AddDependency(permissionLoader1, tableLoader);

      if (synonymLoader != null)
        async.AddDependency(permissionLoader1, synonymLoader);

      if (viewLoader != null)
        async.AddDependency(permissionLoader1, viewLoader);

      if (extPropertyLoader != null)
        async.AddDependency(permissionLoader1, extPropertyLoader);

      if (columnLoader != null)
        async.AddDependency(permissionLoader1, columnLoader);

      if (columnExtPropertyLoader != null)
        async.AddDependency(permissionLoader1, columnExtPropertyLoader);

      if (schemaCollectionLoader != null)
        async.AddDependency(permissionLoader1, schemaCollectionLoader);

      if (functionLoader != null)
        async.AddDependency(permissionLoader1, functionLoader);
    }

    // Every task, and then the job itself, is attached to the context. This lets
    // LoadContext.GetContext resolve it from any task, and from the job passed to OnTaskCompleted.
    foreach (IAsyncTask extTask in async.Tasks)
      state.Attach(extTask);

    state.Attach(async);

    return async;
  }

  /// <summary>
  /// Runs once the whole graph ends. The definition cache is always told to finish writing; a load
  /// that completed keeps it, since the loaded modules read their definitions from it later, and it
  /// is disposed only when the load did not complete. The context is always disposed.
  /// </summary>
  private void OnTaskCompleted(TaskJob async, TaskState completedReason)
  {
      // This lookup succeeds because CreateLoadTask attached the job itself to the context.
      LoadContext s = LoadContext.GetContext(async);

    if (s.Definitions != null)
    {
      s.Definitions.FinishWriting();
      if (completedReason != TaskState.Completed)
        s.Definitions.Dispose();
    }

    s.Dispose();
  }

  /// <summary>
  /// Sets Parent on each element of the collection. An element that is not a DbEntity makes the
  /// foreach cast throw InvalidCastException.
  /// </summary>
  private static void AssignParent(IDbEntity parent, IDbEntityCollection children)
  {
    foreach (DbEntity entity in children)
    {
      entity.Parent = parent;
    }
  }

  /// <summary>
  /// The load step runs on this source's Scheduler with progress weight 10.
  /// </summary>
  protected LoadTask CreateStatisticsLoadTask()
  {
      LoadTask result = new LoadTask(LoadStatistics, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(result, 10);
    return result;
  }

  /// <summary>
  /// Linking runs on the core scheduler rather than on Scheduler, with weight 1.
  /// </summary>
  protected LoadTask CreateStatisticsLinkTask()
  {
    AsyncTask result = new AsyncTask(LinkStatistics, ProgressTracker.GetTrackerOf, TaskScheduler.GetCoreScheduler());
    ProgressTracker.Attach(result, 1);
    return result;
  }

  protected LoadTask CreateStatsColumnsLoadTask()
  {
    LoadTask result = new LoadTask(LoadStatsColumns, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(result, 10);
    return result;
  }

  protected LoadTask CreateStatsColumnsLinkTask()
  {
    AsyncTask result = new AsyncTask(LinkStatsColumns, ProgressTracker.GetTrackerOf, TaskScheduler.GetCoreScheduler());
    ProgressTracker.Attach(result, 1);
    return result;
  }

  /// <summary>
  /// Reads user-created statistics, groups them by owning object_id, and stores the groups under
  /// state["statistics"]. The dictionary is stored before any query runs, so LinkStatistics always
  /// finds the key, even after cancellation or an empty result. Returns null on every path.
  /// </summary>
  protected object LoadStatistics(LoadTask async)
  {
    LoadContext state = LoadContext.GetContext(async);
    Dictionary<int, DbEntityCollection> statistics = new Dictionary<int, DbEntityCollection>();
    state["statistics"] = (object)statistics;

    // The connection is released in the finally block on every exit path, including early returns
    // and exceptions.
    SqlConnection cnn = OpenConnection();
    try
    {
      // Cancellation is checked between each step. Returning null ends the task, leaving whatever
      // has been grouped so far in the dictionary.
      if ((async.State == TaskState.Cancelled))
        return null;
      using (SqlCommand command = cnn.CreateCommand())
      {
        UseDatabase(state.Schema, command);
        if ((async.State == TaskState.Cancelled))
          return null;

        // Azure throws NotImplementedException. Before 2008, the query omits has_filter and
        // filter_definition, and ReadStatistic receives both flags so it knows which columns
        // exist.
        bool azure = SqlServerVersions.IsAzure(serverInfo2.Version);
        bool sqlServer2008OrHigher = SqlServerVersions.IsSql2008OrLater(serverInfo2.Version);

        // Only statistics with auto_created = 0 and user_created <> 0 on objects of type U, V or
        // TF are read. RTRIM lets the padded type code match the one-letter and two-letter
        // literals. The ORDER BY on object_id then stats_id is what the grouping loop relies on.
        if (azure)
          throw new NotImplementedException();
        else if (!sqlServer2008OrHigher)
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

        // CountRows supplies the total used for progress. A total of zero returns at once, leaving
        // the stored dictionary empty.
        int total = CountRows(command);
        if ((async.State == TaskState.Cancelled))
          return null;
        if (total == 0)
          return null;

        int n = 0;

        using (SqlDataReader reader = command.ExecuteReader())
        {
          // last starts at -1 so that the first row opens a new collection.
          int last = -1;
          DbEntityCollection collection = null;

          if ((async.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          while (reader.Read())
          {
            int scope;
            Statistics entity = ReadStatistic(reader, azure, sqlServer2008OrHigher, out scope);

            // A new collection starts each time object_id changes, which works because rows arrive
            // sorted. For example, rows for objects 5, 5 and 9 give statistics[5] with two entries
            // and statistics[9] with one.
            if (last != scope)
            {
              last = scope;
              collection = new DbEntityCollection();
              statistics[scope] = collection;
            }

            {
              // The collection is kept read-only except around this single Add.
              collection.IsReadOnly = false;
              collection.Add((IDbEntity)entity);
              collection.IsReadOnly = true;
            }

            // Progress is rows read over total. For example, the 3rd of 12 rows reports 0.25.
            ProgressTracker.SetProgress(async, (n += 1) / (float)total);

            if ((async.State == TaskState.Cancelled))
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
  /// Attaches each statistics group to the table or view with the same object_id in the Constraint
  /// cache. SqlTable receives the group through SetStatistics and ViewEntity through its Statistics
  /// property, and both become the Parent of every entry.
  /// </summary>
  protected object LinkStatistics(LoadTask async)
  {
    LoadContext state = LoadContext.GetContext(async);
    // The cast throws if the key is absent. LoadStatistics stores it first thing, and the
    // dependency graph runs this task after that loader.
    Dictionary<int, DbEntityCollection> statistics = (Dictionary<int, DbEntityCollection>)state["statistics"];
    Dictionary<int, IDbEntity> objects = state.GetEntityCache(EntityKind.Constraint);

    // The cache dictionary stays locked for the whole pass, serializing with any other code that
    // locks the same dictionary.
    lock (objects)
    {
      int i = 0;
      foreach (KeyValuePair<int, DbEntityCollection> pair in statistics)
      {
        if ((async.State == TaskState.Cancelled))
          return null;

        // Progress is reported before each group is processed. With 4 groups it reports 0, 0.25,
        // 0.5 and 0.75.
        ProgressTracker.SetProgress(async, (float)i++ / (float)statistics.Count);

        int scope = pair.Key;
        DbEntityCollection collection = pair.Value;

        IDbEntity objectEntity;
        // A group whose object_id is not in the cache is left unattached.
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
            // An entity found under that id that is neither SqlTable nor ViewEntity is ignored.
            ViewEntity view = objectEntity as ViewEntity;
            if (view != null)
            {
              view.Statistics = collection;
              AssignParent(view, collection);
            }
          }
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Reads the columns of user-created statistics into a two-level dictionary, object_id to
  /// stats_id to columns, stored under state["statscolumns"] before the query. It uses the same
  /// connection, cancellation and progress pattern as LoadStatistics.
  /// </summary>
  protected object LoadStatsColumns(LoadTask async)
  {
    LoadContext state = LoadContext.GetContext(async);
    Dictionary<int, Dictionary<int, DbEntityCollection>> statisticColumns = new Dictionary<int, Dictionary<int, DbEntityCollection>>();
    state["statscolumns"] = (object)statisticColumns;

    SqlConnection cnn = OpenConnection();
    try
    {
      if ((async.State == TaskState.Cancelled))
        return null;
      using (SqlCommand command = cnn.CreateCommand())
      {
        UseDatabase(state.Schema, command);
        if ((async.State == TaskState.Cancelled))
          return null;

        bool azure = SqlServerVersions.IsAzure(serverInfo2.Version);

        if (azure)
          throw new NotImplementedException();

        // The joins repeat the statistics filter, so only columns of statistics that
        // LoadStatistics also reads are returned. The rows are ordered by object, statistic and
        // column position for grouping.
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
        if ((async.State == TaskState.Cancelled))
          return null;
        if (total == 0)
          return null;

        int n = 0;

        using (SqlDataReader reader = command.ExecuteReader())
        {
          if ((async.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          // Both markers start at -1 so the first row opens new groups at both levels.
          int lastScope = -1;
          int lastStatisticScope = -1;

          Dictionary<int, DbEntityCollection> byStatistic = null;
          DbEntityCollection byStatisticColumn = null;

          while (reader.Read())
          {
            int scope, statisticScope;
            IndexColumn entity = ReadStatsColumn(reader, azure, out scope, out statisticScope);

            // On a new object, lastStatisticScope is reset to -1, so stats_id 1 of the next object
            // still opens a new column group. Rows (5,1), (5,1), (5,2), (9,1) give [5][1] two
            // columns, [5][2] one and [9][1] one. Dictionary.Add would throw on a repeated key,
            // which the sorted input prevents.
            if (lastScope != scope)
            {
              lastScope = scope;
              lastStatisticScope = -1;
              byStatistic = new Dictionary<int, DbEntityCollection>();
              statisticColumns.Add(scope, byStatistic);
              // byStatisticColumn is cleared here and always reassigned just below, because
              // lastStatisticScope is now -1.
              byStatisticColumn = null;
            }

            if (lastStatisticScope != statisticScope)
            {
              lastStatisticScope = statisticScope;
              byStatisticColumn = new DbEntityCollection();
              byStatistic.Add(statisticScope, byStatisticColumn);
            }

            {
              // The column collection is opened only for this Add and then set read-only again,
              // the same as the statistics collections.
              byStatisticColumn.IsReadOnly = false;
              byStatisticColumn.Add((IDbEntity)entity);
              byStatisticColumn.IsReadOnly = true;
            }

            ProgressTracker.SetProgress(async, (n += 1) / (float)total);

            if ((async.State == TaskState.Cancelled))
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
