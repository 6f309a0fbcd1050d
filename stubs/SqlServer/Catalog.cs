// Plain stand-in for SQL Server / Azure SQL Database (host stand-in for the tests): catalog views computed from what the databases hold.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
  /// <summary>A relation: column names, types and rows.</summary>
  class Rel
  {
    public List<string> Names = new(); public List<SqlType> Types = new(); public List<object[]> Rows = new();
  }

  static class Catalog
  {
    const string Obj = "name:s object_id:i principal_id:i? schema_id:i parent_object_id:i type:c2 type_desc:n60 create_date:d modify_date:d is_ms_shipped:b is_published:b is_schema_published:b ";
    const string Ix = "object_id:i name:s? index_id:i type:t type_desc:n60 is_unique:b data_space_id:i ignore_dup_key:b is_primary_key:b is_unique_constraint:b fill_factor:t is_padded:b is_disabled:b is_hypothetical:b allow_row_locks:b allow_page_locks:b has_filter:b filter_definition:nm? ";
    const string Ds = "name:s data_space_id:i type:c2 type_desc:n60 is_default:b is_system:b ";
    const string Ty = "name:s system_type_id:t user_type_id:i schema_id:i principal_id:i? max_length:h precision:t scale:t collation_name:s? is_nullable:b is_user_defined:b is_assembly_type:b default_object_id:i rule_object_id:i is_table_type:b ";

    static readonly Dictionary<string, string> specs = new(StringComparer.OrdinalIgnoreCase)
    {
      ["databases"] = "database_id:i name:s create_date:d compatibility_level:t collation_name:s? state:t state_desc:n60 source_database_id:i? is_read_only:b owner_sid:vb85 user_access:t is_auto_close_on:b is_auto_shrink_on:b is_auto_create_stats_on:b is_auto_update_stats_on:b is_auto_update_stats_async_on:b snapshot_isolation_state:t is_read_committed_snapshot_on:b recovery_model:t page_verify_option:t is_ansi_null_default_on:b is_ansi_nulls_on:b is_ansi_padding_on:b is_ansi_warnings_on:b is_arithabort_on:b is_concat_null_yields_null_on:b is_numeric_roundabort_on:b is_quoted_identifier_on:b is_recursive_triggers_on:b is_cursor_close_on_commit_on:b is_local_cursor_default:b is_fulltext_enabled:b is_trustworthy_on:b is_db_chaining_on:b is_parameterization_forced:b service_broker_guid:g is_broker_enabled:b is_date_correlation_on:b is_encrypted:b is_honor_broker_priority_on:b",
      ["dm_database_copies"] = "database_id:i start_date:d modify_date:d percent_complete:r error_code:i? error_desc:n4096? error_severity:i? error_state:i? partner_server:s partner_database:s",
      ["syslanguages"] = "langid:h dateformat:nc3 datefirst:t upgrade:i name:s alias:s months:n372 shortmonths:n132 days:n217 lcid:i msglangid:h",
      ["schemas"] = "name:s schema_id:i principal_id:i?",
      ["database_principals"] = "name:s principal_id:i type:c1 type_desc:n60 default_schema_name:s? create_date:d modify_date:d owning_principal_id:i? sid:vb85? is_fixed_role:b",
      ["database_role_members"] = "role_principal_id:i member_principal_id:i",
      ["database_permissions"] = "class:t class_desc:n60 major_id:i minor_id:i grantee_principal_id:i grantor_principal_id:i type:c4 permission_name:n128 state:c1 state_desc:n60",
      ["sql_logins"] = "name:s principal_id:i sid:vb85 type:c1 type_desc:n60 is_disabled:b create_date:d modify_date:d default_database_name:s default_language_name:s is_policy_checked:b is_expiration_checked:b password_hash:vb256",
      ["server_principals"] = "name:s principal_id:i sid:vb85 type:c1 type_desc:n60 is_disabled:b create_date:d modify_date:d default_database_name:s default_language_name:s",
      ["objects"] = Obj,
      ["tables"] = Obj + "lob_data_space_id:i filestream_data_space_id:i? max_column_id_used:i lock_on_bulk_load:b uses_ansi_nulls:b is_replicated:b has_replication_filter:b is_merge_published:b is_sync_tran_subscribed:b has_unchecked_assembly_data:b text_in_row_limit:i large_value_types_out_of_row:b is_tracked_by_cdc:b lock_escalation:t lock_escalation_desc:n60",
      ["views"] = Obj + "is_replicated:b has_replication_filter:b has_opaque_metadata:b has_unchecked_assembly_data:b with_check_option:b is_date_correlation_view:b is_tracked_by_cdc:b",
      ["columns"] = "object_id:i name:s column_id:i system_type_id:t user_type_id:i max_length:h precision:t scale:t collation_name:s? is_nullable:b is_ansi_padded:b is_rowguidcol:b is_identity:b is_computed:b is_filestream:b is_replicated:b is_non_sql_subscribed:b is_merge_published:b is_dts_replicated:b is_xml_document:b xml_collection_id:i default_object_id:i rule_object_id:i is_sparse:b is_column_set:b",
      ["identity_columns"] = "object_id:i name:s column_id:i seed_value:v increment_value:v last_value:v is_not_for_replication:b",
      ["computed_columns"] = "object_id:i name:s column_id:i definition:nm uses_database_collation:b is_persisted:b",
      ["default_constraints"] = Obj + "parent_column_id:i definition:nm is_system_named:b",
      ["check_constraints"] = Obj + "is_disabled:b is_not_for_replication:b is_not_trusted:b parent_column_id:i definition:nm uses_database_collation:b is_system_named:b",
      ["key_constraints"] = Obj + "unique_index_id:i is_system_named:b",
      ["foreign_keys"] = Obj + "referenced_object_id:i key_index_id:i is_disabled:b is_not_for_replication:b is_not_trusted:b delete_referential_action:t delete_referential_action_desc:n60 update_referential_action:t update_referential_action_desc:n60 is_system_named:b",
      ["foreign_key_columns"] = "constraint_object_id:i constraint_column_id:i parent_object_id:i parent_column_id:i referenced_object_id:i referenced_column_id:i",
      ["indexes"] = Ix,
      ["index_columns"] = "object_id:i index_id:i index_column_id:i column_id:i key_ordinal:t partition_ordinal:t is_descending_key:b is_included_column:b",
      ["stats"] = "object_id:i name:s stats_id:i auto_created:b user_created:b no_recompute:b has_filter:b filter_definition:nm?",
      ["stats_columns"] = "object_id:i stats_id:i stats_column_id:i column_id:i",
      ["partitions"] = "partition_id:l object_id:i index_id:i partition_number:i hobt_id:l rows:l data_compression:t data_compression_desc:n60",
      ["sql_modules"] = "object_id:i definition:nm uses_ansi_nulls:b uses_quoted_identifier:b is_schema_bound:b uses_database_collation:b is_recompiled:b null_on_null_input:b execute_as_principal_id:i?",
      ["numbered_procedures"] = "object_id:i procedure_number:h definition:nm",
      ["parameters"] = "object_id:i name:s parameter_id:i system_type_id:t user_type_id:i max_length:h precision:t scale:t is_output:b is_cursor_ref:b has_default_value:b is_xml_document:b default_value:v xml_collection_id:i is_readonly:b",
      ["synonyms"] = Obj + "base_object_name:n1035",
      ["types"] = Ty,
      ["assembly_types"] = Ty + "assembly_id:i assembly_class:s is_binary_ordered:b is_fixed_length:b prog_id:n40 assembly_qualified_name:n4000",
      ["table_types"] = Ty + "type_table_object_id:i",
      ["spatial_indexes"] = Ix + "spatial_index_type:t spatial_index_type_desc:n60 tessellation_scheme:s",
      ["spatial_index_tessellations"] = "object_id:i index_id:i tessellation_scheme:s bounding_box_xmin:f? bounding_box_ymin:f? bounding_box_xmax:f? bounding_box_ymax:f? level_1_grid:h? level_2_grid:h? level_3_grid:h? level_4_grid:h? cells_per_object:i?",
      ["xml_indexes"] = Ix + "using_xml_index_id:i? secondary_type:c1? secondary_type_desc:n60?",
      ["xml_schema_collections"] = "xml_collection_id:i schema_id:i principal_id:i? name:s create_date:d modify_date:d",
      ["fulltext_indexes"] = "object_id:i unique_index_id:i fulltext_catalog_id:i is_enabled:b",
      ["fulltext_index_columns"] = "object_id:i column_id:i type_column_id:i? language_id:i",
      ["triggers"] = "name:s object_id:i parent_class:t parent_class_desc:n60 parent_id:i type:c2 type_desc:n60 create_date:d modify_date:d is_ms_shipped:b is_disabled:b is_not_for_replication:b is_instead_of_trigger:b",
      ["trigger_events"] = "object_id:i type:i type_desc:n60 is_first:b is_last:b event_group_type:i? event_group_type_desc:n60?",
      ["sql_expression_dependencies"] = "referencing_id:i referencing_minor_id:i referencing_class:t? referencing_class_desc:n60 is_schema_bound_reference:b referenced_class:t? referenced_class_desc:n60 referenced_server_name:s? referenced_database_name:s? referenced_schema_name:s? referenced_entity_name:s? referenced_id:i? referenced_minor_id:i is_caller_dependent:b is_ambiguous:b",
      ["data_spaces"] = Ds,
      ["filegroups"] = Ds + "filegroup_guid:g? log_filegroup_id:i? is_read_only:b",
      ["partition_schemes"] = Ds + "function_id:i",
      ["extended_properties"] = "class:t class_desc:n60 major_id:i minor_id:i name:s value:v?",
      ["fn_helpcollations"] = "name:s description:n1000",
      ["fn_listextendedproperty"] = "objtype:s objname:s name:s value:v?",
    };

    static SqlType T(string t) => t switch
    {
      "s" => SqlType.SysName, "i" => SqlType.Int, "b" => SqlType.Bit, "t" => SqlType.TinyInt, "h" => SqlType.SmallInt, "l" => SqlType.BigInt,
      "d" => SqlType.DateTime, "g" => SqlType.Guid, "v" => SqlType.Variant, "f" => SqlType.Float, "r" => new SqlType("real"), "nm" => SqlType.NMax,
      _ when t.StartsWith("vb") => new SqlType("varbinary", int.Parse(t[2..])),
      _ when t.StartsWith("nc") => new SqlType("nchar", int.Parse(t[2..])),
      _ when t.StartsWith("c") => new SqlType("char", int.Parse(t[1..])),
      _ when t.StartsWith("n") => new SqlType("nvarchar", int.Parse(t[1..])),
      _ => throw new InvalidOperationException(t)
    };

    public static bool Has(string name) => specs.ContainsKey(name);

    static Dictionary<string, object> R(params object[] kv)
    {
      var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
      for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
      return d;
    }

    static readonly Dictionary<string, string> typeDesc = new() { ["U"] = "USER_TABLE", ["PK"] = "PRIMARY_KEY_CONSTRAINT", ["UQ"] = "UNIQUE_CONSTRAINT", ["F"] = "FOREIGN_KEY_CONSTRAINT", ["D"] = "DEFAULT_CONSTRAINT", ["C"] = "CHECK_CONSTRAINT", ["FN"] = "SQL_SCALAR_FUNCTION", ["IF"] = "SQL_INLINE_TABLE_VALUED_FUNCTION", ["TF"] = "SQL_TABLE_VALUED_FUNCTION", ["V"] = "VIEW", ["P"] = "SQL_STORED_PROCEDURE" };
    static readonly string[] actions = { "NO_ACTION", "CASCADE", "SET_NULL", "SET_DEFAULT" };

    static Dictionary<string, object> O(int id, string name, int schema, int parent, string type, DateTime created) =>
      R("name", name, "object_id", id, "schema_id", schema, "parent_object_id", parent, "type", type, "type_desc", typeDesc.GetValueOrDefault(type, type), "create_date", created, "modify_date", created);

    /// <summary>Builds the view <paramref name="name"/> (without "sys.") for the database <paramref name="db"/>.</summary>
    public static Rel Build(string name, Server srv, Database db)
    {
      var rel = new Rel();
      var cols = specs[name].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split(':')).ToList();
      foreach (var c in cols) { rel.Names.Add(c[0]); rel.Types.Add(T(c[1].TrimEnd('?'))); }
      foreach (var r in Rows(name.ToLowerInvariant(), srv, db))
      {
        var row = new object[cols.Count];
        // A column that the row does not set comes out here as null, false or zero, whatever SQL
        // Server would report for it, so flags such as auto_created and is_ms_shipped are never
        // true in this stub.
        for (int i = 0; i < cols.Count; i++)
          row[i] = r.TryGetValue(cols[i][0], out var v) ? v : cols[i][1].EndsWith("?") || rel.Types[i].IsString || rel.Types[i].IsBinary || rel.Types[i].Name is "sql_variant" or "uniqueidentifier" or "datetime" ? null
            : rel.Types[i].Name == "bit" ? false : Query.Convert(0, rel.Types[i]);
        rel.Rows.Add(row);
      }
      return rel;
    }

    static IEnumerable<Dictionary<string, object>> Rows(string name, Server srv, Database db)
    {
      var tables = db.Tables;
      // Names that have a column list but no case below yield no rows in this stub, while SQL
      // Server lists what the database holds. Such names include triggers, synonyms, xml_indexes
      // and extended_properties.
      switch (name)
      {
        case "databases":
          foreach (var d in srv.Databases)
          {
            bool copying = d.CopyUntil > DateTime.UtcNow;
            // compatibility_level is 110, owner_sid is a single byte and is_ansi_nulls_on is false
            // for every database in this stub, while SQL Server reports each database's own
            // settings.
            yield return R("database_id", d.Id, "name", d.Name, "create_date", d.Created, "compatibility_level", (byte)110, "collation_name", d.Collation,
              "state", (byte)(copying ? 7 : 0), "state_desc", copying ? "COPYING" : "ONLINE", "owner_sid", new byte[] { 1 }, "is_auto_create_stats_on", true,
              "is_auto_update_stats_on", true, "snapshot_isolation_state", (byte)(srv.Azure ? 1 : 0), "is_read_committed_snapshot_on", srv.Azure,
              "recovery_model", (byte)(srv.Azure ? 1 : 3), "page_verify_option", (byte)2, "is_ansi_nulls_on", false, "service_broker_guid", d.Broker);
          }
          break;
        case "dm_database_copies":
          foreach (var d in srv.Databases.Where(d => d.CopyUntil > DateTime.UtcNow))
            yield return R("database_id", d.Id, "start_date", d.Created, "modify_date", DateTime.Now, "percent_complete", 50f, "partner_server", "127.0.0.1", "partner_database", d.Name);
          break;
        case "syslanguages":
          // Only us_english is listed, while SQL Server returns a row for each of its languages.
          yield return R("langid", (short)0, "dateformat", "mdy", "datefirst", (byte)7, "name", "us_english", "alias", "English", "lcid", 1033, "msglangid", (short)1033,
            "months", "January,February,March,April,May,June,July,August,September,October,November,December", "shortmonths", "Jan,Feb,Mar,Apr,May,Jun,Jul,Aug,Sep,Oct,Nov,Dec",
            "days", "Monday,Tuesday,Wednesday,Thursday,Friday,Saturday,Sunday");
          break;
        case "schemas":
          foreach (var s in db.Schemas) yield return R("name", s.Name, "schema_id", s.Id, "principal_id", s.Owner);
          break;
        case "database_principals":
          // The same six principals appear in every database in this stub, each with a one-byte
          // sid taken from its id. SQL Server lists the database's real users and all its fixed
          // roles, such as db_datareader.
          foreach (var (n, id, t, sch, fixedRole) in new[] { ("public", 0, "R", (string)null, false), ("dbo", 1, "S", "dbo", false), ("guest", 2, "S", "guest", false),
            ("INFORMATION_SCHEMA", 3, "S", null, false), ("sys", 4, "S", null, false), ("db_owner", 16384, "R", null, true) })
            yield return R("name", n, "principal_id", id, "type", t, "type_desc", t == "R" ? "DATABASE_ROLE" : "SQL_USER", "default_schema_name", sch, "create_date", db.Created,
              "modify_date", db.Created, "owning_principal_id", t == "R" ? 1 : null, "sid", t == "R" ? null : new byte[] { (byte)id }, "is_fixed_role", fixedRole);
          break;
        case "sql_logins":
          // Only master yields a row here, and only for the server's own login, with a fixed
          // two-byte hash, while SQL Server lists every SQL login.
          if (db.Name == "master")
            yield return R("name", srv.Login, "principal_id", 1, "sid", new byte[] { 1 }, "type", "S", "type_desc", "SQL_LOGIN", "create_date", db.Created, "modify_date", db.Created,
              "default_database_name", "master", "default_language_name", "us_english", "password_hash", new byte[] { 2, 0 });
          break;
        case "objects":
          foreach (var o in db.Objects()) yield return O(o.id, o.name, o.schema, o.parent, o.type, o.created);
          break;
        case "tables":
          foreach (var t in tables)
          {
            var r = O(t.Id, t.Name, t.SchemaId, 0, "U", t.Created);
            r["lob_data_space_id"] = t.Cols.Any(c => c.Type.IsMax) ? 1 : 0; r["max_column_id_used"] = t.Cols.Count == 0 ? 0 : t.Cols.Max(c => c.Id);
            r["uses_ansi_nulls"] = true; r["lock_escalation_desc"] = "TABLE";
            yield return r;
          }
          break;
        case "columns":
          // user_type_id is copied from system_type_id here, while SQL Server gives alias types
          // such as sysname a user_type_id of their own.
          foreach (var t in tables)
            foreach (var c in t.Cols)
              yield return R("object_id", t.Id, "name", c.Name, "column_id", c.Id, "system_type_id", c.Type.SystemTypeId, "user_type_id", (int)c.Type.SystemTypeId,
                "max_length", c.Type.MaxLength, "precision", c.Type.Precision, "scale", c.Type.ScaleOf, "collation_name", c.Type.IsString && c.Type.Name != "xml" ? c.Collation ?? db.Collation : null,
                "is_nullable", c.Nullable, "is_ansi_padded", c.Type.IsString || c.Type.IsBinary, "is_identity", c.Identity, "is_computed", c.Computed != null,
                "default_object_id", c.DefaultId);
          break;
        case "identity_columns":
          foreach (var t in tables)
            foreach (var c in t.Cols.Where(c => c.Identity))
            {
              object V(long v) => Query.Convert(v, c.Type);
              yield return R("object_id", t.Id, "name", c.Name, "column_id", c.Id, "seed_value", V(c.Seed), "increment_value", V(c.Incr),
                "last_value", t.LastIdentity == null ? null : V(t.LastIdentity.Value), "is_not_for_replication", c.IdentityNfr);
            }
          break;
        case "computed_columns":
          foreach (var t in tables)
            foreach (var c in t.Cols.Where(c => c.Computed != null))
              yield return R("object_id", t.Id, "name", c.Name, "column_id", c.Id, "definition", c.Computed, "uses_database_collation", true, "is_persisted", c.Persisted);
          break;
        case "default_constraints":
          foreach (var t in tables)
            foreach (var c in t.Cols.Where(c => c.DefaultId != 0))
            {
              var r = O(c.DefaultId, c.DefaultName, t.SchemaId, t.Id, "D", t.Created);
              r["parent_column_id"] = c.Id; r["definition"] = c.DefaultDef; r["is_system_named"] = c.DefaultSysNamed;
              yield return r;
            }
          break;
        case "check_constraints":
          foreach (var t in tables)
            foreach (var c in t.Checks)
            {
              var r = O(c.Id, c.Name, t.SchemaId, t.Id, "C", t.Created);
              r["is_disabled"] = c.Disabled; r["is_not_for_replication"] = c.Nfr; r["is_not_trusted"] = c.NotTrusted; r["parent_column_id"] = c.ColId;
              r["definition"] = c.Def; r["uses_database_collation"] = true; r["is_system_named"] = c.SysNamed;
              yield return r;
            }
          break;
        case "key_constraints":
          foreach (var t in tables)
            foreach (var i in t.Indexes.Where(i => i.ConstraintId != 0))
            {
              var r = O(i.ConstraintId, i.Name, t.SchemaId, t.Id, i.IsPK ? "PK" : "UQ", t.Created);
              r["unique_index_id"] = i.Id; r["is_system_named"] = i.SysNamed;
              yield return r;
            }
          break;
        case "foreign_keys":
          foreach (var t in tables)
            foreach (var f in t.Fks)
            {
              var r = O(f.Id, f.Name, t.SchemaId, t.Id, "F", t.Created);
              var rt = tables.FirstOrDefault(x => x.Id == f.RefTable);
              var key = rt?.Indexes.FirstOrDefault(i => i.IsUnique && i.Cols.Where(c => !c.Included).Select(c => c.ColId).OrderBy(x => x).SequenceEqual(f.Cols.Select(c => c.refCol).OrderBy(x => x)));
              r["referenced_object_id"] = f.RefTable; r["key_index_id"] = key?.Id ?? 1; r["is_disabled"] = f.Disabled; r["is_not_for_replication"] = f.Nfr;
              r["is_not_trusted"] = f.NotTrusted; r["delete_referential_action"] = f.OnDelete; r["delete_referential_action_desc"] = actions[f.OnDelete];
              r["update_referential_action"] = f.OnUpdate; r["update_referential_action_desc"] = actions[f.OnUpdate]; r["is_system_named"] = f.SysNamed;
              yield return r;
            }
          break;
        case "foreign_key_columns":
          foreach (var t in tables)
            foreach (var f in t.Fks)
              for (int k = 0; k < f.Cols.Count; k++)
                yield return R("constraint_object_id", f.Id, "constraint_column_id", k + 1, "parent_object_id", t.Id, "parent_column_id", f.Cols[k].col,
                  "referenced_object_id", f.RefTable, "referenced_column_id", f.Cols[k].refCol);
          break;
        case "indexes":
          foreach (var t in tables)
          {
            if (!t.Indexes.Any(i => i.Type == 1)) yield return R("object_id", t.Id, "index_id", 0, "type", (byte)0, "type_desc", "HEAP", "data_space_id", 1, "allow_row_locks", true, "allow_page_locks", true);
            foreach (var i in t.Indexes)
              yield return R("object_id", t.Id, "name", i.Name, "index_id", i.Id, "type", i.Type, "type_desc", i.Type == 1 ? "CLUSTERED" : "NONCLUSTERED", "is_unique", i.IsUnique,
                "data_space_id", 1, "ignore_dup_key", i.IgnoreDup, "is_primary_key", i.IsPK, "is_unique_constraint", i.IsUQ, "allow_row_locks", true, "allow_page_locks", true,
                "has_filter", i.Filter != null, "filter_definition", i.Filter, "is_disabled", i.Disabled);
          }
          break;
        case "index_columns":
          foreach (var t in tables)
            foreach (var i in t.Indexes)
            {
              int k = 0, n = 0;
              foreach (var c in i.Cols)
                yield return R("object_id", t.Id, "index_id", i.Id, "index_column_id", ++n, "column_id", c.ColId, "key_ordinal", (byte)(c.Included ? 0 : ++k),
                  "is_descending_key", c.Desc, "is_included_column", c.Included);
            }
          break;
        case "stats":
          foreach (var t in tables)
          {
            foreach (var i in t.Indexes) yield return R("object_id", t.Id, "name", i.Name, "stats_id", i.Id, "no_recompute", i.NoRecompute, "has_filter", i.Filter != null, "filter_definition", i.Filter);
            foreach (var s in t.Stats) yield return R("object_id", t.Id, "name", s.Name, "stats_id", s.Id, "user_created", true, "no_recompute", s.NoRecompute, "has_filter", s.Filter != null, "filter_definition", s.Filter);
          }
          break;
        case "stats_columns":
          foreach (var t in tables)
          {
            foreach (var i in t.Indexes)
            {
              int k = 0;
              foreach (var c in i.Cols.Where(c => !c.Included)) yield return R("object_id", t.Id, "stats_id", i.Id, "stats_column_id", ++k, "column_id", c.ColId);
            }
            foreach (var s in t.Stats)
              for (int k = 0; k < s.Cols.Count; k++) yield return R("object_id", t.Id, "stats_id", s.Id, "stats_column_id", k + 1, "column_id", s.Cols[k]);
          }
          break;
        case "partitions":
          foreach (var t in tables)
          {
            var ids = t.Indexes.Select(i => i.Id).ToList();
            if (!t.Indexes.Any(i => i.Type == 1)) ids.Insert(0, 0);
            foreach (var id in ids)
              yield return R("partition_id", ((long)t.Id << 16) + id, "object_id", t.Id, "index_id", id, "partition_number", 1, "hobt_id", ((long)t.Id << 16) + id,
                "rows", (long)t.Rows.Count, "data_compression_desc", "NONE");
          }
          break;
        case "views":
          foreach (var m in db.Modules.Where(m => m.Type == "V")) yield return O(m.Id, m.Name, m.SchemaId, 0, "V", m.Created);
          break;
        case "parameters":
          foreach (var m in db.Modules)
            for (int k = 0; k < m.Params.Count; k++)
            {
              var (pn, pt, output) = m.Params[k];
              yield return R("object_id", m.Id, "name", pn, "parameter_id", m.Type == "FN" ? k : k + 1, "system_type_id", pt.SystemTypeId, "user_type_id", (int)pt.SystemTypeId,
                "max_length", pt.MaxLength, "precision", pt.Precision, "scale", pt.ScaleOf, "is_output", output);
            }
          break;
        case "sql_expression_dependencies":
          var objects = db.Objects().Where(o => o.parent == 0).ToList();
          foreach (var m in db.Modules)
            foreach (var (sch, n) in m.Refs)
            {
              int? schemaId = db.FindSchema(sch ?? "dbo")?.Id;
              var target = objects.FirstOrDefault(o => o.schema == schemaId && Table.Eq(o.name, n));
              yield return R("referencing_id", m.Id, "referencing_class", (byte)1, "referencing_class_desc", "OBJECT_OR_COLUMN", "referenced_class", (byte)1,
                "referenced_class_desc", "OBJECT_OR_COLUMN", "referenced_schema_name", sch, "referenced_entity_name", n, "referenced_id", target.name == null ? null : target.id,
                "is_caller_dependent", sch == null && m.Type == "P");
            }
          break;
        case "sql_modules":
          foreach (var m in db.Modules) yield return R("object_id", m.Id, "definition", m.Definition, "uses_ansi_nulls", true, "uses_quoted_identifier", true);
          break;
        case "types":
          // Only SqlType.SystemTypes are listed, so this stub never reports user-defined types,
          // unlike SQL Server.
          foreach (var t in SqlType.SystemTypes)
            yield return R("name", t.name, "system_type_id", t.sys, "user_type_id", t.user, "schema_id", 4, "max_length", t.len, "precision", t.prec, "scale", t.scale,
              "collation_name", t.name is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" ? db.Collation : null, "is_nullable", t.name != "sysname");
          break;
        case "data_spaces":
        case "filegroups":
          // One PRIMARY filegroup with id 1 is reported for data_spaces and filegroups alike, and
          // every table and index in this stub points at it.
          yield return R("name", "PRIMARY", "data_space_id", 1, "type", "FG", "type_desc", "ROWS_FILEGROUP", "is_default", true);
          break;
        case "fn_helpcollations":
          // Three collations are listed, each with its own name as its description, while SQL
          // Server returns all of its collations with descriptive text.
          foreach (var c in new[] { "Latin1_General_BIN2", "Latin1_General_CI_AS", "SQL_Latin1_General_CP1_CI_AS" }) yield return R("name", c, "description", c);
          break;
      }
    }
  }
}
