/*
 * Reads column metadata from a SQL Server catalog and builds SqlColumn objects through a chain of
 * load tasks that share one LoadContext. LoadColumns picks one of three catalog queries by server
 * version. It reads each row with ReadColumn and stores the columns, grouped per object ID, under
 * the context key "columns". AttachColumnsToTables, ResolveColumnTypes and ApplyDefaultsAndRules
 * read that dictionary and link each group to an owner, a data type, and defaults or rules from
 * the context's entity caches, so they must run after LoadColumns on the same context. StartLoad
 * starts a whole load under a lock on the source.
 */
using System;

using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using Devart.Parallel;
using Devart.DbEntities;
using Devart.DbSources.SQLServer;

public partial class SqlServerDbSource : ISqlDbSourceInternal
{
  #region Protected Methods

  // Creates a task that fills Column objects
  protected LoadTask CreateColumnLoadTask()
  {
    // The column load runs on this source's Scheduler, while the three follow-up tasks use
    // TaskScheduler.GetMaxScheduler(); this one is attached to ProgressTracker with 1000 against
    // their 20.
    LoadTask task = new LoadTask(LoadColumns, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(task, 1000);

    return task;
  }

  // Creates a task that attaches columns to their tables and views
  protected LoadTask CreateColumnLinkTask()
  {
    // The task reads the dictionary that LoadColumns stores, so it has work only after that task
    // has run on the same context.
    AsyncTask task = new AsyncTask(AttachColumnsToTables, ProgressTracker.GetTrackerOf, TaskScheduler.GetMaxScheduler());
    ProgressTracker.Attach(task, 20);

    return task;
  }

  // Creates a task that fills Column.DataType property
  protected LoadTask CreateDataTypeLinkTask()
  {
    // ResolveColumnTypes throws if any column's DataTypeId is absent from the cache it reads,
    // which fails this task.
    AsyncTask task = new AsyncTask(ResolveColumnTypes, ProgressTracker.GetTrackerOf, TaskScheduler.GetMaxScheduler());
    ProgressTracker.Attach(task, 20);

    return task;
  }

  // Creates a task that applies defaults and rules to columns
  protected LoadTask CreateDefaultRuleTask()
  {
    // ApplyDefaultsAndRules honors the context's Default and Rule filters, so it may leave every
    // column unchanged.
    AsyncTask task = new AsyncTask(ApplyDefaultsAndRules, ProgressTracker.GetTrackerOf, TaskScheduler.GetMaxScheduler());
    ProgressTracker.Attach(task, 20);

    return task;
  }

  // Creates column objects and groups them by table ID
  protected object LoadColumns(LoadTask asyncTask)
  {
    LoadContext tasksCustomData = LoadContext.GetContext(asyncTask);
    Dictionary<int, DbEntityCollection> columns = new Dictionary<int, DbEntityCollection>();
    // The dictionary is stored before any query, so the follow-up tasks find it, possibly empty,
    // even when this method returns early on cancellation or an empty result.
    tasksCustomData["columns"] = columns;

    // The outer finally hands the connection back on every path, including each cancellation
    // return.
    SqlConnection connection = OpenConnection();
    try
    {
      if ((asyncTask.State == TaskState.Cancelled))
        return null;

      SqlCommand cmd = connection.CreateCommand();
      try
      {
        UseDatabase(tasksCustomData.Schema, cmd);

        if ((asyncTask.State == TaskState.Cancelled))
          return null;

        // The version flags choose the query and are passed to ReadColumn, which must read the
        // same column list in the same order: 2005 uses syscolumns/sysobjects, 2008 uses
        // sys.columns without is_sparse and is_column_set, and any other version gets the full
        // list.
        bool isMsSql2005 = SqlServerVersions.IsSql2005(serverInfo2.Version);
        bool isMsSql2008 = SqlServerVersions.IsSql2008(serverInfo2.Version);

        if (isMsSql2005)
        {
          // Skips objects whose status has the top bit set and columns whose names start with '@';
          // the ORDER BY by object and column number is what the grouping loop relies on.
          cmd.CommandText = @"SELECT
  c.id,
  c.colid,
  c.name,
  c.xtype,
  c.xusertype,
  c.length,
  c.xprec,
  c.xscale,
  c.collation,
  c.isnullable,
  c.cdefault,
  c.domain,
  c.status,
  c.autoval
FROM syscolumns c WITH(NOLOCK)
JOIN sysobjects o WITH(NOLOCK)
  ON c.id = o.id
WHERE
  RTRIM(o.type) IN ('U','V','IF','TF')
  AND (o.status & 0x80000000) = 0
  AND LEFT(c.name,1) <> '@'
ORDER BY c.id ASC, c.colid ASC";
        }
        else if (isMsSql2008)
        {
          // Identity and computed-column details come from LEFT OUTER JOINs, so their fields are
          // NULL for ordinary columns; ReadColumn maps those NULLs to zero, false or empty.
          cmd.CommandText = @"SELECT
  c.object_id,
  c.column_id,
  c.name,
  c.system_type_id,
  c.user_type_id,
  c.max_length,
  c.precision,
  c.scale,
  c.collation_name,
  c.is_nullable,
  c.is_ansi_padded,
  c.is_rowguidcol,
  c.is_identity,
  c.is_computed,
  c.is_filestream,
  c.is_replicated,
  c.is_non_sql_subscribed,
  c.is_merge_published,
  c.is_dts_replicated,
  c.is_xml_document,
  c.xml_collection_id,
  c.default_object_id,
  c.rule_object_id,
  ic.seed_value,
  ic.increment_value,
  ic.last_value,
  ic.is_not_for_replication,
  cc.definition,
  cc.uses_database_collation,
  cc.is_persisted
FROM sys.columns c WITH(NOLOCK)
JOIN sys.objects o WITH(NOLOCK)
  ON c.object_id = o.object_id
LEFT OUTER JOIN sys.identity_columns ic WITH(NOLOCK)
  ON c.object_id = ic.object_id
  AND c.column_id = ic.column_id
LEFT OUTER JOIN sys.computed_columns cc WITH(NOLOCK)
  ON c.object_id = cc.object_id
  AND c.column_id = cc.column_id
WHERE RTRIM(o.type) IN ('U','IT','IF','TT','FT','TF','V')
ORDER BY c.object_id ASC, c.column_id ASC";
        }
        else
        {
          // Same as the 2008 query plus is_sparse and is_column_set after rule_object_id;
          // ReadColumn reads those two only when neither version flag is set.
          cmd.CommandText = @"SELECT
  c.object_id,
  c.column_id,
  c.name,
  c.system_type_id,
  c.user_type_id,
  c.max_length,
  c.precision,
  c.scale,
  c.collation_name,
  c.is_nullable,
  c.is_ansi_padded,
  c.is_rowguidcol,
  c.is_identity,
  c.is_computed,
  c.is_filestream,
  c.is_replicated,
  c.is_non_sql_subscribed,
  c.is_merge_published,
  c.is_dts_replicated,
  c.is_xml_document,
  c.xml_collection_id,
  c.default_object_id,
  c.rule_object_id,
  c.is_sparse,
  c.is_column_set,
  ic.seed_value,
  ic.increment_value,
  ic.last_value,
  ic.is_not_for_replication,
  cc.definition,
  cc.uses_database_collation,
  cc.is_persisted
FROM sys.columns c WITH(NOLOCK)
JOIN sys.objects o WITH(NOLOCK)
  ON c.object_id = o.object_id
LEFT OUTER JOIN sys.identity_columns ic WITH(NOLOCK)
  ON c.object_id = ic.object_id
  AND c.column_id = ic.column_id
LEFT OUTER JOIN sys.computed_columns cc WITH(NOLOCK)
  ON c.object_id = cc.object_id
  AND c.column_id = cc.column_id
WHERE RTRIM(o.type) IN ('U','IT','IF','TT','FT','TF','V')
ORDER BY c.object_id ASC, c.column_id ASC";
        }

        // The count is the progress denominator; a zero count returns before the reader opens,
        // leaving the stored dictionary empty.
        int recordsCount = CountRows(cmd);

        if ((asyncTask.State == TaskState.Cancelled))
          return null;

        if (recordsCount == 0)
          return null;

        int readCount = 0;
        SqlDataReader reader = cmd.ExecuteReader();
        try
        {
          // -1 makes the first row open a new collection, as long as that row's table ID is not
          // itself -1.
          int previousCollectionID = -1;
          DbEntityCollection collection = null;

          if ((asyncTask.State == TaskState.Cancelled))
          {
            cmd.Dispose();
            return null;
          }

          while (reader.Read())
          {
            int tableID;
            SqlColumn column = ReadColumn(reader, isMsSql2005, isMsSql2008, out tableID);

            // We expect that columns are sorted by table ID and column number

            if (previousCollectionID != tableID)
            {
              // A new collection replaces any earlier entry for the same ID, so the rows of one
              // table must arrive together; otherwise that table's earlier columns would be
              // dropped.
              previousCollectionID = tableID;
              collection = new DbEntityCollection();
              columns[tableID] = collection;
            }
            // The collection is unlocked only around each Add, so consumers always receive it
            // read-only.
            collection.IsReadOnly = false;
            collection.Add(column);
            collection.IsReadOnly = true;

            // Progress is rows read over the count, e.g. the 250th of 1000 rows reports 0.25.
            ProgressTracker.SetProgress(asyncTask, (float)(++readCount) / recordsCount);
            if ((asyncTask.State == TaskState.Cancelled))
            {
              cmd.Dispose();
              return null;
            }
          }
        }
        finally
        {
          reader.Dispose();
        }
      }
      finally
      {
        cmd.Dispose();
      }
    }
    finally
    {
      ReleaseConnection(connection);
    }

    // Returns null on every path; the real result is the dictionary left in the context.
    return null;
  }

  // Attaches column collections to their tables and views
  protected object AttachColumnsToTables(LoadTask asyncTask)
  {
    LoadContext tasksCustomData = LoadContext.GetContext(asyncTask);
    Dictionary<int, DbEntityCollection> columns = (Dictionary<int, DbEntityCollection>)tasksCustomData["columns"];

    // Owners are looked up in the cache for EntityKind.Constraint while holding that dictionary's
    // lock.
    Dictionary<int, IDbEntity> dataTypes = tasksCustomData.GetEntityCache(EntityKind.Constraint);
    lock (dataTypes)
    {
      int fetchedTablesCount = 0;
      foreach (KeyValuePair<int, DbEntityCollection> columnsPair in columns)
      {
        if ((asyncTask.State == TaskState.Cancelled))
          return null;

        // Progress is set before the counter increments, so with 4 groups it reports 0, 0.25, 0.5
        // and 0.75, never 1 inside this loop.
        ProgressTracker.SetProgress(asyncTask, fetchedTablesCount/(float)columns.Count);
        ++fetchedTablesCount;

        int tableID = columnsPair.Key;
        DbEntityCollection columnCollection = columnsPair.Value;

        IDbEntity owner;
        // IDs missing from the cache, and owners that are neither SqlTable nor ViewEntity, are
        // skipped and their columns stay unattached. A table gets its columns through SetColumns,
        // a view through Columns, and both then get AssignParent.
        if (dataTypes.TryGetValue(tableID, out owner))
        {
          if (owner is SqlTable)
          {
            SqlTable table = (SqlTable)owner;
            table.SetColumns(columnCollection);
            AssignParent(table, columnCollection);
          }
          else if (owner is ViewEntity)
          {
            ViewEntity view = (ViewEntity)owner;
            view.Columns = columnCollection;
            AssignParent(view, columnCollection);
          }
        }
      }
    }
    return null;
  }

  // Fills Column.DataType property
  protected object ResolveColumnTypes(LoadTask asyncTask)
  {
    LoadContext tasksCustomData = LoadContext.GetContext(asyncTask);
    Dictionary<int, DbEntityCollection> columns = (Dictionary<int, DbEntityCollection>)tasksCustomData["columns"];

    // Data types are looked up in the cache for EntityKind.Table under its lock; each key tried is
    // the column's DataTypeId, the user type ID read by ReadColumn.
    Dictionary<int, IDbEntity> defaults = tasksCustomData.GetEntityCache(EntityKind.Table);
    lock (defaults)
    {
      int fetchedTablesCount = 0;
      foreach (KeyValuePair<int, DbEntityCollection> columnsPair in columns)
      {
        if ((asyncTask.State == TaskState.Cancelled))
          return null;
      
        ProgressTracker.SetProgress(asyncTask, fetchedTablesCount/(float)columns.Count);
        ++fetchedTablesCount;

        DbEntityCollection columnCollection = columnsPair.Value;

        foreach (SqlColumn column in columnCollection)
        {
          IDbEntity dataType;
          // Every column must resolve to a cached data type. A missing ID stops the whole task
          // with an exception instead of leaving DataTypeBase unset.
          if (!defaults.TryGetValue(column.DataTypeId, out dataType))
            throw new DbEntityNotFoundException(column.DataTypeId, String.Format("The data type with ID={0} could not be found.", column.DataTypeId));

          // The cast assumes the cached entity is a DataTypeBase; another kind of entity under
          // that ID raises InvalidCastException.
          column.TypeRef = (DataTypeBase)dataType;
        }
      }
    }
    return null;
  }

  // Fills column defaults and rules
  protected object ApplyDefaultsAndRules(LoadTask asyncTask)
  {
    LoadContext tasksCustomData = LoadContext.GetContext(asyncTask);
    Dictionary<int, DbEntityCollection> columns = (Dictionary<int, DbEntityCollection>)tasksCustomData["columns"];

    // Both defaults and rules are looked up in the cache for EntityKind.Routine, and the Default
    // and Rule filters decide whether each kind is linked at all.
    Dictionary<int, IDbEntity> defaults = tasksCustomData.GetEntityCache(EntityKind.Routine);
    bool getDefault = tasksCustomData.Filters.IsAllowed("Default");
    bool getRule = tasksCustomData.Filters.IsAllowed("Rule");
    lock (defaults)
    {
      int fetchedTablesCount = 0;
      foreach (KeyValuePair<int, DbEntityCollection> columnsPair in columns)
      {
        if ((asyncTask.State == TaskState.Cancelled))
          return null;

        ProgressTracker.SetProgress(asyncTask, fetchedTablesCount/(float)columns.Count);
        ++fetchedTablesCount;

        DbEntityCollection columnCollection = columnsPair.Value;

        foreach (SqlColumn column in columnCollection)
        {
          IDbEntity column_default;
          if (getDefault && column.HasDefault)
          {
            if (defaults.TryGetValue(column.DefaultId, out column_default))
            {
              // An ID that resolves to an entity whose EntityType is not "Default" sets DefaultId
              // to -1; an ID not found leaves DefaultId and DefaultRef untouched.
              if (column_default.EntityType == "Default")
                column.DefaultRef = (DefaultObject)column_default;
              else
                column.DefaultId = -1;
            }
          }
          if (getRule && column.HasRule)
          {
            if (defaults.TryGetValue(column.RuleId, out column_default))
            {
              // Rules get no EntityType check; any entity found is cast to Rule directly.
              column.RuleRef = (Rule)column_default;
            }
          }
        }
      }
    }
    return null;
  }

  // Reads Column from DataReader
  private SqlColumn ReadColumn(SqlDataReader reader, bool isMsSql2005, bool isMsSql2008, out int tableID)
  {
    // i walks the SELECT list in order, and each field, NULL or not, must advance it once, so any
    // change to a query's columns needs the same change here.
    int i = 0;

    SqlColumn column = new SqlColumn();
    column.SetServerInfo(Context);

    // The first field is the owning object ID, returned through tableID for grouping rather than
    // stored on the column.
    tableID = Convert.ToInt32(reader.GetValue(i++));

    column.ID = Convert.ToInt32(reader.GetValue(i++));   // id, should be distinct
    column.Name = reader.GetString(i++);

    column.BaseDataTypeId = Convert.ToInt32(reader.GetValue(i++));                                          //xtype
    column.DataTypeId = Convert.ToInt32(reader.GetValue(i++));                                            //xusertype
    // The length field goes into a local named scale that ends up as MaxLength; NULL gives 0.
    long scale = 0;
    if (!reader.IsDBNull(i))
      scale = Convert.ToInt64(reader.GetValue(i));  //length
    i++;
    column.Precision = reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i)); //xprec
    i++;
    column.Scale = reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));  //xscale
    i++;
    column.CollationName = reader.IsDBNull(i) ? String.Empty : reader.GetString(i);        // collation
    i++;
    column.IsNullable = Convert.ToBoolean(reader.GetValue(i));                                            // isnullable
    i++;
    // The 2005 row packs flags into status and identity data into autoval instead of separate
    // fields, so features with no source there are fixed to false or 0.
    if (isMsSql2005)
    {
      column.DefaultId = reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));                    // cdefault
      i++;
      column.RuleId = reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));                       // domain
      i++;
      int status = Convert.ToInt32(reader.GetValue(i++));                                                    // status

      column.IsAnsiPadded = (status & 0x00000010) != 0;                                                   // CMPCOL_STAT_ANSIPAD
      column.IsComputed = (status & 0x00000040) != 0;
      column.IsPersisted = false;

      column.IsIdentity = (status & 0x00000080) != 0;                                                     // CMPCOL_STAT_IDENTITY
      column.IsRowGuid = false;

      column.IsFileStream = false;
      column.IsXmlDocument = false;
      column.XmlSchemaCollectionId = 0;
      column.IsSparse = false;
      column.IsColumnSet = false;

      // A non-NULL autoval is read for 12 bytes as three 4-byte integers in host byte order: bytes
      // 0-3 to IdentityValue, 4-7 to IdentityIncrement, 8-11 to IdentitySeed.
      if (!reader.IsDBNull(i))
      {
        byte[] decimals = new byte[16];
        reader.GetBytes(i, 0, decimals, 0, 12);

        unsafe
        {
          fixed (byte *pDecimals = decimals)
          {
            column.IdentityValue = *(int *)(pDecimals);
            column.IdentityIncrement = *(int *)(pDecimals+4);
            column.IdentitySeed = *(int *)(pDecimals+8);
          }
        }
      }
      // i still moves past autoval when it is NULL.
      i++;
    }
    else
    {
      column.IsAnsiPadded = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsRowGuid = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsIdentity = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsComputed = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsFileStream = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsReplicated = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsNonSqlSubscribed = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsMergePublished = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsDtsReplicated = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsXmlDocument = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.XmlSchemaCollectionId = reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));
      i++;
      column.DefaultId = reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));   // default_object_id
      i++;
      column.RuleId = reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));      // rule_object_id
      i++;
      // The 2008 query has no is_sparse or is_column_set, so i is not advanced for them and both
      // flags stay false.
      if (isMsSql2008)
      {
        column.IsSparse = false;
        column.IsColumnSet = false;
      }
      else
      {
        column.IsSparse = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i)); // is_sparse
        i++;
        column.IsColumnSet = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i)); // is_column_set
        i++;
      }

      // ReadDecimal turns whichever integer width or decimal the provider returns into SqlDecimal;
      // NULL, as for non-identity columns from the outer join, gives 0.
      column.IdentitySeed = reader.IsDBNull(i) ? (SqlDecimal)0 : this.ReadDecimal(reader, i);         // SEED
      i++;
      column.IdentityIncrement = reader.IsDBNull(i) ? (SqlDecimal)0 : this.ReadDecimal(reader, i);         // STEP
      i++;
      column.IdentityValue = reader.IsDBNull(i) ? (SqlDecimal)0 : this.ReadDecimal(reader, i);    // LAST VALUE
      i++;
      column.IsNotForReplication = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));      // NOT FOR REPLICATION
      i++;

      column.Expression = reader.IsDBNull(i) ? String.Empty : reader.GetString(i);
      i++;
      // UsesDatabaseCollation is true when NULL, as for columns with no computed-column row, while
      // IsPersisted is false in that case.
      column.UsesDatabaseCollation = reader.IsDBNull(i) || Convert.ToBoolean(reader.GetValue(i));
      i++;
      column.IsPersisted = !reader.IsDBNull(i) && Convert.ToBoolean(reader.GetValue(i));
      i++;
    }

    // A negative length becomes int.MaxValue.
    if (scale < 0)
      scale = int.MaxValue;

    // Base type IDs 34, 35 and 99 also force int.MaxValue; otherwise HasXmlSchema gives
    // Int64.MaxValue, and the result becomes MaxLength.
    if (column.BaseDataTypeId == 34
      || column.BaseDataTypeId == 35
      || column.BaseDataTypeId == 99)
      scale = int.MaxValue;
    else if (column.HasXmlSchema)
      scale = Int64.MaxValue;

    column.MaxLength = scale;

    return column;
  }

  /// <summary>
  /// Converts an identity value to SqlDecimal by exact runtime type of the provider-specific value:
  /// byte, short, int, long, their SqlTypes counterparts, or SqlDecimal itself; e.g. SqlInt64 42
  /// becomes SqlDecimal 42. Any other type throws InvalidOperationException.
  /// </summary>
  protected SqlDecimal ReadDecimal(SqlDataReader reader, int ordinal)
  {
    object value = reader.GetProviderSpecificValue(ordinal);

    Type valueType = value.GetType();
    if (valueType == typeof(byte))
      return new SqlDecimal((byte)value);
    if (valueType == typeof(short))
      return new SqlDecimal((short)value);
    if (valueType == typeof(int))
      return new SqlDecimal((int)value);
    if (valueType == typeof(long))
      return new SqlDecimal((long)value);
    if (valueType == typeof(SqlByte))
      return new SqlDecimal(((SqlByte)value).Value);
    if (valueType == typeof(SqlInt16))
      return new SqlDecimal(((SqlInt16)value).Value);
    if (valueType == typeof(SqlInt32))
      return new SqlDecimal(((SqlInt32)value).Value);
    if (valueType == typeof(SqlInt64))
      return new SqlDecimal(((SqlInt64)value).Value);
    if (valueType == typeof(SqlDecimal))
      return (SqlDecimal)value;
    throw new InvalidOperationException(String.Format("An integer value must not be of type '{0}'.", valueType.FullName));
  }

  // Creates and starts the task for retrieving metadata.
  protected IAsyncTask StartLoad(SqlDatabase database, LoadOptions options)
  {
    // The lock makes EnsureNoConcurrentRead, the currentTask assignment and the start one step,
    // and since it is held until AsyncWaitHandle is signaled, a second StartLoad on the same
    // source blocks until then.
    lock (this)
    {
      this.EnsureNoConcurrentRead();

      // Create task
      var task = CreateLoadTask(database, options);
      this.currentTask = task;

      task.Start();
      task.AsyncWaitHandle.WaitOne();

      // The returned task has already signaled its wait handle.
      return task;
    }
  }
  #endregion
}
