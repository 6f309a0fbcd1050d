/*
 * Loads SQL Server catalog metadata for one database into the entity model through cancellable
 * LoadTask jobs: tables, table-valued functions, triggers with their events, and user types, plus
 * the server's backup directory and system types. Each database loader opens a connection with
 * OpenConnection and switches the command to the schema's database. It then picks a query by
 * server version, counts rows to scale progress, and reads rows while checking for cancellation
 * after each step, releasing the connection in finally. The trigger tasks share state through the
 * LoadContext: AssignTriggers and LoadTriggerEvents read the dictionaries that LoadTriggers stores
 * under "groupped_triggers" and "triggers". Results go to the schema setters and to
 * LoadContext.AddEntities.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Devart.DbEntities;
using Devart.DbSources.SQLServer;
using Devart.Parallel;

public partial class SqlServerDbSource : ISqlDbSourceInternal
{
	#region Methods

	/// <summary>
	/// Reads the instance's backup directory from the registry via xp_instance_regread and stores
	/// it on serverInfo; the return value is always null. Any exception from running or reading the
	/// query is swallowed, leaving SetBackupDirectory uncalled, while a failure in OpenConnection
	/// still propagates.
	/// </summary>
	protected object ReadBackupDirectory(LoadTask asyncTask)
	{
		SqlConnection connection = OpenConnection();
		try
		{
			// Cancellation is checked only after the connection opens; returning here still runs
			// the finally that releases it.
			if ((asyncTask.State == TaskState.Cancelled))
			{
				return null;
			}

			using (SqlCommand command = connection.CreateCommand())
			{
				string instanceName = serverInfo.InstanceName;
				// A null or empty instance name means the default instance, which is then looked
				// up under the name MSSQLSERVER.
				bool isDefaultInstance = string.IsNullOrEmpty(instanceName);
				if (isDefaultInstance)
				{
					instanceName = "MSSQLSERVER";
				}
				// There are three query shapes. On SQL Server 2000 the default instance reads a
				// fixed key, and a named instance builds the key from @instance_id. Later versions
				// first resolve @instance_id from the Instance Names\SQL key using @instance_name,
				// then read BackupDirectory under that id.
				if (SqlServerVersions.IsSql2000(serverInfo2.Version))
				{
					if (isDefaultInstance)
					{
						command.CommandText =
							"DECLARE @directory nvarchar(4000)\r\n" +
							"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\\\\Microsoft\\\\MSSQLServer\\\\MSSQLServer', N'BackupDirectory', @directory output\r\n" +
							"SELECT @directory";
					}
					else
					{
						command.CommandText =
							"DECLARE @directory nvarchar(4000)\r\n" +
							"DECLARE @reg_key nvarchar(512)\r\n" +
							"SET @reg_key = N'Software\\\\Microsoft\\\\Microsoft SQL Server\\\\' + @instance_id + N'\\\\MSSQLServer'\r\n" +
							"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', @reg_key, N'BackupDirectory', @directory output\r\n" +
							"SELECT @directory";
					}
					// The instance name is bound in both 2000 branches, though the
					// default-instance text does not reference any parameter.
					command.Parameters.AddWithValue(InstanceIdParameter, instanceName);
				}
				else
				{
					command.CommandText =
						"DECLARE @instance_id nvarchar(128)\r\n" +
						"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\\\\Microsoft\\\\Microsoft SQL Server\\\\Instance Names\\\\SQL', @instance_name, @instance_id output\r\n" +
						"DECLARE @directory nvarchar(4000)\r\n" +
						"DECLARE @reg_key nvarchar(512)\r\n" +
						"SET @reg_key = N'Software\\\\Microsoft\\\\Microsoft SQL Server\\\\' + @instance_id + N'\\\\MSSQLServer'\r\n" +
						"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', @reg_key, N'BackupDirectory', @directory output\r\n" +
						"SELECT @directory";
					// The later-version text declares @instance_id itself, so the value bound here
					// is the name, used as the lookup key.
					command.Parameters.AddWithValue(InstanceNameKey, instanceName);
				}

				try
				{
					using (SqlDataReader reader = command.ExecuteReader())
					{
						if ((asyncTask.State == TaskState.Cancelled))
						{
							return null;
						}
					if (reader.Read())
					{
						// A NULL registry value stores null rather than leaving any previous
						// directory in place.
						if (reader.IsDBNull(0))
							serverInfo.SetBackupDirectory(null);
						else
							serverInfo.SetBackupDirectory(reader.GetString(0));
					}
					}
				}
				catch (Exception) { }
			} 
		}
		finally
		{
			ReleaseConnection(connection);
		}

		return null;
	}

	/// <summary>
	/// Creates the table-loading task on the shared Scheduler and attaches it to ProgressTracker
	/// with 200f, the largest figure among this file's task factories.
	/// </summary>
	protected LoadTask CreateLoadTablesTask()
	{
		LoadTask asyncTask = new LoadTask(LoadTables, ProgressTracker.GetTrackerOf, Scheduler);
		ProgressTracker.Attach(asyncTask, 200f);
		return asyncTask;
	}

	/// <summary>
	/// Same pattern as CreateLoadTablesTask, for LoadFunctions, attached with 20f.
	/// </summary>
	protected LoadTask CreateLoadFunctionsTask()
	{
		LoadTask asyncTask = new LoadTask(LoadFunctions, ProgressTracker.GetTrackerOf, Scheduler);
		ProgressTracker.Attach(asyncTask, 20f);
		return asyncTask;
	}

	/// <summary>
	/// Loads the user tables of taskData.Schema into a new collection, assigns it with SetTables
	/// and registers it with the load context. On cancellation it returns before SetTables, so the
	/// schema's tables stay unset; with no rows it sets an empty collection.
	/// </summary>
	protected object LoadTables(LoadTask asyncTask_)
	{
		LoadContext taskData = LoadContext.GetContext(asyncTask_);
		DbEntityCollection tables = new DbEntityCollection();

		SqlConnection connection = OpenConnection();
		try
		{
			if ((asyncTask_.State == TaskState.Cancelled))
			{
				return null;
			}
			using (SqlCommand command = connection.CreateCommand())
			{
				// UseDatabase is given the command before the query text is set, so the count and
				// the read below reuse that same command.
				UseDatabase(taskData.Schema, command);
				if ((asyncTask_.State == TaskState.Cancelled))
				{
					return null;
				}

				// These flags pick the column list here and tell ReadTable which columns follow
				// the first four, so each query and ReadTable must change together.
				bool isSql2000 = SqlServerVersions.IsSql2000(serverInfo2.Version);
				bool isSql2005 = SqlServerVersions.IsSql2005(serverInfo2.Version);
				bool isSql2008 = SqlServerVersions.IsSql2008(serverInfo2.Version);
				// On 2000, the user uid and user name occupy the schema id and schema name
				// positions, so ReadTable reads the first four columns the same way for every
				// version.
				if (isSql2000)
				{
					command.CommandText =
						"SELECT\r\n" +
						"  u.uid,\r\n" +
						"  o.id,\r\n" +
						"  u.name,\r\n" +
						"  o.name,\r\n" +
						"  o.replinfo,\r\n" +
						"  o.status\r\n" +
						"FROM sysobjects o WITH(NOLOCK)\r\n" +
						"JOIN sysusers u WITH(NOLOCK) ON o.uid = u.uid\r\n" +
						"WHERE (o.status & 0x80200000) = 0 AND RTRIM(o.xtype) = 'U'\r\n" +
						"ORDER BY u.name ASC, o.name ASC";
				}
				else if (isSql2005)
				{
					command.CommandText =
						"SELECT\r\n" +
						"  o.schema_id,\r\n" +
						"  o.object_id,\r\n" +
						"  s.name,\r\n" +
						"  o.name,\r\n" +
						"  o.principal_id,\r\n" +
						"  o.create_date,\r\n" +
						"  o.modify_date,\r\n" +
						"  o.is_published,\r\n" +
						"  o.is_schema_published,\r\n" +
						"  o.lob_data_space_id,\r\n" +
						"  o.filestream_data_space_id,\r\n" +
						"  o.lock_on_bulk_load,\r\n" +
						"  o.uses_ansi_nulls,\r\n" +
						"  o.is_replicated,\r\n" +
						"  o.has_replication_filter,\r\n" +
						"  o.is_merge_published,\r\n" +
						"  o.is_sync_tran_subscribed,\r\n" +
						"  o.has_unchecked_assembly_data,\r\n" +
						"  o.text_in_row_limit,\r\n" +
						"  o.large_value_types_out_of_row\r\n" +
						"FROM sys.tables o WITH(NOLOCK)\r\n" +
						"JOIN sys.schemas s WITH(NOLOCK)\r\n" +
						"  ON o.schema_id = s.schema_id\r\n" +
						"WHERE o.is_ms_shipped = 0 AND RTRIM(o.type) = 'U'\r\n" +
						"ORDER BY s.name ASC, o.name ASC";
				}
				else
				{
					//isSql2008 or latest
					command.CommandText =
						"SELECT\r\n" +
						"  o.schema_id,\r\n" +
						"  o.object_id,\r\n" +
						"  s.name,\r\n" +
						"  o.name,\r\n" +
						"  o.principal_id,\r\n" +
						"  o.create_date,\r\n" +
						"  o.modify_date,\r\n" +
						"  o.is_published,\r\n" +
						"  o.is_schema_published,\r\n" +
						"  o.lob_data_space_id,\r\n" +
						"  o.filestream_data_space_id,\r\n" +
						"  o.lock_on_bulk_load,\r\n" +
						"  o.uses_ansi_nulls,\r\n" +
						"  o.is_replicated,\r\n" +
						"  o.has_replication_filter,\r\n" +
						"  o.is_merge_published,\r\n" +
						"  o.is_sync_tran_subscribed,\r\n" +
						"  o.has_unchecked_assembly_data,\r\n" +
						"  o.text_in_row_limit,\r\n" +
						"  o.large_value_types_out_of_row,\r\n" +
						"  o.is_tracked_by_cdc,\r\n" +
						"  o.lock_escalation\r\n" +
						"FROM sys.tables o WITH(NOLOCK)\r\n" +
						"JOIN sys.schemas s WITH(NOLOCK)\r\n" +
						"  ON o.schema_id = s.schema_id\r\n" +
						"WHERE o.is_ms_shipped = 0 AND RTRIM(o.type) = 'U'\r\n" +
						"ORDER BY s.name ASC, o.name ASC";
				}

				// CountRows supplies the row total that scales progress; for 4 tables the loop
				// reports 0.25, 0.5, 0.75 and 1.0.
				int total = CountRows(command);
				if ((asyncTask_.State == TaskState.Cancelled))
				{
					return null;
				}

				// Zero rows still assign an empty collection, so the schema ends up with a table
				// collection rather than none.
				if (total == 0)
				{
					taskData.Schema.SetTables(tables);
					return null; //Empty.
				}

				int part = 0;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					if ((asyncTask_.State == TaskState.Cancelled))
					{
						command.Dispose();
						return null;
					}

					// The collection is writable only while filling; it is made read-only again
					// after the connection is released.
					tables.IsReadOnly = false;
					while (reader.Read())
					{
						SqlTable table = ReadTable(reader, isSql2000, isSql2005, isSql2008);
						table.Parent = taskData.Schema;
						tables.Add(table);
						// The pre-increment makes the last row report exactly 1.0, and the float
						// cast avoids integer division, which would report 0 until the end.
						ProgressTracker.SetProgress(asyncTask_, ++part / (float)total);
						if ((asyncTask_.State == TaskState.Cancelled))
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
			ReleaseConnection(connection);
		}

		tables.IsReadOnly = true;
		taskData.Schema.SetTables(tables);
		// The same table collection is registered under both EntityKind.Routine and
		// EntityKind.Constraint.
		taskData.AddEntities(EntityKind.Routine, tables);
		taskData.AddEntities(EntityKind.Constraint, tables);

		return null;
	}

	/// <summary>
	/// Loads table-valued functions (IF and TF, and on later versions also TT and FT objects) as
	/// bare SqlTable objects and registers them under EntityKind.Constraint. Nothing is assigned to
	/// the schema, and zero rows or cancellation registers nothing.
	/// </summary>
	protected object LoadFunctions(LoadTask asyncTask_)
	{
		LoadContext taskData = LoadContext.GetContext(asyncTask_);
		DbEntityCollection procedures = new DbEntityCollection();
		// Unlike LoadTables, the collection is made writable up front and is not set back to
		// read-only in this method.
		procedures.IsReadOnly = false;

		SqlConnection connection = OpenConnection();
		try
		{
			if ((asyncTask_.State == TaskState.Cancelled))
			{
				return null;
			}
			using (SqlCommand command = connection.CreateCommand())
			{
				UseDatabase(taskData.Schema, command);
				if ((asyncTask_.State == TaskState.Cancelled))
				{
					return null;
				}

				bool isSql2000 = SqlServerVersions.IsSql2000(serverInfo2.Version);

				if (isSql2000)
				{
					command.CommandText = @"SELECT id, name FROM sysobjects WITH(NOLOCK) WHERE RTRIM(type) IN ('IF','TF')";
				}
				else
				{
					command.CommandText =
						@"SELECT object_id, name FROM sys.objects WITH(NOLOCK) WHERE RTRIM(type) IN ('IF','TT','FT','TF')";
				}

				int total = CountRows(command);
				if ((asyncTask_.State == TaskState.Cancelled))
				{
					return null;
				}
				if (total == 0)
				{
					return null; //Empty.
				}

				int part = 0;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					if ((asyncTask_.State == TaskState.Cancelled))
					{
						command.Dispose();
						return null;
					}

					while (reader.Read())
					{
						// Table-valued functions are kept as SqlTable objects with only ID,
						// name and parent set.
						SqlTable procedure = new SqlTable();
						procedure.SetServerInfo(Context);

						// Convert.ToInt32 on GetValue accepts whatever numeric type the id column
						// arrives as.
						procedure.ID = Convert.ToInt32(reader.GetValue(0));
						procedure.Name = reader.GetString(1);
						procedure.Parent = taskData.Schema;
						procedures.Add(procedure);
						ProgressTracker.SetProgress(asyncTask_, ++part / (float)total);
						if ((asyncTask_.State == TaskState.Cancelled))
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
			ReleaseConnection(connection);
		}

		taskData.AddEntities(EntityKind.Constraint, procedures);

		return null;
	}

	/// <summary>
	/// Builds a SqlTable from one row of the LoadTables query, walking the columns with a running
	/// index i so that each read advances to the next column. The column order in all three queries
	/// must match this sequence.
	/// </summary>
	protected SqlTable ReadTable(SqlDataReader reader, bool isSql2000, bool isSql2005, bool isSql2008)
	{
		int i = 0;
		SqlTable table = new SqlTable();
		table.SetServerInfo(Context);

		// The first four columns, schema id, object id, schema name and object name, are read the
		// same way for every version.
		table.SetSchemaId(Convert.ToInt32(reader.GetValue(i++)));
		table.ID = Convert.ToInt32(reader.GetValue(i++));
		table.SetSchemaName(reader.GetString(i++));
		table.Name = reader.GetString(i++);

		if (isSql2000)
		{
			// On 2000 the fifth column is read as an integer of flags: bit 0x01 sets published,
			// 0x02 sync-transaction subscribed and 0x80 merge published. Any remaining columns are
			// not read.
			int status = Convert.ToInt32(reader.GetValue(i++));
			table.SetIsPublished((status & 0x01) == 0 ? false : true);
			table.SetIsSyncTranSubscribed((status & 0x02) == 0 ? false : true);
			table.SetIsMergePublished((status & 0x80) == 0 ? false : true);
		}
		else
		{
			// For nullable columns, i advances whether or not the value is NULL; dropping the else
			// branch would shift every later read by one column.
			if (!reader.IsDBNull(i))
				table.SetEntityId(Convert.ToInt32(reader.GetValue(i++)));
			else
				i++;
			// Here the increment sits outside the if, which has the same effect written
			// differently.
			if (!reader.IsDBNull(i))
				table.SetCreateDate(Convert.ToDateTime(reader.GetValue(i)));
			i++;
			if (!reader.IsDBNull(i))
				table.SetModifyDate(Convert.ToDateTime(reader.GetValue(i)));
			i++;
			// From here the columns are read in fixed order without NULL checks, so they are
			// expected to be non-null; Convert would throw on DBNull.
			table.SetIsPublished(Convert.ToBoolean(reader.GetValue(i++)));
			table.SetIsSchemaPublished(Convert.ToBoolean(reader.GetValue(i++)));
			if (!reader.IsDBNull(i))
				table.SetFileGroupId(Convert.ToInt32(reader.GetValue(i++)));
			else
				i++;
			if (!reader.IsDBNull(i))
				table.SetOwnerId(Convert.ToInt32(reader.GetValue(i++)));
			else
				i++;
			table.SetLockOnBulkLoad(Convert.ToBoolean(reader.GetValue(i++)));
			table.SetUsesAnsiNulls(Convert.ToBoolean(reader.GetValue(i++)));
			table.SetIsReplicated(Convert.ToBoolean(reader.GetValue(i++)));
			table.SetHasReplicationFilter(Convert.ToBoolean(reader.GetValue(i++)));
			table.SetIsMergePublished(Convert.ToBoolean(reader.GetValue(i++)));
			table.SetIsSyncTranSubscribed(Convert.ToBoolean(reader.GetValue(i++)));
			table.SetHasUncheckedAssemblyData(Convert.ToBoolean(reader.GetValue(i++)));
			table.SetTextInRowLimit(Convert.ToInt32(reader.GetValue(i++)));
			table.SetLargeValueTypesOutOfRow(Convert.ToBoolean(reader.GetValue(i++)));

			// Only the 2008-and-later query has these two extra columns. The lock escalation
			// number is cast straight to ExecutionState.
			if (!isSql2005)
			{
				table.SetIsTrackedByCdc(Convert.ToBoolean(reader.GetValue(i++)));
				table.SetLockEscalation((ExecutionState)Convert.ToInt32(reader.GetValue(i++)));
			}
		}
		return table;
	}

	/// <summary>
	/// Reports whether triggers still need loading. It returns true when the database's own
	/// triggers are not available, or when any table or view in an already loaded collection lacks
	/// them. Tables or views that are not yet loaded are not checked.
	/// </summary>
	protected bool NeedsTriggers(SqlDatabase taskData)
	{
		if (!taskData.IsPartAvailable("Triggers"))
			return true;

		if (taskData.IsPartAvailable("Tables"))
		{
			IDbEntityCollection tables = taskData.Tables;
			for (int i = 0; i < tables.Count; i++)
			{
				if (!tables[i].IsPartAvailable("Triggers"))
					return true;
			}
		}

		if (taskData.IsPartAvailable("Views"))
		{
			IDbEntityCollection views = taskData.Views;
			for (int i = 0; i < views.Count; i++)
			{
				if (!views[i].IsPartAvailable("Triggers"))
					return true;
			}
		}

		return false;
	}

	#region Triggers

	/// <summary>
	/// The trigger task and the trigger-events task both run on the shared Scheduler with 15f each.
	/// </summary>
	protected LoadTask CreateLoadTriggersTask()
	{
		LoadTask asyncTask = new LoadTask(LoadTriggers, ProgressTracker.GetTrackerOf,
			Scheduler);
		ProgressTracker.Attach(asyncTask, 15f);
		return asyncTask;
	}

	protected LoadTask CreateLoadTriggerEventsTask()
	{
		LoadTask asyncTask = new LoadTask(LoadTriggerEvents, ProgressTracker.GetTrackerOf,
			Scheduler);
		ProgressTracker.Attach(asyncTask, 15f);
		return asyncTask;
	}

	/// <summary>
	/// AssignTriggers runs on the core scheduler instead, with 1f; it reads no server data, only
	/// the groups LoadTriggers left in the context.
	/// </summary>
	protected LoadTask CreateAssignTriggersTask()
	{
		LoadTask asyncTask = new LoadTask(AssignTriggers, ProgressTracker.GetTrackerOf,
			TaskScheduler.GetCoreScheduler());
		ProgressTracker.Attach(asyncTask, 1f);
		return asyncTask;
	}

	/// <summary>
	/// Reads all non-system triggers of the database, groups them by parent object id, and indexes
	/// them by object id. Both dictionaries are stored in the context before any early return, so
	/// the later tasks find them even when loading is cancelled or finds nothing.
	/// </summary>
	private object LoadTriggers(LoadTask asyncTask_)
	{
		Dictionary<int, SqlModule> all = new Dictionary<int, SqlModule>();
		Dictionary<int, DbEntityCollection> grouped = new Dictionary<int, DbEntityCollection>();

		LoadContext ctx = LoadContext.GetContext(asyncTask_);
		SqlDatabase database = ctx.Schema;
		ctx["groupped_triggers"] = grouped;
		ctx["triggers"] = all;

		SqlConnection connection = OpenConnection();
		try
		{
			if ((asyncTask_.State == TaskState.Cancelled))
			{
				return null;
			}
			using (SqlCommand command = connection.CreateCommand())
			{
				UseDatabase(database, command);

				bool isSql2000 = SqlServerVersions.IsSql2000(serverInfo2.Version);
				// The ORDER BY on the parent id makes the triggers of one parent arrive together,
				// which the grouping loop below relies on.
				command.CommandText = isSql2000 ? @"SELECT
  parent_obj,
  id,
  name,
  status
FROM sysobjects WITH(NOLOCK)
WHERE (status & 0x80200000) = 0 AND RTRIM(xtype) = 'TR'
ORDER BY parent_obj" : @"SELECT
  tr.parent_class
 ,tr.parent_id
 ,tr.[object_id]
 ,tr.name
 ,tr.is_instead_of_trigger
 ,tr.is_disabled
 ,CASE WHEN sm.[definition] IS NULL THEN CAST(1 AS bit) ELSE CAST(0 AS bit) END 
 ,sm.execute_as_principal_id
 ,sm.is_schema_bound
 ,sm.uses_ansi_nulls
 ,sm.uses_quoted_identifier
FROM sys.triggers tr WITH (NOLOCK)
JOIN sys.sql_modules sm WITH (NOLOCK) ON sm.[object_id] = tr.[object_id]
WHERE tr.is_ms_shipped = 0
ORDER BY tr.parent_id ASC";
				int total = CountRows(command);
				if ((asyncTask_.State == TaskState.Cancelled))
				{
					return null;
				}
				// With no rows both dictionaries stay empty, and AssignTriggers then gives every
				// table and view an empty trigger collection.
				if (total == 0)
				{
					return null; //skiping
				}

				int part = 0;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					if ((asyncTask_.State == TaskState.Cancelled))
					{
						return null;
					}

					// int.MinValue matches neither a real parent id nor the -1 used for DDL
					// triggers, so the first row always opens a group.
					int parentID = int.MinValue;
					DbEntityCollection sameParentTriggers = null;
					while (reader.Read())
					{
						int parentIDBoxed;
						SqlModule trigger = ReadTrigger(reader, database, isSql2000, out parentIDBoxed);
						// Every trigger receives the context's Definitions object.
						trigger.definition = ctx.Definitions;

						// A new group starts whenever the parent id changes. If a parent id
						// reappeared later, its entry in grouped would be replaced by the new
						// collection.
						if (parentID != parentIDBoxed)
						{
							parentID = parentIDBoxed;
							sameParentTriggers = new DbEntityCollection();
							grouped[parentIDBoxed] = sameParentTriggers;
						}
						// The group is unlocked for each Add and locked again, so it is read-only
						// whenever the loop is not adding to it.
						sameParentTriggers.IsReadOnly = false;
						sameParentTriggers.Add(trigger);
						sameParentTriggers.IsReadOnly = true;
						// SqlModule ids are used as dictionary keys, so a repeated object id would
						// make Add throw and end the load.
						all.Add((int)trigger.ID, trigger);

						ProgressTracker.SetProgress(asyncTask_, ++part / (float)total);
						if ((asyncTask_.State == TaskState.Cancelled))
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
			ReleaseConnection(connection);
		}
		return null;
	}

	/// <summary>
	/// Maps one trigger row to a DdlTrigger or a DmlTrigger and returns its parent id through
	/// parentId. Database-level DDL triggers get -1, so AssignTriggers finds them under that key.
	/// </summary>
	private SqlModule ReadTrigger(SqlDataReader reader, SqlDatabase taskData,
		bool isSql2000, out int parentId)
	{
		SqlModule trigger = null;
		if (isSql2000)
		{
			parentId = reader.GetInt32(0);
			DmlTrigger dml = new DmlTrigger();
			trigger = dml;

			dml.ID = reader.GetInt32(1);
			dml.Name = reader.GetString(2);
			// On 2000 every trigger is DML. Status bit 0x2000 gives the kind, and a set 0x800 bit
			// means disabled. Bits 0x100, 0x200 and 0x400 add the Insert, Update and Delete
			// events.
			int status = reader.GetInt32(3);

			dml.SetKind((status & 0x2000) != 0 ? BoolState.True : BoolState.False);
			dml.SetIsEnabled((status & 0x800) == 0);
			if ((status & 0x100) != 0)
				dml.Events.Add(EventTypeCatalog.Insert.Name);
			if ((status & 0x200) != 0)
				dml.Events.Add(EventTypeCatalog.Update.Name);
			if ((status & 0x400) != 0)
				dml.Events.Add(EventTypeCatalog.Delete.Name);
		}
		else
		{
			// A parent_class of 0 yields a DDL trigger and 1 a DML trigger; any other value
			// throws, which ends LoadTriggers after its finally releases the connection.
			int parentType = reader.GetByte(0);
			if (parentType == 0)
			{
				DdlTrigger ddl = new DdlTrigger();
				trigger = ddl;
				parentId = -1;
			}
			else if (parentType == 1)
			{
				DmlTrigger dml = new DmlTrigger();
				trigger = dml;
				parentId = Convert.ToInt32(reader.GetValue(1));
			}
			else
			{
				throw new InvalidOperationException(string.Format("Unexpected class of '{0}' for a trigger.", parentType));
			}
			trigger.ID = reader.GetInt32(2);
			trigger.Name = reader.GetString(3);
			// is_instead_of_trigger sets the kind, and is_disabled is inverted to give IsEnabled.
			trigger.SetKind(reader.GetBoolean(4) ? BoolState.True : BoolState.False);
			trigger.SetIsEnabled(!(reader.GetBoolean(5)));
			// Column 6 is the query's CASE result, true when sys.sql_modules has no definition,
			// and it is taken as the encrypted flag.
			trigger.SetIsEncrypted(reader.GetBoolean(6));
			// execute_as_principal_id may be NULL, in which case no local id is set.
			if (!reader.IsDBNull(7))
				trigger.SetLocalId(reader.GetInt32(7));
			trigger.SetIsSchemaBound(reader.GetBoolean(8));
			trigger.SetUsesAnsiNulls(reader.GetBoolean(9));
			trigger.SetUsesQuotedIdentifier(reader.GetBoolean(10));
		}

		trigger.SetServerInfo(Context);
		return trigger;
	}

	/// <summary>
	/// Distributes the groups from LoadTriggers. Key -1 becomes the database's triggers, each
	/// loaded table and view gets the group under its ID, and every trigger's Parent is set to its
	/// owner. Each table and view receives a collection, empty when it has no triggers; groups
	/// whose key matches no loaded table or view stay unassigned.
	/// </summary>
	private object AssignTriggers(LoadTask asyncTask_)
	{
		LoadContext ctx = LoadContext.GetContext(asyncTask_);
		SqlDatabase database = ctx.Schema;
		Dictionary<int, DbEntityCollection> grouped = (Dictionary<int, DbEntityCollection>)ctx["groupped_triggers"];

		DbEntityCollection database_ddlTriggers;
		if (grouped.TryGetValue(-1, out database_ddlTriggers))
		{
			database.SetTriggers(database_ddlTriggers);
			for (int i = 0; i < database_ddlTriggers.Count; i++)
				((DbEntity)database_ddlTriggers[i]).Parent = database;
		}
		else
		{
			database.SetTriggers(new DbEntityCollection());
		}

		if (database.IsPartAvailable("Tables"))
		{
			IDbEntityCollection tables = database.Tables;
			for (int i = 0; i < tables.Count; i++)
			{
				// These casts assume every entry in Tables is a SqlTable, and the later one
				// assumes every entry in Views is a ViewEntity.
				SqlTable t = (SqlTable)tables[i];

				DbEntityCollection table_dmlTriggers;
				if (!grouped.TryGetValue((int)t.ID, out table_dmlTriggers))
				{
					table_dmlTriggers = new DbEntityCollection();
				}
				else
				{
					for (int j = 0; j < table_dmlTriggers.Count; j++)
					{
						((DbEntity)table_dmlTriggers[j]).Parent = t;
					}
				}

				t.SetTriggers(table_dmlTriggers);
			}
		}

		if (database.IsPartAvailable("Views"))
		{
			IDbEntityCollection views = database.Views;
			for (int i = 0; i < views.Count; i++)
			{
				ViewEntity v = (ViewEntity)views[i];

				DbEntityCollection view_dmlTriggers;
				if (!grouped.TryGetValue((int)v.ID, out view_dmlTriggers))
				{
					view_dmlTriggers = new DbEntityCollection();
				}
				else
				{
					for (int j = 0; j < view_dmlTriggers.Count; j++)
					{
						((DbEntity)view_dmlTriggers[j]).Parent = v;
					}
				}

				v.Triggers = view_dmlTriggers;
			}
		}

		return null;
	}

	/// <summary>
	/// Fills each trigger's event lists from sys.trigger_events, finding the trigger through the
	/// "triggers" dictionary from LoadTriggers. The rows have no ORDER BY; the last trigger looked
	/// up is reused only while consecutive rows share its object id.
	/// </summary>
	private object LoadTriggerEvents(LoadTask asyncTask_)
	{
		LoadContext ctx = LoadContext.GetContext(asyncTask_);
		SqlDatabase database = ctx.Schema;
		Dictionary<int, SqlModule> triggers = (Dictionary<int, SqlModule>)ctx["triggers"];

		SqlConnection connection = OpenConnection();
		try
		{
			if ((asyncTask_.State == TaskState.Cancelled))
			{
				return null;
			}
			using (SqlCommand command = connection.CreateCommand())
			{
				UseDatabase(database, command);

				command.CommandText =
@"SELECT
	te.[object_id]
	,te.type_desc
	,te.is_first
	,te.is_last
FROM sys.trigger_events te WITH (NOLOCK)";
				int total = CountRows(command);
				if ((asyncTask_.State == TaskState.Cancelled))
				{
					return null;
				}
				if (total == 0)
				{
					return null; //skiping
				}

				int part = 0;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					if ((asyncTask_.State == TaskState.Cancelled))
					{
						command.Dispose();
						return null;
					}

					int parentID = -1;
					SqlModule trigger = null;
					while (reader.Read())
					{
						int parentIDBoxed = reader.GetInt32(0);
						if (parentID != parentIDBoxed)
						{
							parentID = parentIDBoxed;
							// The Dictionary indexer throws KeyNotFoundException when an event's
							// object id has no loaded trigger, which ends this task.
							trigger = triggers[parentIDBoxed];
						}

						string type_desc = reader.GetString(1);
						bool is_first = reader.GetBoolean(2);
						bool is_last = reader.GetBoolean(3);
						// Each event goes to exactly one list: first-fired, last-fired, or the
						// general Events list. Each list is created on first use.
						if (is_first)
						{
							if (!trigger.IsPartAvailable("FirstEvents"))
								trigger.SetFirstEvents(new List<string>());
							trigger.FirstEvents.Add(type_desc);
						}
						else if (is_last)
						{
							if (!trigger.IsPartAvailable("LastEvents"))
								trigger.SetLastEvents(new List<string>());
							trigger.LastEvents.Add(type_desc);
						}
						else
						{
							if (!trigger.IsPartAvailable("Events"))
								trigger.SetEvents(new List<string>());
							trigger.Events.Add(type_desc);
						}

						ProgressTracker.SetProgress(asyncTask_, ++part / (float)total);
						if ((asyncTask_.State == TaskState.Cancelled))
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
			ReleaseConnection(connection);
		}
		return null;
	}
	#endregion

	#region Types
	/// <summary>
	/// Adds the collations task when the server lacks types and the user-types task when the
	/// database lacks them, so a job can get both tasks, one or neither.
	/// </summary>
	protected void AddTypeTasks(TaskJob job, SqlDatabase database)
	{
		if (!serverInfo.IsPartAvailable("Types"))
		{
			job.AddTask(CreateLoadCollationsTask());
		}

		if (!database.IsPartAvailable("Types"))
		{
			job.AddTask(CreateLoadUserTypesTask());
		}
	}

	/// <summary>
	/// Collations run on the core scheduler with 0.01f, against 25f for user types on the shared
	/// Scheduler.
	/// </summary>
	protected LoadTask CreateLoadCollationsTask()
	{
		LoadTask asyncTask = new LoadTask(LoadCollations, ProgressTracker.GetTrackerOf,
			TaskScheduler.GetCoreScheduler());
		ProgressTracker.Attach(asyncTask, 0.01f);
		return asyncTask;
	}

	protected LoadTask CreateLoadUserTypesTask()
	{
		LoadTask asyncTask = new LoadTask(LoadUserTypes, ProgressTracker.GetTrackerOf,
			Scheduler);
		ProgressTracker.Attach(asyncTask, 25f);
		return asyncTask;
	}

	/// <summary>
	/// Wraps LinkTableTypes in an AsyncTask on the core scheduler and returns it as a LoadTask.
	/// </summary>
	protected LoadTask CreateLoadSystemTypesTask()
	{
		AsyncTask asyncTask = new AsyncTask(LinkTableTypes, ProgressTracker.GetTrackerOf, TaskScheduler.GetCoreScheduler());
		ProgressTracker.Attach(asyncTask, 1f);
		return asyncTask;
	}

	/// <summary>
	/// Builds the system data types from the context connection, passing the tracker's collation
	/// name only when that part is available and null otherwise. It then sets them on the tracker
	/// and registers them under EntityKind.Table, with no cancellation check.
	/// </summary>
	protected object LoadCollations(LoadTask asyncTask_)
	{
		LoadContext ctx = LoadContext.GetContext(asyncTask_);
		DbEntityCollection sqlTypes = BuildSystemDataTypes(ctx.Connection,
			ctx.Tracker.IsPartAvailable("CollationName") ? ctx.Tracker.CollationName : null);
		ctx.Tracker.SetTypes(sqlTypes);
		ctx.AddEntities(EntityKind.Table, sqlTypes);
		return null;
	}

	/// <summary>
	/// Loads the database's user-defined types through ReadDataType, assigns them with SetTypes and
	/// registers them under EntityKind.Table. Zero rows assign an empty collection, and
	/// cancellation returns before SetTypes.
	/// </summary>
	protected object LoadUserTypes(LoadTask asyncTask_)
	{
		LoadContext ctx = LoadContext.GetContext(asyncTask_);

		DbEntityCollection userTypes = new DbEntityCollection();
		SqlConnection connection = OpenConnection();
		try
		{
			if ((asyncTask_.State == TaskState.Cancelled))
			{
				return null;
			}

			using (SqlCommand command = connection.CreateCommand())
			{
				UseDatabase(ctx.Schema, command);
				if ((asyncTask_.State == TaskState.Cancelled))
				{
					return null;
				}

				bool isSql2000 = SqlServerVersions.IsSql2000(serverInfo2.Version);
				bool isSql2005 = SqlServerVersions.IsSql2005(serverInfo2.Version);
				if (isSql2000)
				{
					// On 2000, user types are the systypes rows whose usertype is above 255.
					command.CommandText = @"SELECT
  t.xtype,
  t.xusertype,
  t.uid,
  t.name,
  t.length,
  t.xprec,
  t.xscale,
  t.collation,
  t.allownulls,
  t.tdefault,
  t.domain
FROM systypes t WITH(NOLOCK)
WHERE t.usertype > 255
ORDER BY t.name ASC";
				}
				else if (isSql2005)
				{
					// The 2005 text puts a constant 0 in the is_table_type position and in the
					// last column, since those values are not queried there.
					command.CommandText = @"SELECT
  t.system_type_id,
  t.user_type_id,
  t.schema_id,
  t.name,
  t.principal_id,
  t.is_assembly_type,
  0,
  t.max_length,
  t.precision,
  t.scale,
  t.collation_name,
  t.is_nullable,
  t.default_object_id,
  at.assembly_id,
  at.assembly_class,
  at.is_binary_ordered,
  at.is_fixed_length,
  0
FROM sys.types t WITH(NOLOCK)
LEFT OUTER JOIN sys.assembly_types at WITH(NOLOCK)
  ON t.user_type_id = at.user_type_id
WHERE t.is_user_defined <> 0
ORDER BY t.schema_id ASC, t.name ASC";
				}
				else
				{
					command.CommandText = @"SELECT
  t.system_type_id,
  t.user_type_id,
  t.schema_id,
  t.name,
  t.principal_id,
  t.is_assembly_type,
  t.is_table_type,
  t.max_length,
  t.precision,
  t.scale,
  t.collation_name,
  t.is_nullable,
  t.default_object_id,
  t.rule_object_id,
  at.assembly_id,
  at.assembly_class,
  at.is_binary_ordered,
  at.is_fixed_length,
  tt.type_table_object_id
FROM sys.types t WITH(NOLOCK)
LEFT OUTER JOIN sys.assembly_types at WITH(NOLOCK)
  ON t.user_type_id = at.user_type_id
LEFT OUTER JOIN sys.table_types tt WITH(NOLOCK)
  ON t.user_type_id = tt.user_type_id
WHERE t.is_user_defined <> 0
ORDER BY t.schema_id ASC, t.name ASC";
				}

				int total = CountRows(command);
				if ((asyncTask_.State == TaskState.Cancelled))
				{
					return null;
				}
				if (total == 0)
				{
					ctx.Schema.SetTypes(new DbEntityCollection());
					return null; //Empty.
				}

				int part = 0;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					if ((asyncTask_.State == TaskState.Cancelled))
					{
						command.Dispose();
						return null;
					}

					userTypes.IsReadOnly = false;
					while (reader.Read())
					{
						DataTypeBase sqlType = ReadDataType(reader, isSql2000, true);
						sqlType.Parent = ctx.Schema;
						userTypes.Add(sqlType);

						ProgressTracker.SetProgress(asyncTask_, ++part / (float)total);
						if ((asyncTask_.State == TaskState.Cancelled))
						{
							command.Dispose();
							return null;
						}
					}
					// Read-only is restored inside the using block, after the last row has been
					// added.
					userTypes.IsReadOnly = true;
				}
			}
		}
		finally
		{
			ReleaseConnection(connection);
		}
		ctx.Schema.SetTypes(userTypes);
		ctx.AddEntities(EntityKind.Table, userTypes);
		return null;
	}
	#endregion
	#endregion

}
