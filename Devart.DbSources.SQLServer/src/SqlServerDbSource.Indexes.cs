/*
 * Loads SQL Server index metadata in stages that pass data through shared LoadContext slots.
 * ReadIndexes fills "indexes", a map from object id to that object's indexes. LinkIndexesToParents
 * gives those indexes their parent tables or views. ReadIndexColumns fills "indexescolumns", a map
 * from object id to index id to columns, and AttachColumnsToIndexes joins the two maps.
 * ReadFullTextIndexes fills "ftindexes", which AttachFullTextIndexes then adds to each table's
 * unique keys. Every reading stage opens its own connection, releases it in a finally block,
 * checks for cancellation between steps and returns null in all cases.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using Devart.Parallel;

public partial class SqlServerDbSource: ISqlDbSourceInternal {

	/// <summary>
	/// Runs up to three catalog queries: regular indexes, then XML indexes, then spatial indexes.
	/// All of them add to the same per-object map. Progress is split into 0 to 0.9, 0.9 to 0.99 and
	/// 0.99 to 1.0.
	/// </summary>
	protected object ReadIndexes(LoadTask task) {
		LoadContext context = LoadContext.GetContext(task);
		var indexes = new Dictionary<int, DbEntityCollection>();
		// The map is stored in the context before any query runs, so later stages find it even if
		// this one is cancelled partway.
		context["indexes"] = indexes;
		// Gathers primary and unique key objects; they are handed to the context only if the
		// method reaches its end without being cancelled.
		var constraints = new DbEntityCollection();
		constraints.IsReadOnly = false;
		SqlConnection connection = OpenConnection();
		try {
			if((task.State == TaskState.Cancelled))
				return null;
			using(SqlCommand command = connection.CreateCommand()) {
				UseDatabase(context.Schema, command);
				if((task.State == TaskState.Cancelled))
					return null;
				// The SQL 2000 query reads the sysindexes family and returns fewer columns. The
				// 2005 query puts 0 and NULL in the has_filter and filter_definition positions, so
				// its column order matches the later query. ReadIndex receives isVersion8 to
				// choose a column layout.
				bool isVersion8 = SqlServerVersions.IsSql2000(serverInfo2.Version);
				bool isVersion9 = SqlServerVersions.IsSql2005(serverInfo2.Version);
				command.CommandText = isVersion8
					? "SELECT\r\n  i.id,\r\n  i.indid,\r\n  i.name,\r\n  i.status,\r\n  i.OrigFillFactor,\r\n  i.groupid,\r\n  c.constid,\r\n  co.status\r\nFROM sysindexes i WITH(NOLOCK)\r\nJOIN sysobjects o WITH(NOLOCK)\r\n  ON i.id = o.id\r\nLEFT OUTER JOIN sysobjects co WITH(NOLOCK)\r\n  ON i.name = co.name AND rtrim(co.xtype) in ('PK','UQ')\r\nLEFT OUTER JOIN sysconstraints c WITH(NOLOCK)\r\n  ON co.id = c.constid\r\nWHERE\r\n  i.indid > 0\r\n  AND i.indid <> 255\r\n  AND (i.status & 0x00000020) = 0\r\n  AND (o.status & 0x80000000) = 0\r\n  AND RTRIM(o.xtype) IN ('U','V','IF','TF')\r\nORDER BY\r\n  i.id ASC,\r\n  i.indid ASC"
					: isVersion9
					? "SELECT\r\n  i.object_id,\r\n  i.index_id,\r\n  i.name,\r\n  i.type,\r\n  i.is_primary_key,\r\n  i.is_unique_constraint,\r\n  i.is_unique,\r\n  i.is_disabled,\r\n  i.is_hypothetical,\r\n  i.fill_factor,\r\n  i.is_padded,\r\n  i.ignore_dup_key,\r\n  i.allow_row_locks,\r\n  i.allow_page_locks,\r\n  0,\r\n  NULL,\r\n  i.data_space_id,\r\n  s.no_recompute,\r\n  k.object_id,\r\n  k.name,\r\n  k.is_system_named\r\nFROM sys.indexes i WITH(NOLOCK)\r\nJOIN sys.objects o WITH(NOLOCK)\r\n  ON i.object_id = o.object_id\r\nLEFT OUTER JOIN sys.stats s WITH(NOLOCK)\r\n  ON i.object_id = s.object_id AND i.name = s.name\r\nLEFT OUTER JOIN sys.key_constraints k WITH(NOLOCK)\r\n  ON i.object_id = k.parent_object_id\r\n  AND i.index_id = k.unique_index_id\r\nWHERE\r\n  i.index_id > 0\r\n  AND i.type IN (1,2)\r\n  AND i.is_hypothetical = 0\r\n  AND RTRIM(o.type) IN ('U','V','IF','TT','FT','TF')\r\nORDER BY\r\n  i.object_id ASC,\r\n  i.index_id ASC"
					: "SELECT\r\n  i.object_id,\r\n  i.index_id,\r\n  i.name,\r\n  i.type,\r\n  i.is_primary_key,\r\n  i.is_unique_constraint,\r\n  i.is_unique,\r\n  i.is_disabled,\r\n  i.is_hypothetical,\r\n  i.fill_factor,\r\n  i.is_padded,\r\n  i.ignore_dup_key,\r\n  i.allow_row_locks,\r\n  i.allow_page_locks,\r\n  i.has_filter,\r\n  i.filter_definition,\r\n  i.data_space_id,\r\n  s.no_recompute,\r\n  k.object_id,\r\n  k.name,\r\n  k.is_system_named\r\nFROM sys.indexes i WITH(NOLOCK)\r\nJOIN sys.objects o WITH(NOLOCK)\r\n  ON i.object_id = o.object_id\r\nLEFT OUTER JOIN sys.stats s WITH(NOLOCK)\r\n  ON i.object_id = s.object_id AND i.name = s.name\r\nLEFT OUTER JOIN sys.key_constraints k WITH(NOLOCK)\r\n  ON i.object_id = k.parent_object_id\r\n  AND i.index_id = k.unique_index_id\r\nWHERE\r\n  i.index_id > 0\r\n  AND i.type IN (1,2)\r\n  AND i.is_hypothetical = 0\r\n  AND RTRIM(o.type) IN ('U','V','IF','TT','FT','TF')\r\nORDER BY\r\n  i.object_id ASC,\r\n  i.index_id ASC";
				// The row count is taken first so that progress can be computed as a fraction;
				// when it is zero the reader is never opened.
				int count = CountRows(command);
				if((task.State == TaskState.Cancelled))
					return null;
				if(count > 0) {
					int processed = 0;
					using(SqlDataReader reader = command.ExecuteReader()) {
						if((task.State == TaskState.Cancelled))
							return null;
						// -1 forces the first row to start a new per-object collection. Grouping
						// depends on the ORDER BY object id: each change of id creates a fresh
						// collection and overwrites any earlier entry for that id.
						int lastObjectId = -1;
						DbEntityCollection objectIndexes = null;
						while(reader.Read()) {
							int objectId;
							bool hasConstraintIndex;
							SqlIndex index = ReadIndex(reader, isVersion8, out objectId, out hasConstraintIndex);
							// Only entities whose EntityType is "Index" can carry a primary or
							// unique key reference.
							if(index.EntityType == "Index") {
								var indexEntity = (Index)(object)index;
								if(indexEntity.IsPrimaryKey || indexEntity.IsUniqueKey)
									constraints.Add(indexEntity.KeyReference);
							}
							FullTextIndex constraintIndex = null;
							// An index backing a key constraint gets a second FullTextIndex
							// entry in the same collection, flagged as a constraint and wrapping
							// the original index.
							if(hasConstraintIndex) {
								constraintIndex = new FullTextIndex();
								((ServerEntity)constraintIndex).SetServerInfo(Context);
								((SqlIndex)constraintIndex).SetIsEnabled(true);
								constraintIndex.SetKeyIndex((Index)(object)index);
							}
							// Rows arrive sorted by object id, so a change in id marks the start
							// of the next object's indexes.
							if(lastObjectId != objectId) {
								lastObjectId = objectId;
								objectIndexes = new DbEntityCollection();
								indexes[objectId] = objectIndexes;
							}
							// The collection is unlocked only around each Add, so it stays
							// read-only between rows.
							objectIndexes.IsReadOnly = false;
							objectIndexes.Add(index);
							if(constraintIndex != null)
								objectIndexes.Add(constraintIndex);
							objectIndexes.IsReadOnly = true;
							// For example, with 200 rows, after 50 the progress is 50 / 200 * 0.9
							// = 0.225.
							ProgressTracker.SetProgress(task, (float)++processed / count * 0.9f);
							if((task.State == TaskState.Cancelled))
								return null;
						}
					}
				}
				// XML indexes are read only on SQL 2005 or later and never on the Azure edition.
				if(SqlServerVersions.IsSql2005OrLater(serverInfo2.Version) && serverInfo2.Edition != SqlServerEditions.Azure) {
					command.CommandText = "SELECT\r\n object_id,\r\n index_id,\r\n name,\r\n secondary_type,\r\n using_xml_index_id,\r\n is_disabled,\r\n fill_factor,\r\n is_padded,\r\n allow_row_locks,\r\n allow_page_locks\r\nFROM sys.xml_indexes WITH(NOLOCK)\r\nORDER BY object_id ASC, index_id ASC";
					count = CountRows(command);
					if((task.State == TaskState.Cancelled))
						return null;
					if(count > 0) {
						int processed = 0;
						using(SqlDataReader reader = command.ExecuteReader()) {
							if((task.State == TaskState.Cancelled))
								return null;
							int lastObjectId = -1;
							DbEntityCollection objectIndexes = null;
							while(reader.Read()) {
								int objectId;
								SqlIndex index = ReadXmlIndex(reader, out objectId);
								if(lastObjectId != objectId) {
									lastObjectId = objectId;
									// Unlike the first pass, this looks up the existing collection
									// so that XML indexes are appended to the object's regular
									// indexes. A new collection is made only for objects that had
									// none.
									if(!indexes.TryGetValue(objectId, out objectIndexes)) {
										objectIndexes = new DbEntityCollection();
										indexes[objectId] = objectIndexes;
									}
								}
								objectIndexes.IsReadOnly = false;
								objectIndexes.Add(index);
								objectIndexes.IsReadOnly = true;
								ProgressTracker.SetProgress(task, 0.9f + (float)++processed / count * 0.09f);
								if((task.State == TaskState.Cancelled))
									return null;
							}
						}
					}
				}
				// Spatial indexes are read only on SQL 2008 or later. Each one is joined to its
				// tessellation row, and to the internal object whose name is built from the parent
				// id and index id, to get its stats setting.
				if(SqlServerVersions.IsSql2008OrLater(serverInfo2.Version)) {
					command.CommandText = "SELECT\r\n i.object_id,\r\n i.index_id,\r\n i.name,\r\n i.spatial_index_type,\r\n t.tessellation_scheme,\r\n t.bounding_box_xmin,\r\n t.bounding_box_ymin,\r\n t.bounding_box_xmax,\r\n t.bounding_box_ymax,\r\n t.level_1_grid,\r\n t.level_2_grid,\r\n t.level_3_grid,\r\n t.level_4_grid,\r\n t.cells_per_object,\r\n i.is_disabled,\r\n i.fill_factor,\r\n i.is_padded,\r\n i.allow_row_locks,\r\n i.allow_page_locks,\r\n i.data_space_id,\r\n s.no_recompute\r\nFROM sys.spatial_indexes i WITH(NOLOCK)\r\nJOIN sys.spatial_index_tessellations t WITH(NOLOCK)\r\n  ON i.object_id = t.object_id AND i.index_id = t.index_id\r\nLEFT OUTER JOIN sys.objects o WITH(NOLOCK)\r\n  ON i.object_id = o.parent_object_id\r\n  AND o.name = N'extended_index_' + CAST(o.parent_object_id AS nvarchar(10)) + N'_' + CAST(i.index_id AS nvarchar(10))\r\nLEFT OUTER JOIN sys.stats s WITH(NOLOCK)\r\n  ON o.object_id = s.object_id AND i.name = s.name\r\nORDER BY i.object_id ASC, i.index_id ASC";
					count = CountRows(command);
					if((task.State == TaskState.Cancelled))
						return null;
					if(count > 0) {
						int processed = 0;
						using(SqlDataReader reader = command.ExecuteReader()) {
							if((task.State == TaskState.Cancelled))
								return null;
							int lastObjectId = -1;
							DbEntityCollection objectIndexes = null;
							while(reader.Read()) {
								int objectId;
								SqlIndex index = ReadSpatialIndex(reader, out objectId);
								if(lastObjectId != objectId) {
									lastObjectId = objectId;
									if(!indexes.TryGetValue(objectId, out objectIndexes)) {
										objectIndexes = new DbEntityCollection();
										indexes[objectId] = objectIndexes;
									}
								}
								objectIndexes.IsReadOnly = false;
								objectIndexes.Add(index);
								objectIndexes.IsReadOnly = true;
								// The spatial pass covers the last 1% of progress; for example, 3
								// of 4 rows gives 0.99 + 0.75 * 0.01 = 0.9975.
								ProgressTracker.SetProgress(task, 0.99f + (float)++processed / count * 0.01f);
								if((task.State == TaskState.Cancelled))
									return null;
							}
						}
					}
				}
			}
		} finally {
			ReleaseConnection(connection);
		}
		// Reached only after all passes finish; a cancelled run returns earlier and skips this.
		context.AddEntities(EntityKind.Routine, constraints);
		return null;
	}

	/// <summary>
	/// Walks every cached parent entity under its lock and gives each one its indexes. Each index,
	/// and each primary or unique key it carries, gets the parent set. Tables also receive a
	/// unique-key collection, which AttachFullTextIndexes later relies on.
	/// </summary>
	protected object LinkIndexesToParents(LoadTask task) {
		LoadContext context = LoadContext.GetContext(task);
		var indexes = (Dictionary<int, DbEntityCollection>)context["indexes"];
		Dictionary<int, IDbEntity> parents = context.GetEntityCache(EntityKind.Constraint);
		lock(parents) {
			// An empty cache ends the stage before any progress is reported.
			if(parents.Count == 0)
				return null;
			int processed = 0;
			foreach(KeyValuePair<int, IDbEntity> pair in parents) {
				if((task.State == TaskState.Cancelled))
					return null;
				// Progress uses the count before incrementing, so the first parent reports 0 and
				// the last reports (n-1)/n.
				ProgressTracker.SetProgress(task, (float)processed++ / parents.Count);
				if((task.State == TaskState.Cancelled))
					return null;
				IDbEntity parent = pair.Value;
				DbEntityCollection objectIndexes;
				// A parent with no indexes, or a run where the index map is missing, gets an empty
				// collection, so every table or view still has its indexes set.
				if(indexes == null || !indexes.TryGetValue(pair.Key, out objectIndexes))
					objectIndexes = new DbEntityCollection();
				DbEntityCollection constraints = null;
				for(int i = 0; i < objectIndexes.Count; i++) {
					((DbEntity)objectIndexes[i]).Parent = parent;
					var indexEntity = objectIndexes[i] as Index;
					if(indexEntity != null && (indexEntity.IsPrimaryKey || indexEntity.IsUniqueKey)) {
						UniqueKey constraint = indexEntity.KeyReference;
						((DbEntity)constraint).Parent = parent;
						// The key's parent is assigned before InitColumnsWindow is called on it.
						constraint.InitColumnsWindow();
						if(constraints == null)
							constraints = new DbEntityCollection();
						constraints.IsReadOnly = false;
						constraints.Add(constraint);
						constraints.IsReadOnly = true;
					}
				}
				var table = parent as SqlTable;
				if(table != null) {
					table.SetIndexes(objectIndexes);
					// A table with no primary or unique keys gets an empty collection rather than
					// null.
					table.SetUniqueKeys(constraints ?? new DbEntityCollection());
				} else {
					// Views receive only their indexes; the key collection built for a view is not
					// stored anywhere.
					var view = parent as ViewEntity;
					if(view != null)
						view.Indexes = objectIndexes;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a two-level map from object id to index id to ordered index columns. The grouping
	/// relies on the query's ORDER BY object, index and key position.
	/// </summary>
	protected object ReadIndexColumns(LoadTask task) {
		LoadContext context = LoadContext.GetContext(task);
		var indexColumns = new Dictionary<int, Dictionary<int, DbEntityCollection>>();
		// Registered before any query runs, so AttachColumnsToIndexes finds the map, possibly
		// empty, even after an early return.
		context["indexescolumns"] = indexColumns;
		SqlConnection connection = OpenConnection();
		try {
			if((task.State == TaskState.Cancelled))
				return null;
			using(SqlCommand command = connection.CreateCommand()) {
				UseDatabase(context.Schema, command);
				if((task.State == TaskState.Cancelled))
					return null;
				bool isVersion8 = SqlServerVersions.IsSql2000(serverInfo2.Version);
				// SQL 2000 reads sysindexkeys and gets the descending flag from INDEXKEY_PROPERTY.
				// Later versions read sys.index_columns, which also returns the included-column
				// flag and the partition ordinal.
				command.CommandText = isVersion8
					? "SELECT\r\n  k.id,\r\n  k.indid,\r\n  k.keyno,\r\n  k.colid,\r\n  INDEXKEY_PROPERTY(k.id, k.indid, k.keyno, 'IsDescending')\r\nFROM sysindexkeys k WITH(NOLOCK)\r\nJOIN sysindexes i WITH(NOLOCK)\r\n  ON k.id = i.id AND k.indid = i.indid\r\nJOIN sysobjects o WITH(NOLOCK)\r\n  ON k.id = o.id\r\nWHERE k.indid > 0 AND k.indid <> 255 AND (i.status & 0x00000020) = 0\r\n AND (o.status & 0x80000000) = 0 AND RTRIM(o.xtype) IN ('U','V','IF','TF')\r\nORDER BY\r\n  k.id ASC,\r\n  k.indid ASC,\r\n  k.keyno ASC"
					: "SELECT\r\n  c.object_id,\r\n  c.index_id,\r\n  c.index_column_id,\r\n  c.column_id,\r\n  c.is_descending_key,\r\n  c.is_included_column,\r\n  c.partition_ordinal\r\nFROM sys.index_columns c WITH(NOLOCK)\r\nJOIN sys.objects o WITH(NOLOCK)\r\n  ON c.object_id = o.object_id\r\nWHERE\r\n  RTRIM(o.type) IN ('U','V','IF','TT','FT','TF')\r\nORDER BY\r\n  c.object_id,\r\n  c.index_id,\r\n  c.key_ordinal";
				int count = CountRows(command);
				if((task.State == TaskState.Cancelled))
					return null;
				if(count == 0)
					return null;
				int processed = 0;
				using(SqlDataReader reader = command.ExecuteReader()) {
					if((task.State == TaskState.Cancelled))
						return null;
					int lastObjectId = -1;
					int lastIndexId = -1;
					Dictionary<int, DbEntityCollection> objectColumns = null;
					DbEntityCollection columns = null;
					while(reader.Read()) {
						int objectId, indexId;
						IndexColumn column = ReadIndexColumn(reader, isVersion8, out objectId, out indexId);
						// A new object resets lastIndexId to -1. Otherwise, if object 5 ended on
						// index 1 and object 6 began on index 1, object 6's first columns would be
						// added to the previous collection.
						if(lastObjectId != objectId) {
							lastObjectId = objectId;
							objectColumns = new Dictionary<int, DbEntityCollection>();
							// Add throws on a repeated key, so an object id that reappeared after
							// another object would fail here; the sort order prevents that.
							indexColumns.Add(objectId, objectColumns);
							lastIndexId = -1;
							columns = null;
						}
						if(lastIndexId != indexId) {
							lastIndexId = indexId;
							columns = new DbEntityCollection();
							objectColumns.Add(indexId, columns);
						}
						columns.IsReadOnly = false;
						columns.Add(column);
						columns.IsReadOnly = true;
						ProgressTracker.SetProgress(task, (float)++processed / count);
						if((task.State == TaskState.Cancelled))
							return null;
					}
				}
			}
		} finally {
			ReleaseConnection(connection);
		}
		return null;
	}

	/// <summary>
	/// Joins the two maps from the context. Each index receives the column collection found under
	/// its object id and index id, and each column gets that index as its parent.
	/// </summary>
	protected object AttachColumnsToIndexes(LoadTask task) {
		LoadContext context = LoadContext.GetContext(task);
		var indexes = (Dictionary<int, DbEntityCollection>)context["indexes"];
		var indexColumns = (Dictionary<int, Dictionary<int, DbEntityCollection>>)context["indexescolumns"];
		foreach(KeyValuePair<int, DbEntityCollection> pair in indexes) {
			int objectId = pair.Key;
			DbEntityCollection objectIndexes = pair.Value;
			Dictionary<int, DbEntityCollection> objectColumns;
			if(!indexColumns.TryGetValue(objectId, out objectColumns))
				throw new MetadataIntegrityException(string.Format("No columns was read for indexes in a table/view with ID={0}.", objectId));
			for(int i = 0; i < objectIndexes.Count; i++) {
				var index = (SqlIndex)objectIndexes[i];
				// Skips the FullTextIndex wrappers that ReadIndexes adds for key-backed indexes;
				// they have no column rows of their own.
				if(index.EntityType == "FullTextIndex")
					continue;
				DbEntityCollection columns;
				if(!objectColumns.TryGetValue((int)index.ID, out columns))
					throw new MetadataIntegrityException(string.Format("No columns was read for the index [{0}] (Type={1};ID={2}) in the table/view with ID={3}.", index.Name, index.EntityType, index.ID, objectId));
				// Columns of XML and spatial indexes are always set to ascending, whatever was
				// read for them.
				bool isUnordered = index.EntityType == "XmlIndex" || index.EntityType == "SpatialIndex";
				for(int j = 0; j < columns.Count; j++) {
					var column = (IndexColumn)columns[j];
					((DbEntity)column).Parent = index;
					if(isUnordered)
						column.SetSortOrder(Devart.DbEntities.SortOrder.Ascending);
				}
				index.SetColumns(columns);
			}
		}
		return null;
	}

	/// <summary>
	/// Reads full-text indexes into a map keyed by table object id, then reads their columns into
	/// per-index collections. Index rows cover progress 0 to 0.3 and column rows cover 0.3 to 1.0.
	/// </summary>
	protected object ReadFullTextIndexes(LoadTask task) {
		LoadContext context = LoadContext.GetContext(task);
		var fullTextIndexes = new Dictionary<int, FullTextIndex>();
		context["ftindexes"] = fullTextIndexes;
		SqlConnection connection = OpenConnection();
		try {
			if((task.State == TaskState.Cancelled))
				return null;
			using(SqlCommand command = connection.CreateCommand()) {
				UseDatabase(context.Schema, command);
				if((task.State == TaskState.Cancelled))
					return null;
				command.CommandText = "SELECT\r\n  object_id,\r\n  unique_index_id,\r\n  is_enabled\r\nFROM sys.fulltext_indexes WITH(NOLOCK)";
				int count = CountRows(command);
				if((task.State == TaskState.Cancelled))
					return null;
				// With no full-text indexes the stage ends early, and the context holds an empty
				// map.
				if(count == 0)
					return null;
				int processed = 0;
				using(SqlDataReader reader = command.ExecuteReader()) {
					if((task.State == TaskState.Cancelled))
						return null;
					while(reader.Read()) {
						int objectId;
						FullTextIndex fullTextIndex = ReadFullTextIndex(reader, out objectId);
						// Add throws on a duplicate key, so a table id that appeared twice would
						// stop the load.
						fullTextIndexes.Add(objectId, fullTextIndex);
						ProgressTracker.SetProgress(task, (float)++processed / count * 0.3f);
						if((task.State == TaskState.Cancelled))
							return null;
					}
				}
				if(count > 0) {
					command.CommandText = "SELECT\r\n  object_id,\r\n  column_id,\r\n  type_column_id,\r\n  language_id\r\nFROM sys.fulltext_index_columns WITH(NOLOCK)\r\nORDER BY object_id ASC";
					count = CountRows(command);
					if((task.State == TaskState.Cancelled))
						return null;
					// Indexes without any column rows keep whatever columns ReadFullTextIndex gave
					// them.
					if(count == 0)
						return null;
					processed = 0;
					using(SqlDataReader reader = command.ExecuteReader()) {
						if((task.State == TaskState.Cancelled))
							return null;
						int lastObjectId = -1;
						DbEntityCollection columns = null;
						FullTextIndex fullTextIndex = null;
						while(reader.Read()) {
							int objectId;
							FullTextColumn column = ReadFullTextColumn(reader, out objectId);
							// Column rows are sorted by object id, so a change in id switches to
							// the next index. Each index's collection is handed to SetColumns
							// before its rows are added.
							if(objectId != lastObjectId) {
								if(!fullTextIndexes.TryGetValue(objectId, out fullTextIndex))
									throw new MetadataIntegrityException(string.Format("A column was read for non-existent full-text index on table with ID={0}.", objectId));
								lastObjectId = objectId;
								columns = new DbEntityCollection();
								((SqlIndex)fullTextIndex).SetColumns(columns);
							}
							((DbEntity)column).Parent = fullTextIndex;
							columns.IsReadOnly = false;
							columns.Add(column);
							columns.IsReadOnly = true;
							ProgressTracker.SetProgress(task, 0.3f + (float)++processed / count * 0.7f);
							if((task.State == TaskState.Cancelled))
								return null;
						}
					}
				}
			}
		} finally {
			ReleaseConnection(connection);
		}
		return null;
	}

	/// <summary>
	/// Adds each full-text index to its parent table's constraints. Indexes whose parent is not
	/// cached or is not a SqlTable are skipped, and each table's constraint collection is
	/// assumed already set by LinkIndexesToParents.
	/// </summary>
	protected object AttachFullTextIndexes(LoadTask task) {
		// Expects ReadFullTextIndexes to have stored the "ftindexes" map; the cast fails if that
		// slot is missing.
		LoadContext context = LoadContext.GetContext(task);
		var fullTextIndexes = (Dictionary<int, FullTextIndex>)context["ftindexes"];
		Dictionary<int, IDbEntity> parents = context.GetEntityCache(EntityKind.Constraint);
		// Returns before taking the cache lock when there is nothing to attach.
		if(fullTextIndexes.Count == 0)
			return null;
		lock(parents) {
			int processed = 0;
			foreach(KeyValuePair<int, FullTextIndex> pair in fullTextIndexes) {
				// Progress is reported before the cancellation check; the first index reports 0.
				ProgressTracker.SetProgress(task, (float)processed++ / fullTextIndexes.Count);
				if((task.State == TaskState.Cancelled))
					return null;
				FullTextIndex fullTextIndex = pair.Value;
				IDbEntity parent;
				if(parents.TryGetValue(pair.Key, out parent) && parent is SqlTable) {
					((DbEntity)fullTextIndex).Parent = parent;
					// UniqueKeys is cast to the concrete collection type so that its read-only
					// flag can be toggled.
					var constraints = (DbEntityCollection)((SqlTable)parent).UniqueKeys;
					// Besides the cache lock, the table's own collection is locked while it is
					// briefly writable.
					lock(constraints) {
						constraints.IsReadOnly = false;
						constraints.Add(fullTextIndex);
						constraints.IsReadOnly = true;
					}
				}
			}
		}
		return null;
	}
}
