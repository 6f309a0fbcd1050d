/*
 * Reads SQL Server catalog metadata from a live database into the DbEntities model. It covers one
 * table or view with its columns, indexes, index columns and full-text index, the result columns
 * of custom query text, schema and bulk entity loads, and row counts. A single-object read builds
 * a TaskJob whose first task looks up the object and publishes it in job.Data[0]. The column,
 * index and full-text tasks wait on that task through dependencies, and the index-column task also
 * waits on the index task. Each task that queries opens a connection through the base class,
 * switches to the target database and releases the connection in a finally block. Query text is
 * picked per server version held in serverInfo2, between SQL Server 2000 system tables and the
 * newer sys catalog views.
 */
namespace Devart.DataCompare.SQLServer
{
  using System;
  using System.Data;
  using System.Data.Common;
  using System.Data.SqlClient;
  using System.Collections.Generic;
  using System.Text;

  using DbModel = Devart.DbEntities;
  using SqlDbModel = Devart.DbEntities.SQLServer;

  /// <summary>
  /// Data source for a database reached over a live connection. It adds the single-object reads and
  /// the ISqlDataSourceInternal and ISqlScriptTarget members to SqlServerDbSource. It relies on the
  /// base class for connections, the task scheduler, the serverInfo2 version data and the shared
  /// row readers such as ReadIndex, ReadXmlIndex and ReadIndexColumn.
  /// </summary>
  public sealed class SqlLiveDbDataSource
    : SqlServerDbSource,
    ISqlDataSourceInternal, ISqlScriptTarget
  {
    /// <summary>
    /// Looks up one table by schema and name on SQL Server 2000 through sysobjects and sysusers.
    /// WITH(NOLOCK) lets these catalog reads run without taking shared locks. The first four result
    /// columns are the schema id, object id, schema name and table name, the same ordinals
    /// SingleTableQuery uses, so ReadTable(reader, isSQL2000) reads both shapes. Ordinal 4 here is
    /// replinfo, which ReadTable turns into the published flag.
    /// </summary>
    private const string SingleTableQuery2000 =
      "SELECT u.uid, o.id, u.name, o.name, o.replinfo, o.status\r\n" +
      "FROM sysobjects o WITH(NOLOCK)\r\n" +
      "JOIN sysusers u WITH(NOLOCK) ON o.uid = u.uid\r\n" +
      "WHERE RTRIM(o.xtype) IN ('U','S')\r\n" +
      "AND u.name = @SchemaName\r\n" +
      "AND o.name = @ObjectName";

    /// <summary>
    /// Table lookup for servers after 2000, joining sys.all_objects to sys.schemas. Only ordinal 4
    /// differs from the 2000 shape: here it is the is_published bit. When no row matches,
    /// TaskRoutine_ReadTable throws InvalidOperationException naming the schema and table.
    /// </summary>
    private const string SingleTableQuery =
      "SELECT o.schema_id, o.object_id, s.name, o.name, o.is_published\r\n" +
      "FROM sys.all_objects o WITH(NOLOCK)\r\n" +
      "JOIN sys.schemas s WITH(NOLOCK)\r\n" +
      "  ON o.schema_id = s.schema_id\r\n" +
      "WHERE RTRIM(o.type) IN ('U','S')\r\n" +
      "AND s.name = @SchemaName\r\n" +
      "AND o.name = @ObjectName";

    /// <summary>
    /// View lookup for SQL Server 2000. Its first four ordinals match SingleViewQuery (schema id,
    /// object id, schema name, view name), so one ReadView(reader) serves both versions.
    /// </summary>
    private const string SingleViewQuery2000 =
      "SELECT u.uid, o.id, u.name, o.name, o.status\r\n" +
      "FROM sysobjects o WITH(NOLOCK)\r\n" +
      "JOIN sysusers u WITH(NOLOCK) ON o.uid = u.uid\r\n" +
      "WHERE RTRIM(o.xtype) = 'V'\r\n" +
      "AND u.name = @SchemaName\r\n" +
      "AND o.name = @ObjectName";

    private const string SingleViewQuery =
      "SELECT o.schema_id, o.object_id, s.name, o.name\r\n" +
      "FROM sys.all_objects o WITH(NOLOCK)\r\n" +
      "JOIN sys.schemas s WITH(NOLOCK)\r\n" +
      "  ON o.schema_id = s.schema_id\r\n" +
      "WHERE RTRIM(o.type) = 'V'\r\n" +
      "AND s.name = @SchemaName\r\n" +
      "AND o.name = @ObjectName";

    /// <summary>
    /// Column rows for one object from syscolumns, ordered by colid so that columns are added in
    /// their defined order. ReadColumn reads the twelve values at ordinals 0 to 11. It takes
    /// identity and ANSI padding from bits of status at ordinal 11, and sets every flag this
    /// catalog has no column for, such as computed or sparse, to false.
    /// </summary>
    private const string SingleEntityColumnsQuery2000 =
      "SELECT\r\n" +
      "  c.id,\r\n" +
      "  c.colid,\r\n" +
      "  c.name,\r\n" +
      "  c.xtype,\r\n" +
      "  c.xusertype,\r\n" +
      "  c.length,\r\n" +
      "  c.xprec,\r\n" +
      "  c.xscale,\r\n" +
      "  c.isnullable,\r\n" +
      "  c.collation,\r\n" +
      "  c.cdefault,\r\n" +
      "  c.status\r\n" +
      "FROM syscolumns c WITH(NOLOCK)\r\n" +
      "WHERE c.id = @ObjectID\r\n" +
      "ORDER BY c.colid ASC";

    /// <summary>
    /// Column rows for SQL Server 2005. The LEFT OUTER JOIN to sys.computed_columns keeps every
    /// column, so is_persisted at ordinal 18 is NULL for non-computed columns; ReadColumn reads
    /// that NULL as false. The list has no sparse or column-set values, so ReadColumn sets those
    /// flags to false when isSQL2005 is true.
    /// </summary>
    private const string SingleEntityColumnsQuery2005 =
      "SELECT\r\n" +
      "  c.object_id,\r\n" +
      "  c.column_id,\r\n" +
      "  c.name,\r\n" +
      "  c.system_type_id,\r\n" +
      "  c.user_type_id,\r\n" +
      "  c.max_length,\r\n" +
      "  c.precision,\r\n" +
      "  c.scale,\r\n" +
      "  c.is_nullable,\r\n" +
      "  c.collation_name,\r\n" +
      "  c.default_object_id,\r\n" +
      "  c.is_ansi_padded,\r\n" +
      "  c.is_identity,\r\n" +
      "  c.is_computed,\r\n" +
      "  c.is_rowguidcol,\r\n" +
      "  c.is_filestream,\r\n" +
      "  c.is_xml_document,\r\n" +
      "  c.xml_collection_id,\r\n" +
      "  cc.is_persisted\r\n" +
      "FROM sys.all_columns c WITH(NOLOCK)\r\n" +
      "LEFT OUTER JOIN sys.computed_columns cc WITH(NOLOCK)\r\n" +
      "  ON c.object_id = cc.object_id\r\n" +
      "  AND c.column_id = cc.column_id\r\n" +
      "WHERE c.object_id = @ObjectID\r\n" +
      "ORDER BY c.column_id ASC";

    /// <summary>
    /// Column rows for servers after 2005. The list matches SingleEntityColumnsQuery2005 with
    /// is_sparse and is_column_set inserted before is_persisted, which moves is_persisted from
    /// ordinal 18 to 20. ReadColumn picks its ordinals by the isSQL2005 flag, so adding or
    /// reordering a selected column here needs the matching change there.
    /// </summary>
    private const string SingleEntityColumnsQuery =
      "SELECT\r\n" +
      "  c.object_id,\r\n" +
      "  c.column_id,\r\n" +
      "  c.name,\r\n" +
      "  c.system_type_id,\r\n" +
      "  c.user_type_id,\r\n" +
      "  c.max_length,\r\n" +
      "  c.precision,\r\n" +
      "  c.scale,\r\n" +
      "  c.is_nullable,\r\n" +
      "  c.collation_name,\r\n" +
      "  c.default_object_id,\r\n" +
      "  c.is_ansi_padded,\r\n" +
      "  c.is_identity,\r\n" +
      "  c.is_computed,\r\n" +
      "  c.is_rowguidcol,\r\n" +
      "  c.is_filestream,\r\n" +
      "  c.is_xml_document,\r\n" +
      "  c.xml_collection_id,\r\n" +
      "  c.is_sparse,\r\n" +
      "  c.is_column_set,\r\n" +
      "  cc.is_persisted\r\n" +
      "FROM sys.all_columns c WITH(NOLOCK)\r\n" +
      "LEFT OUTER JOIN sys.computed_columns cc WITH(NOLOCK)\r\n" +
      "  ON c.object_id = cc.object_id\r\n" +
      "  AND c.column_id = cc.column_id\r\n" +
      "WHERE c.object_id = @ObjectID\r\n" +
      "ORDER BY c.column_id ASC";

    /// <summary>
    /// Indexes of one object from sysindexes. Rows with indid 0 or 255, or with the 0x20 status bit
    /// set, are excluded. SingleEntityIndexesColumnsQuery2000 applies the same three filters, so
    /// every key row it returns belongs to an index read here. The PK or UQ constraint is found by
    /// joining sysobjects on the index name, so the constraint columns are NULL for plain indexes.
    /// </summary>
    private const string SingleEntityIndexesQuery2000 =
      "SELECT\r\n" +
      "  i.id,\r\n" +
      "  i.indid,\r\n" +
      "  i.name,\r\n" +
      "  i.status,\r\n" +
      "  i.OrigFillFactor,\r\n" +
      "  i.groupid,\r\n" +
      "  c.constid,\r\n" +
      "  co.status\r\n" +
      "FROM sysindexes i WITH(NOLOCK)\r\n" +
      "LEFT OUTER JOIN sysobjects co WITH(NOLOCK)\r\n" +
      "  ON i.name = co.name AND rtrim(co.xtype) in ('PK','UQ')\r\n" +
      "LEFT OUTER JOIN sysconstraints c WITH(NOLOCK)\r\n" +
      "  ON co.id = c.constid\r\n" +
      "WHERE\r\n" +
      "  i.id = @ObjectID\r\n" +
      "  AND i.indid > 0\r\n" +
      "  AND i.indid <> 255\r\n" +
      "  AND (i.status & 0x00000020) = 0\r\n" +
      "ORDER BY\r\n" +
      "  i.indid ASC";

    /// <summary>
    /// Index rows for SQL Server 2005. Ordinals 13 and 14 are the constants 0 and NULL, while
    /// SingleEntityIndexesQuery selects has_filter and filter_definition at those positions. Both
    /// shapes therefore have the same column count and order for base.ReadIndex. The
    /// key_constraints join on unique_index_id fills the last three columns only for indexes owned
    /// by a key constraint.
    /// </summary>
    private const string SingleEntityIndexesQuery2005 =
      "SELECT\r\n" +
      "  i.object_id,\r\n" +
      "  i.index_id,\r\n" +
      "  i.name,\r\n" +
      "  i.type,\r\n" +
      "  i.is_primary_key,\r\n" +
      "  i.is_unique_constraint,\r\n" +
      "  i.is_unique,\r\n" +
      "  i.is_disabled,\r\n" +
      "  i.fill_factor,\r\n" +
      "  i.is_padded,\r\n" +
      "  i.ignore_dup_key,\r\n" +
      "  i.allow_row_locks,\r\n" +
      "  i.allow_page_locks,\r\n" +
      "  0,\r\n" +
      "  NULL,\r\n" +
      "  i.data_space_id,\r\n" +
      "  s.no_recompute,\r\n" +
      "  k.object_id,\r\n" +
      "  k.name,\r\n" +
      "  k.is_system_named\r\n" +
      "FROM sys.indexes i WITH(NOLOCK)\r\n" +
      "LEFT OUTER JOIN sys.stats s WITH(NOLOCK)\r\n" +
      "  ON i.object_id = s.object_id AND i.name = s.name\r\n" +
      "LEFT OUTER JOIN sys.key_constraints k WITH(NOLOCK)\r\n" +
      "  ON i.object_id = k.parent_object_id\r\n" +
      "  AND i.index_id = k.unique_index_id\r\n" +
      "WHERE\r\n" +
      "  i.object_id = @ObjectID\r\n" +
      "  AND i.index_id > 0\r\n" +
      "  AND i.type IN (1,2)\r\n" +
      "  AND i.is_hypothetical = 0\r\n" +
      "ORDER BY\r\n" +
      "  i.index_id ASC";

    /// <summary>
    /// Index rows for servers after 2005, with the filter columns read from sys.indexes. Only rows
    /// with type 1 or 2 that are not hypothetical are returned. XML and spatial indexes come from
    /// ObjectXmlIndexesQuery and TableSpatialIndexesQuery and are appended to the same collection.
    /// </summary>
    private const string SingleEntityIndexesQuery =
      "SELECT\r\n" +
      "  i.object_id,\r\n" +
      "  i.index_id,\r\n" +
      "  i.name,\r\n" +
      "  i.type,\r\n" +
      "  i.is_primary_key,\r\n" +
      "  i.is_unique_constraint,\r\n" +
      "  i.is_unique,\r\n" +
      "  i.is_disabled,\r\n" +
      "  i.fill_factor,\r\n" +
      "  i.is_padded,\r\n" +
      "  i.ignore_dup_key,\r\n" +
      "  i.allow_row_locks,\r\n" +
      "  i.allow_page_locks,\r\n" +
      "  i.has_filter,\r\n" +
      "  i.filter_definition,\r\n" +
      "  i.data_space_id,\r\n" +
      "  s.no_recompute,\r\n" +
      "  k.object_id,\r\n" +
      "  k.name,\r\n" +
      "  k.is_system_named\r\n" +
      "FROM sys.indexes i WITH(NOLOCK)\r\n" +
      "LEFT OUTER JOIN sys.stats s WITH(NOLOCK)\r\n" +
      "  ON i.object_id = s.object_id AND i.name = s.name\r\n" +
      "LEFT OUTER JOIN sys.key_constraints k WITH(NOLOCK)\r\n" +
      "  ON i.object_id = k.parent_object_id\r\n" +
      "  AND i.index_id = k.unique_index_id\r\n" +
      "WHERE\r\n" +
      "  i.object_id = @ObjectID\r\n" +
      "  AND i.index_id > 0\r\n" +
      "  AND i.type IN (1,2)\r\n" +
      "  AND i.is_hypothetical = 0\r\n" +
      "ORDER BY\r\n" +
      "  i.index_id ASC";

    private const string ObjectXmlIndexesQuery =
      "SELECT\r\n" +
      " object_id,\r\n" +
      " index_id,\r\n" +
      " name,\r\n" +
      " secondary_type,\r\n" +
      " using_xml_index_id,\r\n" +
      " is_disabled,\r\n" +
      " fill_factor,\r\n" +
      " is_padded,\r\n" +
      " allow_row_locks,\r\n" +
      " allow_page_locks\r\n" +
      "FROM sys.xml_indexes WITH(NOLOCK)\r\n" +
      "WHERE object_id = @ObjectID\r\n" +
      "ORDER BY index_id ASC";

    /// <summary>
    /// Spatial indexes with their tessellation settings. sys.objects is joined on a name built from
    /// the parent id and the index id; for object 1234 and index 5 that name is
    /// extended_index_1234_5. sys.stats is joined through that object's id, so no_recompute comes
    /// from its statistics. The outer joins leave no_recompute NULL when no such object or
    /// statistics row exists.
    /// </summary>
    private const string TableSpatialIndexesQuery =
      "SELECT\r\n" +
      " i.object_id,\r\n" +
      " i.index_id,\r\n" +
      " i.name,\r\n" +
      " i.spatial_index_type,\r\n" +
      " t.tessellation_scheme,\r\n" +
      " t.bounding_box_xmin,\r\n" +
      " t.bounding_box_ymin,\r\n" +
      " t.bounding_box_xmax,\r\n" +
      " t.bounding_box_ymax,\r\n" +
      " t.level_1_grid,\r\n" +
      " t.level_2_grid,\r\n" +
      " t.level_3_grid,\r\n" +
      " t.level_4_grid,\r\n" +
      " t.cells_per_object,\r\n" +
      " i.is_disabled,\r\n" +
      " i.fill_factor,\r\n" +
      " i.is_padded,\r\n" +
      " i.allow_row_locks,\r\n" +
      " i.allow_page_locks,\r\n" +
      " i.data_space_id,\r\n" +
      " s.no_recompute\r\n" +
      "FROM sys.spatial_indexes i WITH(NOLOCK)\r\n" +
      "JOIN sys.spatial_index_tessellations t WITH(NOLOCK)\r\n" +
      "  ON i.object_id = t.object_id AND i.index_id = t.index_id\r\n" +
      "LEFT OUTER JOIN sys.objects o WITH(NOLOCK)\r\n" +
      "  ON i.object_id = o.parent_object_id\r\n" +
      "  AND o.name = N'extended_index_' + CAST(o.parent_object_id AS nvarchar(10)) + N'_' + CAST(i.index_id AS nvarchar(10))\r\n" +
      "LEFT OUTER JOIN sys.stats s WITH(NOLOCK)\r\n" +
      "  ON o.object_id = s.object_id AND i.name = s.name\r\n" +
      "WHERE i.object_id = @ObjectID\r\n" +
      "ORDER BY i.index_id ASC";

    /// <summary>
    /// Index key columns for SQL Server 2000 from sysindexkeys, with the descending flag from
    /// INDEXKEY_PROPERTY. Rows are ordered by index and then key number, so each index's columns
    /// arrive as one unbroken run. The readers switch to a new index whenever the index id changes.
    /// </summary>
    private const string SingleEntityIndexesColumnsQuery2000 =
      "SELECT\r\n" +
      "  k.id,\r\n" +
      "  k.indid,\r\n" +
      "  k.keyno,\r\n" +
      "  k.colid,\r\n" +
      "  INDEXKEY_PROPERTY(k.id, k.indid, k.keyno, 'IsDescending')\r\n" +
      "FROM sysindexkeys k WITH(NOLOCK)\r\n" +
      "JOIN sysindexes i WITH(NOLOCK)\r\n" +
      "  ON k.id = i.id AND k.indid = i.indid\r\n" +
      "WHERE\r\n" +
      "  k.id = @ObjectID\r\n" +
      "  AND k.indid > 0\r\n" +
      "  AND k.indid <> 255\r\n" +
      "  AND (i.status & 0x00000020) = 0\r\n" +
      "ORDER BY\r\n" +
      "  k.id ASC,\r\n" +
      "  k.indid ASC,\r\n" +
      "  k.keyno ASC";

    /// <summary>
    /// Index columns for later servers, including included columns and the partition ordinal.
    /// Ordering by index_id first keeps the rows of one index together. No filter on the index kind
    /// is applied, so columns of every index of the object are returned.
    /// </summary>
    private const string SingleEntityIndexesColumnsQuery =
      "SELECT\r\n" +
      "  c.object_id,\r\n" +
      "  c.index_id,\r\n" +
      "  c.index_column_id,\r\n" +
      "  c.column_id,\r\n" +
      "  c.is_descending_key,\r\n" +
      "  c.is_included_column,\r\n" +
      "  c.partition_ordinal\r\n" +
      "FROM sys.index_columns c WITH(NOLOCK)\r\n" +
      "WHERE\r\n" +
      "  c.object_id = @ObjectID\r\n" +
      "ORDER BY\r\n" +
      "  c.index_id,\r\n" +
      "  c.key_ordinal";

    /// <summary>
    /// Full-text index of one table. TaskRoutine_ReadTableFulltextIndex reads only the first row,
    /// so a table gets at most one FullTextIndex.
    /// </summary>
    private const string SingleTableFullTextIndexQuery =
      "SELECT\r\n" +
      "  object_id,\r\n" +
      "  unique_index_id,\r\n" +
      "  is_enabled\r\n" +
      "FROM sys.fulltext_indexes i WITH(NOLOCK)\r\n" +
      "WHERE object_id = @ObjectID";

    /// <summary>
    /// Columns of the table's full-text index. Each row becomes a FullTextColumn whose parent is
    /// the index read by SingleTableFullTextIndexQuery.
    /// </summary>
    private const string SingleTableFullTextIndexColumnsQuery =
      "SELECT\r\n" +
      "  object_id,\r\n" +
      "  column_id\r\n" +
      "FROM sys.fulltext_index_columns i WITH(NOLOCK)\r\n" +
      "WHERE object_id = @ObjectID";

    /// <summary>
    /// Row counts on SQL Server 2000 for all user tables and views of the current database, taken
    /// from sysindexes.rowcnt with NULL read as 0. Objects flagged as shipped or as system tables
    /// are left out, except dbo.dtproperties, which the OR branch lets through. The result covers
    /// the whole database; ReadRowCount keeps only the ids it was asked for.
    /// </summary>
    private const string RowCountQuery2000 =
      "SELECT ind.[id], isnull(ind.rowcnt,0)\r\n" +
      "FROM sysindexes AS ind WITH(NOLOCK)\r\n" +
      "JOIN sysobjects AS obj WITH(NOLOCK) on obj.[id] = ind.[id]\r\n" +
      "WHERE indid < 2 and obj.[type] IN ('V', 'U') and ((OBJECTPROPERTY(obj.[id], N'IsMSShipped') = 0 and OBJECTPROPERTY(obj.[id], N'IsSystemTable') = 0) or obj.[id]=object_id('[dbo].[dtproperties]'))";

    /// <summary>
    /// Row counts from sys.partitions, summed per object over its partitions. For example, a table
    /// whose partitions hold 10, 20 and 30 rows gives 60. Objects with is_ms_shipped set and
    /// partition rows with NULL counts are excluded.
    /// </summary>
    private const string RowCountQuery2005 =
      "SELECT par.[object_id], sum(par.[rows])\r\n" +
      "FROM sys.partitions AS par WITH(NOLOCK)\r\n" +
      "JOIN sys.objects obj WITH(NOLOCK) ON obj.[object_id] = par.[object_id] \r\n" +
      "WHERE par.index_id < 2 and obj.is_ms_shipped = 0 and par.[rows] is not null\r\n" +
      "GROUP BY par.[object_id]";

    /// <summary>
    /// Name of the parameter that the single-object queries take the object id in.
    /// </summary>
    private const string ObjectIdParameter = "@ObjectID";

    /// <summary>
    /// Marks this source as a live database, as opposed to the other SqlDataSourceType values.
    /// </summary>
    public SqlDataSourceType SourceType
    {
      get { return SqlDataSourceType.LiveDB; }
    }

    /// <summary>
    /// Exposes the version and edition data the base class keeps in serverInfo2. Every query choice
    /// in this class reads the same data.
    /// </summary>
    SqlServerVersionInfo ISqlScriptTarget.ServerInfo
    {
      get { return base.serverInfo2; }
    }

    /// <summary>
    /// Hands out a connection from base.OpenConnection. Callers give it back through
    /// ReleaseConnection, as the task routines here do in their finally blocks.
    /// </summary>
    SqlConnection ISqlScriptTarget.GetConnection()
    {
      return base.OpenConnection();
    }

    /// <summary>
    /// Builds a connection for the named database through the base class. Unlike
    /// GetSecondaryConnection, no Open call is made on it here.
    /// </summary>
    SqlConnection ISqlScriptTarget.GetConnection(string initialDatabase)
    {
      return base.CreateConnectionForDatabase(initialDatabase);
    }

    /// <summary>
    /// Returns a connection from either GetConnection overload to the base class.
    /// </summary>
    void ISqlScriptTarget.ReleaseConnection(SqlConnection connection)
    {
      base.ReleaseConnection(connection);
    }

    /// <summary>
    /// A connection of its own, for a long read beside the shared connection.
    /// </summary>
    SqlConnection ISqlScriptTarget.GetSecondaryConnection()
    {
      // The public connection string leaves the password out, so the connection is built from the
      // stored one, keeping its initial catalog.
      string database = new SqlConnectionStringBuilder(((ISqlDbSource)this).ConnectionString).InitialCatalog;
      // An empty catalog name is passed when the builder reports no InitialCatalog.
      SqlConnection connection = base.CreateConnectionForDatabase(database ?? string.Empty);
      // The connection is opened here and belongs to the caller until FreeSecondaryConnection
      // disposes it.
      connection.Open();
      return connection;
    }

    void ISqlScriptTarget.FreeSecondaryConnection(SqlConnection connection)
    {
      // Disposes the connection instead of calling base.ReleaseConnection, since it came from
      // CreateConnectionForDatabase and was opened in GetSecondaryConnection rather than through
      // OpenConnection.
      connection.Dispose();
    }

    /// <summary>
    /// Adds the server parts the object's entities refer to, when they are not read yet.
    /// </summary>
    private void AttachServerTasks(TaskJob job, global::SqlServerInfo server)
    {
      // Collations are added only when the server entity does not hold them yet, so repeated reads
      // do not queue them again.
      base.LoadCollationsIfMissing(job, server);
    }

    /// <summary>
    /// Adds the database parts the object's entities refer to, when they are not read yet.
    /// </summary>
    private void AttachDatabaseTasks(TaskJob job, global::SqlDatabase targetDatabase)
    {
      base.LoadSchemasIfMissing(job, targetDatabase);
      // Schemas, types and XML schema collections are queued on the same job as the object tasks
      // and run under the same context.
      base.AddTypeTasks(job, targetDatabase);
      base.LoadXmlSchemaCollectionsIfNeeded(job, targetDatabase);
    }

    /// <summary>
    /// Gives every task of the job the context the loader tasks read: this source's server and
    /// the database.
    /// </summary>
    private void AttachFinalTasks(TaskJob job, global::SqlDatabase targetDatabase)
    {
      // One context object is shared by every task of the job. Tasks are taken from job.Tasks at
      // this moment, so AttachFinalTasks must run after all other tasks are added; a task added
      // later would get no context.
      LoadContext context = new LoadContext();
      context.Connection = base.serverInfo2;
      context.Tracker = base.GetInfo();
      context.Schema = targetDatabase;
      context.Filters = new LoadOptions();
      // Each call makes a new LoadOptions and DefinitionCache, so separate jobs share neither.
      context.Definitions = new DefinitionCache();
      foreach (Devart.Parallel.IAsyncTask subTask in job.Tasks)
        LoadContext.SetContext(subTask, context);
      LoadContext.SetContext(job, context);
    }

    /// <summary>
    /// Blocking form of StartRefreshCustomQueries. It waits on the job's handle when the job is not
    /// yet complete and turns a Faulted state into InvalidOperationException, with the task error
    /// as the inner exception. A cancelled job returns without an exception.
    /// </summary>
    internal void RefreshCustomQueries(global::SqlDatabase targetDatabase,
      IList<CustomQuery> queryObjects)
    {
      Devart.Parallel.IAsyncTask taskInfo = StartRefreshCustomQueries(targetDatabase, queryObjects);
      if (!taskInfo.IsCompleted)
        taskInfo.AsyncWaitHandle.WaitOne();
      if (taskInfo.State == global::Devart.Parallel.TaskState.Faulted)
        throw new System.InvalidOperationException("Failed update custom queries.", taskInfo.Error);
    }

    /// <summary>
    /// Starts refresh of custom queries in asynchronous mode.
    /// </summary>
    /// <param name="targetDatabase">The database entity. Must be part of this data source object.</param>
    /// <param name="queryObjects">A list of object information that query.</param>
    internal global::Devart.Parallel.IAsyncTask StartRefreshCustomQueries(global::SqlDatabase targetDatabase,
      IList<CustomQuery> queryObjects)
    {
      if (targetDatabase == null)
        throw new ArgumentNullException("targetDatabase");
      if (queryObjects == null)
        throw new ArgumentNullException("queryObjects");
      // The database must belong to this source: its Parent part must be loaded and must be the
      // very object that GetInfo returns. A database taken from another source fails with
      // ArgumentException even when the names match.
      if (!(targetDatabase.IsPartAvailable("Parent") &&
        ReferenceEquals(targetDatabase.Parent, base.GetInfo())))
        throw new ArgumentException("The specified database does not belong to this data source.",
          "targetDatabase");

      TaskJob job;
      bool lockWasTaken = false;
      AsyncTask task;
      LoadOptions params2000;
      LoadContext taskFactoryParam;
      // The lock on this makes the concurrency check, the job setup and the setting of currentTask
      // one step. Two callers cannot both pass EnsureNoConcurrentRead before either has registered
      // its job.
      System.Threading.Monitor.Enter(this, ref lockWasTaken);
      try
      {
        base.EnsureNoConcurrentRead();
        job = new TaskJob();
        // Type tasks are added only when GetInfo's Types part is not loaded yet, so repeated
        // refreshes do not queue them again.
        if (!base.GetInfo().IsPartAvailable("Types"))
          base.AddTypeTasks(job, targetDatabase);

        foreach (CustomQuery queryObject in queryObjects)
        {
          // Each query gets its own task with no dependencies between them, so the scheduler may
          // run them in parallel. Items slots 0 and 1 carry the database and the query to
          // TaskRoutine_RefreshQueryColumns.
          task = new AsyncTask(TaskRoutine_RefreshQueryColumns, base.Scheduler);
          task.Items[0] = targetDatabase;
          task.Items[1] = queryObject;
          job.AddTask(task);
        }

        params2000 = new LoadOptions();
        // The context is built the same way as in AttachFinalTasks and is given to every task and
        // to the job itself.
        taskFactoryParam = new LoadContext();
        taskFactoryParam.Connection = base.serverInfo2;
        taskFactoryParam.Tracker = base.GetInfo();
        taskFactoryParam.Schema = targetDatabase;
        taskFactoryParam.Filters = params2000;
        taskFactoryParam.Definitions = new DefinitionCache();

        foreach (Devart.Parallel.IAsyncTask subTask in job.Tasks)
          LoadContext.SetContext(subTask, taskFactoryParam);
        LoadContext.SetContext(job, taskFactoryParam);
        // currentTask is set before Start and inside the lock, so the job is registered as the
        // running read before any of its tasks runs.
        base.currentTask = job;
        job.Start();
      }
      finally
      {
        if (lockWasTaken)
          System.Threading.Monitor.Exit(this);
      }
      // The job is returned already started; callers wait on its AsyncWaitHandle, as
      // RefreshCustomQueries does.
      return job;
    }

    /// <summary>
    /// Describes the result columns of one custom query without fetching its rows. Columns is set
    /// to null first and gets the new collection only after every schema row has been read. A
    /// cancelled or failed refresh therefore leaves Columns null rather than partly filled.
    /// </summary>
    private object TaskRoutine_RefreshQueryColumns(AsyncTask task)
    {
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[0];
      CustomQuery queryInfo = (CustomQuery)task.Items[1];

      DbModel.DbEntityCollection columns = new DbModel.DbEntityCollection();
      columns.IsReadOnly = false;
      queryInfo.Columns = null;

      SqlConnection conn = base.OpenConnection();
      try
      {
        // Cancellation is checked before and after switching the database, so a cancelled task
        // returns before sending the query; the finally block still releases the connection.
        if ((task.State == TaskState.Cancelled))
          return null;

        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);
          if ((task.State == TaskState.Cancelled))
            return null;

          // SET FMTONLY ON makes the server return result metadata with no rows, so GetSchemaTable
          // can describe the columns without running the query for data. The query text is placed
          // unchanged between the two SET statements, each on its own line.
          cmd.CommandText = "SET FMTONLY ON\n" + queryInfo.Definition + "\nSET FMTONLY OFF";
          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            // The schema-table columns are looked up once by their standard names. Each row of the
            // schema table describes one result column.
            DataTable schemaTable = reader.GetSchemaTable();
            DataColumn colOrdinal = schemaTable.Columns[SchemaTableColumn.ColumnOrdinal];
            DataColumn colType = schemaTable.Columns[SchemaTableColumn.NonVersionedProviderType];
            DataColumn colMaxLen = schemaTable.Columns[SchemaTableColumn.ColumnSize];
            DataColumn colPrec = schemaTable.Columns[SchemaTableColumn.NumericPrecision];
            DataColumn colScale = schemaTable.Columns[SchemaTableColumn.NumericScale];
            DataColumn colAllowNull = schemaTable.Columns[SchemaTableColumn.AllowDBNull];

            foreach (DataRow row in schemaTable.Rows)
            {
              bool isUnicode;
              global::SqlColumn column = new global::SqlColumn();
              column.SetServerInfo(this.serverInfo2);
              column.Parent = (DbModel.IDbEntity)queryInfo;
              // The result column ordinal becomes the column ID, so IDs follow the order of the
              // result columns.
              column.ID = Convert.ToInt32(row[colOrdinal]);
              // NonVersionedProviderType holds a SqlDbType value as an integer. ConvertType throws
              // ArgumentException for a type it has no case for, which fails this task.
              SqlDbModel.SqlDataType dataType = ConvertType(
                (SqlDbType)Convert.ToInt32(row[colType]), out isUnicode);
              column.DataTypeId = ((int)dataType);
              column.BaseDataTypeId = ((int)dataType);

              // ColumnSize is doubled for the Unicode types that ConvertType flags. For example,
              // an nvarchar column of size 50 gets MaxLength 100, while a varchar of size 50 stays
              // 50. A NULL size, precision or scale leaves the column's default value.
              if (!row.IsNull(colMaxLen))
                column.MaxLength = Convert.ToInt64(row[colMaxLen]) * (isUnicode ? 2 : 1);
              if (!row.IsNull(colPrec))
                column.Precision = Convert.ToInt32(row[colPrec]);
              if (!row.IsNull(colScale))
                column.Scale = Convert.ToInt32(row[colScale]);
              column.IsNullable = Convert.ToBoolean(row[colAllowNull]);

              // The collation comes from the database, not from the result. Every special-column
              // flag is fixed to false and the XML schema collection id to 0.
              column.CollationName = (targetDatabase.CollationName);
              column.IsComputed = false;
              column.IsAnsiPadded = false;
              column.IsPersisted = false;
              column.IsIdentity = false;
              column.IsRowGuid = false;
              column.IsFileStream = false;
              column.IsXmlDocument = false;
              column.XmlSchemaCollectionId = 0;
              column.IsSparse = false;
              column.IsColumnSet = false;

              columns.Add(column);
            }
          }
        }
      }
      finally
      {
        // The finally block releases the connection and makes the collection read-only even on
        // failure. Columns itself is assigned only on the success path below.
        base.ReleaseConnection(conn);
        columns.IsReadOnly = true;
      }

      queryInfo.Columns = columns;
      return null;
    }

    /// <summary>
    /// Maps a SqlDbType to the model's SqlDataType and reports through isUnicode whether the caller
    /// doubles the reported size. Only NChar, NText and NVarChar set isUnicode. A value with no
    /// case, such as Udt or Structured, throws ArgumentException.
    /// </summary>
    private static SqlDbModel.SqlDataType ConvertType(System.Data.SqlDbType type, out bool isUnicode)
    {
      isUnicode = false;
      switch (type)
      {
        case SqlDbType.BigInt:
          return SqlDbModel.SqlDataType.BigInt;
        case SqlDbType.Binary:
          return SqlDbModel.SqlDataType.Binary;
        case SqlDbType.Bit:
          return SqlDbModel.SqlDataType.Bit;
        case SqlDbType.Char:
          return SqlDbModel.SqlDataType.Char;
        case SqlDbType.Date:
          return SqlDbModel.SqlDataType.Date;
        case SqlDbType.DateTime:
          return SqlDbModel.SqlDataType.DateTime;
        case SqlDbType.DateTime2:
          return SqlDbModel.SqlDataType.DateTime2;
        case SqlDbType.DateTimeOffset:
          return SqlDbModel.SqlDataType.DateTimeOffset;
        case SqlDbType.Decimal:
          return SqlDbModel.SqlDataType.Decimal;
        case SqlDbType.Float:
          return SqlDbModel.SqlDataType.Float;
        case SqlDbType.Image:
          return SqlDbModel.SqlDataType.Image;
        case SqlDbType.Int:
          return SqlDbModel.SqlDataType.Integer;
        case SqlDbType.Money:
          return SqlDbModel.SqlDataType.Money;
        case SqlDbType.NChar:
          isUnicode = true;
          return SqlDbModel.SqlDataType.NChar;
        case SqlDbType.NText:
          isUnicode = true;
          return SqlDbModel.SqlDataType.NText;
        case SqlDbType.NVarChar:
          isUnicode = true;
          return SqlDbModel.SqlDataType.NVarChar;
        case SqlDbType.Real:
          return SqlDbModel.SqlDataType.Real;
        case SqlDbType.SmallDateTime:
          return SqlDbModel.SqlDataType.SmallDateTime;
        case SqlDbType.SmallInt:
          return SqlDbModel.SqlDataType.SmallInt;
        case SqlDbType.SmallMoney:
          return SqlDbModel.SqlDataType.SmallMoney;
        case SqlDbType.Text:
          return SqlDbModel.SqlDataType.Text;
        case SqlDbType.Time:
          return SqlDbModel.SqlDataType.Time;
        case SqlDbType.Timestamp:
          return SqlDbModel.SqlDataType.TimeStamp;
        case SqlDbType.TinyInt:
          return SqlDbModel.SqlDataType.TinyInt;
        case SqlDbType.UniqueIdentifier:
          return SqlDbModel.SqlDataType.UniqueIdentifier;
        case SqlDbType.VarBinary:
          return SqlDbModel.SqlDataType.VarBinary;
        case SqlDbType.VarChar:
          return SqlDbModel.SqlDataType.VarChar;
        case SqlDbType.Variant:
          return SqlDbModel.SqlDataType.Variant;
        case SqlDbType.Xml:
          return SqlDbModel.SqlDataType.XML;
        default:
          throw new ArgumentException(string.Format(
            "Unknown SqlDbType value '{0}'.", type), "type");
      }
    }

    /// <summary>
    /// Waits for StartReadSchemas and throws on Faulted. It then copies every entry of the
    /// database's Schemas collection into a new list. The list is a copy, so later loads do not
    /// change it, and each entry is cast to DatabaseSchema.
    /// </summary>
    public IList<global::DatabaseSchema> ReadSchemas(global::SqlDatabase targetDatabase)
    {
      Devart.Parallel.IAsyncTask taskInfo = StartReadSchemas(targetDatabase);
      if (!taskInfo.IsCompleted)
        taskInfo.AsyncWaitHandle.WaitOne();
      if (taskInfo.State == global::Devart.Parallel.TaskState.Faulted)
        throw new System.InvalidOperationException("Failed read schemas.", taskInfo.Error);

      List<global::DatabaseSchema> schemaList = new List<global::DatabaseSchema>();
      DbModel.IDbEntityCollection schemas = targetDatabase.Schemas;
      for (int i = 0; i < ((ICollection<DbModel.IDbEntity>)schemas).Count; i++)
        schemaList.Add((global::DatabaseSchema)((IList<DbModel.IDbEntity>)schemas)[i]);
      return schemaList;
    }

    public Devart.Parallel.IAsyncTask StartReadSchemas(global::SqlDatabase targetDatabase)
    {
      if (targetDatabase == null)
        throw new ArgumentNullException("targetDatabase");
      if (!(targetDatabase.IsPartAvailable("Parent") &&
        ReferenceEquals(targetDatabase.Parent, base.GetInfo())))
        throw new ArgumentException("The specified database does not belong to this data source.",
          "targetDatabase");
      const string Schema = "Schema";

      // Only the Schema kind is requested. The database's Schemas collection is filled by the base
      // loader started here.
      LoadOptions prms = new LoadOptions();
      prms.AddInclude(Schema);
      return (TaskJob)base.StartLoad(targetDatabase, prms);
    }

    /// <summary>
    /// Returns at once when StartSyncPrepare gives null, which happens for the source side of a
    /// synchronization.
    /// </summary>
    void ISqlDataSourceInternal.SyncPrepare(global::SqlDatabase targetDatabase, bool isSourceSide)
    {
      Devart.Parallel.IAsyncTask taskInfo = ((ISqlDataSourceInternal)this).StartSyncPrepare(targetDatabase, isSourceSide);
      if (taskInfo == null)
        return;
      if (!taskInfo.IsCompleted)
        taskInfo.AsyncWaitHandle.WaitOne();
      if (taskInfo.State == global::Devart.Parallel.TaskState.Faulted)
        throw new System.InvalidOperationException("Failed read metadata.", taskInfo.Error);
    }

    Devart.Parallel.IAsyncTask ISqlDataSourceInternal.StartSyncPrepare(global::SqlDatabase targetDatabase, bool isSourceSide)
    {
      if (targetDatabase == null)
        throw new ArgumentNullException("targetDatabase");
      if (!(targetDatabase.IsPartAvailable("Parent") &&
        ReferenceEquals(targetDatabase.Parent, base.GetInfo())))
        throw new ArgumentException("The specified database does not belong to this data source.",
          "targetDatabase");

      bool lockWasTaken = false;
      try
      {
        System.Threading.Monitor.Enter(this, ref lockWasTaken);
        base.EnsureNoConcurrentRead();
        // The source side needs none of the extra kinds, so null is returned after the concurrency
        // check. The finally block still releases the lock on this.
        if (isSourceSide)
          return null;

        const string CheckConstraint = "CheckConstraint";
        const string DefaultConstraint = "DefaultConstraint";
        const string ForeignKey = "ForeignKey";
        const string ForeignKeyColumn = "ForeignKeyColumn";
        const string DmlTrigger = "DmlTrigger";
        const string DdlTrigger = "DdlTrigger";
        const string ExtendedProperty = "ExtendedProperty";
        const string Partition = "Partition";
        const string PartitionScheme = "PartitionScheme";
        const string PartitionFunction = "PartitionFunction";
        const string FileGroup = "FileGroup";
        const string BackupDirectory = "BackupDirectory";
        // The target side loads check and default constraints, foreign keys with their columns,
        // DML and DDL triggers, extended properties, partitions with their schemes and functions,
        // file groups and backup directories.
        LoadOptions prms = new LoadOptions();
        prms.AddInclude(CheckConstraint);
        prms.AddInclude(DefaultConstraint);
        prms.AddInclude(ForeignKey);
        prms.AddInclude(ForeignKeyColumn);
        prms.AddInclude(DmlTrigger);
        prms.AddInclude(DdlTrigger);
        prms.AddInclude(ExtendedProperty);
        prms.AddInclude(Partition);
        prms.AddInclude(PartitionScheme);
        prms.AddInclude(PartitionFunction);
        prms.AddInclude(FileGroup);
        prms.AddInclude(BackupDirectory);
        TaskJob job = (TaskJob)base.StartLoad(targetDatabase, prms);
        return job;
      }
      finally
      {
        if (lockWasTaken)
          System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Creates the job from CreateJob_ReadTable, starts it and blocks until it completes.
    /// ValidateResult is called before job.Data[0] is read, and the table placed there by
    /// TaskRoutine_ReadTable is returned.
    /// </summary>
    public global::SqlTable ReadTable(global::SqlDatabase targetDatabase, string schemaName, string tableName)
    {
      TaskJob job = this.CreateJob_ReadTable(targetDatabase, schemaName, tableName);
      job.Start();
      if (!job.IsCompleted)
        job.AsyncWaitHandle.WaitOne();
      job.ValidateResult();
      global::SqlTable table = (global::SqlTable)job.Data[0];
      return table;
    }

    private TaskJob CreateJob_ReadTable(global::SqlDatabase targetDatabase, string schemaName, string tableName)
    {
      if (targetDatabase == null)
        throw new ArgumentNullException("targetDatabase");
      // An empty schema or table name is rejected with ArgumentNullException, the same as null.
      if (String.IsNullOrEmpty(schemaName))
        throw new ArgumentNullException("schemaName");
      if (String.IsNullOrEmpty(tableName))
        throw new ArgumentNullException("tableName");

      if (!(targetDatabase.IsPartAvailable("Parent") &&
        ReferenceEquals(targetDatabase.Parent, base.GetInfo())))
        throw new ArgumentException("The specified database does not belong to this data source.",
          "targetDatabase");

      // Decides below whether the full-text task is added to the job.
      bool isSQL2000 = SqlServerVersions.IsSql2000(base.serverInfo2.Version);

      TaskJob job = new TaskJob();

      // Read table entity (parent)
      AsyncTask task = new AsyncTask(TaskRoutine_ReadTable, base.Scheduler);
      // Items slot 0 holds the job in every task, so each routine can reach job.Data. Slots 1 to 3
      // carry the database and the two names.
      task.Items.Add(0, job);
      task.Items.Add(1, targetDatabase);
      task.Items.Add(2, schemaName);
      task.Items.Add(3, tableName);
      job.AddTask(task);

      // Read columns
      AsyncTask task2 = new AsyncTask(TaskRoutine_ReadTableColumns, base.Scheduler);
      task2.Items.Add(0, job);
      task2.Items.Add(1, targetDatabase);
      job.AddTask(task2);
      // The column task waits for the table task, which publishes the table that the column task
      // reads from job.Data[0].
      job.AddDependency(task2, task);

      // Read indexes
      AsyncTask task3 = new AsyncTask(TaskRoutine_ReadTableIndexes, base.Scheduler);
      task3.Items.Add(0, job);
      task3.Items.Add(1, targetDatabase);
      job.AddTask(task3);
      job.AddDependency(task3, task);

      // Read indexes columns
      AsyncTask task4 = new AsyncTask(TaskRoutine_ReadTableIndexesColumns, base.Scheduler);
      task4.Items.Add(0, job);
      task4.Items.Add(1, targetDatabase);
      job.AddTask(task4);
      // Index columns depend on the index task, not only on the table task, because their rows are
      // attached to indexes found by ID in the table's index collection.
      job.AddDependency(task4, task3);

      // Read full-text indexes
      if (!isSQL2000 && base.serverInfo2.Edition != SqlDbModel.SqlServerEditions.Azure)
      {
        // Full-text metadata is read only on servers after 2000 and not on Azure editions. This
        // task depends only on the table task, so it can run beside the index task; both add to
        // the same index collection under its lock.
        AsyncTask task5 = new AsyncTask(TaskRoutine_ReadTableFulltextIndex, base.Scheduler);
        task5.Items.Add(0, job);
        task5.Items.Add(1, targetDatabase);
        job.AddTask(task5);
        job.AddDependency(task5, task);
      }

      // Server and database support tasks are added after the object tasks, and the context goes
      // on last so that every task added before it receives the shared LoadContext.
      this.AttachServerTasks(job, base.GetInfo());
      this.AttachDatabaseTasks(job, targetDatabase);
      this.AttachFinalTasks(job, targetDatabase);
      return job;
    }

    /// <summary>
    /// Looks up one table by schema and name and replaces any table with the same ID in the
    /// database's Tables collection. It then publishes the new entity in job.Data[0] for the
    /// dependent tasks.
    /// </summary>
    private object TaskRoutine_ReadTable(AsyncTask task)
    {
      TaskJob job = (TaskJob)task.Items[0];
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[1];
      string schemaName = (string)task.Items[2];
      string tableName = (string)task.Items[3];

      // Read table

      global::SqlTable table;
      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);
          bool isSQL2000 = SqlServerVersions.IsSql2000(base.serverInfo2.Version);
          string queryText = isSQL2000 ? SingleTableQuery2000 : SingleTableQuery;
          cmd.CommandText = queryText;
          cmd.Parameters.AddWithValue("@SchemaName", schemaName);
          cmd.Parameters.AddWithValue("@ObjectName", tableName);
          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            // A missing table, or one the login cannot see, fails the task with
            // InvalidOperationException naming the schema and table.
            if (!reader.Read())
              throw new InvalidOperationException(String.Format(
                "The table '{0}.{1}' does not exist or is not accessible.", schemaName, tableName));
            table = this.ReadTable(reader, isSQL2000);
            table.Parent = targetDatabase;
          }
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }
      // Empty unique key and index collections are attached before the table is published in
      // job.Data. The index and full-text tasks that depend on this task can then add to them
      // without a null check.
      table.SetUniqueKeys(new DbModel.DbEntityCollection());
      table.SetIndexes(new DbModel.DbEntityCollection());
      {
        // Fill in collection
        DbModel.DbEntityCollection collection;
        bool lockWasTaken = false;
        try
        {
          // The lock order is the database first, then its Tables collection; TaskRoutine_ReadView
          // uses the same order for Views. Holding the database lock across the check and
          // SetTables keeps two concurrent reads from each creating their own Tables collection.
          System.Threading.Monitor.Enter(targetDatabase, ref lockWasTaken);

          if (targetDatabase.IsPartAvailable("Tables"))
          {
            collection = (DbModel.DbEntityCollection)targetDatabase.Tables;
            bool lockWasTaken22 = false;
            try
            {
              System.Threading.Monitor.Enter(collection, ref lockWasTaken22);
              // Removing by ID first means that reading the same table twice leaves one entry, the
              // newer entity, instead of a duplicate.
              DbModel.IDbEntity toRemove = collection.GetEntityByID(table.ID);
              if (toRemove != null)
              {
                collection.IsReadOnly = false;
                collection.Remove(toRemove);
                collection.IsReadOnly = true;
              }
            }
            finally
            {
              if (lockWasTaken22)
                System.Threading.Monitor.Exit(collection);
            }
          }
          else
          {
            collection = new DbModel.DbEntityCollection();
            targetDatabase.SetTables(collection);
          }
          bool lockWasTaken2 = false;
          try
          {
            System.Threading.Monitor.Enter(collection, ref lockWasTaken2);
            // The collection is writable only while the table is added under its lock, then
            // read-only again.
            collection.IsReadOnly = false;
            collection.Add(table);
            collection.IsReadOnly = true;
          }
          finally
          {
            if (lockWasTaken2)
              System.Threading.Monitor.Exit(collection);
          }
        }
        finally
        {
          if (lockWasTaken)
            System.Threading.Monitor.Exit(targetDatabase);
        }

        // The table is published only after it is in the database collection. The dependent tasks
        // read this slot under the same SyncRoot lock.
        lock (job.Data.SyncRoot)
          job.Data[0] = table;
      }
      return null;
    }

    /// <summary>
    /// Reads the table's columns with the query for the server version. The collection is attached
    /// to the table before it is filled.
    /// </summary>
    private object TaskRoutine_ReadTableColumns(AsyncTask task)
    {
      TaskJob job = (TaskJob)task.Items[0];
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[1];

      global::SqlTable table;
      lock (job.Data.SyncRoot)
        table = (global::SqlTable)job.Data[0];

      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);
          bool isSQL2000 = SqlServerVersions.IsSql2000(base.serverInfo2.Version);
          // isSQL2005 is true only for 2005 itself. Together with isSQL2000 it picks one of three
          // column queries, and the same two flags tell ReadColumn which ordinals to read.
          bool isSQL2005 = !isSQL2000 && SqlServerVersions.IsSql2005(base.serverInfo2.Version);
          cmd.CommandText = isSQL2000 ? SingleEntityColumnsQuery2000 : (isSQL2005 ? SingleEntityColumnsQuery2005 : SingleEntityColumnsQuery);
          cmd.Parameters.AddWithValue(ObjectIdParameter, (int)table.ID);

          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            int _parentObjectId;
            DbModel.DbEntityCollection columns = new DbModel.DbEntityCollection();
            table.SetColumns(columns);
            columns.IsReadOnly = false;
            while (reader.Read())
            {
              global::SqlColumn c = this.ReadColumn(reader, isSQL2000, isSQL2005, out _parentObjectId);
              c.Parent = table;
              columns.Add(c);
            }
            columns.IsReadOnly = true;
          }
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }
      return null;
    }

    /// <summary>
    /// Reads the table's regular, XML and spatial indexes into the collection that
    /// TaskRoutine_ReadTable created. It also builds a primary or unique key entity for each index
    /// that belongs to a key constraint.
    /// </summary>
    private object TaskRoutine_ReadTableIndexes(AsyncTask task)
    {
      TaskJob job = (TaskJob)task.Items[0];
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[1];

      global::SqlTable table;
      lock (job.Data.SyncRoot)
        table = (global::SqlTable)job.Data[0];

      // TaskRoutine_ReadTable created both collections, so neither is null here. The full-text
      // task may add to indexes at the same time, so each add takes the collection lock.
      DbModel.DbEntityCollection indexes = (DbModel.DbEntityCollection)table.Indexes;
      DbModel.DbEntityCollection uniqueKeys = (DbModel.DbEntityCollection)table.UniqueKeys;

      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);
          bool isSQL2000 = SqlServerVersions.IsSql2000(base.serverInfo2.Version);
          bool isSQL2005 = !isSQL2000 && SqlServerVersions.IsSql2005(base.serverInfo2.Version);
          cmd.CommandText = isSQL2000 ? SingleEntityIndexesQuery2000 : (isSQL2005 ? SingleEntityIndexesQuery2005 : SingleEntityIndexesQuery);
          cmd.Parameters.AddWithValue(ObjectIdParameter, (int)table.ID);

          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            int _parentObjectId = 0;
            bool isKeyIndex = false;
            while (reader.Read())
            {
              global::Index index = (global::Index)base.ReadIndex(reader, isSQL2000, out _parentObjectId, out isKeyIndex);
              index.Parent = table;
              global::UniqueKey keyIndex = null;
              // ReadIndex reports through isKeyIndex whether the row belongs to a key constraint.
              // The key entity takes the index name and refers back to the index through
              // SetIndexReference.
              if (isKeyIndex)
              {
                // The primary or unique key constraint that owns the index.
                keyIndex = index.IsPrimaryKey ? new global::PrimaryKey() : new global::UniqueKey();
                keyIndex.SetServerInfo(this.serverInfo2);
                keyIndex.Name = index.Name;
                keyIndex.Parent = table;
                keyIndex.SetIndexReference(index);
              }
              bool lockWasTaken = false;
              try
              {
                System.Threading.Monitor.Enter(indexes, ref lockWasTaken);
                indexes.IsReadOnly = false;
                indexes.Add(index);
                indexes.IsReadOnly = true;
              }
              finally
              {
                if (lockWasTaken)
                  System.Threading.Monitor.Exit(indexes);
              }

              // The key constraint goes with the table's unique keys; the partitions of an index
              // are part of the index.
              if (keyIndex != null)
              {
                bool lockWasTaken2 = false;
                try
                {
                  System.Threading.Monitor.Enter(uniqueKeys, ref lockWasTaken2);
                  uniqueKeys.IsReadOnly = false;
                  uniqueKeys.Add(keyIndex);
                  uniqueKeys.IsReadOnly = true;
                }
                finally
                {
                  if (lockWasTaken2)
                    System.Threading.Monitor.Exit(uniqueKeys);
                }
              }
            }
          }

          // Read XML indexes
          if (SqlServerVersions.IsSql2005OrLater(base.serverInfo2.Version) && base.serverInfo2.Edition != SqlDbModel.SqlServerEditions.Azure)
          {
            // The command keeps its @ObjectID parameter, so the XML and spatial queries reuse it
            // with only the text changed. XML indexes are read on 2005 and later except on Azure.
            // Spatial indexes are read on 2008 and later on any edition.
            cmd.CommandText = ObjectXmlIndexesQuery;
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
              int _parentObjectId = 0;
              while (reader.Read())
              {
                global::SqlIndex xmlIndex = base.ReadXmlIndex(reader, out _parentObjectId);

                xmlIndex.Parent = table;

                bool lockWasTaken = false;
                try
                {
                  System.Threading.Monitor.Enter(indexes, ref lockWasTaken);
                  indexes.IsReadOnly = false;
                  indexes.Add(xmlIndex);
                  indexes.IsReadOnly = true;
                }
                finally
                {
                  if (lockWasTaken)
                    System.Threading.Monitor.Exit(indexes);
                }
              }
            }
          }

          // Read spatial indexes
          if (SqlServerVersions.IsSql2008OrLater(base.serverInfo2.Version))
          {
            cmd.CommandText = TableSpatialIndexesQuery;
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
              int _parentObjectId = 0;
              while (reader.Read())
              {
                global::SqlIndex sptialIndex = base.ReadSpatialIndex(reader, out _parentObjectId);

                sptialIndex.Parent = table;

                bool lockWasTaken = false;
                try
                {
                  System.Threading.Monitor.Enter(indexes, ref lockWasTaken);
                  indexes.IsReadOnly = false;
                  indexes.Add(sptialIndex);
                  indexes.IsReadOnly = true;
                }
                finally
                {
                  if (lockWasTaken)
                    System.Threading.Monitor.Exit(indexes);
                }
              }
            }
          }
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }
      return null;
    }

    /// <summary>
    /// Attaches key and included columns to the indexes read by TaskRoutine_ReadTableIndexes.
    /// </summary>
    private object TaskRoutine_ReadTableIndexesColumns(AsyncTask task)
    {
      TaskJob job = (TaskJob)task.Items[0];
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[1];

      global::SqlTable table;
      lock (job.Data.SyncRoot)
        table = (global::SqlTable)job.Data[0];

      DbModel.DbEntityCollection indexes = (DbModel.DbEntityCollection)table.Indexes;
      bool hasIndexes = false;
      bool lockWasTaken = false;
      try
      {
        // The scan runs under the collection lock because the full-text task may still be adding
        // to it. It stops at the first entry whose EntityType is "Index".
        System.Threading.Monitor.Enter(indexes, ref lockWasTaken);
        for (int i = 0; i < indexes.Count; i++)
        {
          if (indexes[i].EntityType == "Index")
          {
            hasIndexes = true;
            break;
          }
        }
      }
      finally
      {
        if (lockWasTaken)
          System.Threading.Monitor.Exit(indexes);
      }

      // Without such an entry no query is sent, and the task ends without opening a connection.
      if (!hasIndexes)
        return null;

      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);
          bool isSQL2000 = SqlServerVersions.IsSql2000(base.serverInfo2.Version);
          cmd.CommandText = isSQL2000 ? SingleEntityIndexesColumnsQuery2000 : SingleEntityIndexesColumnsQuery;
          cmd.Parameters.AddWithValue(ObjectIdParameter, (int)table.ID);

          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            int _parentObjectId = 0, _indexId = 0;
            bool lockWasTaken2;
            global::SqlIndex curIndex = null;
            DbModel.DbEntityCollection indexColumns = null;
            while (reader.Read())
            {
              global::IndexColumn c = base.ReadIndexColumn(reader, isSQL2000, out _parentObjectId, out _indexId);

              // An index is looked up only when the index id changes. With rows grouped as ids 1,
              // 1, 2, 2, 2, the lookup runs twice and each index gets one new column collection.
              if (curIndex == null || curIndex.ID != _indexId)
              {
                lockWasTaken2 = false;
                try
                {
                  System.Threading.Monitor.Enter(indexes, ref lockWasTaken2);
                  curIndex = (global::SqlIndex)indexes.GetEntityByID(_indexId);
                }
                finally
                {
                  if (lockWasTaken2)
                    System.Threading.Monitor.Exit(indexes);
                }
                // A column row whose index is not in the table's collection fails the task with
                // MetadataIntegrityException giving both ids and the table name.
                if (curIndex == null)
                  throw new DbModel.MetadataIntegrityException(
                    String.Format("An index with ID={0} could not be found in table [{1}].[{2}] with ID={3}.",
                    _indexId, table.GetSchemaName(), table.Name, table.ID));
                // A new collection replaces any columns the index had, so each index's columns
                // come from one unbroken run of rows.
                indexColumns = new DbModel.DbEntityCollection();
                curIndex.SetColumns(indexColumns);
              }
              c.Parent = curIndex;
              // XML and spatial indexes have no key order. Any descending flag read for their
              // columns is replaced with SortOrder.NotApplicable.
              if (curIndex.EntityType == "XmlIndex" || curIndex.EntityType == "SpatialIndex")
                c.SetSortOrder(DbModel.SortOrder.NotApplicable);
              // The column collection is writable only while each column is added.
              indexColumns.IsReadOnly = false;
              indexColumns.Add(c);
              indexColumns.IsReadOnly = true;
            }
          }
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }
      return null;
    }

    /// <summary>
    /// Reads at most one full-text index and adds it to the table's index collection under that
    /// collection's lock. It then fills the index's column collection before setting it on the
    /// index.
    /// </summary>
    private object TaskRoutine_ReadTableFulltextIndex(AsyncTask task)
    {
      TaskJob job = (TaskJob)task.Items[0];
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[1];

      global::SqlTable table;
      lock (job.Data.SyncRoot)
        table = (global::SqlTable)job.Data[0];

      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);

          global::FullTextIndex fullTextIndex = null;
          cmd.CommandText = SingleTableFullTextIndexQuery;
          // The object id is sent as an int parameter. It stays on the command for the column
          // query below.
          cmd.Parameters.AddWithValue(ObjectIdParameter, (int)table.ID);
          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            int _parentTableId;
            if (reader.Read())
            {
              fullTextIndex = base.ReadFullTextIndex(reader, out _parentTableId);
            }
          }

          if (fullTextIndex != null)
          {
            fullTextIndex.Parent = table;
            DbModel.DbEntityCollection indexes;
            indexes = (DbModel.DbEntityCollection)table.Indexes;
            bool lockWasTaken = false;
            try
            {
              System.Threading.Monitor.Enter(indexes, ref lockWasTaken);
              indexes.IsReadOnly = false;
              indexes.Add(fullTextIndex);
              indexes.IsReadOnly = true;
            }
            finally
            {
              if (lockWasTaken)
                System.Threading.Monitor.Exit(indexes);
            }

            cmd.CommandText = SingleTableFullTextIndexColumnsQuery;
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
              int _parentTableId = 0;
              DbModel.DbEntityCollection collection;
              collection = new DbModel.DbEntityCollection();
              collection.IsReadOnly = false;
              while (reader.Read())
              {
                global::FullTextColumn c = base.ReadFullTextColumn(reader, out _parentTableId);
                c.Parent = fullTextIndex;
                collection.Add(c);
              }
              // Unlike the table columns, the full-text columns are set on the index only after
              // the collection is complete and read-only.
              collection.IsReadOnly = true;
              ((global::SqlIndex)fullTextIndex).SetColumns(collection);
            }
          }
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }
      return null;
    }

    /// <summary>
    /// Synchronously reads the specified view information.
    /// </summary>
    /// <param name="targetDatabase">The database entity. Must be part of this data source object.</param>
    /// <param name="schemaName">The name of the schema containing the view.</param>
    /// <param name="viewName">The name of the view.</param>
    /// <returns>Returns the instance of view.</returns>
    public global::ViewEntity ReadView(global::SqlDatabase targetDatabase, string schemaName, string viewName)
    {
      TaskJob job = this.CreateJob_ReadView(targetDatabase, schemaName, viewName);
      job.Start();
      if (!job.IsCompleted)
        job.AsyncWaitHandle.WaitOne();
      job.ValidateResult();
      global::ViewEntity view = (global::ViewEntity)job.Data[0];
      return view;
    }

    /// <summary>
    /// Creates the job that reads the view.
    /// </summary>
    private TaskJob CreateJob_ReadView(global::SqlDatabase targetDatabase, string schemaName, string viewName)
    {
      if (targetDatabase == null)
        throw new ArgumentNullException("targetDatabase");
      if (String.IsNullOrEmpty(schemaName))
        throw new ArgumentNullException("schemaName");
      if (String.IsNullOrEmpty(viewName))
        throw new ArgumentNullException("viewName");

      if (!(targetDatabase.IsPartAvailable("Parent") &&
        ReferenceEquals(targetDatabase.Parent, base.GetInfo())))
        throw new ArgumentException("The specified database does not belong to this data source.",
          "targetDatabase");

      TaskJob job = new TaskJob();

      // Read view entity (parent)
      AsyncTask task = new AsyncTask(TaskRoutine_ReadView, base.Scheduler);
      // Items slots 0 to 3 match the table job, with the view name in slot 3.
      task.Items.Add(0, job);
      task.Items.Add(1, targetDatabase);
      task.Items.Add(2, schemaName);
      task.Items.Add(3, viewName);
      job.AddTask(task);

      // Read columns
      AsyncTask task2 = new AsyncTask(TaskRoutine_ReadViewColumns, base.Scheduler);
      task2.Items.Add(0, job);
      task2.Items.Add(1, targetDatabase);
      job.AddTask(task2);
      // The column task waits for the view task, which publishes the view in job.Data[0].
      job.AddDependency(task2, task);

      // Read indexes
      AsyncTask task3 = new AsyncTask(TaskRoutine_ReadViewIndexes, base.Scheduler);
      task3.Items.Add(0, job);
      task3.Items.Add(1, targetDatabase);
      job.AddTask(task3);
      job.AddDependency(task3, task);

      // Read indexes columns
      AsyncTask task4 = new AsyncTask(TaskRoutine_ReadViewIndexesColumns, base.Scheduler);
      task4.Items.Add(0, job);
      task4.Items.Add(1, targetDatabase);
      job.AddTask(task4);
      // As with tables, the index-column task waits for the index task. The view job has no
      // full-text task, so the index task is the only writer of the view's index collection.
      job.AddDependency(task4, task3);

      this.AttachServerTasks(job, base.GetInfo());
      this.AttachDatabaseTasks(job, targetDatabase);
      this.AttachFinalTasks(job, targetDatabase);
      return job;
    }

    /// <summary>
    /// Follows the same steps as TaskRoutine_ReadTable for a view: it looks the view up by schema
    /// and name, replaces any view with the same ID in the Views collection, and publishes it in
    /// job.Data[0]. No index collection is attached here; TaskRoutine_ReadViewIndexes creates one.
    /// </summary>
    private object TaskRoutine_ReadView(AsyncTask task)
    {
      TaskJob job = (TaskJob)task.Items[0];
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[1];
      string schemaName = (string)task.Items[2];
      string viewName = (string)task.Items[3];

      // Read view
      global::ViewEntity view;
      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);
          bool isSQL2000 = SqlServerVersions.IsSql2000(base.serverInfo2.Version);
          string queryText = isSQL2000 ? SingleViewQuery2000 : SingleViewQuery;
          cmd.CommandText = queryText;
          cmd.Parameters.AddWithValue("@SchemaName", schemaName);
          cmd.Parameters.AddWithValue("@ObjectName", viewName);
          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            // A missing or inaccessible view fails the task with InvalidOperationException naming
            // the schema and view.
            if (!reader.Read())
              throw new InvalidOperationException(String.Format(
                "The view '{0}.{1}' does not exist or is not accessible.", schemaName, viewName));
            view = this.ReadView(reader);
            view.Parent = targetDatabase;
          }
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }

      {
        // Fill in collection
        DbModel.DbEntityCollection collection;
        bool lockWasTaken = false;
        try
        {
          // The database is locked before its Views collection, the same order as the table path.
          System.Threading.Monitor.Enter(targetDatabase, ref lockWasTaken);
          if (targetDatabase.IsPartAvailable("Views"))
          {
            collection = (DbModel.DbEntityCollection)targetDatabase.Views;
            bool lockWasTaken22 = false;
            try
            {
              System.Threading.Monitor.Enter(collection, ref lockWasTaken22);
              DbModel.IDbEntity toRemove = collection.GetEntityByID(view.ID);
              if (toRemove != null)
              {
                collection.IsReadOnly = false;
                collection.Remove(toRemove);
                collection.IsReadOnly = true;
              }
            }
            finally
            {
              if (lockWasTaken22)
                System.Threading.Monitor.Exit(collection);
            }
          }
          else
          {
            collection = new DbModel.DbEntityCollection();
            targetDatabase.SetViews(collection);
          }
          bool lockWasTaken2 = false;
          try
          {
            System.Threading.Monitor.Enter(collection, ref lockWasTaken2);
            collection.IsReadOnly = false;
            collection.Add(view);
            collection.IsReadOnly = true;
          }
          finally
          {
            if (lockWasTaken2)
              System.Threading.Monitor.Exit(collection);
          }
        }
        finally
        {
          if (lockWasTaken)
            System.Threading.Monitor.Exit(targetDatabase);
        }

        // The view is published after it is in the collection, under the SyncRoot lock that the
        // dependent tasks use to read it.
        lock (job.Data.SyncRoot)
          job.Data[0] = view;
      }
      return null;
    }

    /// <summary>
    /// Same steps as the table column task, except that the collection is assigned through
    /// view.Columns.
    /// </summary>
    private object TaskRoutine_ReadViewColumns(AsyncTask task)
    {
      TaskJob job = (TaskJob)task.Items[0];
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[1];

      global::ViewEntity view;
      lock (job.Data.SyncRoot)
        view = (global::ViewEntity)job.Data[0];

      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);
          bool isSQL2000 = SqlServerVersions.IsSql2000(base.serverInfo2.Version);
          bool isSQL2005 = !isSQL2000 && SqlServerVersions.IsSql2005(base.serverInfo2.Version);
          cmd.CommandText = isSQL2000 ? SingleEntityColumnsQuery2000 : (isSQL2005 ? SingleEntityColumnsQuery2005 : SingleEntityColumnsQuery);
          cmd.Parameters.AddWithValue(ObjectIdParameter, (int)view.ID);

          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            int _parentObjectId;
            DbModel.DbEntityCollection columns = new DbModel.DbEntityCollection();
            view.Columns = columns;
            columns.IsReadOnly = false;
            while (reader.Read())
            {
              global::SqlColumn c = this.ReadColumn(reader, isSQL2000, isSQL2005, out _parentObjectId);
              c.Parent = view;
              columns.Add(c);
            }
            columns.IsReadOnly = true;
          }
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }
      return null;
    }

    /// <summary>
    /// Creates the view's index collection and fills it with indexes and, on 2005 and later, XML
    /// indexes. The isKeyIndex value from ReadIndex is read, but no key entities are built for
    /// views.
    /// </summary>
    private object TaskRoutine_ReadViewIndexes(AsyncTask task)
    {
      TaskJob job = (TaskJob)task.Items[0];
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[1];

      global::ViewEntity view;
      lock (job.Data.SyncRoot)
        view = (global::ViewEntity)job.Data[0];

      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);
          bool isSQL2000 = SqlServerVersions.IsSql2000(base.serverInfo2.Version);
          bool isSQL2005 = !isSQL2000 && SqlServerVersions.IsSql2005(base.serverInfo2.Version);
          cmd.CommandText = isSQL2000 ? SingleEntityIndexesQuery2000 : (isSQL2005 ? SingleEntityIndexesQuery2005 : SingleEntityIndexesQuery);
          cmd.Parameters.AddWithValue(ObjectIdParameter, (int)view.ID);
          DbModel.DbEntityCollection indexes = new DbModel.DbEntityCollection();
          // The collection is set on the view before reading, so it exists even when the query
          // returns no rows. TaskRoutine_ReadViewIndexesColumns then sees a count of 0 and skips
          // its query.
          view.Indexes = indexes;
          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            int _parentObjectId = 0;
            bool isKeyIndex = false;
            indexes.IsReadOnly = false;
            while (reader.Read())
            {
              global::Index index = (global::Index)base.ReadIndex(reader, isSQL2000, out _parentObjectId, out isKeyIndex);
              index.Parent = view;
              indexes.Add(index);
            }
            indexes.IsReadOnly = true;
          }

          // XML indexes are read on 2005 and later on every edition. No spatial query is made for
          // views.
          if (SqlServerVersions.IsSql2005OrLater(base.serverInfo2.Version))
          {
            cmd.CommandText = ObjectXmlIndexesQuery;
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
              int _parentObjectId = 0;
              while (reader.Read())
              {
                global::SqlIndex xmlIndex = base.ReadXmlIndex(reader, out _parentObjectId);
                xmlIndex.Parent = view;

                bool lockWasTaken = false;
                try
                {
                  System.Threading.Monitor.Enter(indexes, ref lockWasTaken);
                  indexes.IsReadOnly = false;
                  indexes.Add(xmlIndex);
                  indexes.IsReadOnly = true;
                }
                finally
                {
                  if (lockWasTaken)
                    System.Threading.Monitor.Exit(indexes);
                }
              }
            }
          }
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }
      return null;
    }

    /// <summary>
    /// Same grouping as the table variant, but without locks on the index collection. Once the
    /// index task this one waits for has finished, no other task of the view job changes that
    /// collection.
    /// </summary>
    private object TaskRoutine_ReadViewIndexesColumns(AsyncTask task)
    {
      TaskJob job = (TaskJob)task.Items[0];
      global::SqlDatabase targetDatabase = (global::SqlDatabase)task.Items[1];

      global::ViewEntity view;
      lock (job.Data.SyncRoot)
        view = (global::ViewEntity)job.Data[0];

      DbModel.DbEntityCollection indexes = (DbModel.DbEntityCollection)((DbModel.IDbTableEntity)view).Indexes;
      // A view with no indexes needs no index-column query, so no connection is opened.
      if (indexes.Count == 0)
        return null;

      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase(targetDatabase, cmd);
          bool isSQL2000 = SqlServerVersions.IsSql2000(base.serverInfo2.Version);
          cmd.CommandText = isSQL2000 ? SingleEntityIndexesColumnsQuery2000 : SingleEntityIndexesColumnsQuery;
          cmd.Parameters.AddWithValue(ObjectIdParameter, (int)view.ID);

          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            int _parentObjectId = 0, _indexId = 0;
            global::SqlIndex curIndex = null;
            DbModel.DbEntityCollection indexColumns = null;
            while (reader.Read())
            {
              global::IndexColumn c = base.ReadIndexColumn(reader, isSQL2000, out _parentObjectId, out _indexId);

              if (curIndex == null || curIndex.ID != _indexId)
              {
                curIndex = (global::SqlIndex)indexes.GetEntityByID(_indexId);
                if (curIndex == null)
                  throw new DbModel.MetadataIntegrityException(
                    String.Format("An index with ID={0} could not be found in view [{1}].[{2}] with ID={3}.",
                    _indexId, view.GetSchemaName(), view.Name, view.ID));
                indexColumns = new DbModel.DbEntityCollection();
                curIndex.SetColumns(indexColumns);
              }
              else
              {
                // When the index id repeats, the column collection is taken from the index itself;
                // the table variant keeps the local variable instead, with the same effect.
                indexColumns = (DbModel.DbEntityCollection)curIndex.Columns;
              }
              c.Parent = curIndex;
              // Only XML index columns get NotApplicable sort order here.
              if (curIndex.EntityType == "XmlIndex")
                c.SetSortOrder(DbModel.SortOrder.NotApplicable);
              indexColumns.IsReadOnly = false;
              indexColumns.Add(c);
              indexColumns.IsReadOnly = true;
            }
          }
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }
      return null;
    }

    /// <summary>
    /// Builds a view entity from the first four ordinals of either view query: schema id, object
    /// id, schema name and view name. Convert.ToInt32 accepts whichever integer type the catalog
    /// returns for the ids.
    /// </summary>
    protected global::ViewEntity ReadView(System.Data.SqlClient.SqlDataReader reader)
    {
      global::ViewEntity result = new global::ViewEntity();
      result.SetServerInfo(this.serverInfo2);
      result.SetSchemaId(Convert.ToInt32(reader.GetValue(0)));
      result.ID = Convert.ToInt32(reader.GetValue(1));
      result.SetSchemaName(reader.GetString(2));
      result.Name = reader.GetString(3);
      return result;
    }

    /// <summary>
    /// Gives the base class a new instance of this type.
    /// </summary>
    protected override SqlServerDbSource CreateInstance()
    {
      return new SqlLiveDbDataSource();
    }

    /// <summary>
    /// Wraps this source and the timeout in a LiveDbSelectCommand.
    /// </summary>
    TableSourceBase ISqlDataSourceInternal.CreateSelectCommand(int commandTimeout)
    {
      return new LiveDbSelectCommand(this, commandTimeout);
    }

    /// <summary>
    /// Counts rows with SELECT COUNT(*) over the quoted schema and name, in the database that is
    /// the entity's Parent. An entity that is neither a table nor a view gets -1 and no query is
    /// sent. The count comes from the rows themselves, unlike the catalog-based counts of the list
    /// overload.
    /// </summary>
    long ISqlDataSourceInternal.ReadRowCount(DbModel.IDbTableEntity table)
    {
      if (table == null)
        throw new System.ArgumentNullException("table");

      string tableName = null;
      if (table.EntityType == "Table")
        tableName = SqlIdentifier.Quote(((global::SqlTable)table).GetSchemaName()) + "." + SqlIdentifier.Quote(table.Name);
      else if (table.EntityType == "View")
        tableName = SqlIdentifier.Quote(((global::ViewEntity)table).GetSchemaName()) + "." + SqlIdentifier.Quote(table.Name);
      else
        return -1;

      SqlConnection conn = base.OpenConnection();
      try
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          base.UseDatabase((global::SqlDatabase)table.Parent, cmd);
          cmd.CommandText = "SELECT COUNT(*) FROM " + tableName;
          // COUNT(*) yields an int; Convert.ToInt64 widens it to the long the interface returns.
          return Convert.ToInt64(cmd.ExecuteScalar());
        }
      }
      finally
      {
        base.ReleaseConnection(conn);
      }
    }

    /// <summary>
    /// Read the number of records in the specified tables.
    /// </summary>
    /// <param name="tables">A list of tables.</param>
    /// <returns>Returns a dictionary that associates tables with the respective count of records.</returns>
    Dictionary<DbModel.IDbTableEntity, long> ISqlDataSourceInternal.ReadRowCount(IList<DbModel.IDbTableEntity> tables, bool forceRead)
    {
      if (tables == null)
        throw new System.ArgumentNullException("tables");

      // The dictionary is sized for every input entry, even those skipped later.
      Dictionary<DbModel.IDbTableEntity, long> result = new Dictionary<DbModel.IDbTableEntity, long>(tables.Count);

      if (tables.Count == 0)
        return result;

      // On Azure editions the counts come from one batch of COUNT_BIG queries joined by UNION ALL,
      // and only when forceRead is true; without it the result stays empty. On other editions
      // forceRead has no effect, and the catalog row-count query is used.
      if (base.serverInfo2.Edition == SqlDbModel.SqlServerEditions.Azure)
      {
        // For ADB execute SELECT .. FROM UNION ALL SELECT for all tables
        if (forceRead)
        {
          #region Generate SqlCommand

          List<DbModel.IDbTableEntity> tableList = new List<DbModel.IDbTableEntity>();
          for (int i = 0; i < tables.Count; i++)
          {
            DbModel.IDbTableEntity table = tables[i];
            if (table.EntityType == "Table" || table.EntityType == "View")
              tableList.Add(table);
          }

          if (tableList.Count == 0)
            return result;

          // For two entries the text reads SELECT COUNT_BIG(*) FROM s.a UNION ALL SELECT
          // COUNT_BIG(*) FROM s.b, with each name part passed through SqlIdentifier.Quote, giving
          // one single-column row per entry.
          System.Text.StringBuilder sb = new System.Text.StringBuilder();
          for (int i = 0; i < tableList.Count; i++)
          {
            global::SqlTable tableInfo = tableList[i] as global::SqlTable;
            global::ViewEntity viewInfo = tableList[i] as global::ViewEntity;

            if (i > 0)
              sb.Append(" UNION ALL ");
            sb.Append("SELECT COUNT_BIG(*) FROM ");
            sb.Append(SqlIdentifier.Quote(tableInfo != null ? tableInfo.GetSchemaName() : viewInfo.GetSchemaName()));
            sb.Append('.');
            sb.Append(SqlIdentifier.Quote(tableInfo != null ? tableInfo.Name : viewInfo.Name));
          }
          #endregion

          SqlConnection conn = base.OpenConnection();
          try
          {
            using (SqlCommand cmd = conn.CreateCommand())
            {
              // The database of the first entry is used for the whole batch.
              base.UseDatabase((global::SqlDatabase)tableList[0].Parent, cmd);
              cmd.CommandText = sb.ToString();

              // Rows are assigned to tableList by position: the first row read goes to the first
              // entry, the second to the second, and so on. The indexer assignment overwrites any
              // earlier value for the same entity.
              int count = 0;
              using (SqlDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                  result[tableList[count++]] = Convert.ToInt64(reader.GetValue(0));
            }
          }
          finally
          {
            base.ReleaseConnection(conn);
          }
        }
      }
      else
      {
        #region SQL Server

        // The database is taken from the first table or view in the list, and the catalog query
        // runs there.
        global::SqlDatabase targetDatabase = null;
        Dictionary<long, DbModel.IDbTableEntity> tablesDict = new Dictionary<long, DbModel.IDbTableEntity>(tables.Count);

        for (int i = 0; i < tables.Count; i++)
        {
          DbModel.IDbTableEntity table = tables[i];
          if (table.EntityType == "Table" || table.EntityType == "View")
          {
            if (targetDatabase == null)
              targetDatabase = (global::SqlDatabase)table.Parent;
            // Entries are keyed by object ID; Dictionary.Add throws ArgumentException if two
            // entries share an ID.
            tablesDict.Add(((DbModel.IDbEntity)table).ID, table);
          }
        }

        if (tablesDict.Count == 0)
          return result;

        SqlConnection conn = base.OpenConnection();
        try
        {
          using (SqlCommand cmd = conn.CreateCommand())
          {
            base.UseDatabase(targetDatabase, cmd);
            if (SqlServerVersions.IsSql2000(base.serverInfo2.Version))
              cmd.CommandText = RowCountQuery2000;
            else
              cmd.CommandText = RowCountQuery2005;
            // The catalog query returns every user object of the database. Rows whose id is not in
            // tablesDict are skipped, and a requested object with no row gets no entry in the
            // result.
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
              while (reader.Read())
              {
                // The id column is read as int and widened to match the long dictionary keys; the
                // count column is read as a 64-bit integer.
                Int64 tableId = Convert.ToInt64(reader.GetInt32(0));
                DbModel.IDbTableEntity table;

                if (tablesDict.TryGetValue(tableId, out table))
                  result.Add(table, reader.GetInt64(1));
              }
            }
          }
        }
        finally
        {
          base.ReleaseConnection(conn);
        }
        #endregion
      }
      return result;
    }

    /// <summary>
    /// Waits for StartReadTableEntities and throws on Faulted. It lists every entity that the
    /// database's Tables and Views collections hold after the load, not only those this call added,
    /// for the kinds set in entityTypes.
    /// </summary>
    public IList<DbModel.IDbTableEntity> ReadTableEntities(global::SqlDatabase targetDatabase, TableEntities entityTypes)
    {
      Devart.Parallel.IAsyncTask taskInfo = StartReadTableEntities(targetDatabase, entityTypes);
      if (!taskInfo.IsCompleted)
        taskInfo.AsyncWaitHandle.WaitOne();
      if (taskInfo.State == global::Devart.Parallel.TaskState.Faulted)
        throw new System.InvalidOperationException("Failed read table entities.", taskInfo.Error);

      // The load fills the database's collections; the tables and views asked for are taken from
      // there.
      List<DbModel.IDbTableEntity> entitylist = new List<DbModel.IDbTableEntity>();
      if ((entityTypes & TableEntities.Tables) != 0 && targetDatabase.IsPartAvailable("Tables"))
        foreach (DbModel.IDbEntity entity in (IEnumerable<DbModel.IDbEntity>)targetDatabase.Tables)
          entitylist.Add((DbModel.IDbTableEntity)entity);
      if ((entityTypes & TableEntities.Views) != 0 && targetDatabase.IsPartAvailable("Views"))
        foreach (DbModel.IDbEntity entity in (IEnumerable<DbModel.IDbEntity>)targetDatabase.Views)
          entitylist.Add((DbModel.IDbTableEntity)entity);
      return entitylist;
    }

    /// <summary>
    /// Requests a load of the table and view kinds asked for, plus the schemas, types, columns and
    /// indexes they refer to, and starts it through base.StartLoad under the lock on this. The
    /// argument checks run inside the lock, after EnsureNoConcurrentRead.
    /// </summary>
    public Devart.Parallel.IAsyncTask StartReadTableEntities(global::SqlDatabase targetDatabase, TableEntities entityTypes)
    {
      const string SupportedCollations = "SupportedCollations";
      const string Schema = "Schema";
      const string PrimitiveType = "PrimitiveType";
      const string TableType = "TableType";
      const string CLRType = "CLRType";
      const string Table = "Table";
      const string View = "View";
      const string Function = "Function";
      const string Parameter = "Parameter";
      const string Column = "Column";
      const string Index = "Index";
      const string XmlIndex = "XmlIndex";
      const string SpatialIndex = "SpatialIndex";
      const string ColumnStoreIndex = "ColumnStoreIndex";
      const string FullTextIndex = "FullTextIndex";
      const string XmlSchemaCollection = "XmlSchemaCollection";

      LoadOptions prms;
      bool lockWasTaken = false;
      try
      {
        System.Threading.Monitor.Enter(this, ref lockWasTaken);
        base.EnsureNoConcurrentRead();

        if (targetDatabase == null)
          throw new ArgumentNullException("targetDatabase");
        if (!(targetDatabase.IsPartAvailable("Parent") &&
          ReferenceEquals(targetDatabase.Parent, base.GetInfo())))
          throw new ArgumentException("The specified database does not belong to this data source.",
            "targetDatabase");

        prms = new LoadOptions();

        // Collations, schemas and the primitive, table and CLR types are requested whichever
        // entity kinds are asked for.
        prms.AddInclude(SupportedCollations);
        // objects
        prms.AddInclude(Schema);
        // types
        prms.AddInclude(PrimitiveType);
        prms.AddInclude(TableType);
        prms.AddInclude(CLRType);
        // entities
        if ((entityTypes & TableEntities.Tables) != 0)
          prms.AddInclude(Table);
        if ((entityTypes & TableEntities.Views) != 0)
          prms.AddInclude(View);
        // Function and Parameter are included only when views are asked for.
        if ((entityTypes & TableEntities.Views) != 0)
        {
          prms.AddInclude(Function);
          prms.AddInclude(Parameter);
        }
        // columns
        prms.AddInclude(Column);
        // Every index kind and XML schema collections are requested for any entity kind.
        prms.AddInclude(Index);
        prms.AddInclude(XmlIndex);
        prms.AddInclude(SpatialIndex);
        prms.AddInclude(ColumnStoreIndex);
        prms.AddInclude(FullTextIndex);
        prms.AddInclude(XmlSchemaCollection);
        TaskJob job = (TaskJob)base.StartLoad(targetDatabase, prms);
        return job;
      }
      finally
      {
        if (lockWasTaken)
          System.Threading.Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Builds a table entity from a row of SingleTableQuery2000 or SingleTableQuery. Ordinals 0 to
    /// 3 are the same in both; ordinal 4 is replinfo in the 2000 query and is_published in the
    /// newer one.
    /// </summary>
    protected global::SqlTable ReadTable(System.Data.SqlClient.SqlDataReader reader, bool isSQL2000)
    {
      global::SqlTable result = new global::SqlTable();
      result.SetServerInfo(this.serverInfo2);
      result.SetSchemaId(Convert.ToInt32(reader.GetValue(0)));
      result.ID = Convert.ToInt32(reader.GetValue(1));
      result.SetSchemaName(reader.GetString(2));
      result.Name = reader.GetString(3);

      if (isSQL2000)
      {
        // For example, replinfo 3 gives (3 & 1) != 0, so the table is marked published, while
        // replinfo 2 gives unpublished.
        int status = Convert.ToInt32(reader.GetValue(4));
        // In the 2000 variant, bit 1 of replinfo is taken as the published flag.
        result.SetIsPublished((status & 1) != 0);
        long nonEmptyRows = Convert.ToInt32(reader.GetValue(5));
      }
      else
      {
        // On newer servers the is_published bit is taken as it is.
        result.SetIsPublished(Convert.ToBoolean(reader.GetValue(4)));
      }
      return result;
    }

    /// <summary>
    /// Builds a column from a row of one of the three column queries. isSQL2000 and isSQL2005 must
    /// match the query that produced the reader, since the ordinals past 10 differ between them.
    /// parentObjectId returns the object id from ordinal 0.
    /// </summary>
    private global::SqlColumn ReadColumn(System.Data.SqlClient.SqlDataReader reader, bool isSQL2000, bool isSQL2005, out int parentObjectId)
    {
      global::SqlColumn result = new global::SqlColumn();
      result.SetServerInfo(this.serverInfo2);

      parentObjectId = Convert.ToInt32(reader.GetValue(0));
      result.ID = Convert.ToInt32(reader.GetValue(1));
      result.Name = reader.GetString(2);
      // Ordinal 3 is the system type id, stored as BaseDataTypeId, and ordinal 4 is the user type
      // id, stored as DataTypeId.
      result.BaseDataTypeId = (Convert.ToInt32(reader.GetValue(3)));
      result.DataTypeId = (Convert.ToInt32(reader.GetValue(4)));
      long length = 0;
      if (!reader.IsDBNull(5))
      {
        length = Convert.ToInt64(reader.GetValue(5));
      }
      // A NULL precision or scale becomes 0, a NULL collation becomes an empty string, and a NULL
      // default id becomes 0.
      result.Precision = reader.IsDBNull(6) ? 0 : Convert.ToInt32(reader.GetValue(6));
      result.Scale = reader.IsDBNull(7) ? 0 : Convert.ToInt32(reader.GetValue(7));
      result.IsNullable = Convert.ToBoolean(reader.GetValue(8));
      result.CollationName = (reader.IsDBNull(9) ? string.Empty : reader.GetString(9));
      result.DefaultId = (reader.IsDBNull(10) ? 0 : Convert.ToInt32(reader.GetValue(10)));

      if (isSQL2000)
      {
        // Identity and ANSI padding come from bits 0x80 and 16 of status; for example, status 144
        // sets both.
        int status = Convert.ToInt32(reader.GetValue(11));
        result.IsIdentity = ((status & 0x80) != 0);

        result.IsAnsiPadded = ((status & 16) != 0);
        result.IsComputed = false;
        result.IsRowGuid = false;
        result.IsFileStream = false;
        result.IsXmlDocument = false;
        result.XmlSchemaCollectionId = 0;
        result.IsSparse = false;
        result.IsColumnSet = false;
        result.IsPersisted = false;
      }
      else
      {
        // Each flag is checked for NULL and read as false when NULL, which covers the outer-joined
        // is_persisted of non-computed columns.
        result.IsAnsiPadded = !reader.IsDBNull(11) ? Convert.ToBoolean(reader.GetValue(11)) : false;
        result.IsIdentity = !reader.IsDBNull(12) ? Convert.ToBoolean(reader.GetValue(12)) : false;
        result.IsComputed = !reader.IsDBNull(13) ? Convert.ToBoolean(reader.GetValue(13)) : false;
        result.IsRowGuid = !reader.IsDBNull(14) ? Convert.ToBoolean(reader.GetValue(14)) : false;
        result.IsFileStream = !reader.IsDBNull(15) ? Convert.ToBoolean(reader.GetValue(15)) : false;
        result.IsXmlDocument = !reader.IsDBNull(16) ? Convert.ToBoolean(reader.GetValue(16)) : false;
        result.XmlSchemaCollectionId = reader.IsDBNull(17) ? 0 : Convert.ToInt32(reader.GetValue(17));
        if (isSQL2005)
        {
          result.IsSparse = false;
          result.IsColumnSet = false;
          result.IsPersisted = !reader.IsDBNull(18) ? Convert.ToBoolean(reader.GetValue(18)) : false;
        }
        else
        {
          result.IsSparse = !reader.IsDBNull(18) ? Convert.ToBoolean(reader.GetValue(18)) : false;
          result.IsColumnSet = !reader.IsDBNull(19) ? Convert.ToBoolean(reader.GetValue(19)) : false;
          result.IsPersisted = !reader.IsDBNull(20) ? Convert.ToBoolean(reader.GetValue(20)) : false;
        }
      }

      // A negative length, such as the -1 that the newer catalogs report for max types, becomes
      // Int32.MaxValue; varchar(max), for example, gets MaxLength 2147483647.
      if (length < 0)
        length = System.Int32.MaxValue;
      // Image, Text and NText always get Int32.MaxValue and CLR types get Int64.MaxValue, whatever
      // length the row held. The type is tested through result.DataType.
      if (result.DataType == SqlDbModel.SqlDataType.Image || result.DataType == SqlDbModel.SqlDataType.Text
        || result.DataType == SqlDbModel.SqlDataType.NText)
      {
        length = System.Int32.MaxValue;
      }
      else if (result.DataType == SqlDbModel.SqlDataType.CLR)
      {
        length = System.Int64.MaxValue;
      }
      result.MaxLength = length;

      return result;
    }
  }
}
