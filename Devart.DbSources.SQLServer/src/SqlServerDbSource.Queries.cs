/*
 * Defines, as string constants of SqlServerDbSource, the T-SQL batches that read SQL Server
 * catalog metadata: columns, indexes, keys, constraints, statistics, modules, principals,
 * databases and server settings. Most entities come in two forms: a "Legacy" query over
 * compatibility views such as sysobjects and syscolumns, and one over the sys.* catalog views.
 * "With…" variants return the same result with extra columns, mostly appended at the end, so
 * reading by ordinal must match the chosen variant. Most queries read WITH(NOLOCK) so they take no
 * shared locks on the catalog. A few strings carry {0} composite-format slots or undeclared @
 * variables that must be filled before execution, and the fields at the end hold connection state.
 */
using System.Data.SqlClient;
using System.Threading.Tasks;

using Devart.DbSources.SQLServer;
  public partial class SqlServerDbSource : ISqlDbSourceInternal
  {
  
  /// <summary>
  /// Joins syscolumns to sysobjects for the listed object types and drops names beginning with '@',
  /// the form parameter names take. Rows come grouped by object id, then column position.
  /// </summary>
  private const string ColumnsLegacyQuery =
"SELECT\r\n" +
"  c.id,\r\n" +
"  c.colid,\r\n" +
"  c.name,\r\n" +
"  c.xtype,\r\n" +
"  c.xusertype,\r\n" +
"  c.length,\r\n" +
"  c.xprec,\r\n" +
"  c.xscale,\r\n" +
"  c.collation,\r\n" +
"  c.isnullable,\r\n" +
"  c.cdefault,\r\n" +
"  c.domain,\r\n" +
"  c.status,\r\n" +
"  c.autoval\r\n" +
"FROM syscolumns c WITH(NOLOCK)\r\n" +
"JOIN sysobjects o WITH(NOLOCK)\r\n"+
"  ON c.id = o.id\r\n" +
"WHERE\r\n" +
"  RTRIM(o.type) IN ('U','V','IF','TF')\r\n" +
"  AND (o.status & 0x80000000) = 0\r\n" +
"  AND LEFT(c.name,1) <> '@'\r\n" +
"ORDER BY c.id ASC, c.colid ASC";

  /// <summary>
  /// Returns 30 columns per column row. The identity and computed-column joins are LEFT OUTER, so
  /// columns 24 to 30 are NULL for ordinary columns; a computed column has NULL seed and increment
  /// but a non-NULL definition.
  /// </summary>
  private const string ColumnsQuery =
"SELECT\r\n" +
"  c.object_id,\r\n" +
"  c.column_id,\r\n" +
"  c.name,\r\n" +
"  c.system_type_id,\r\n" +
"  c.user_type_id,\r\n" +
"  c.max_length,\r\n" +
"  c.precision,\r\n" +
"  c.scale,\r\n" +
"  c.collation_name,\r\n" +
"  c.is_nullable,\r\n" +
"  c.is_ansi_padded,\r\n" +
"  c.is_rowguidcol,\r\n" +
"  c.is_identity,\r\n" +
"  c.is_computed,\r\n" +
"  c.is_filestream,\r\n" +
"  c.is_replicated,\r\n" +
"  c.is_non_sql_subscribed,\r\n" +
"  c.is_merge_published,\r\n" +
"  c.is_dts_replicated,\r\n" +
"  c.is_xml_document,\r\n" +
"  c.xml_collection_id,\r\n" +
"  c.default_object_id,\r\n" +
"  c.rule_object_id,\r\n" +
"  ic.seed_value,\r\n" +
"  ic.increment_value,\r\n" +
"  ic.last_value,\r\n" +
"  ic.is_not_for_replication,\r\n" +
"  cc.definition,\r\n" +
"  cc.uses_database_collation,\r\n" +
"  cc.is_persisted\r\n" +
"FROM sys.columns c WITH(NOLOCK)\r\n" +
"JOIN sys.objects o WITH(NOLOCK)\r\n" +
"  ON c.object_id = o.object_id\r\n"+
"LEFT OUTER JOIN sys.identity_columns ic WITH(NOLOCK)\r\n" +
"  ON c.object_id = ic.object_id\r\n" +
"  AND c.column_id = ic.column_id\r\n" +
"LEFT OUTER JOIN sys.computed_columns cc WITH(NOLOCK)\r\n" +
"  ON c.object_id = cc.object_id\r\n" +
"  AND c.column_id = cc.column_id\r\n" +
"WHERE RTRIM(o.type) IN ('U','IT','IF','TT','FT','TF','V')\r\n" +
"ORDER BY c.object_id ASC, c.column_id ASC";

  /// <summary>
  /// Same as ColumnsQuery, but is_sparse and is_column_set are inserted as columns 24 and 25, so
  /// every identity and computed-column field moves two places right, for example seed_value goes
  /// from ordinal 24 to 26.
  /// </summary>
  private const string ColumnsWithSparseQuery =
"SELECT\r\n" +
"  c.object_id,\r\n" +
"  c.column_id,\r\n" +
"  c.name,\r\n" +
"  c.system_type_id,\r\n" +
"  c.user_type_id,\r\n" +
"  c.max_length,\r\n" +
"  c.precision,\r\n" +
"  c.scale,\r\n" +
"  c.collation_name,\r\n" +
"  c.is_nullable,\r\n" +
"  c.is_ansi_padded,\r\n" +
"  c.is_rowguidcol,\r\n" +
"  c.is_identity,\r\n" +
"  c.is_computed,\r\n" +
"  c.is_filestream,\r\n" +
"  c.is_replicated,\r\n" +
"  c.is_non_sql_subscribed,\r\n" +
"  c.is_merge_published,\r\n" +
"  c.is_dts_replicated,\r\n" +
"  c.is_xml_document,\r\n" +
"  c.xml_collection_id,\r\n" +
"  c.default_object_id,\r\n" +
"  c.rule_object_id,\r\n" +
"  c.is_sparse,\r\n" +
"  c.is_column_set,\r\n" +
"  ic.seed_value,\r\n" +
"  ic.increment_value,\r\n" +
"  ic.last_value,\r\n" +
"  ic.is_not_for_replication,\r\n" +
"  cc.definition,\r\n" +
"  cc.uses_database_collation,\r\n" +
"  cc.is_persisted\r\n" +
"FROM sys.columns c WITH(NOLOCK)\r\n" +
"JOIN sys.objects o WITH(NOLOCK)\r\n" +
"  ON c.object_id = o.object_id\r\n"+
"LEFT OUTER JOIN sys.identity_columns ic WITH(NOLOCK)\r\n" +
"  ON c.object_id = ic.object_id\r\n" +
"  AND c.column_id = ic.column_id\r\n" +
"LEFT OUTER JOIN sys.computed_columns cc WITH(NOLOCK)\r\n" +
"  ON c.object_id = cc.object_id\r\n" +
"  AND c.column_id = cc.column_id\r\n" +
"WHERE RTRIM(o.type) IN ('U','IT','IF','TT','FT','TF','V')\r\n" +
"ORDER BY c.object_id ASC, c.column_id ASC";

  /// <summary>
  /// Keeps only statistics that were created by users and not automatically, on objects of type U,
  /// V or TF, ordered by object and then statistics id.
  /// </summary>
  private const string StatsQuery =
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

  /// <summary>
  /// Adds has_filter and filter_definition as columns five and six; the first four columns match
  /// StatsQuery position for position.
  /// </summary>
  private const string StatsWithFilterQuery =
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

  /// <summary>
  /// Repeats the StatsQuery filters through the join to sys.stats, so these column rows belong only
  /// to statistics those queries return. Ordering by stats_column_id gives each statistic's columns
  /// in declared order.
  /// </summary>
  private const string StatsColumnsQuery =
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

  /// <summary>
  /// Returns each synonym's target only as the base_object_name text; shipped system synonyms are
  /// excluded and no ORDER BY is given, so row order is unspecified.
  /// </summary>
  private const string SynonymsQuery =
"SELECT\r\n" +
"  name\r\n" +
" ,[object_id]\r\n" +
" ,principal_id\r\n" +
" ,[schema_id]\r\n" +
" ,base_object_name\r\n" +
"FROM sys.synonyms WITH (NOLOCK)\r\n" +
"WHERE is_ms_shipped = 0";

  /// <summary>
  /// Reads check constraints through sysconstraints, which supplies the column id; apart from the
  /// xtype filter the text matches ConstraintDefaultsQuery, so both return the same five columns.
  /// </summary>
  private const string CheckConstraintsLegacyQuery =
"SELECT\r\n" +
" o.name,\r\n" +
" o.id,\r\n" +
" o.parent_obj,\r\n" +
" c.colid,\r\n" +
" o.status\r\n" +
"FROM sysobjects o WITH(NOLOCK)\r\n" +
"JOIN sysconstraints c WITH(NOLOCK)\r\n"+
"  ON o.id = c.constid\r\n"+
"WHERE RTRIM(xtype)='C'\r\n" +
"ORDER BY o.parent_obj ASC, o.name ASC";

  /// <summary>
  /// Ordered by parent table and column, so a table-level constraint, which has parent_column_id 0,
  /// comes before one bound to, say, column 3 of the same table.
  /// </summary>
  private const string CheckConstraintsQuery =
"SELECT\r\n" +
"  name\r\n" +
" ,[object_id]\r\n" +
" ,parent_object_id\r\n" +
" ,parent_column_id\r\n" +
" ,is_disabled\r\n" +
" ,is_not_for_replication\r\n" +
" ,is_not_trusted\r\n" +
" ,[definition]\r\n" +
" ,uses_database_collation\r\n" +
" ,is_system_named\r\n" +
"FROM sys.check_constraints WITH (NOLOCK)\r\n" +
"ORDER BY parent_object_id, parent_column_id";

  /// <summary>
  /// Reads master.dbo.sysdatabases by three-part name, so it works from any current database; the
  /// collation is computed per row by passing the database name to DATABASEPROPERTYEX.
  /// </summary>
  private const string DatabasesLegacyQuery =
"SELECT\r\n" +
"  dbid\r\n" +
", name\r\n" +
", cmptlevel\r\n" +
", DATABASEPROPERTYEX(name, 'Collation')\r\n" +
", status\r\n" +
"FROM\r\n" +
"  master.dbo.sysdatabases WITH(NOLOCK)";

  /// <summary>
  /// Both {0} slots take the same database name through string.Format and land inside N'' literals;
  /// any literal brace added to this text would need doubling. Returns one row with two columns.
  /// </summary>
  private const string DatabaseEditionQuery =
"SELECT DATABASEPROPERTYEX (N'{0}','Edition'), DATABASEPROPERTYEX (N'{0}','MaxSizeInBytes')";

  /// <summary>
  /// Returns 36 columns for every database on the server, with no filter, so system databases are
  /// included.
  /// </summary>
  private const string DatabasesQuery =
"SELECT\r\n" +
"  database_id\r\n" +
" ,name\r\n" +
" ,[compatibility_level]\r\n" +
" ,collation_name\r\n" +
" ,[state]\r\n" +
" ,source_database_id\r\n" +
" ,is_read_only\r\n" +
" ,owner_sid\r\n" +
" ,user_access\r\n" +
" ,is_auto_close_on\r\n" +
" ,is_auto_shrink_on\r\n" +
" ,is_auto_create_stats_on\r\n" +
" ,is_auto_update_stats_on\r\n" +
" ,is_auto_update_stats_async_on\r\n" +
" ,snapshot_isolation_state\r\n" +
" ,is_read_committed_snapshot_on\r\n" +
" ,recovery_model\r\n" +
" ,page_verify_option\r\n" +
" ,is_ansi_null_default_on\r\n" +
" ,is_ansi_nulls_on\r\n" +
" ,is_ansi_padding_on\r\n" +
" ,is_ansi_warnings_on\r\n" +
" ,is_arithabort_on\r\n" +
" ,is_concat_null_yields_null_on\r\n" +
" ,is_numeric_roundabort_on\r\n" +
" ,is_quoted_identifier_on\r\n" +
" ,is_recursive_triggers_on\r\n" +
" ,is_cursor_close_on_commit_on\r\n" +
" ,is_local_cursor_default\r\n" +
" ,is_fulltext_enabled\r\n" +
" ,is_trustworthy_on\r\n" +
" ,is_db_chaining_on\r\n" +
" ,is_parameterization_forced\r\n" +
" ,service_broker_guid\r\n" +
" ,is_broker_enabled\r\n" +
" ,is_date_correlation_on\r\n" +
"FROM sys.databases WITH (NOLOCK)";

  /// <summary>
  /// Same 36 columns as DatabasesQuery followed by is_encrypted and is_honor_broker_priority_on at
  /// ordinals 37 and 38.
  /// </summary>
  private const string DatabasesWithEncryptionQuery =
"SELECT\r\n" +
"  database_id\r\n" +
" ,name\r\n" +
" ,[compatibility_level]\r\n" +
" ,collation_name\r\n" +
" ,[state]\r\n" +
" ,source_database_id\r\n" +
" ,is_read_only\r\n" +
" ,owner_sid\r\n" +
" ,user_access\r\n" +
" ,is_auto_close_on\r\n" +
" ,is_auto_shrink_on\r\n" +
" ,is_auto_create_stats_on\r\n" +
" ,is_auto_update_stats_on\r\n" +
" ,is_auto_update_stats_async_on\r\n" +
" ,snapshot_isolation_state\r\n" +
" ,is_read_committed_snapshot_on\r\n" +
" ,recovery_model\r\n" +
" ,page_verify_option\r\n" +
" ,is_ansi_null_default_on\r\n" +
" ,is_ansi_nulls_on\r\n" +
" ,is_ansi_padding_on\r\n" +
" ,is_ansi_warnings_on\r\n" +
" ,is_arithabort_on\r\n" +
" ,is_concat_null_yields_null_on\r\n" +
" ,is_numeric_roundabort_on\r\n" +
" ,is_quoted_identifier_on\r\n" +
" ,is_recursive_triggers_on\r\n" +
" ,is_cursor_close_on_commit_on\r\n" +
" ,is_local_cursor_default\r\n" +
" ,is_fulltext_enabled\r\n" +
" ,is_trustworthy_on\r\n" +
" ,is_db_chaining_on\r\n" +
" ,is_parameterization_forced\r\n" +
" ,service_broker_guid\r\n" +
" ,is_broker_enabled\r\n" +
" ,is_date_correlation_on\r\n" +
" ,is_encrypted\r\n" +
" ,is_honor_broker_priority_on\r\n" +
"FROM sys.databases WITH (NOLOCK)";

  /// <summary>
  /// Three columns from sysfilegroups with no ORDER BY, so row order is unspecified.
  /// </summary>
  private const string FileGroupsQuery =
"SELECT groupid, groupname, status FROM sysfilegroups WITH(NOLOCK)";

  /// <summary>
  /// Each data space matches at most one of the two outer joins: a filegroup row has filegroup_guid
  /// and is_read_only filled and function_id NULL, a partition scheme row the reverse. The type is
  /// returned trimmed.
  /// </summary>
  private const string DataSpacesQuery =
"SELECT\r\n" +
"  RTRIM(ds.type),\r\n" +
"  ds.data_space_id,\r\n" +
"  ds.name,\r\n" +
"  ds.is_default,\r\n" +
"  fg.filegroup_guid,\r\n" +
"  fg.is_read_only,\r\n" +
"  ps.function_id\r\n" +
"FROM sys.data_spaces ds WITH(NOLOCK)\r\n" +
"LEFT OUTER JOIN sys.filegroups fg WITH(NOLOCK)\r\n"+
"  ON ds.data_space_id = fg.data_space_id\r\n"+
"LEFT OUTER JOIN sys.partition_schemes ps WITH(NOLOCK)\r\n" +
"  ON ds.data_space_id = ps.data_space_id\r\n" +
"ORDER BY ds.data_space_id ASC";

  /// <summary>
  /// Rows with index_id 0 are left out; the rest are ordered by object, index and partition number,
  /// so each index's partitions arrive together and in sequence.
  /// </summary>
  private const string PartitionsQuery =
"SELECT\r\n" +
"  p.partition_id,\r\n" +
"  p.partition_number,\r\n" +
"  p.object_id,\r\n" +
"  p.index_id\r\n" +
"FROM sys.partitions p WITH(NOLOCK)\r\n" +
"JOIN sys.objects o WITH(NOLOCK)\r\n" +
"  ON p.object_id = o.object_id\r\n" +
"WHERE p.index_id <> 0 AND RTRIM(o.type) IN ('U', 'V')\r\n" +
"ORDER BY p.object_id ASC, p.index_id ASC, p.partition_number ASC";

  /// <summary>
  /// Same rows and order as PartitionsQuery with data_compression added as the fifth column.
  /// </summary>
  private const string PartitionsCompressionQuery =
"SELECT\r\n" +
"  p.partition_id,\r\n" +
"  p.partition_number,\r\n" +
"  p.object_id,\r\n" +
"  p.index_id,\r\n" +
"  p.data_compression\r\n" +
"FROM sys.partitions p WITH(NOLOCK)\r\n" +
"JOIN sys.objects o WITH(NOLOCK)\r\n" +
"  ON p.object_id = o.object_id\r\n" +
"WHERE p.index_id <> 0 AND RTRIM(o.type) IN ('U', 'V')\r\n" +
"ORDER BY p.object_id ASC, p.index_id ASC, p.partition_number ASC";

  /// <summary>
  /// The sysobjects join only matches objects of type F, PK or UQ, so type-3 rows survive only when
  /// that join found such an object, while type-6 rows are kept regardless. The
  /// SQL_VARIANT_PROPERTY columns describe the base type, precision, scale, length and collation of
  /// the stored value.
  /// </summary>
  private const string ExtendedPropertiesLegacyQuery =
"SELECT\r\n" +
"  e.type,\r\n" +
"  e.id,\r\n" +
"  e.smallid,\r\n" +
"  RTRIM(o.xtype),\r\n" +
"  o.parent_obj,\r\n" +
"  e.name,\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'BaseType'),\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'Precision'),\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'Scale'),\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'MaxLength'),\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'Collation'),\r\n" +
"  e.value\r\n" +
"FROM sysproperties e WITH(NOLOCK)\r\n" +
"LEFT OUTER JOIN sysobjects o WITH(NOLOCK)\r\n" +
" ON e.id = o.id AND RTRIM(o.xtype) IN ('F','PK','UQ')\r\n" +
"WHERE (e.type = 3 AND o.id IS NOT NULL) OR e.type = 6";

  /// <summary>
  /// Class-1 properties are kept only when major_id is an object of type F, PK or UQ, because
  /// otherwise o.object_id stays NULL; class-7 properties are kept whatever the join finds. Type
  /// and parent columns are NULL for those class-7 rows.
  /// </summary>
  private const string ExtendedPropertiesQuery =
"SELECT\r\n" +
"  e.class,\r\n" +
"  e.major_id,\r\n" +
"  e.minor_id,\r\n" +
"  RTRIM(o.type) AS type,\r\n" +
"  o.parent_object_id,\r\n" +
"  e.name,\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'BaseType'),\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'Precision'),\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'Scale'),\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'MaxLength'),\r\n" +
"  SQL_VARIANT_PROPERTY(e.value,'Collation'),\r\n" +
"  e.value\r\n" +
"FROM sys.extended_properties e WITH(NOLOCK)\r\n" +
"LEFT OUTER JOIN sys.objects o WITH(NOLOCK)\r\n" +
" ON e.major_id = o.object_id AND type IN ('F','PK','UQ')\r\n" +
"WHERE (e.class = 1 AND o.object_id IS NOT NULL) OR e.class = 7";

  /// <summary>
  /// Takes the constraint name and status from sysobjects by constraint id; rows come grouped by
  /// referencing table, then sorted by constraint name.
  /// </summary>
  private const string ForeignKeysLegacyQuery =
"SELECT\r\n" +
"  r.fkeyid,\r\n" +
"  r.constid,\r\n" +
"  o.name,\r\n" +
"  r.rkeyid,\r\n" +
"  r.rkeyindid,\r\n" +
"  o.status\r\n" +
"FROM sysreferences r WITH(NOLOCK)\r\n" +
"JOIN sysobjects o WITH(NOLOCK)\r\n"+
"  ON r.constid = o.id\r\n"+
"ORDER BY\r\n" +
"  r.fkeyid ASC,\r\n" +
"  o.name ASC";

  /// <summary>
  /// Ordered the same way as ForeignKeysLegacyQuery, by referencing table then constraint name;
  /// key_index_id is the referenced table's index that the key points at.
  /// </summary>
  private const string ForeignKeysQuery =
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

  /// <summary>
  /// One row per column pair of a legacy foreign key, with fkey and rkey holding column ids of the
  /// referencing and referenced tables, in keyno order within each constraint.
  /// </summary>
  private const string ForeignKeysLegacyColumnsQuery =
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

  /// <summary>
  /// One row per column pair, ordered so the pairs of each constraint appear consecutively in
  /// constraint_column_id order.
  /// </summary>
  private const string ForeignKeyColumnsQuery =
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

  /// <summary>
  /// The constraint id and status come from matching the index name against PK and UQ objects, so
  /// both are NULL for an index with no such constraint. The indid and status filters are repeated
  /// verbatim in IndexKeysLegacyQuery.
  /// </summary>
  private const string IndexesLegacyQuery =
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
"JOIN sysobjects o WITH(NOLOCK)\r\n" +
"  ON i.id = o.id\r\n" +
"LEFT OUTER JOIN sysobjects co WITH(NOLOCK)\r\n" +
"  ON i.name = co.name AND rtrim(co.xtype) in ('PK','UQ')\r\n" +
"LEFT OUTER JOIN sysconstraints c WITH(NOLOCK)\r\n" +
"  ON co.id = c.constid\r\n" +
"WHERE\r\n" +
"  i.indid > 0\r\n" +
"  AND i.indid <> 255\r\n" +
"  AND (i.status & 0x00000020) = 0\r\n" +
"  AND (o.status & 0x80000000) = 0\r\n" +
"  AND RTRIM(o.xtype) IN ('U','V','IF','TF')\r\n" +
"ORDER BY\r\n" +
"  i.id ASC,\r\n" +
"  i.indid ASC";

  /// <summary>
  /// Returns 21 columns; a literal 0 and NULL sit at ordinals 15 and 16, where
  /// IndexesWithFilterQuery returns has_filter and filter_definition, so both variants share one
  /// column layout. k.* is non-NULL only when the index backs a key constraint, and s.no_recompute
  /// comes from the statistic bearing the index name.
  /// </summary>
  private const string IndexesQuery =
"SELECT\r\n" +
"  i.object_id,\r\n" +
"  i.index_id,\r\n" +
"  i.name,\r\n" +
"  i.type,\r\n" +
"  i.is_primary_key,\r\n" +
"  i.is_unique_constraint,\r\n" +
"  i.is_unique,\r\n" +
"  i.is_disabled,\r\n" +
"  i.is_hypothetical,\r\n" +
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
"JOIN sys.objects o WITH(NOLOCK)\r\n" +
"  ON i.object_id = o.object_id\r\n"+
"LEFT OUTER JOIN sys.stats s WITH(NOLOCK)\r\n" +
"  ON i.object_id = s.object_id AND i.name = s.name\r\n" +
"LEFT OUTER JOIN sys.key_constraints k WITH(NOLOCK)\r\n" +
"  ON i.object_id = k.parent_object_id\r\n" +
"  AND i.index_id = k.unique_index_id\r\n" +
"WHERE\r\n" +
"  i.index_id > 0\r\n" +
"  AND i.type IN (1,2)\r\n" +
"  AND i.is_hypothetical = 0\r\n" +
"  AND RTRIM(o.type) IN ('U','V','IF','TT','FT','TF')\r\n" +
"ORDER BY\r\n" +
"  i.object_id ASC,\r\n" +
"  i.index_id ASC";

  /// <summary>
  /// Same joins, filters and order as IndexesQuery, with the filter flag and definition read from
  /// sys.indexes at ordinals 15 and 16.
  /// </summary>
  private const string IndexesWithFilterQuery =
"SELECT\r\n" +
"  i.object_id,\r\n" +
"  i.index_id,\r\n" +
"  i.name,\r\n" +
"  i.type,\r\n" +
"  i.is_primary_key,\r\n" +
"  i.is_unique_constraint,\r\n" +
"  i.is_unique,\r\n" +
"  i.is_disabled,\r\n" +
"  i.is_hypothetical,\r\n" +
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
"JOIN sys.objects o WITH(NOLOCK)\r\n" +
"  ON i.object_id = o.object_id\r\n"+
"LEFT OUTER JOIN sys.stats s WITH(NOLOCK)\r\n" +
"  ON i.object_id = s.object_id AND i.name = s.name\r\n" +
"LEFT OUTER JOIN sys.key_constraints k WITH(NOLOCK)\r\n" +
"  ON i.object_id = k.parent_object_id\r\n" +
"  AND i.index_id = k.unique_index_id\r\n" +
"WHERE\r\n" +
"  i.index_id > 0\r\n" +
"  AND i.type IN (1,2)\r\n" +
"  AND i.is_hypothetical = 0\r\n" +
"  AND RTRIM(o.type) IN ('U','V','IF','TT','FT','TF')\r\n" +
"ORDER BY\r\n" +
"  i.object_id ASC,\r\n" +
"  i.index_id ASC";

  /// <summary>
  /// For a secondary XML index, using_xml_index_id names the primary XML index it is built on; rows
  /// are ordered by object and index.
  /// </summary>
  private const string XmlIndexesQuery =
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
"ORDER BY object_id ASC, index_id ASC";

  /// <summary>
  /// Finds the internal object whose parent is the indexed table and whose name is built from both
  /// ids, for example table 1234 with index 384000 gives extended_index_1234_384000, and reads
  /// no_recompute from that object's statistic of the same name. Both joins are outer, so
  /// no_recompute is NULL when either is missing.
  /// </summary>
  private const string SpatialIndexesQuery =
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
"ORDER BY i.object_id ASC, i.index_id ASC";

  /// <summary>
  /// Uses the same indid, status and type filters as IndexesLegacyQuery, so every key row belongs
  /// to an index that query returns; INDEXKEY_PROPERTY supplies the descending flag per key
  /// position.
  /// </summary>
  private const string IndexKeysLegacyQuery =
"SELECT\r\n" +
"  k.id,\r\n" +
"  k.indid,\r\n" +
"  k.keyno,\r\n" +
"  k.colid,\r\n" +
"  INDEXKEY_PROPERTY(k.id, k.indid, k.keyno, 'IsDescending')\r\n" +
"FROM sysindexkeys k WITH(NOLOCK)\r\n" +
"JOIN sysindexes i WITH(NOLOCK)\r\n" +
"  ON k.id = i.id AND k.indid = i.indid\r\n" +
"JOIN sysobjects o WITH(NOLOCK)\r\n" +
"  ON k.id = o.id\r\n" +
"WHERE k.indid > 0 AND k.indid <> 255 AND (i.status & 0x00000020) = 0\r\n" +
" AND (o.status & 0x80000000) = 0 AND RTRIM(o.xtype) IN ('U','V','IF','TF')\r\n" +
"ORDER BY\r\n" +
"  k.id ASC,\r\n" +
"  k.indid ASC,\r\n" +
"  k.keyno ASC";

  /// <summary>
  /// Sorted by key_ordinal, which is not selected; included columns have key_ordinal 0, so within
  /// an index they come before the key columns, which then follow in key order.
  /// </summary>
  private const string IndexColumnsQuery =
"SELECT\r\n" +
"  c.object_id,\r\n" +
"  c.index_id,\r\n" +
"  c.index_column_id,\r\n" +
"  c.column_id,\r\n" +
"  c.is_descending_key,\r\n" +
"  c.is_included_column,\r\n" +
"  c.partition_ordinal\r\n" +
"FROM sys.index_columns c WITH(NOLOCK)\r\n" +
"JOIN sys.objects o WITH(NOLOCK)\r\n" +
"  ON c.object_id = o.object_id\r\n" +
"WHERE\r\n" +
"  RTRIM(o.type) IN ('U','V','IF','TT','FT','TF')\r\n" +
"ORDER BY\r\n" +
"  c.object_id,\r\n" +
"  c.index_id,\r\n" +
"  c.key_ordinal";

  /// <summary>
  /// One row per full-text index, naming the table and the unique index it is keyed on; no ORDER BY
  /// is given.
  /// </summary>
  private const string FullTextIndexesQuery =
"SELECT\r\n" +
"  object_id,\r\n" +
"  unique_index_id,\r\n" +
"  is_enabled\r\n" +
"FROM sys.fulltext_indexes WITH(NOLOCK)";

  /// <summary>
  /// Ordered only by object_id, so the order of columns within one table is unspecified.
  /// </summary>
  private const string FullTextIndexColumnsQuery =
"SELECT\r\n" +
"  object_id,\r\n" +
"  column_id,\r\n" +
"  type_column_id,\r\n" +
"  language_id\r\n" +
"FROM sys.fulltext_index_columns WITH(NOLOCK)\r\n" +
"ORDER BY object_id ASC";

  internal const string SetLanguageLegacyQuery =
"DECLARE @lang sysname\r\n" +
"SELECT TOP 1 @lang = Alias FROM master.dbo.syslanguages WHERE lcid = {0}\r\n" +
"IF @lang IS NOT NULL SET LANGUAGE @lang";

  /// <summary>
  /// Same batch over sys.syslanguages; TOP(1) keeps one alias if several rows share the lcid.
  /// </summary>
  internal const string LanguageQuery =
"DECLARE @lang sysname\r\n" +
"SELECT TOP(1) @lang = Alias FROM sys.syslanguages WHERE lcid = {0}\r\n" +
"IF @lang IS NOT NULL SET LANGUAGE @lang";

  /// <summary>
  /// Excludes uid 0 and aliased users and sorts by name.
  /// </summary>
  private const string UsersQuery =
"SELECT uid, name\r\n" +
"FROM sysusers WITH(NOLOCK)\r\n" +
"WHERE uid <> 0 AND isaliased = 0\r\n" +
"ORDER BY name ASC";

  /// <summary>
  /// Returns every schema, system ones included, sorted by name.
  /// </summary>
  private const string SchemasQuery =
"SELECT schema_id, name, principal_id\r\n" +
"FROM sys.schemas WITH(NOLOCK)\r\n" +
"ORDER BY name ASC";

  /// <summary>
  /// The first four columns, schema id, object id, schema name and object name, follow the same
  /// layout as TablesQuery and ViewsQuery.
  /// </summary>
  private const string SequencesQuery =
"SELECT\r\n" +
"  o.schema_id,\r\n" +
"  o.object_id,\r\n" +
"  s.name,\r\n" +
"  o.name,\r\n" +
"  o.current_value,\r\n" +
"  o.precision,\r\n" +
"  o.system_type_id,\r\n" +
"  o.user_type_id\r\n" +
"FROM sys.sequences o WITH(NOLOCK)\r\n" +
"JOIN sys.schemas s WITH(NOLOCK)\r\n"+
"  ON o.schema_id = s.schema_id\r\n"+
"WHERE o.is_ms_shipped = 0 AND RTRIM(o.type) = 'SO'\r\n" +
"ORDER BY s.name ASC, o.name ASC";

  private const string InstanceIdQuery =
"DECLARE @instance_id nvarchar(128)\r\n" +
"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\\\\Microsoft\\\\Microsoft SQL Server\\\\Instance Names\\\\SQL', @instance_name, @instance_id output";

  private const string BackupDirectoryInstanceQuery =
"DECLARE @directory nvarchar(4000)\r\n" +
"DECLARE @reg_key nvarchar(512)\r\n" +
"SET @reg_key = N'Software\\\\Microsoft\\\\Microsoft SQL Server\\\\' + @instance_id + N'\\\\MSSQLServer'\r\n" +
"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', @reg_key, N'BackupDirectory', @directory output\r\n" +
"SELECT @directory";

  /// <summary>
  /// Reads BackupDirectory from a fixed registry path and returns it as a single-row, single-column
  /// result.
  /// </summary>
  private const string BackupDirectoryQuery =
"DECLARE @directory nvarchar(4000)\r\n" +
"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\\\\Microsoft\\\\MSSQLServer\\\\MSSQLServer', N'BackupDirectory', @directory output\r\n" +
"SELECT @directory";

  /// <summary>
  /// Columns one to four carry owner id, object id, owner name and table name, matching the
  /// positions used by TablesQuery.
  /// </summary>
  private const string TablesLegacyQuery =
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

  /// <summary>
  /// Returns 20 columns for user tables not shipped with the server, ordered by schema name, then
  /// table name.
  /// </summary>
  private const string TablesQuery =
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
"JOIN sys.schemas s WITH(NOLOCK)\r\n"+
"  ON o.schema_id = s.schema_id\r\n"+
"WHERE o.is_ms_shipped = 0 AND RTRIM(o.type) = 'U'\r\n" +
"ORDER BY s.name ASC, o.name ASC";

  /// <summary>
  /// Same as TablesQuery with is_tracked_by_cdc and lock_escalation appended as columns 21 and 22.
  /// </summary>
  private const string TablesWithCdcQuery =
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
"JOIN sys.schemas s WITH(NOLOCK)\r\n"+
"  ON o.schema_id = s.schema_id\r\n"+
"WHERE o.is_ms_shipped = 0 AND RTRIM(o.type) = 'U'\r\n" +
"ORDER BY s.name ASC, o.name ASC";

  /// <summary>
  /// Four columns per trigger, ordered by the parent object so each table's triggers are
  /// contiguous.
  /// </summary>
  private const string TriggersLegacyQuery =
"SELECT\r\n" +
"  parent_obj,\r\n" +
"  id,\r\n" +
"  name,\r\n" +
"  status\r\n" +
"FROM sysobjects WITH(NOLOCK)\r\n" +
"WHERE (status & 0x80200000) = 0 AND RTRIM(xtype) = 'TR'\r\n" +
"ORDER BY parent_obj";

  /// <summary>
  /// The inner join to sys.sql_modules drops any trigger without a module row. The computed bit is
  /// 1 when the definition text is NULL, which is what SQL Server reports for modules created WITH
  /// ENCRYPTION.
  /// </summary>
  private const string TriggersQuery =
"SELECT\r\n" +
"  tr.parent_class\r\n" +
" ,tr.parent_id\r\n" +
" ,tr.[object_id]\r\n" +
" ,tr.name\r\n" +
" ,tr.is_instead_of_trigger\r\n" +
" ,tr.is_disabled\r\n" +
" ,CASE WHEN sm.[definition] IS NULL THEN CAST(1 AS bit) ELSE CAST(0 AS bit) END \r\n" +
" ,sm.execute_as_principal_id\r\n" +
" ,sm.is_schema_bound\r\n" +
" ,sm.uses_ansi_nulls\r\n" +
" ,sm.uses_quoted_identifier\r\n" +
"FROM sys.triggers tr WITH (NOLOCK)\r\n" +
"JOIN sys.sql_modules sm WITH (NOLOCK) ON sm.[object_id] = tr.[object_id]\r\n" +
"WHERE tr.is_ms_shipped = 0\r\n" +
"ORDER BY tr.parent_id ASC";

  /// <summary>
  /// One row per trigger and firing event, so a trigger on INSERT and UPDATE yields two rows; no
  /// ORDER BY is given.
  /// </summary>
  private const string TriggerEventsQuery =
"SELECT\r\n" +
"\tte.[object_id]\r\n" +
"\t,te.type_desc\r\n" +
"\t,te.is_first\r\n" +
"\t,te.is_last\r\n" +
"FROM sys.trigger_events te WITH (NOLOCK)";

  /// <summary>
  /// Keeps systypes rows with usertype above 255 and sorts them by name.
  /// </summary>
  private const string UserTypesLegacyQuery =
"SELECT\r\n" +
"  t.xtype,\r\n" +
"  t.xusertype,\r\n" +
"  t.uid,\r\n" +
"  t.name,\r\n" +
"  t.length,\r\n" +
"  t.xprec,\r\n" +
"  t.xscale,\r\n" +
"  t.collation,\r\n" +
"  t.allownulls,\r\n" +
"  t.tdefault,\r\n" +
"  t.domain\r\n" +
"FROM systypes t WITH(NOLOCK)\r\n" +
"WHERE t.usertype > 255\r\n" +
"ORDER BY t.name ASC";

  /// <summary>
  /// Returns 18 columns; the seventh and last are literal 0 values rather than catalog data. The
  /// assembly_types outer join leaves the assembly columns NULL for types not backed by an
  /// assembly.
  /// </summary>
  private const string UserDefinedTypesQuery =
"SELECT\r\n" +
"  t.system_type_id,\r\n" +
"  t.user_type_id,\r\n" +
"  t.schema_id,\r\n" +
"  t.name,\r\n" +
"  t.principal_id,\r\n" +
"  t.is_assembly_type,\r\n" +
"  0,\r\n" +
"  t.max_length,\r\n" +
"  t.precision,\r\n" +
"  t.scale,\r\n" +
"  t.collation_name,\r\n" +
"  t.is_nullable,\r\n" +
"  t.default_object_id,\r\n" +
"  at.assembly_id,\r\n" +
"  at.assembly_class,\r\n" +
"  at.is_binary_ordered,\r\n" +
"  at.is_fixed_length,\r\n" +
"  0\r\n" +
"FROM sys.types t WITH(NOLOCK)\r\n" +
"LEFT OUTER JOIN sys.assembly_types at WITH(NOLOCK)\r\n" +
"  ON t.user_type_id = at.user_type_id\r\n" +
"WHERE t.is_user_defined <> 0\r\n" +
"ORDER BY t.schema_id ASC, t.name ASC";

  /// <summary>
  /// Adds rule_object_id and, through an outer join to sys.table_types, type_table_object_id, which
  /// is NULL unless the type is a table type; the column count is 19.
  /// </summary>
  private const string UserDefinedTypesWithTablesQuery =
"SELECT\r\n" +
"  t.system_type_id,\r\n" +
"  t.user_type_id,\r\n" +
"  t.schema_id,\r\n" +
"  t.name,\r\n" +
"  t.principal_id,\r\n" +
"  t.is_assembly_type,\r\n" +
"  t.is_table_type,\r\n" +
"  t.max_length,\r\n" +
"  t.precision,\r\n" +
"  t.scale,\r\n" +
"  t.collation_name,\r\n" +
"  t.is_nullable,\r\n" +
"  t.default_object_id,\r\n" +
"  t.rule_object_id,\r\n" +
"  at.assembly_id,\r\n" +
"  at.assembly_class,\r\n" +
"  at.is_binary_ordered,\r\n" +
"  at.is_fixed_length,\r\n" +
"  tt.type_table_object_id\r\n" +
"FROM sys.types t WITH(NOLOCK)\r\n" +
"LEFT OUTER JOIN sys.assembly_types at WITH(NOLOCK)\r\n" +
"  ON t.user_type_id = at.user_type_id\r\n" +
"LEFT OUTER JOIN sys.table_types tt WITH(NOLOCK)\r\n" +
"  ON t.user_type_id = tt.user_type_id\r\n" +
"WHERE t.is_user_defined <> 0\r\n" +
"ORDER BY t.schema_id ASC, t.name ASC";

  /// <summary>
  /// Same layout as TablesLegacyQuery minus replinfo, with a different status mask and xtype 'V'.
  /// </summary>
  private const string ViewsLegacyQuery =
"SELECT\r\n" +
"  u.uid,\r\n" +
"  o.id,\r\n" +
"  u.name,\r\n" +
"  o.name,\r\n" +
"  o.status\r\n" +
"FROM sysobjects o WITH(NOLOCK)\r\n" +
"JOIN sysusers u WITH(NOLOCK) ON o.uid = u.uid\r\n" +
"WHERE (o.status & 0x80000000) = 0 AND RTRIM(o.xtype) = 'V'\r\n" +
"ORDER BY u.name ASC, o.name ASC";

  /// <summary>
  /// The sql_modules join is outer, so a view without a module row is still returned with its four
  /// module flags NULL.
  /// </summary>
  private const string ViewsQuery =
"SELECT\r\n" +
"  v.schema_id,\r\n" +
"  v.object_id,\r\n" +
"  s.name,\r\n" +
"  v.name,\r\n" +
"  v.principal_id,\r\n" +
"  v.create_date,\r\n" +
"  v.modify_date,\r\n" +
"  v.has_opaque_metadata,\r\n" +
"  v.with_check_option,\r\n" +
"  m.uses_ansi_nulls,\r\n" +
"  m.uses_quoted_identifier,\r\n" +
"  m.is_schema_bound,\r\n" +
"  m.uses_database_collation,\r\n" +
"  v.is_published,\r\n" +
"  v.is_schema_published,\r\n" +
"  v.is_replicated,\r\n" +
"  v.has_replication_filter,\r\n" +
"  v.has_unchecked_assembly_data\r\n" +
"FROM sys.views v WITH(NOLOCK)\r\n" +
"JOIN sys.schemas s WITH(NOLOCK)\r\n"+
"  ON v.schema_id = s.schema_id\r\n"+
"LEFT OUTER JOIN sys.sql_modules m WITH(NOLOCK)\r\n" +
"  ON v.object_id = m.object_id\r\n" +
"ORDER BY s.name ASC, v.name ASC";

  /// <summary>
  /// Same as ViewsQuery with is_tracked_by_cdc appended as the 19th column.
  /// </summary>
  private const string ViewsWithCdcQuery =
"SELECT\r\n" +
"  v.schema_id,\r\n" +
"  v.object_id,\r\n" +
"  s.name,\r\n" +
"  v.name,\r\n" +
"  v.principal_id,\r\n" +
"  v.create_date,\r\n" +
"  v.modify_date,\r\n" +
"  v.has_opaque_metadata,\r\n" +
"  v.with_check_option,\r\n" +
"  m.uses_ansi_nulls,\r\n" +
"  m.uses_quoted_identifier,\r\n" +
"  m.is_schema_bound,\r\n" +
"  m.uses_database_collation,\r\n" +
"  v.is_published,\r\n" +
"  v.is_schema_published,\r\n" +
"  v.is_replicated,\r\n" +
"  v.has_replication_filter,\r\n" +
"  v.has_unchecked_assembly_data,\r\n" +
"  v.is_tracked_by_cdc\r\n" +
"FROM sys.views v WITH(NOLOCK)\r\n" +
"JOIN sys.schemas s WITH(NOLOCK)\r\n"+
"  ON v.schema_id = s.schema_id\r\n"+
"LEFT OUTER JOIN sys.sql_modules m WITH(NOLOCK)\r\n" +
"  ON v.object_id = m.object_id\r\n" +
"ORDER BY s.name ASC, v.name ASC";

  /// <summary>
  /// Returns a BINARY_CHECKSUM of the collection's namespace text instead of the text itself;
  /// COALESCE turns a NULL namespace into the empty string before hashing. The full text is read by
  /// XmlSchemaDefinitionsQuery under the same id filter.
  /// </summary>
  private const string XmlSchemaCollectionsQuery =
"SELECT\r\n" +
"  x.schema_id,\r\n" +
"  x.xml_collection_id,\r\n" +
"  s.name,\r\n" +
"  x.name,\r\n" +
"  x.principal_id,\r\n" +
"  BINARY_CHECKSUM(CAST(COALESCE(XML_SCHEMA_NAMESPACE(s.name, x.name), '') AS NVARCHAR(max)))\r\n" +
"FROM sys.xml_schema_collections x WITH(NOLOCK)\r\n" +
"JOIN sys.schemas s WITH(NOLOCK)\r\n"+
"  ON x.schema_id = s.schema_id\r\n" +
"WHERE\r\n" +
"  x.xml_collection_id > 0xFFFF\r\n" +
"ORDER BY\r\n" +
"  s.name ASC,\r\n" +
"  x.name ASC";

  private const string ConnectionKeyword =
"Connection";

  /// <summary>
  /// Ten columns, in the same order as ServerPrincipalsQuery, so both results share one layout.
  /// </summary>
  private const string SqlLoginsQuery =
"SELECT\r\n" +
"  name\r\n" +
" ,principal_id\r\n" +
" ,[sid]\r\n" +
" ,[type]\r\n" +
" ,is_disabled\r\n" +
" ,default_database_name\r\n" +
" ,default_language_name\r\n" +
" ,is_policy_checked\r\n" +
" ,is_expiration_checked\r\n" +
" ,password_hash\r\n" +
"FROM sys.sql_logins WITH (NOLOCK)\r\n" +
"ORDER BY name";

  /// <summary>
  /// The left join to sys.sql_logins leaves is_policy_checked, is_expiration_checked and
  /// password_hash NULL for principals that are not SQL logins; principals of type 'R' are
  /// excluded.
  /// </summary>
  private const string ServerPrincipalsQuery =
"SELECT\r\n" +
"  sp.name\r\n" +
" ,sp.principal_id\r\n" +
" ,sp.[sid]\r\n" +
" ,sp.[type]\r\n" +
" ,sp.is_disabled\r\n" +
" ,sp.default_database_name\r\n" +
" ,sp.default_language_name\r\n" +
" ,sl.is_policy_checked\r\n" +
" ,sl.is_expiration_checked\r\n" +
" ,sl.password_hash\r\n" +
"FROM sys.server_principals sp WITH (NOLOCK)\r\n" +
"LEFT JOIN sys.sql_logins sl WITH (NOLOCK) ON sl.principal_id = sp.principal_id\r\n" +
"WHERE sp.type <> 'R'\r\n" +
"ORDER BY sp.name";

  /// <summary>
  /// Seven columns for all database principals, roles and fixed roles included, sorted by name.
  /// </summary>
  private const string DatabasePrincipalsQuery =
"SELECT\r\n" +
"  name\r\n" +
" ,principal_id\r\n" +
" ,[type]\r\n" +
" ,default_schema_name\r\n" +
" ,owning_principal_id\r\n" +
" ,is_fixed_role\r\n" +
" ,[sid]\r\n" +
"FROM sys.database_principals WITH (NOLOCK)\r\n" +
"ORDER BY name";

  /// <summary>
  /// Same seven columns plus SUSER_SNAME(Sid) as the eighth, resolving each SID to its server login
  /// name.
  /// </summary>
  private const string DatabasePrincipalsWithSidQuery =
"SELECT\r\n" +
"  name\r\n" +
" ,principal_id\r\n" +
" ,[type]\r\n" +
" ,default_schema_name\r\n" +
" ,owning_principal_id\r\n" +
" ,is_fixed_role\r\n" +
" ,[sid]\r\n" +
" ,SUSER_SNAME(Sid)\r\n" +
"FROM sys.database_principals WITH (NOLOCK)\r\n" +
"ORDER BY name";

  /// <summary>
  /// One row per membership, pairing a role with a member principal; no ORDER BY is given.
  /// </summary>
  private const string RoleMembersQuery =
"SELECT\r\n" +
"  role_principal_id\r\n" +
" ,member_principal_id\r\n" +
"FROM sys.database_role_members WITH (NOLOCK)";

  /// <summary>
  /// Only rows with a major_id of zero or more are returned.
  /// </summary>
  private const string DatabasePermissionsQuery =
"SELECT\r\n" +
"  class\r\n" +
" ,major_id\r\n" +
" ,minor_id\r\n" +
" ,grantee_principal_id\r\n" +
" ,grantor_principal_id\r\n" +
" ,permission_name\r\n" +
" ,[state]\r\n" +
"FROM sys.database_permissions WITH (NOLOCK)\r\n" +
"WHERE major_id >= 0";

  /// <summary>
  /// Both joins are LEFT, so an object of the listed types without a module row or numbered
  /// procedure still appears; the computed bit is 1 when its definition text is NULL, and
  /// procedure_number is NULL for objects with no numbered_procedures row.
  /// </summary>
  private const string ModulesQuery =
"SELECT\r\n" +
"  so.[type]\r\n" +
" ,so.name\r\n" +
" ,so.[object_id]\r\n" +
" ,so.principal_id\r\n" +
" ,so.[schema_id]\r\n" +
" ,CASE WHEN sm.[definition] IS NULL THEN CAST(1 AS bit) ELSE CAST(0 AS bit) END \r\n" +
" ,sm.uses_ansi_nulls\r\n" +
" ,sm.uses_quoted_identifier\r\n" +
" ,sm.is_schema_bound\r\n" +
" ,sm.execute_as_principal_id\r\n" +
" ,nm.procedure_number\r\n" +
"FROM sys.objects so WITH (NOLOCK)\r\n" +
"LEFT JOIN sys.sql_modules sm WITH (NOLOCK) ON sm.[object_id] = so.[object_id]\r\n" +
"LEFT JOIN sys.numbered_procedures nm WITH (NOLOCK) ON nm.[object_id] = so.[object_id]\r\n" +
"WHERE so.is_ms_shipped = 0 AND RTRIM(so.[type]) IN ('FN', 'IF', 'TF', 'P', 'RF')";

  /// <summary>
  /// Covers the assembly-backed types FS, FT and PC; the left join keeps the object even when no
  /// assembly_modules row matches, leaving the assembly columns NULL.
  /// </summary>
  private const string AssemblyModulesQuery =
"SELECT\r\n" +
"  so.[type]\r\n" +
" ,so.name\r\n" +
" ,so.[object_id]\r\n" +
" ,so.principal_id\r\n" +
" ,so.[schema_id]\r\n" +
" ,am.assembly_id\r\n" +
" ,am.assembly_class\r\n" +
" ,am.assembly_method\r\n" +
" ,am.execute_as_principal_id\r\n" +
"FROM sys.objects so WITH (NOLOCK)\r\n" +
"LEFT JOIN sys.assembly_modules am WITH (NOLOCK) ON am.[object_id] = so.[object_id]\r\n" +
"WHERE so.is_ms_shipped = 0 AND RTRIM(so.[type]) IN ('FS', 'FT', 'PC')";

  /// <summary>
  /// The lines starting with "--" are T-SQL comments; the \r\n at the end of each line ends them,
  /// so the columns that follow still parse. Without those line breaks is_readonly and the FROM
  /// clause would be commented out.
  /// </summary>
  private const string ParametersQuery =
"SELECT\r\n" +
"  [object_id]\r\n" +
" ,[name]\r\n" +
" ,parameter_id\r\n" +
" ,system_type_id\r\n" +
" ,user_type_id\r\n" +
" ,max_length\r\n" +
" ,[precision]\r\n" +
" ,scale\r\n" +
" ,is_output\r\n" +
" ,is_cursor_ref\r\n" +
" --,has_default_value\r\n" +
" ,is_xml_document\r\n" +
" --,default_value\r\n" +
" --,xml_collection_id\r\n" +
" ,is_readonly\r\n" +
"FROM sys.parameters WITH (NOLOCK)\r\n" +
"ORDER BY [object_id]";

  /// <summary>
  /// Same as ParametersQuery without is_readonly, so it returns ten columns instead of eleven.
  /// </summary>
  private const string ParametersLegacyQuery =
"SELECT\r\n" +
"  [object_id]\r\n" +
" ,[name]\r\n" +
" ,parameter_id\r\n" +
" ,system_type_id\r\n" +
" ,user_type_id\r\n" +
" ,max_length\r\n" +
" ,[precision]\r\n" +
" ,scale\r\n" +
" ,is_output\r\n" +
" ,is_cursor_ref\r\n" +
" --,has_default_value\r\n" +
" ,is_xml_document\r\n" +
" --,default_value\r\n" +
" --,xml_collection_id\r\n" +
"FROM sys.parameters WITH (NOLOCK)\r\n" +
"ORDER BY [object_id]";

  /// <summary>
  /// Aliases the result to definition, major_id and minor_id, the same names
  /// XmlSchemaDefinitionsQuery uses. COALESCE gives minor_id 0 for modules with no numbered
  /// procedure, and a module with several numbered_procedures rows yields one row per number.
  /// </summary>
  private const string ModuleDefinitionsQuery =
"SELECT\r\n" +
"  sm.[definition] AS [definition]\r\n" +
" ,sm.[object_id] AS [major_id]\r\n" +
" ,COALESCE(nm.procedure_number, 0) AS [minor_id]\r\n" +
"FROM sys.sql_modules sm WITH (NOLOCK)\r\n" +
"LEFT OUTER JOIN sys.numbered_procedures nm WITH (NOLOCK) ON sm.[object_id] = nm.[object_id]\r\n" +
"WHERE sm.[definition] IS NOT NULL";

  /// <summary>
  /// Uses the same xml_collection_id filter as XmlSchemaCollectionsQuery, so it returns the full
  /// namespace text for exactly the collections that query checksums.
  /// </summary>
  private const string XmlSchemaDefinitionsQuery =
"SELECT\r\n" +
"  CAST(XML_SCHEMA_NAMESPACE(s.name, x.name) AS NVARCHAR(max)) AS [definition]\r\n" +
" ,x.xml_collection_id AS [major_id]\r\n" +
" ,x.schema_id AS [minor_id]\r\n" +
"FROM sys.xml_schema_collections x WITH(NOLOCK)\r\n" +
"JOIN sys.schemas s WITH(NOLOCK)\r\n"+
"  ON x.schema_id = s.schema_id\r\n" +
"WHERE\r\n" +
"  x.xml_collection_id > 0xFFFF";

  /// <summary>
  /// Same text as CheckConstraintsLegacyQuery except for the xtype filter 'D', giving the same five
  /// columns for defaults.
  /// </summary>
  private const string ConstraintDefaultsQuery =
"SELECT\r\n" +
" o.name,\r\n" +
" o.id,\r\n" +
" o.parent_obj,\r\n" +
" c.colid,\r\n" +
" o.status\r\n" +
"FROM sysobjects o WITH(NOLOCK)\r\n" +
"JOIN sysconstraints c WITH(NOLOCK)\r\n"+
"  ON o.id = c.constid\r\n"+
"WHERE RTRIM(xtype)='D'\r\n" +
"ORDER BY o.parent_obj ASC, o.name ASC";

  /// <summary>
  /// Ordered by parent table and column, matching CheckConstraintsQuery; definition holds the
  /// default expression text.
  /// </summary>
  private const string DefaultConstraintsQuery =
"SELECT\r\n" +
"  name\r\n" +
" ,[object_id]\r\n" +
" ,parent_object_id\r\n" +
" ,parent_column_id\r\n" +
" ,[definition]\r\n" +
" ,is_system_named\r\n" +
"FROM sys.default_constraints WITH (NOLOCK)\r\n" +
"ORDER BY parent_object_id, parent_column_id";

  /// <summary>
  /// Connection details and initialization flags are private to this class, while the server
  /// information, scheduler and current task fields are protected, so derived classes can read them
  /// too.
  /// </summary>
  private string connectionString;
  private string DatabaseName;
  private bool IsAdminConnection;
  private SqlConnection connection;
  private bool IsInitialized;
  private bool IsAsync;
  protected SqlServerInfo serverInfo;
  protected SqlServerVersionInfo serverInfo2;
  protected SqlServerVersionInfo Context;
  protected TaskScheduler Scheduler;
  protected Devart.Parallel.IAsyncTask currentTask;

  }
