/*
 * Loads routine metadata from a SQL Server catalog into an SqlDatabase as a set of task bodies
 * that share one LoadContext attached to each task. LoadRoutines fills the database's function and
 * procedure collections and the Routine cache. LoadParameters collects parameter rows per
 * object_id under the context key "parameters", which LinkParameters and BindParameterTypes then
 * read. BindTableFunctionTables gives each table-valued function its output table from the
 * Constraint cache. LoadModuleDefinitions writes module text into the shared DefinitionCache.
 * LoadDefaultConstraints groups default constraints by parent object under "default_constraints",
 * and BindDefaultConstraints attaches them to tables, so each load must finish before its binding
 * step runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using Devart.Parallel;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

using Devart.DbSources.SQLServer;
	public partial class SqlServerDbSource : ISqlDbSourceInternal {
		/// <summary>
		/// Per-load state shared by every task of one load: the options, the target schema, one
		/// entity cache per EntityKind, and a named bag of interim results that lets one task hand
		/// data to a later one.
		/// </summary>
		protected class LoadContext : IDisposable {
			/// <summary>
			/// Include/exclude rules that decide which kinds of object are loaded;
			/// LoadModuleDefinitions reads them through IsAllowed.
			/// </summary>
			public LoadOptions Filters;
			public SqlServerVersionInfo Connection;
			public SqlServerInfo Tracker;
			/// <summary>
			/// Database that the load tasks select with UseDatabase and fill in.
			/// </summary>
			public SqlDatabase Schema;
			/// <summary>
			/// Shared store for module text: LoadModuleDefinitions writes into it, and each loaded
			/// function and procedure gets a reference to it.
			/// </summary>
			internal DefinitionCache Definitions;
			/// <summary>
			/// Indexed by the int value of EntityKind, so the length of 5 must match the five enum
			/// members; slots start null and are created on demand by GetEntityCache.
			/// </summary>
			Dictionary<int, IDbEntity>[] EntityCaches;
			/// <summary>
			/// Interim results keyed by string, such as "parameters" and "default_constraints",
			/// read and written through the locked indexer.
			/// </summary>
			Hashtable Items;
			public LoadContext() {
				this.EntityCaches = new Dictionary<int, IDbEntity>[5];
				this.Items = new Hashtable();
			}
			/// <summary>
			/// Clears and drops both caches and the item bag; afterwards the indexer and
			/// GetEntityCache throw, because Monitor.Enter rejects a null lock object. Filters and
			/// Definitions are left as they are.
			/// </summary>
			public void Dispose() {
				if (this.Items != null) {
					this.Items.Clear();
					this.Items = null;
				}
				if (this.EntityCaches != null) {
					for (int i = 0; i < this.EntityCaches.Length; i++) {
						if (this.EntityCaches[i] != null) {
							this.EntityCaches[i].Clear();
							this.EntityCaches[i] = null;
						}
					}
					this.EntityCaches = null;
				}
				this.Connection = null;
				this.Tracker = null;
				this.Schema = null;
			}
			/// <summary>
			/// Access to the bag is serialized by locking the Hashtable itself; a missing key reads
			/// as null.
			/// </summary>
			public object this[string key] {
				get {
					object obj;
					Monitor.Enter(Items);
					try {
						obj = Items[key];
					} finally {
						Monitor.Exit(Items);
					}
					return obj;
				}
				set {
					Monitor.Enter(Items);
					try {
						Items[key] = value;
					} finally {
						Monitor.Exit(Items);
					}
				}
			}
			/// <summary>
			/// Creates the slot for a kind on first use under a lock on the array, so two tasks
			/// asking at once get the same dictionary; callers lock that dictionary separately
			/// while they change or walk it.
			/// </summary>
			public Dictionary<int, IDbEntity> GetEntityCache(SqlServerDbSource.EntityKind kind) {
				Dictionary<int, IDbEntity> dictionary;
				Monitor.Enter(EntityCaches);
				try {
					dictionary = this.EntityCaches[(int)kind];
					if (dictionary == null) {
						dictionary = new Dictionary<int, IDbEntity>();
						this.EntityCaches[(int)kind] = dictionary;
					}
					Dictionary<int, IDbEntity> result = dictionary;
					return result;
				} finally {
					Monitor.Exit(this.EntityCaches);
				}
			}
			/// <summary>
			/// Reads the slot without creating it and without taking a lock: a kind never filled,
			/// or an unknown id, gives default(T). A hit whose entity is not a T throws
			/// InvalidCastException.
			/// </summary>
			public T GetEntityByID<T>(SqlServerDbSource.EntityKind entityClass, int id) where T : IDbEntity {
				T result = default(T);
				Dictionary<int, IDbEntity> dictionary = this.EntityCaches[(int)entityClass];
				IDbEntity dbEntity;
				if (dictionary != null && dictionary.TryGetValue(id, out dbEntity)) {
					result = (T)((object)dbEntity);
				}
				return result;
			}
			public IPrincipal GetPrincipal(int principalId) {
				return GetEntityByID<IPrincipal>(SqlServerDbSource.EntityKind.Principal, principalId);
			}
			/// <summary>
			/// Adds every entity of the collection to the cache of the given kind under the
			/// dictionary's lock; a later entity with the same ID replaces the earlier one.
			/// </summary>
			public void AddEntities(SqlServerDbSource.EntityKind kind, IDbEntityCollection entities) {
				if (entities == null) {
					throw new ArgumentNullException("entities");
				}
				Dictionary<int, IDbEntity> dictionary = GetEntityCache(kind);
				Monitor.Enter(dictionary);
				try {
					foreach (DbEntity dbEntity in entities) {
						// Entities without ID support are skipped, because the cache is keyed by
						// ID cast to int.
						if (dbEntity.IsIDSupported) {
							dictionary[(int)dbEntity.ID] = dbEntity;
						}
					}
				} finally {
					Monitor.Exit(dictionary);
				}
			}
			/// <summary>
			/// Single-entity form of AddEntities with the same locking, skip and replace rules.
			/// </summary>
			public void AddEntity(SqlServerDbSource.EntityKind kind, IDbEntity entity) {
				if (entity == null) {
					throw new ArgumentNullException("entity");
				}
				Dictionary<int, IDbEntity> dictionary = GetEntityCache(kind);
				Monitor.Enter(dictionary);
				try {
					if (((DbEntity)entity).IsIDSupported) {
						dictionary[(int)entity.ID] = entity;
					}
				} finally {
					Monitor.Exit(dictionary);
				}
			}
			/// <summary>
			/// The context travels with the task in its Items under "cxt"; GetContext is how each
			/// task body finds it.
			/// </summary>
			public void Attach(IAsyncTask task) {
				SqlServerDbSource.LoadContext.SetContext(task, this);
			}
			public static void SetContext(IAsyncTask task, SqlServerDbSource.LoadContext context) {
				task.Items["cxt"] = context;
			}
			public static SqlServerDbSource.LoadContext GetContext(IAsyncTask task) {
				return (SqlServerDbSource.LoadContext)task.Items["cxt"];
			}
		}
		/// <summary>
		/// Name filter kept as two string sets. A set that was never created does not restrict, so
		/// a new instance allows every name.
		/// </summary>
		protected class LoadOptions {
			/// <summary>
			/// Once any include is added, only names present here pass IsAllowed.
			/// </summary>
			HashSet<string> IncludedNames;
			HashSet<string> ExcludedNames;
			public LoadOptions() {
			}
			/// <summary>
			/// Multi-part names are stored joined with "-": AddInclude("Table", "dbo") stores
			/// "Table-dbo", which IsAllowed("Table", "dbo") later matches.
			/// </summary>
			public void AddInclude(string name) {
				if (IncludedNames == null) {
					IncludedNames = new HashSet<string>();
				}
				this.IncludedNames.Add(name);
			}
			public void AddInclude(string name, string name2) {
				if (IncludedNames == null) {
					IncludedNames = new HashSet<string>();
				}
				this.IncludedNames.Add(name + "-" + name2);
			}
			public void AddInclude(string name, string name2, string name3) {
				if (IncludedNames == null) {
					IncludedNames = new HashSet<string>();
				}
				this.IncludedNames.Add(name + "-" + name2 + "-" + name3);
			}
			public void AddExclude(string name) {
				if (ExcludedNames == null) {
					ExcludedNames = new HashSet<string>();
				}
				this.ExcludedNames.Add(name);
			}
			public void AddExclude(string name, string name2) {
				if (ExcludedNames == null) {
					ExcludedNames = new HashSet<string>();
				}
				this.ExcludedNames.Add(name + "-" + name2);
			}
			public void AddExclude(string name, string name2, string name3) {
				if (ExcludedNames == null) {
					ExcludedNames = new HashSet<string>();
				}
				this.ExcludedNames.Add(name + "-" + name2 + "-" + name3);
			}
			/// <summary>
			/// A name passes when it is in the include set (or there is none) and not in the
			/// exclude set; exclusion wins. Example: with include {"View"} and exclude {"View"},
			/// IsAllowed("View") is false; with only include {"View"}, IsAllowed("Procedure") is
			/// false.
			/// </summary>
			public bool IsAllowed(string name) {
				return (IncludedNames == null || IncludedNames.Contains(name)) && (ExcludedNames == null || !ExcludedNames.Contains(name));
			}
			/// <summary>
			/// Joins the parts the same way AddInclude and AddExclude do, so a key only matches one
			/// added with the same number of parts.
			/// </summary>
			public bool IsAllowed(string name, string name2) {
				name = name + "-" + name2;
				return (IncludedNames == null || IncludedNames.Contains(name)) && (ExcludedNames == null || !ExcludedNames.Contains(name));
			}
			public bool IsAllowed(string name, string name2, string name3) {
				name = name + "-" + name2 + "-" + name3;
				return (IncludedNames == null || IncludedNames.Contains(name)) && (ExcludedNames == null || !ExcludedNames.Contains(name));
			}
		}
		/// <summary>
		/// The numeric values 0 to 4 index LoadContext's five-slot cache array; a new member needs
		/// a larger array.
		/// </summary>
		protected enum EntityKind {
			Principal,
			Routine,
			Table,
			Constraint,
			Module
		}
		protected static readonly string ObjectIdColumn = "ObjectID";
		private static readonly string InstanceNameKey = "instance_name";
		private static readonly string InstanceIdParameter = "instance_id";
		/// <summary>
		/// Reads every user-created scalar, inline, table-valued, procedure and "RF" object, splits
		/// them into functions and procedures on the database, then indexes both in the Routine
		/// cache. Each cancellation check returns null before the collections are set.
		/// </summary>
		private object LoadRoutines(LoadTask task) {
			bool flag = SqlServerVersions.IsSql2000(this.serverInfo2.Version);
			// Seen IDs for this run; LEFT JOIN to sys.numbered_procedures can give several rows
			// for one object_id, and only the first is kept.
			Dictionary<long, DbEntity> dictionary = new Dictionary<long, DbEntity>();
			SqlServerDbSource.LoadContext cxt = SqlServerDbSource.LoadContext.GetContext(task);
			SqlDatabase database = cxt.Schema;
			SqlConnection sqlConnection = this.OpenConnection();
			try {
				if ((task.State == TaskState.Cancelled)) {
					return null;
				}
				SqlCommand sqlCommand = sqlConnection.CreateCommand();
				try {
					this.UseDatabase(cxt.Schema, sqlCommand);
					// Column 5 turns a NULL definition into bit 1; columns 0 to 10 are read by
					// position in CreateRoutine and CreateProcedure, so their order must stay as
					// written.
					sqlCommand.CommandText = "SELECT\r\n  so.[type]\r\n ,so.name\r\n ,so.[object_id]\r\n ,so.principal_id\r\n ,so.[schema_id]\r\n ,CASE WHEN sm.[definition] IS NULL THEN CAST(1 AS bit) ELSE CAST(0 AS bit) END \r\n ,sm.uses_ansi_nulls\r\n ,sm.uses_quoted_identifier\r\n ,sm.is_schema_bound\r\n ,sm.execute_as_principal_id\r\n ,nm.procedure_number\r\nFROM sys.objects so WITH (NOLOCK)\r\nLEFT JOIN sys.sql_modules sm WITH (NOLOCK) ON sm.[object_id] = so.[object_id]\r\nLEFT JOIN sys.numbered_procedures nm WITH (NOLOCK) ON nm.[object_id] = so.[object_id]\r\nWHERE so.is_ms_shipped = 0 AND RTRIM(so.[type]) IN ('FN', 'IF', 'TF', 'P', 'RF')";
					// CountRows gives the total used as the progress denominator before the real
					// read.
					int num = this.CountRows(sqlCommand);
					if ((task.State == TaskState.Cancelled)) {
						return null;
					}
					// An empty result still publishes empty collections, so the database never
					// keeps stale routines; the Routine cache is not touched in this case.
					if (num == 0) {
						database.SetFunctions(new DbEntityCollection());
						database.SetProcedures(new DbEntityCollection());
						return null;
					}
					int num2 = 0;
					SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
					try {
						if ((task.State == TaskState.Cancelled)) {
							sqlCommand.Dispose();
							return null;
						}
						IDbEntityCollection dbEntityCollection = new DbEntityCollection();
						IDbEntityCollection dbEntityCollection2 = new DbEntityCollection();
						((DbEntityCollection)dbEntityCollection).IsReadOnly = false;
						((DbEntityCollection)dbEntityCollection2).IsReadOnly = false;
						while (sqlDataReader.Read()) {
							string type = sqlDataReader.GetString(0);
							// "FN", "IF" and "TF" become functions; every other type the WHERE
							// clause lets through ("P" and "RF") becomes a procedure.
							if (type == "FN" || type == "IF" || type == "TF") {
								SqlFunction dbFunction = this.CreateRoutine(sqlDataReader, database, type, flag);
								// A duplicate ID skips the row before the progress update, so such
								// rows do not advance progress.
								if (dictionary.ContainsKey(((DbEntity)dbFunction).ID)) {
									continue;
								}
								((DbEntity)dbFunction).Parent = database;
								dbFunction.definition = cxt.Definitions;
								dbEntityCollection.Add(dbFunction);
								dictionary[((DbEntity)dbFunction).ID] = (DbEntity)dbFunction;
							} else {
								Procedure procedure = this.CreateProcedure(sqlDataReader, database, flag);
								if (dictionary.ContainsKey(((DbEntity)procedure).ID)) {
									continue;
								}
								((DbEntity)procedure).Parent = database;
								procedure.definition = cxt.Definitions;
								dbEntityCollection2.Add(procedure);
								dictionary[((DbEntity)procedure).ID] = (DbEntity)procedure;
							}
							// Progress is rows handled over the counted total; with 40 rows, the
							// 10th reports 10 / 40 = 0.25.
							ProgressTracker.SetProgress(task, (num2 += 1) / (float)num);
							if ((task.State == TaskState.Cancelled)) {
								sqlCommand.Dispose();
								return null;
							}
						}
						((DbEntityCollection)dbEntityCollection).IsReadOnly = true;
						((DbEntityCollection)dbEntityCollection2).IsReadOnly = true;
						// Collections are made read-only just before publishing, so consumers only
						// see finished lists.
						database.SetFunctions(dbEntityCollection);
						database.SetProcedures(dbEntityCollection2);
					} finally {
						if (sqlDataReader != null) {
							((IDisposable)sqlDataReader).Dispose();
						}
					}
				} finally {
					if (sqlCommand != null) {
						((IDisposable)sqlCommand).Dispose();
					}
				}
			} finally {
				this.ReleaseConnection(sqlConnection);
			}
			// Runs after the connection is released; LinkParameters relies on this cache to find
			// routines by object_id.
			cxt.AddEntities(SqlServerDbSource.EntityKind.Routine, database.Functions);
			cxt.AddEntities(SqlServerDbSource.EntityKind.Routine, database.Procedures);
			return null;
		}
		/// <summary>
		/// Groups every row of sys.parameters by object_id into a dictionary stored as "parameters"
		/// in the context; linking to routines and binding types are later steps.
		/// </summary>
		private object LoadParameters(LoadTask task) {
			// On SQL Server 2008 or later CreateParameter also reads is_readonly from column 11.
			bool flag2 = SqlServerVersions.IsSql2008OrLater(this.serverInfo2.Version);
			SqlServerDbSource.LoadContext cxt = SqlServerDbSource.LoadContext.GetContext(task);
			Dictionary<int, DbEntityCollection> dictionary = new Dictionary<int, DbEntityCollection>();
			// Stored before the query runs, so later steps find an empty dictionary, not null,
			// when there are no rows or the task is cancelled.
			cxt["parameters"] = dictionary;
			SqlConnection sqlConnection = this.OpenConnection();
			try {
				if ((task.State == TaskState.Cancelled)) {
					return null;
				}
				SqlCommand sqlCommand = sqlConnection.CreateCommand();
				try {
					this.UseDatabase(cxt.Schema, sqlCommand);
					// ORDER BY object_id keeps each object's parameters together, which the
					// grouping loop below depends on.
					sqlCommand.CommandText = "SELECT\r\n  [object_id]\r\n ,[name]\r\n ,parameter_id\r\n ,system_type_id\r\n ,user_type_id\r\n ,max_length\r\n ,[precision]\r\n ,scale\r\n ,is_output\r\n ,is_cursor_ref\r\n --,has_default_value\r\n ,is_xml_document\r\n --,default_value\r\n --,xml_collection_id\r\n ,is_readonly\r\nFROM sys.parameters WITH (NOLOCK)\r\nORDER BY [object_id]";
					int num = this.CountRows(sqlCommand);
					if ((task.State == TaskState.Cancelled)) {
						return null;
					}
					if (num == 0) {
						return null;
					}
					int num2 = 0;
					// Object id of the current group; -1 forces a lookup on the first row.
					int num3 = -1;
					SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
					try {
						if ((task.State == TaskState.Cancelled)) {
							sqlCommand.Dispose();
							return null;
						}
						DbEntityCollection dbEntityCollection = null;
						while (sqlDataReader.Read()) {
							int objectId = sqlDataReader.GetInt32(0);
							// A new group starts only when object_id changes; with rows for 101,
							// 101, 205 the first two land in one collection and the third opens a
							// second.
							if (num3 != objectId) {
								num3 = objectId;
								if (!dictionary.TryGetValue(objectId, out dbEntityCollection)) {
									dictionary[objectId] = (dbEntityCollection = new DbEntityCollection());
								}
								((DbEntityCollection)dbEntityCollection).IsReadOnly = false;
							}
							// Collections stay writable here; LinkParameters makes each one
							// read-only when it is attached to a routine.
							ParameterEntity parameter = this.CreateParameter(sqlDataReader, flag2);
							dbEntityCollection.Add(parameter);
							ProgressTracker.SetProgress(task, (num2 += 1) / (float)num);
							if ((task.State == TaskState.Cancelled)) {
								sqlCommand.Dispose();
								return null;
							}
						}
					} finally {
						if (sqlDataReader != null) {
							((IDisposable)sqlDataReader).Dispose();
						}
					}
				} finally {
					if (sqlCommand != null) {
						((IDisposable)sqlCommand).Dispose();
					}
				}
			} finally {
				this.ReleaseConnection(sqlConnection);
			}
			return null;
		}
		/// <summary>
		/// Attaches each parameter group to the routine with the same object_id found in the
		/// Routine cache, as procedure parameters or through SqlFunction.SetParameters, and makes
		/// the group its parameters' parent.
		/// </summary>
		private object LinkParameters(LoadTask task) {
			SqlServerDbSource.LoadContext cxt = SqlServerDbSource.LoadContext.GetContext(task);
			// Needs LoadParameters to have run on this context; without the "parameters" entry the
			// dictionary is null and the loop throws.
			Dictionary<int, DbEntityCollection> dictionary = (Dictionary<int, DbEntityCollection>)cxt["parameters"];
			Dictionary<int, IDbEntity> dictionary2 = cxt.GetEntityCache(SqlServerDbSource.EntityKind.Routine);
			// The cache is locked for the whole walk so no task adds routines while groups are
			// matched.
			Monitor.Enter(dictionary2);
			try {
				using (Dictionary<int, DbEntityCollection>.Enumerator enumerator = dictionary.GetEnumerator())
				{
					while (enumerator.MoveNext()) {
						KeyValuePair<int, DbEntityCollection> current = enumerator.Current;
						IDbEntity dbEntity;
						// Groups whose id has no routine in the cache, or whose entity is neither
						// a Procedure nor an SqlFunction, are left writable and unattached.
						if (dictionary2.TryGetValue(current.Key, out dbEntity)) {
							((DbEntityCollection)current.Value).IsReadOnly = true;
							Procedure procedure = dbEntity as Procedure;
							if (procedure != null) {
								procedure.Parameters = current.Value;
								AssignParent(procedure, current.Value);
							} else {
								SqlFunction dbFunction = dbEntity as SqlFunction;
								if (dbFunction != null) {
									dbFunction.SetParameters(current.Value);
									AssignParent(dbFunction, current.Value);
								}
							}
						}
					}
				}
			} finally {
				Monitor.Exit(dictionary2);
			}
			return null;
		}
		/// <summary>
		/// Sets each loaded parameter's TypeRef from the entity in the Table cache whose key equals
		/// the parameter's Ordinal, the user_type_id read in CreateParameter.
		/// </summary>
		private object BindParameterTypes(LoadTask task) {
			SqlServerDbSource.LoadContext cxt = SqlServerDbSource.LoadContext.GetContext(task);
			Dictionary<int, DbEntityCollection> dictionary = (Dictionary<int, DbEntityCollection>)cxt["parameters"];
			Dictionary<int, IDbEntity> typeCache = cxt.GetEntityCache(SqlServerDbSource.EntityKind.Table);
			Monitor.Enter(typeCache);
			try {
				foreach (DbEntityCollection current in dictionary.Values) {
					foreach (ParameterEntity parameter in current) {
						// The Dictionary indexer throws KeyNotFoundException when no entry exists
						// for that Ordinal, and the cast throws when the entry is not a
						// DataTypeBase.
						parameter.TypeRef = (DataTypeBase)typeCache[parameter.Ordinal];
					}
				}
			} finally {
				Monitor.Exit(typeCache);
			}
			return null;
		}
		/// <summary>
		/// Gives each table-valued function its output table, looked up in the Constraint cache by
		/// the function's own ID.
		/// </summary>
		private object BindTableFunctionTables(LoadTask task) {
			SqlServerDbSource.LoadContext cxt = SqlServerDbSource.LoadContext.GetContext(task);
			IDbEntityCollection functions = (IDbEntityCollection)cxt.Schema.Functions;
			Dictionary<int, IDbEntity> dictionary = cxt.GetEntityCache(SqlServerDbSource.EntityKind.Constraint);
			Monitor.Enter(dictionary);
			try {
				IEnumerator<IDbEntity> enumerator = ((IEnumerable<IDbEntity>)functions).GetEnumerator();
				try {
					while (enumerator.MoveNext()) {
						SqlFunction dbFunction = (SqlFunction)enumerator.Current;
						// Kinds 2 and 3 are the ones CreateRoutine sets for "IF" and "TF"; scalar
						// functions are skipped.
						if (dbFunction.FunctionType() == (ObjectKind)2 || dbFunction.FunctionType() == (ObjectKind)3) {
							IDbEntity table = null;
							if (dictionary.TryGetValue((int)((DbEntity)dbFunction).ID, out table)) {
								dbFunction.SetOutputTable((SqlTable)table);
							} else {
								// A table-valued function with no cached table stops the whole
								// task with DbEntityNotFoundException, leaving later functions
								// unbound.
								throw new DbEntityNotFoundException((object)((DbEntity)dbFunction).ID, string.Format("The internal table for table function with ID={0} could not be found.", (object)((DbEntity)dbFunction).ID));
							}
						}
					}
				} finally {
					if (enumerator != null) {
						enumerator.Dispose();
					}
				}
			} finally {
				Monitor.Exit(dictionary);
			}
			return null;
		}
		/// <summary>
		/// Builds an SqlFunction from one row of the LoadRoutines query, reading columns by
		/// position; the type code chooses the function kind.
		/// </summary>
		private SqlFunction CreateRoutine(SqlDataReader reader, SqlDatabase database, string type, bool isLegacy) {
			SqlFunction routine = new SqlFunction();
			((ServerEntity)routine).SetServerInfo(this.Context);
			// "FN" gives kind 1, "IF" 2 and "TF" 3; BindTableFunctionTables tests for 2 and 3.
			if (type == "FN") {
				routine.SetFunctionType((ObjectKind)1);
			} else if (type == "IF") {
				routine.SetFunctionType((ObjectKind)2);
			} else if (type == "TF") {
				routine.SetFunctionType((ObjectKind)3);
			} else {
				routine.SetFunctionType(ObjectKind.Unknown);
			}
			routine.Name = reader.GetString(1);
			((DbEntity)routine).ID = (long)reader.GetInt32(2);
			// principal_id is NULL when the object has no explicit owner, and the entity id is
			// then left unset.
			if (!reader.IsDBNull(3)) {
				((SqlObjectBase)routine).SetEntityId(reader.GetInt32(3));
			}
			((SchemaObject)routine).SetSchemaId(reader.GetInt32(4));
			// Column 5 is a bit flag that is 1 when sm.definition is NULL, that is, when the
			// module text is encrypted.
			routine.SetIsEncrypted(reader.GetBoolean(5));
			routine.SetUsesAnsiNulls(reader.GetBoolean(6));
			routine.SetUsesQuotedIdentifier(reader.GetBoolean(7));
			routine.SetIsSchemaBound(reader.GetBoolean(8));
			// Column 9 is execute_as_principal_id; column 10 (procedure_number) is not read for
			// functions.
			if (!reader.IsDBNull(9)) {
				routine.SetOrdinal(reader.GetInt32(9));
			}
			return routine;
		}
		/// <summary>
		/// Builds a Procedure from one row of the LoadRoutines query with the same column layout as
		/// CreateRoutine.
		/// </summary>
		private Procedure CreateProcedure(SqlDataReader reader, SqlDatabase database, bool isLegacy) {
			Procedure result = new Procedure();
			((ServerEntity)result).SetServerInfo(this.Context);
			((DbEntity)result).Name = reader.GetString(1);
			((DbEntity)result).ID = (long)reader.GetInt32(2);
			if (!reader.IsDBNull(3)) {
				((SqlObjectBase)result).SetEntityId(reader.GetInt32(3));
			}
			((SchemaObject)result).SetSchemaId(reader.GetInt32(4));
			// Column 5 is 1 when sm.definition is NULL, the same flag CreateRoutine stores as
			// encryption.
			result.IsEncrypted = reader.GetBoolean(5);
			result.UsesAnsiNulls = reader.GetBoolean(6);
			result.UsesQuotedIdentifier = reader.GetBoolean(7);
			result.IsSchemaBound = reader.GetBoolean(8);
			// Column 9 is execute_as_principal_id; NULL leaves ProcedureId unset.
			if (!reader.IsDBNull(9)) {
				result.ProcedureId = reader.GetInt32(9);
			}
			// procedure_number is a smallint, hence GetInt16; it is NULL for rows without a
			// numbered-procedure match.
			if (!reader.IsDBNull(10)) {
				result.ProcNumber = (int)reader.GetInt16(10);
			}
			return result;
		}
		/// <summary>
		/// Maps one sys.parameters row by position; column 0 (object_id) is read by the caller for
		/// grouping.
		/// </summary>
		private ParameterEntity CreateParameter(SqlDataReader reader, bool readReadOnly) {
			ParameterEntity parameter = new ParameterEntity();
			((ServerEntity)parameter).SetServerInfo(this.Context);
			if (!reader.IsDBNull(1)) {
				parameter.Name = reader.GetString(1);
			}
			((DbEntity)parameter).ID = (long)reader.GetInt32(2);
			// system_type_id is a tinyint, read as a byte into ResultOrdinal; column 4,
			// user_type_id, becomes Ordinal.
			parameter.ResultOrdinal = (int)reader.GetByte(3);
			parameter.Ordinal = reader.GetInt32(4);
			// max_length is a smallint; it is kept as long and adjusted below before being stored.
			long num = (long)reader.GetInt16(5);
			parameter.Precision = (int)reader.GetByte(6);
			parameter.Scale = (int)reader.GetByte(7);
			parameter.IsOutput = reader.GetBoolean(8);
			parameter.IsCursorRef = reader.GetBoolean(9);
			parameter.IsXmlDocument = reader.GetBoolean(10);
			// Column 11 exists in the query on every version but is only read when the caller
			// passes true.
			if (readReadOnly) {
				parameter.IsReadOnly = reader.GetBoolean(11);
			}
			// A negative max_length, such as -1, is stored as int.MaxValue (2147483647).
			if (num < 0L) {
				num = 2147483647L;
			}
			// For the three system type ids 34, 35 and 99 the length is also set to int.MaxValue,
			// whatever max_length says.
			if (parameter.ResultOrdinal == 34 || parameter.ResultOrdinal == 35 || parameter.ResultOrdinal == 99) {
				num = 2147483647L;
			}
			parameter.MaxLength = num;
			return parameter;
		}
		/// <summary>
		/// Wraps LoadModuleDefinitions in an AsyncTask on this source's scheduler with a progress
		/// tracker attached at 25f; the caller must attach a LoadContext before it runs.
		/// </summary>
		protected LoadTask CreateLoadTask() {
			AsyncTask result = new AsyncTask(new Func<AsyncTask, object>(this.LoadModuleDefinitions), new Func<AsyncTask, object>(ProgressTracker.GetTrackerOf), this.Scheduler);
			ProgressTracker.Attach(result, 25f);
			return result;
		}
		/// <summary>
		/// Builds one query from up to two SELECTs joined by UNION and writes each non-null text
		/// into the DefinitionCache under its major_id.
		/// </summary>
		private object LoadModuleDefinitions(LoadTask task) {
			SqlServerDbSource.LoadContext cxt = SqlServerDbSource.LoadContext.GetContext(task);
			DefinitionCache definitions = cxt.Definitions;
			SqlConnection sqlConnection = this.OpenConnection();
			try {
				if ((task.State == TaskState.Cancelled)) {
					return null;
				}
				SqlCommand sqlCommand = sqlConnection.CreateCommand();
				try {
					this.UseDatabase(cxt.Schema, sqlCommand);
					string text = string.Empty;
					// Module text is fetched when the schema reports any of the listed parts
					// available or the filters allow any of the listed kinds.
					if (((DbEntity)cxt.Schema).IsPartAvailable("Views") || ((DbEntity)cxt.Schema).IsPartAvailable("Proceures") || ((DbEntity)cxt.Schema).IsPartAvailable("Functions") || ((DbEntity)cxt.Schema).IsPartAvailable("Triggers") || cxt.Filters.IsAllowed("View") || cxt.Filters.IsAllowed("Procedure") || cxt.Filters.IsAllowed("Function") || cxt.Filters.IsAllowed("DmlTrigger") || cxt.Filters.IsAllowed("DdlTrigger")) {
						// The check keeps the UNION order valid whichever blocks are added, so the
						// first block never starts with UNION.
						if (text.Length != 0) {
							text += "\r\nUNION\r\n";
						}
						text += "SELECT\r\n  sm.[definition] AS [definition]\r\n ,sm.[object_id] AS [major_id]\r\n ,COALESCE(nm.procedure_number, 0) AS [minor_id]\r\nFROM sys.sql_modules sm WITH (NOLOCK)\r\nLEFT OUTER JOIN sys.numbered_procedures nm WITH (NOLOCK) ON sm.[object_id] = nm.[object_id]\r\nWHERE sm.[definition] IS NOT NULL";
					}
					// XML schema collections are added only when the edition is not 14, the server
					// is 2005 or later, and the part or kind is wanted.
					if (this.serverInfo2.Edition != (SqlServerEditions)14 && SqlServerVersions.IsSql2005OrLater(this.serverInfo2.Version) && (((DbEntity)cxt.Schema).IsPartAvailable("XmlSchemaCollections") || cxt.Filters.IsAllowed("XmlSchemaCollection"))) {
						if (text.Length != 0) {
							text += "\r\nUNION\r\n";
						}
						// Only collections with id above 0xFFFF are read; the schema text is cast
						// to NVARCHAR(max) so both UNION blocks share a column type.
						text += "SELECT\r\n  CAST(XML_SCHEMA_NAMESPACE(s.name, x.name) AS NVARCHAR(max)) AS [definition]\r\n ,x.xml_collection_id AS [major_id]\r\n ,x.schema_id AS [minor_id]\r\nFROM sys.xml_schema_collections x WITH(NOLOCK)\r\nJOIN sys.schemas s WITH(NOLOCK)\r\n  ON x.schema_id = s.schema_id\r\nWHERE\r\n  x.xml_collection_id > 0xFFFF";
					}
					sqlCommand.CommandText = text;
					// CountRows runs with the combined text and gives the total used for progress.
					int num = this.CountRows(sqlCommand);
					if ((task.State == TaskState.Cancelled)) {
						return null;
					}
					if (num == 0) {
						return null;
					}
					int num2 = 0;
					SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
					try {
						if ((task.State == TaskState.Cancelled)) {
							sqlCommand.Dispose();
							return null;
						}
						while (sqlDataReader.Read()) {
							// Rows with NULL text still count toward progress but write nothing.
							if (!sqlDataReader.IsDBNull(0)) {
								string definition = sqlDataReader.GetString(0);
								// Convert.ToInt32 accepts whatever integer type the UNION yields
								// for major_id.
								int num3 = Convert.ToInt32(sqlDataReader.GetValue(1));
								// The minor_id column is not read; every value is written with
								// minor part 0.
								int minorPart = 0;
								definitions.WriteValue(num3, minorPart, definition);
							}
							ProgressTracker.SetProgress(task, (num2 += 1) / (float)num);
							if ((task.State == TaskState.Cancelled)) {
								sqlCommand.Dispose();
								return null;
							}
						}
					} finally {
						if (sqlDataReader != null) {
							((IDisposable)sqlDataReader).Dispose();
						}
					}
				} finally {
					if (sqlCommand != null) {
						((IDisposable)sqlCommand).Dispose();
					}
				}
			} finally {
				this.ReleaseConnection(sqlConnection);
			}
			return null;
		}
		/// <summary>
		/// Same task setup as CreateLoadTask but running LoadDefaultConstraints;
		/// CreateBindConstraintsTask below does the same for BindDefaultConstraints.
		/// </summary>
		protected LoadTask CreateDefaultConstraintsTask() {
			AsyncTask result = new AsyncTask(new Func<AsyncTask, object>(this.LoadDefaultConstraints), new Func<AsyncTask, object>(ProgressTracker.GetTrackerOf), this.Scheduler);
			ProgressTracker.Attach(result, 25f);
			return result;
		}
		protected LoadTask CreateBindConstraintsTask() {
			AsyncTask result = new AsyncTask(new Func<AsyncTask, object>(this.BindDefaultConstraints), new Func<AsyncTask, object>(ProgressTracker.GetTrackerOf), this.Scheduler);
			ProgressTracker.Attach(result, 25f);
			return result;
		}
		/// <summary>
		/// Reads default constraints grouped by parent object id into a dictionary stored as
		/// "default_constraints", then adds each constraint to the Routine cache once the
		/// connection is released.
		/// </summary>
		private object LoadDefaultConstraints(LoadTask task) {
			bool flag = SqlServerVersions.IsSql2000(this.serverInfo2.Version);
			SqlServerDbSource.LoadContext cxt = SqlServerDbSource.LoadContext.GetContext(task);
			Dictionary<int, DbEntityCollection> dictionary = new Dictionary<int, DbEntityCollection>();
			// Stored before any query so BindDefaultConstraints finds an empty dictionary, not
			// null, after an early return.
			cxt["default_constraints"] = dictionary;
			SqlConnection sqlConnection = this.OpenConnection();
			try {
				if ((task.State == TaskState.Cancelled)) {
					return null;
				}
				SqlCommand sqlCommand = sqlConnection.CreateCommand();
				try {
					this.UseDatabase(cxt.Schema, sqlCommand);
					if ((task.State == TaskState.Cancelled)) {
						return null;
					}
					// SQL Server 2000 reads sysobjects joined to sysconstraints; later versions
					// read sys.default_constraints. Both are ordered by parent first, which the
					// grouping loop needs.
					sqlCommand.CommandText = (flag ? "SELECT\r\n o.name,\r\n o.id,\r\n o.parent_obj,\r\n c.colid,\r\n o.status\r\nFROM sysobjects o WITH(NOLOCK)\r\nJOIN sysconstraints c WITH(NOLOCK)\r\n  ON o.id = c.constid\r\nWHERE RTRIM(xtype)='D'\r\nORDER BY o.parent_obj ASC, o.name ASC" : "SELECT\r\n  name\r\n ,[object_id]\r\n ,parent_object_id\r\n ,parent_column_id\r\n ,[definition]\r\n ,is_system_named\r\nFROM sys.default_constraints WITH (NOLOCK)\r\nORDER BY parent_object_id, parent_column_id");
					int num = this.CountRows(sqlCommand);
					if ((task.State == TaskState.Cancelled)) {
						return null;
					}
					if (num == 0) {
						return null;
					}
					int num2 = 0;
					SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
					try {
						if ((task.State == TaskState.Cancelled)) {
							sqlCommand.Dispose();
							return null;
						}
						DbEntityCollection dbEntityCollection = null;
						// Parent id of the current group; -1 forces a lookup on the first row.
						int num3 = -1;
						while (sqlDataReader.Read()) {
							DefaultConstraint constraint = new DefaultConstraint();
							((DbEntity)constraint).Name = sqlDataReader.GetString(0);
							((DbEntity)constraint).ID = (long)sqlDataReader.GetInt32(1);
							int parentId = sqlDataReader.GetInt32(2);
							constraint.SetColumnId(Convert.ToInt32(sqlDataReader.GetValue(3)));
							// On SQL Server 2000 column 4 is the status bitmask and there is no
							// expression column; bit 4 marks a system-named constraint, so status
							// 0x14 gives 0x14 & 4 = 4 and true.
							if (flag) {
								int num4 = Convert.ToInt32(sqlDataReader.GetValue(4));
								constraint.SetIsSystemNamed((num4 & 4) != 0);
							} else {
								// On later versions column 4 is the definition text, which may be
								// NULL, and column 5 is is_system_named.
								if (!sqlDataReader.IsDBNull(4)) {
									constraint.SetExpression(sqlDataReader.GetString(4));
								}
								constraint.SetIsSystemNamed(sqlDataReader.GetBoolean(5));
							}
							// Same run grouping as LoadParameters: a new collection is looked up
							// or created only when parent_object_id changes.
							if (num3 != parentId) {
								num3 = parentId;
								if (!dictionary.TryGetValue(parentId, out dbEntityCollection)) {
									dictionary[parentId] = (dbEntityCollection = new DbEntityCollection());
								}
								((DbEntityCollection)dbEntityCollection).IsReadOnly = false;
							}
							dbEntityCollection.Add(constraint);
							ProgressTracker.SetProgress(task, (num2 += 1) / (float)num);
							if ((task.State == TaskState.Cancelled)) {
								sqlCommand.Dispose();
								return null;
							}
						}
					} finally {
						if (sqlDataReader != null) {
							((IDisposable)sqlDataReader).Dispose();
						}
					}
				} finally {
					if (sqlCommand != null) {
						((IDisposable)sqlCommand).Dispose();
					}
				}
			} finally {
				this.ReleaseConnection(sqlConnection);
			}
			// Runs after the connection is released; each group's constraints go into the cache
			// kind named below, with later IDs replacing earlier ones.
			using (Dictionary<int, DbEntityCollection>.ValueCollection.Enumerator enumerator = dictionary.Values.GetEnumerator())
			{
				while (enumerator.MoveNext()) {
					DbEntityCollection current = enumerator.Current;
					cxt.AddEntities(SqlServerDbSource.EntityKind.Routine, (IDbEntityCollection)current);
				}
			}
			return null;
		}
		/// <summary>
		/// Gives each table found in the Constraint cache its default constraints, and points each
		/// constraint at its column and its table.
		/// </summary>
		private object BindDefaultConstraints(LoadTask task) {
			SqlServerDbSource.LoadContext cxt = SqlServerDbSource.LoadContext.GetContext(task);
			Dictionary<int, DbEntityCollection> dictionary = (Dictionary<int, DbEntityCollection>)cxt["default_constraints"];
			Dictionary<int, IDbEntity> dictionary2 = cxt.GetEntityCache(SqlServerDbSource.EntityKind.Constraint);
			Monitor.Enter(dictionary2);
			try {
				using (Dictionary<int, DbEntityCollection>.Enumerator enumerator = dictionary.GetEnumerator())
				{
					while (enumerator.MoveNext()) {
						KeyValuePair<int, DbEntityCollection> current = enumerator.Current;
						IDbEntity dbEntity;
						// Groups whose parent id has no entry in the cache are skipped and stay
						// writable.
						if (dictionary2.TryGetValue(current.Key, out dbEntity)) {
							((DbEntityCollection)current.Value).IsReadOnly = true;
							// The cached entry is cast to SqlTable, so an entry of another type
							// throws InvalidCastException.
							SqlTable table = (SqlTable)dbEntity;
							table.SetDefaultConstraints(current.Value);
							foreach (DefaultConstraint constraint in current.Value) {
								// The column is found by its column id within the table's own
								// column collection.
								constraint.SetColumnRef((SqlColumn)table.Columns.GetEntityByID((long)constraint.ColumnId()));
								((DbEntity)constraint).Parent = table;
							}
						}
					}
				}
			} finally {
				Monitor.Exit(dictionary2);
			}
			// Emptied after binding, so a second run over the same context binds nothing.
			dictionary.Clear();
			return null;
		}
	}
