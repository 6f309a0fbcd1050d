/*
 * Loads foreign-key metadata for a SQL Server database in two passes and links the results into
 * the entity tree. LoadForeignKeys reads the constraints and LoadForeignKeyColumns reads their
 * columns, each on the regular Scheduler, grouping rows by parent table ID into dictionaries
 * stored in the shared LoadContext under "foreignkeys" and "fkcolumns".
 * AttachForeignKeyCollections hands each cached table its collection, and LinkForeignKeyColumns
 * gives each key its columns; both run on the core scheduler and read those context entries, so
 * the matching load task must finish first. The Create*Task methods wrap each step and register a
 * progress weight for it.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections;
using System.Collections.Generic;
using Devart.Parallel;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;

public partial class SqlServerDbSource : ISqlDbSourceInternal
{
    #region Methods

    #region Utils

    /// <summary>
    /// Reads an sql_variant value spread across six consecutive columns starting at offset: base
    /// type name, precision, scale, max length, collation, then the value itself. If the type name
    /// is null, the method returns a ParameterSpec whose Value is DBNull and whose Type is not
    /// set.
    /// </summary>
    protected ParameterSpec ReadVariantValue(SqlDataReader reader, int offset)
    {
      ParameterSpec variant = new ParameterSpec();
      variant.Value = DBNull.Value;
      // Column positions relative to offset; for example, offset 3 puts precision at 4, scale at
      // 5, max length at 6, collation at 7 and the value at 8.
      int typeNameOffset = offset;
      int offsetNextWithOffset = offset + 4;
      int offsetNextWithoutOffset = offset + 3;
      int offsetNextWithPrecision = offset + 1;
      int offsetNextWithScale = offset + 2;
      int valueOffset = offset + 5;
      if (reader.IsDBNull(typeNameOffset))
      {
        return variant; // DBNull
      }

      // Lower-casing with the invariant culture makes the type-name match below case-insensitive,
      // whatever case the server reports.
      string sqlScriptType = reader.GetSqlString(typeNameOffset).Value.ToLowerInvariant();

      switch (sqlScriptType)
      {
        case "bit":
          variant.DataType = SqlDataType.Bit;
          variant.Value = reader.GetBoolean(valueOffset);
          break;

        case "tinyint":
          variant.DataType = SqlDataType.TinyInt;
          variant.Value = reader.GetByte(valueOffset);
          break;

        case "smallint":
          variant.DataType = SqlDataType.SmallInt;
          variant.Value = reader.GetInt16(valueOffset);
          break;

        case "int":
          variant.DataType = SqlDataType.Integer;
          variant.Value = reader.GetInt32(valueOffset);
          break;

        case "bigint":
          variant.DataType = SqlDataType.BigInt;
          variant.Value = reader.GetInt64(valueOffset);
          break;

        case "smallmoney":
          variant.DataType = SqlDataType.SmallMoney;
          // Both money types are kept as SqlMoney, and numeric and decimal as SqlDecimal, not
          // converted to CLR decimal.
          variant.Value = reader.GetSqlMoney(valueOffset);
          break;

        case "money":
          variant.DataType = SqlDataType.Money;
          variant.Value = reader.GetSqlMoney(valueOffset);
          break;

        case "numeric":
          variant.DataType = SqlDataType.Numeric;
          // Only numeric and decimal read precision; every other branch leaves Precision unset.
          variant.Precision = reader.GetInt32(offsetNextWithPrecision);
          variant.Scale = reader.GetInt32(offsetNextWithScale);
          variant.Value = reader.GetSqlDecimal(valueOffset);
          break;

        case "decimal":
          variant.DataType = SqlDataType.Decimal;
          variant.Precision = reader.GetInt32(offsetNextWithPrecision);
          variant.Scale = reader.GetInt32(offsetNextWithScale);
          variant.Value = reader.GetSqlDecimal(valueOffset);
          break;

        case "real":
          variant.DataType = SqlDataType.Real;
          variant.Value = reader.GetFloat(valueOffset);
          break;

        case "float":
          variant.DataType = SqlDataType.Float;
          variant.Value = reader.GetDouble(valueOffset);
          break;

        case "uniqueidentifier":
          variant.DataType = SqlDataType.UniqueIdentifier;
          variant.Value = reader.GetGuid(valueOffset);
          break;

        case "time":
          variant.DataType = SqlDataType.Time;
          // Only time, datetime2 and datetimeoffset read the scale column.
          variant.Scale = reader.GetInt32(offsetNextWithScale);
          // A time value is stored as its tick count (a long), not as a TimeSpan; one second
          // becomes 10,000,000.
          variant.Value = reader.GetTimeSpan(valueOffset).Ticks;
          break;

        case "date":
          variant.DataType = SqlDataType.Date;
          variant.Value = reader.GetDateTime(valueOffset);
          break;

        case "smalldatetime":
          variant.DataType = SqlDataType.SmallDateTime;
          variant.Value = reader.GetDateTime(valueOffset);
          break;

        case "datetime":
          variant.DataType = SqlDataType.DateTime;
          variant.Value = reader.GetDateTime(valueOffset);
          break;

        case "datetime2":
          variant.DataType = SqlDataType.DateTime2;
          variant.Scale = reader.GetInt32(offsetNextWithScale);
          variant.Value = reader.GetDateTime(valueOffset);
          break;

        case "datetimeoffset":
          variant.DataType = SqlDataType.DateTimeOffset;
          variant.Scale = reader.GetInt32(offsetNextWithScale);
          variant.Value = reader.GetDateTimeOffset(valueOffset);
          break;

        case "binary":
          variant.DataType = SqlDataType.Binary;
          // The max-length column becomes Size, and the SqlBinary is unwrapped to a plain byte
          // array.
          variant.Size = reader.GetInt32(offsetNextWithoutOffset);
          variant.Value = reader.GetSqlBinary(valueOffset).Value;
          break;

        case "varbinary":
          variant.DataType = SqlDataType.VarBinary;
          variant.Size = reader.GetInt32(offsetNextWithoutOffset);
          variant.Value = reader.GetSqlBinary(valueOffset).Value;
          break;

        case "char":
          variant.DataType = SqlDataType.Char;
          variant.Size = reader.GetInt32(offsetNextWithoutOffset);
          // Only the four character types read the collation column, and they store it in Name.
          variant.Name = reader.GetSqlString(offsetNextWithOffset).Value;
          variant.Value = reader.GetSqlString(valueOffset).Value;
          break;

        case "nchar":
          variant.DataType = SqlDataType.NChar;
          variant.Size = reader.GetInt32(offsetNextWithoutOffset);
          variant.Name = reader.GetSqlString(offsetNextWithOffset).Value;
          variant.Value = reader.GetSqlString(valueOffset).Value;
          break;

        case "varchar":
          variant.DataType = SqlDataType.VarChar;
          variant.Size = reader.GetInt32(offsetNextWithoutOffset);
          variant.Name = reader.GetSqlString(offsetNextWithOffset).Value;
          variant.Value = reader.GetSqlString(valueOffset).Value;
          break;

        case "nvarchar":
          variant.DataType = SqlDataType.NVarChar;
          variant.Size = reader.GetInt32(offsetNextWithoutOffset);
          variant.Name = reader.GetSqlString(offsetNextWithOffset).Value;
          variant.Value = reader.GetSqlString(valueOffset).Value;
          break;

        default:
          // Any base type not listed above fails the whole read instead of returning a partly
          // filled spec.
          throw new InvalidOperationException(string.Format("An invalid data type of '{0}' encountered in sql_variant field.", sqlScriptType));
      }

      return variant;
    }

    /// <summary>
    /// Returns true as soon as one table lacks the ForeignKeys part; returns false when the Tables
    /// part itself is unavailable, when the list is empty, or when every table already has its
    /// keys.
    /// </summary>
    protected bool HasTablesWithoutForeignKeys(SqlDatabase database)
    {
      if (database.IsPartAvailable("Tables"))
      {
        IList<IDbEntity> tables = database.Tables;
        for (int i = 0; i < tables.Count; i++)
        {
          if (!tables[i].IsPartAvailable("ForeignKeys"))
            return true;
        }
      }

      return false;
    }

    #endregion Utils

    protected LoadTask CreateForeignKeysTask()
    {
      // Reading steps run on the regular Scheduler with progress weight 100; linking steps use the
      // core scheduler with weight 10.
      LoadTask task = new LoadTask(LoadForeignKeys, ProgressTracker.GetTrackerOf, Scheduler);
      ProgressTracker.Attach(task, 100);
      return task;
    }

    protected LoadTask CreateAttachForeignKeyCollectionsTask()
    {
      AsyncTask task = new AsyncTask(AttachForeignKeyCollections, ProgressTracker.GetTrackerOf, TaskScheduler.GetCoreScheduler());
      ProgressTracker.Attach(task, 10);
      return task;
    }

    protected LoadTask CreateForeignKeyColumnsTask()
    {
      LoadTask task = new LoadTask(LoadForeignKeyColumns, ProgressTracker.GetTrackerOf, Scheduler);
      ProgressTracker.Attach(task, 100);
      return task;
    }

    protected LoadTask CreateLinkForeignKeyColumnsTask()
    {
      AsyncTask task = new AsyncTask(LinkForeignKeyColumns, ProgressTracker.GetTrackerOf, TaskScheduler.GetCoreScheduler());
      ProgressTracker.Attach(task, 10);
      return task;
    }

    #region AsyncTaskEntryPoint

    protected object LoadForeignKeys(LoadTask task)
    {
      LoadContext context = LoadContext.GetContext(task);

      // The dictionary is stored in the context before any early return, so later steps find an
      // entry under "foreignkeys" even after a cancel or an empty result.
      Dictionary<int, DbEntityCollection> foreignKeysByTableID = new Dictionary<int, DbEntityCollection>();
      context["foreignkeys"] = foreignKeysByTableID;

      SqlConnection conn = OpenConnection();
      try
      {
        // Cancellation is checked between each costly step; each return inside the try still
        // releases the connection in the finally block.
        if ((task.State == TaskState.Cancelled))
          return null;

        using (SqlCommand comm = conn.CreateCommand())
        {
            UseDatabase(context.Schema, comm);

            if ((task.State == TaskState.Cancelled))
              return null;

            // Choosing the query and passing the same flag to ReadForeignKey keeps the column
            // layout and the reader in step.
            bool isOldVersion = SqlServerVersions.IsSql2000(serverInfo2.Version);

            // The SQL 2000 query returns six columns, the last being a packed status word; the
            // newer query returns eleven separate columns, in the order ReadForeignKey reads them.
            if (isOldVersion)
              comm.CommandText =
"SELECT\r\n" +
"  r.fkeyid,\r\n" +
"  r.constid,\r\n" +
"  o.name,\r\n" +
"  r.rkeyid,\r\n" +
"  r.rkeyindid,\r\n" +
"  o.status\r\n" +
"FROM sysreferences r WITH(NOLOCK)\r\n" +
"JOIN sysobjects o WITH(NOLOCK)\r\n" +
"  ON r.constid = o.id\r\n" +
"ORDER BY\r\n" +
"  r.fkeyid ASC,\r\n" +
"  o.name ASC";
            else
              comm.CommandText =
"SELECT\r\n" +
"  parent_object_id,\r\n" +
"  object_id,\r\n" +
"  name,\r\n" +
"  referenced_object_id,\r\n" +
"  key_index_id,\r\n" +
"  delete_referential_action,\r\n" +
"  update_referential_action,\r\n" +
"  is_not_for_replication,\r\n" +
"  is_disabled,\r\n" +
"  is_not_trusted,\r\n" +
"  is_system_named\r\n" +
"FROM sys.foreign_keys WITH(NOLOCK)\r\n" +
"ORDER BY\r\n" +
"  parent_object_id ASC,\r\n" +
"  name ASC";

            // The row count only scales progress; zero rows ends the task with the dictionary left
            // empty.
            int total = CountRows(comm);
            if ((task.State == TaskState.Cancelled))
              return null;

            if (total == 0)
              return null;

            int completed = 0;
            using (SqlDataReader reader = comm.ExecuteReader())
            {
              if ((task.State == TaskState.Cancelled))
              {
                comm.Dispose();
                return null;
              }

              // Grouping relies on the ORDER BY on parent ID: each run of equal table IDs fills
              // one collection. If one table's rows were split, the indexer assignment would
              // replace the earlier collection.
              int currentParentObjectID = -1;
              DbEntityCollection fkeysInCurrentTable = null;
              while (reader.Read())
              {
                int tableID;
                SqlForeignKey fkey = ReadForeignKey(reader, isOldVersion, out tableID);
                // The -1 start value makes the first row open a group unless its table ID is
                // itself -1.
                if (currentParentObjectID != tableID)
                {
                  // previous table is over, start a new one
                  currentParentObjectID = tableID;
                  fkeysInCurrentTable = new DbEntityCollection();
                  foreignKeysByTableID[tableID] = fkeysInCurrentTable;
                }

                // avoid extra notifications
                fkeysInCurrentTable.IsReadOnly = false;
                // The collection is set back to read-only after each add, so it is read-only
                // whenever it is seen outside this loop.
                fkeysInCurrentTable.Add(fkey);
                fkeysInCurrentTable.IsReadOnly = true;

                // Progress is completed rows over total; the 50th of 200 rows reports 0.25.
                ProgressTracker.SetProgress(task, ++completed / (float)total);
                if ((task.State == TaskState.Cancelled))
                {
                  comm.Dispose();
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

      // Only reached when the reader ran to the end; every early return skips registering the
      // collections with the context.
      foreach (var item in foreignKeysByTableID.Values)
      {
        context.AddEntities(EntityKind.Routine, item);
      }

      return null;
    }

    protected object AttachForeignKeyCollections(LoadTask task)
    {
      LoadContext context = LoadContext.GetContext(task);

      // The "foreignkeys" entry is written by LoadForeignKeys, which must have run first.
      Dictionary<int, DbEntityCollection> fkeysByTableID = (Dictionary<int, DbEntityCollection>)context["foreignkeys"];

      // The cache is shared with other tasks, so it is locked for the whole pass.
      Dictionary<int, IDbEntity> tablesWithoutFkeys = context.GetEntityCache(EntityKind.Constraint);

      lock (tablesWithoutFkeys)
      {
        if (tablesWithoutFkeys.Count == 0)
          return null;

        int index = 0;

        foreach (KeyValuePair<int, IDbEntity> pair in tablesWithoutFkeys)
        {
          if ((task.State == TaskState.Cancelled))
            return null;

          // Progress is reported before each entry is handled, so with 4 entries it moves 0, 0.25,
          // 0.5, 0.75.
          ProgressTracker.SetProgress(task, index++ / (float)tablesWithoutFkeys.Count);
          if ((task.State == TaskState.Cancelled))
            return null;

          int tableID = pair.Key;
          IDbEntity table = pair.Value;
          // Entries whose EntityType is not "Table" are skipped and get no foreign-key collection.
          if (table.EntityType != "Table")
            continue;

          DbEntityCollection fkeysForTable;
          // Each key in the table's collection is re-parented to the cached table object before
          // the collection is attached.
          if (fkeysByTableID != null && fkeysByTableID.TryGetValue(tableID, out fkeysForTable))
          {
            for (int i = 0; i < fkeysForTable.Count; i++)
            {
              ((ServerEntity)fkeysForTable[i]).Parent = table;
            }
          }else
          {
            // A table with no foreign-key rows still gets an empty collection, so its foreign keys
            // count as loaded.
            fkeysForTable = new DbEntityCollection();
          }
          
          ((SqlTable)table).SetForeignKeys(fkeysForTable);
        }
      }

      return null;
    }


    protected object LoadForeignKeyColumns(LoadTask task)
    {
      LoadContext context = LoadContext.GetContext(task);

      // Two levels: parent table ID, then constraint ID, then that constraint's column entries in
      // key order.
      Dictionary<int, Dictionary<int, DbEntityCollection>> fkcolumnsByTableID = new Dictionary<int, Dictionary<int, DbEntityCollection>>();
      context["fkcolumns"] = fkcolumnsByTableID;

      SqlConnection conn = OpenConnection();
      try
      {
        if ((task.State == TaskState.Cancelled))
          return null;

        using (SqlCommand comm = conn.CreateCommand())
        {
            UseDatabase(context.Schema, comm);

            if ((task.State == TaskState.Cancelled))
              return null;

            bool isOldVersion = SqlServerVersions.IsSql2000(serverInfo2.Version);

            if (isOldVersion)
            comm.CommandText =
"SELECT\r\n" +
"  fkeyid,\r\n" +
"  constid,\r\n" +
"  keyno,\r\n" +
"  fkey,\r\n" +
"  rkey\r\n" +
"FROM sysforeignkeys WITH(NOLOCK)\r\n" +
"ORDER BY\r\n" +
"  fkeyid ASC,\r\n" +
"  constid ASC,\r\n" +
"  keyno ASC";
            else
              comm.CommandText =
"SELECT\r\n" +
"  parent_object_id,\r\n" +
"  constraint_object_id,\r\n" +
"  constraint_column_id,\r\n" +
"  parent_column_id,\r\n" +
"  referenced_column_id\r\n" +
"FROM sys.foreign_key_columns WITH(NOLOCK)\r\n" +
"ORDER BY\r\n" +
"  parent_object_id ASC,\r\n" +
"  constraint_object_id ASC,\r\n" +
"  constraint_column_id ASC";

            int total = CountRows(comm);
            if ((task.State == TaskState.Cancelled))
              return null;

            if (total == 0)
              return null;

            int completed = 0;
            using (SqlDataReader reader = comm.ExecuteReader())
            {
              if ((task.State == TaskState.Cancelled))
              {
                comm.Dispose();
                return null;
              }

              // As in LoadForeignKeys, the -1 values are start markers, and grouping depends on
              // the query sorting by table, then constraint, then column position.
              int currentObjectID = -1;
              Dictionary<int, DbEntityCollection> fksInCurrentTable = null;

              int currentFKID = -1;
              DbEntityCollection columnsInCurrentFK = null;
              while (reader.Read())
              {
                int tableID, fkID;
                ForeignKeyColumn fkColumn = ReadForeignKeyColumn(reader, out tableID, out fkID);
                // Rows (10,100,1), (10,100,2), (10,101,1), (11,200,1) build {10: {100: [1,2], 101:
                // [1]}, 11: {200: [1]}}.
                if (currentObjectID != tableID)
                {
                  currentObjectID = tableID;
                  fksInCurrentTable = new Dictionary<int, DbEntityCollection>();
                  // Add throws if a table ID appears again after another table, so the sort order
                  // is required here, not optional.
                  fkcolumnsByTableID.Add(tableID, fksInCurrentTable);

                  // Resetting the constraint marker makes the first row of a new table always open
                  // a new constraint group.
                  currentFKID = -1;
                  columnsInCurrentFK = null;
                }

                if (currentFKID != fkID)
                {
                  currentFKID = fkID;
                  columnsInCurrentFK = new DbEntityCollection();
                  fksInCurrentTable.Add(fkID, columnsInCurrentFK);
                }

                columnsInCurrentFK.IsReadOnly = false;
                columnsInCurrentFK.Add(fkColumn);
                columnsInCurrentFK.IsReadOnly = true;

                // Unlike LoadForeignKeys, this step registers nothing with the context; the
                // dictionary is read later by LinkForeignKeyColumns.
                ProgressTracker.SetProgress(task, ++completed / (float)total);
                if ((task.State == TaskState.Cancelled))
                {
                  comm.Dispose();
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

      return null;
    }

    protected object LinkForeignKeyColumns(LoadTask task)
    {
      LoadContext context = LoadContext.GetContext(task);

      // Both entries must already be stored by the two load tasks; this step reads them without
      // checking for null.
      Dictionary<int, DbEntityCollection> fkeysByTableID = (Dictionary<int, DbEntityCollection>)context["foreignkeys"];
      Dictionary<int, Dictionary<int, DbEntityCollection>> fkcolumnsByTableID = (Dictionary<int, Dictionary<int, DbEntityCollection>>)context["fkcolumns"];

      foreach (KeyValuePair<int, DbEntityCollection> tablePair in fkeysByTableID)
      {
        int parentTableID = tablePair.Key;
        Dictionary<int, DbEntityCollection> fkcolumnsByFKID;
        // Every table that has foreign keys must also have column rows. If the key query returned
        // keys but the column query returned no rows, the first such table throws here.
        if (!fkcolumnsByTableID.TryGetValue(parentTableID, out fkcolumnsByFKID))
          throw new MetadataIntegrityException(string.Format("No columns were obtained for foreign keys in a table with ID={0}.", parentTableID));

        DbEntityCollection fkeysInTable = tablePair.Value;
        for (int keyIx = 0; keyIx < fkeysInTable.Count; keyIx++)
        {
          SqlForeignKey foreignKey = (SqlForeignKey)fkeysInTable[keyIx];
          DbEntityCollection references;
          // The key's ID is the constraint object ID read by ReadForeignKey, which is also the
          // middle key of the column dictionary.
          if (!fkcolumnsByFKID.TryGetValue((int)foreignKey.ID, out references))
            throw new MetadataIntegrityException(string.Format("No columns were obtained for a foreign key with ID={0} in a table with ID={1}.", foreignKey.ID, parentTableID));

          // Each column entry is re-parented to its key before the collection is attached with
          // SetColumns.
          for (int i = 0; i < references.Count; i++)
          {
            ((ServerEntity)references[i]).Parent = foreignKey;
          }

          foreignKey.SetColumns(references);
        }
      }

      return null;
    }

    #endregion AsyncTaskEntryPoint

    #region FKUtils

    protected ForeignKeyColumn ReadForeignKeyColumn(SqlDataReader reader, out int tableID, out int fkID)
    {
      int readIndex = 0;
      ForeignKeyColumn foreignKeyColumn = new ForeignKeyColumn();

      // Server info is attached to each new column entity before its fields are filled.
      foreignKeyColumn.SetServerInfo(Context);

      // Columns are read by position in query order: table ID, constraint ID, position within the
      // key, parent column ID, referenced column ID. Convert.ToInt32 accepts whichever integer
      // width the server returns.
      tableID = Convert.ToInt32(reader.GetValue(readIndex++));
      fkID = Convert.ToInt32(reader.GetValue(readIndex++));

      foreignKeyColumn.ID = Convert.ToInt32(reader.GetValue(readIndex++));
      foreignKeyColumn.SetParentColumnId(Convert.ToInt32(reader.GetValue(readIndex++)));
      foreignKeyColumn.SetReferencedColumnId(Convert.ToInt32(reader.GetValue(readIndex++)));
      return foreignKeyColumn;
    }

    protected SqlForeignKey ReadForeignKey(SqlDataReader reader, bool isMSSQL2000, out int tableID)
    {
      int readIndex = 0;
      SqlForeignKey fkey = new SqlForeignKey();
      fkey.SetServerInfo(Context);

      // Positions follow both queries: parent table, constraint ID, name, referenced table, key
      // index, then the version-specific columns.
      tableID = Convert.ToInt32(reader.GetValue(readIndex++));
      fkey.ID = Convert.ToInt32(reader.GetValue(readIndex++));
      fkey.Name = reader.GetString(readIndex++);
      // A null referenced-table or key-index column leaves that property unset.
      if (!reader.IsDBNull(readIndex))
        fkey.SetTableId(Convert.ToInt32(reader.GetValue(readIndex)));
      // The index advances outside the null check, so later columns stay aligned even when this
      // one is null.
      readIndex++;

      if (!reader.IsDBNull(readIndex))
        fkey.SetIndexId(Convert.ToInt32(reader.GetValue(readIndex)));
      readIndex++;

      if (isMSSQL2000)
      {
        // On SQL 2000 every flag is taken from the single status column as bit tests.
        int flags = Convert.ToInt32(reader.GetValue(readIndex++));

        // A set 4 bit marks the name as system generated; a clear 256 bit means the key is
        // enabled.
        fkey.SetIsSystemNamed((flags & 4) != 0);
        fkey.SetIsEnabled((flags & 256) == 0);
        fkey.SetIsNotForReplication((flags & 1024) == 0);
        fkey.SetIsNotTrusted((flags & 2048) == 0);
        // A set 4096 or 8192 bit selects action value 1 for delete or update; a clear bit gives
        // None.
        fkey.SetDeleteAction((flags & 4096) != 0 ? (ReplicationMode)1 : ReplicationMode.None);
        fkey.SetUpdateAction((flags & 8192) != 0 ? (ReplicationMode)1 : ReplicationMode.None);
      }
      else
      {
        // Delete and update actions are cast straight to ReplicationMode, so that enum's numeric
        // values must match the server's referential action codes.
        if (!reader.IsDBNull(readIndex))
          fkey.SetDeleteAction((ReplicationMode)Convert.ToInt32(reader.GetValue(readIndex)));
        // Each null action column is skipped the same way, and the index still moves on.
        readIndex++;
        if (!reader.IsDBNull(readIndex))
          fkey.SetUpdateAction((ReplicationMode)Convert.ToInt32(reader.GetValue(readIndex)));
        readIndex++;
        // Of the newer flag columns only is_disabled is inverted (into IsEnabled); the others are
        // taken as is.
        fkey.SetIsNotForReplication(Convert.ToBoolean(reader.GetValue(readIndex++)));
        fkey.SetIsEnabled(!Convert.ToBoolean(reader.GetValue(readIndex++)));
        fkey.SetIsNotTrusted(Convert.ToBoolean(reader.GetValue(readIndex++)));
        fkey.SetIsSystemNamed(Convert.ToBoolean(reader.GetValue(readIndex++)));
      }
      return fkey;
    }
    #endregion FKUtils

    #region AS

    /// <summary>
    /// The index steps follow the same pairing: reading tasks on Scheduler with weight 100, and
    /// linking tasks on the core scheduler with weight 10.
    /// </summary>
    protected LoadTask CreateIndexesTask()
    {
      LoadTask asyncTask = new LoadTask(ReadIndexes, ProgressTracker.GetTrackerOf, Scheduler);

      ProgressTracker.Attach(asyncTask, 100);

      return asyncTask;
    }

    protected LoadTask CreateIndexLinkTask()
    {
      AsyncTask asyncTask = new AsyncTask(LinkIndexesToParents, ProgressTracker.GetTrackerOf, TaskScheduler.GetCoreScheduler());

      ProgressTracker.Attach(asyncTask, 10);

      return asyncTask;
    }

    protected LoadTask CreateIndexColumnsTask()
    {
      LoadTask asyncTask = new LoadTask(ReadIndexColumns, ProgressTracker.GetTrackerOf, Scheduler);

      ProgressTracker.Attach(asyncTask, 100);

      return asyncTask;
    }

    protected LoadTask CreateIndexColumnLinkTask()
    {
      AsyncTask asyncTask = new AsyncTask(AttachColumnsToIndexes, ProgressTracker.GetTrackerOf, TaskScheduler.GetCoreScheduler());

      ProgressTracker.Attach(asyncTask, 10);

      return asyncTask;
    }

    /// <summary>
    /// The full-text pair uses lighter weights, 20 for reading and 1 for attaching, so it moves the
    /// overall progress less.
    /// </summary>
    protected LoadTask CreateFullTextIndexesTask()
    {
      LoadTask asyncTask = new LoadTask(ReadFullTextIndexes, ProgressTracker.GetTrackerOf, Scheduler);

      ProgressTracker.Attach(asyncTask, 20);

      return asyncTask;
    }

    protected LoadTask CreateFullTextIndexLinkTask()
    {
      AsyncTask asyncTask = new AsyncTask(AttachFullTextIndexes, ProgressTracker.GetTrackerOf, TaskScheduler.GetCoreScheduler());

      ProgressTracker.Attach(asyncTask, 1);

      return asyncTask;
    }
    #endregion AS
    #endregion Methods
}
