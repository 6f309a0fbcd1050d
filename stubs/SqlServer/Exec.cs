// Plain stand-in for SQL Server / Azure SQL Database (host stand-in for the tests): DDL, DML and procedure calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
  static class Ddl
  {
    public static string Text(TSqlFragment f) =>
      string.Concat(Enumerable.Range(f.FirstTokenIndex, f.LastTokenIndex - f.FirstTokenIndex + 1).Select(i => f.ScriptTokenStream[i].Text));

    /// <summary>A stored definition text as SQL Server keeps it: wrapped in parentheses.</summary>
    static string Def(TSqlFragment f) => f is ParenthesisExpression or BooleanParenthesisExpression ? Text(f) : "(" + Text(f) + ")";

    static string Short(string s, int n) => s.Length > n ? s.Substring(0, n) : s;
    static string SysName(string prefix, Table t, string col, int id) => col == null ? $"{prefix}__{Short(t.Name, 8)}__{id:X16}" : $"{prefix}__{Short(t.Name, 8)}__{Short(col, 5)}__{id:X8}";

    public static void CreateTable(Session s, CreateTableStatement ct)
    {
      var n = ct.SchemaObjectName;
      var db = n.DatabaseIdentifier != null ? s.Srv.Get(n.DatabaseIdentifier.Value) : s.Db;
      var schema = db.FindSchema(n.SchemaIdentifier?.Value ?? "dbo") ?? throw new SqlError(2760, $"The specified schema name \"{n.SchemaIdentifier?.Value}\" either does not exist or you do not have permission to use it.");
      if (db.Objects().Any(o => o.schema == schema.Id && Table.Eq(o.name, n.BaseIdentifier.Value)))
        throw new SqlError(2714, $"There is already an object named '{n.BaseIdentifier.Value}' in the database.");
      s.Touch(db);
      var t = new Table { Id = db.NewId(), SchemaId = schema.Id, Name = n.BaseIdentifier.Value };
      db.Tables.Add(t);
      try { AddElements(s, t, ct.Definition, false, db); }
      catch { db.Tables.Remove(t); throw; }
    }

    public static void AddElements(Session s, Table t, TableDefinition def, bool noCheck, Database db = null)
    {
      db ??= s.Srv.Databases.First(d => d.Tables.Contains(t));
      foreach (var cd in def.ColumnDefinitions)
      {
        if (t.Cols.Any(c => Table.Eq(c.Name, cd.ColumnIdentifier.Value))) throw new SqlError(2705, $"Column names in each table must be unique. Column name '{cd.ColumnIdentifier.Value}' is specified more than once.");
        var col = new Column { Id = t.Cols.Count == 0 ? 1 : t.Cols.Max(c => c.Id) + 1, Name = cd.ColumnIdentifier.Value, Collation = cd.Collation?.Value };
        t.Cols.Add(col);
        if (cd.ComputedColumnExpression != null)
        {
          col.Computed = Def(cd.ComputedColumnExpression); col.Persisted = cd.IsPersisted;
          var ctx = new Ctx(s); ctx.Srcs.Add(new Source { Alias = t.Name, Name = t.Name, Rel = new Rel { Names = t.Cols.Select(c => c.Name).ToList(), Types = t.Cols.Select(c => c.Type).ToList() } });
          col.Type = Query.TypeOf(cd.ComputedColumnExpression, ctx) ?? SqlType.NMax;
        }
        else col.Type = SqlType.FromRef(cd.DataType);
        if (cd.IdentityOptions != null)
        {
          col.Identity = true; col.Nullable = false; col.IdentityNfr = cd.IdentityOptions.IsIdentityNotForReplication;
          if (cd.IdentityOptions.IdentitySeed != null) col.Seed = Convert.ToInt64(Query.Eval(cd.IdentityOptions.IdentitySeed, new Ctx(s)));
          if (cd.IdentityOptions.IdentityIncrement != null) col.Incr = Convert.ToInt64(Query.Eval(cd.IdentityOptions.IdentityIncrement, new Ctx(s)));
        }
        if (cd.DefaultConstraint != null) SetDefault(db, t, col, cd.DefaultConstraint);
        foreach (var c in cd.Constraints)
        {
          if (c is NullableConstraintDefinition nc) col.Nullable = nc.Nullable;
          else Constraint(s, db, t, c, col, noCheck);
        }
      }
      foreach (var c in def.TableConstraints) Constraint(s, db, t, c, null, noCheck);
      // Rows already in the table get null in each added column here, even when the column has a
      // DEFAULT or is NOT NULL. SQL Server fills a NOT NULL column's default into existing rows,
      // and it refuses to add a NOT NULL column with no default to a table that has rows.
      foreach (var rows in t.Rows.Select((r, i) => i).ToList()) t.Rows[rows] = t.Rows[rows].Concat(new object[t.Cols.Count - t.Rows[rows].Length]).ToArray();
    }

    static void SetDefault(Database db, Table t, Column col, DefaultConstraintDefinition dc)
    {
      if (col.DefaultId != 0) throw new SqlError(1781, "Column already has a DEFAULT bound to it.");
      col.DefaultId = db.NewId(); col.DefaultSysNamed = dc.ConstraintIdentifier == null;
      col.DefaultName = dc.ConstraintIdentifier?.Value ?? SysName("DF", t, col.Name, col.DefaultId); col.DefaultDef = Def(dc.Expression);
    }

    static bool Opt(IEnumerable<IndexOption> opts, IndexOptionKind kind) => opts.Any(o => o.OptionKind == kind && (o as IndexStateOption)?.OptionState == OptionState.On);

    static void Constraint(Session s, Database db, Table t, ConstraintDefinition c, Column col, bool noCheck)
    {
      string name = c.ConstraintIdentifier?.Value;
      if (name != null && db.Objects().Any(o => Table.Eq(o.name, name) && o.schema == t.SchemaId))
        throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
      switch (c)
      {
        case UniqueConstraintDefinition uc:
          {
            bool clustered = uc.Clustered ?? (uc.IsPrimaryKey && !t.Indexes.Any(i => i.Type == 1));
            var ix = new Index
            {
              Id = clustered ? 1 : NextIndexId(t), Type = (byte)(clustered ? 1 : 2), IsPK = uc.IsPrimaryKey, IsUQ = !uc.IsPrimaryKey, IsUnique = true,
              ConstraintId = db.NewId(), SysNamed = name == null, IgnoreDup = Opt(uc.IndexOptions, IndexOptionKind.IgnoreDupKey), NoRecompute = Opt(uc.IndexOptions, IndexOptionKind.StatisticsNoRecompute)
            };
            if (clustered && t.Indexes.Any(i => i.Type == 1)) throw new SqlError(1902, $"Cannot create more than one clustered index on table '{t.Name}'.");
            if (uc.IsPrimaryKey && t.Indexes.Any(i => i.IsPK)) throw new SqlError(1779, $"Table '{t.Name}' already has a primary key defined on it.");
            ix.Name = name ?? SysName(uc.IsPrimaryKey ? "PK" : "UQ", t, null, ix.ConstraintId);
            if (uc.Columns.Count == 0) ix.Cols.Add(new IndexCol { ColId = col.Id });
            foreach (var cs in uc.Columns) ix.Cols.Add(new IndexCol { ColId = t.Col(cs.Column.MultiPartIdentifier.Identifiers.Last().Value).Id, Desc = cs.SortOrder == SortOrder.Descending });
            if (uc.IsPrimaryKey) foreach (var ic in ix.Cols) t.Cols.First(x => x.Id == ic.ColId).Nullable = false;
            t.Indexes.Add(ix); t.Indexes.Sort((a, b) => a.Id.CompareTo(b.Id));
            break;
          }
        case ForeignKeyConstraintDefinition fk:
          {
            var rn = fk.ReferenceTableName;
            var rt = db.FindTable(rn.SchemaIdentifier?.Value, rn.BaseIdentifier.Value) ?? throw new SqlError(1767, $"Foreign key '{name}' references invalid table '{rn.BaseIdentifier.Value}'.");
            // Existing rows are not checked here, and Insert, Update and Delete never enforce
            // foreign keys or check constraints in this stub, while SQL Server rejects rows that
            // break them.
            var f = new ForeignKey { Id = db.NewId(), RefTable = rt.Id, OnDelete = Act(fk.DeleteAction), OnUpdate = Act(fk.UpdateAction), Nfr = fk.NotForReplication, NotTrusted = noCheck, SysNamed = name == null };
            var cols = fk.Columns.Count == 0 ? new List<Column> { col } : fk.Columns.Select(x => t.Col(x.Value)).ToList();
            var refCols = fk.ReferencedTableColumns.Count == 0 ? rt.Indexes.First(i => i.IsPK).Cols.Select(x => rt.Cols.First(y => y.Id == x.ColId)).ToList() : fk.ReferencedTableColumns.Select(x => rt.Col(x.Value)).ToList();
            for (int i = 0; i < cols.Count; i++) f.Cols.Add((cols[i].Id, refCols[i].Id));
            f.Name = name ?? SysName("FK", t, rt.Name, f.Id).Replace($"__{Short(rt.Name, 5)}__", $"__{Short(cols[0].Name, 5)}__");
            t.Fks.Add(f);
            break;
          }
        case CheckConstraintDefinition cc:
          {
            var k = new CheckCon { Id = db.NewId(), ColId = col?.Id ?? 0, Def = Def(cc.CheckCondition), Nfr = cc.NotForReplication, NotTrusted = noCheck, SysNamed = name == null };
            k.Name = name ?? SysName("CK", t, col?.Name, k.Id);
            t.Checks.Add(k);
            break;
          }
        case DefaultConstraintDefinition dc: SetDefault(db, t, t.Col(dc.Column.Value), dc); break;
        default: throw new SqlError(40000, "Unsupported constraint " + c.GetType().Name);
      }
    }

    static byte Act(DeleteUpdateAction a) => a switch { DeleteUpdateAction.Cascade => 1, DeleteUpdateAction.SetNull => 2, DeleteUpdateAction.SetDefault => 3, _ => 0 };
    static int NextIndexId(Table t) => Math.Max(2, Math.Max(t.Indexes.Select(i => i.Id + 1).DefaultIfEmpty(2).Max(), t.Stats.Select(i => i.Id + 1).DefaultIfEmpty(2).Max()));

    public static void CreateIndex(Session s, CreateIndexStatement ci)
    {
      var t = s.GetTable(ci.OnName);
      if (t.Indexes.Any(i => Table.Eq(i.Name, ci.Name.Value))) throw new SqlError(1913, $"The operation failed because an index or statistics with name '{ci.Name.Value}' already exists on table '{t.Name}'.");
      bool clustered = ci.Clustered == true;
      if (clustered && t.Indexes.Any(i => i.Type == 1)) throw new SqlError(1902, $"Cannot create more than one clustered index on table '{t.Name}'.");
      var ix = new Index
      {
        Id = clustered ? 1 : NextIndexId(t), Type = (byte)(clustered ? 1 : 2), Name = ci.Name.Value, IsUnique = ci.Unique, Filter = ci.FilterPredicate == null ? null : Def(ci.FilterPredicate),
        IgnoreDup = Opt(ci.IndexOptions, IndexOptionKind.IgnoreDupKey), NoRecompute = Opt(ci.IndexOptions, IndexOptionKind.StatisticsNoRecompute)
      };
      // Building a unique index never looks at existing rows here, whereas SQL Server fails when
      // the key already has duplicates.
      foreach (var c in ci.Columns) ix.Cols.Add(new IndexCol { ColId = t.Col(c.Column.MultiPartIdentifier.Identifiers.Last().Value).Id, Desc = c.SortOrder == SortOrder.Descending });
      foreach (var c in ci.IncludeColumns) ix.Cols.Add(new IndexCol { ColId = t.Col(c.MultiPartIdentifier.Identifiers.Last().Value).Id, Included = true });
      t.Indexes.Add(ix); t.Indexes.Sort((a, b) => a.Id.CompareTo(b.Id));
    }

    public static void CreateStatistics(Session s, CreateStatisticsStatement cs)
    {
      var t = s.GetTable(cs.OnName);
      if (t.Stats.Any(i => Table.Eq(i.Name, cs.Name.Value)) || t.Indexes.Any(i => Table.Eq(i.Name, cs.Name.Value)))
        throw new SqlError(1913, $"The operation failed because an index or statistics with name '{cs.Name.Value}' already exists on table '{t.Name}'.");
      // Only the metadata is kept, and no statistics are computed from the rows, unlike SQL
      // Server, which builds them from the data.
      var st = new Stat { Id = NextIndexId(t), Name = cs.Name.Value, Filter = cs.FilterPredicate == null ? null : Def(cs.FilterPredicate), NoRecompute = cs.StatisticsOptions.Any(o => o.OptionKind == StatisticsOptionKind.NoRecompute) };
      foreach (var c in cs.Columns) st.Cols.Add(t.Col(c.MultiPartIdentifier.Identifiers.Last().Value).Id);
      t.Stats.Add(st);
    }
  }

  static class Dml
  {
    static readonly Dictionary<string, ScalarExpression> parsed = new();
    static ScalarExpression ParseExpr(string text)
    {
      if (!parsed.TryGetValue(text, out var e))
        parsed[text] = e = new TSql160Parser(true).ParseExpression(new StringReader(text), out var errors) ?? throw new SqlError(102, "Incorrect syntax in " + text);
      return e;
    }

    static Ctx RowCtx(Session s, Table t, object[] row)
    {
      var c = new Ctx(s) { Row = row };
      c.Srcs.Add(new Source { Alias = t.Name, Name = t.Name, Rel = new Rel { Names = t.Cols.Select(x => x.Name).ToList(), Types = t.Cols.Select(x => x.Type).ToList() } });
      return c;
    }

    static Table Target(Session s, TableReference tr) => tr is NamedTableReference nt ? s.GetTable(nt.SchemaObject) : throw new SqlError(40000, "Unsupported DML target.");

    public static long Insert(Session s, InsertSpecification ins)
    {
      var t = Target(s, ins.Target);
      var cols = ins.Columns.Count > 0 ? ins.Columns.Select(c => t.Col(c.MultiPartIdentifier.Identifiers.Last().Value)).ToList() : t.Cols.Where(c => !c.Identity && c.Computed == null).ToList();
      List<object[]> source;
      if (ins.InsertSource is ValuesInsertSource vs)
        source = vs.RowValues.Select(rv => rv.ColumnValues.Select(v => v is DefaultLiteral ? (object)DefaultMark : Query.Eval(v, new Ctx(s))).ToArray()).ToList();
      else if (ins.InsertSource is SelectInsertSource ss) source = Query.Run(ss.Select, s, null).Rows;
      else throw new SqlError(40000, "Unsupported INSERT source.");
      var idCol = t.Cols.FirstOrDefault(c => c.Identity);
      if (idCol != null && cols.Contains(idCol) && !t.IdentityInsert)
        throw new SqlError(544, $"Cannot insert explicit value for identity column in table '{t.Name}' when IDENTITY_INSERT is set to OFF.");
      if (idCol != null && t.IdentityInsert && !cols.Contains(idCol))
        throw new SqlError(545, $"Explicit value must be specified for identity column in table '{t.Name}' either when IDENTITY_INSERT is set to ON or when a replication user is inserting into a NOT FOR REPLICATION identity column.");
      var added = new List<object[]>();
      foreach (var src in source)
      {
        // Error 110 is raised here whether the row has too many or too few values, while SQL
        // Server uses 109 when the column list is longer than the values.
        if (src.Length != cols.Count) throw new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause.");
        var row = new object[t.Cols.Count];
        var given = new bool[t.Cols.Count];
        for (int i = 0; i < cols.Count; i++)
        {
          int k = t.Cols.IndexOf(cols[i]);
          if (src[i] == DefaultMark) continue;
          row[k] = Query.Convert(src[i], cols[i].Type); given[k] = true;
        }
        for (int k = 0; k < t.Cols.Count; k++)
        {
          var c = t.Cols[k];
          if (c.Identity)
          {
            if (given[k]) { long v = Convert.ToInt64(row[k]); if (t.LastIdentity == null || (c.Incr > 0 ? v > t.LastIdentity : v < t.LastIdentity)) t.LastIdentity = v; }
            else { t.LastIdentity = t.LastIdentity == null ? c.Seed : t.LastIdentity + c.Incr; row[k] = Query.Convert(t.LastIdentity.Value, c.Type); }
            s.LastIdentity = t.LastIdentity;
          }
          else if (!given[k] && c.DefaultDef != null && c.Computed == null) row[k] = Query.Convert(Query.Eval(ParseExpr(c.DefaultDef), new Ctx(s)), c.Type);
        }
        for (int k = 0; k < t.Cols.Count; k++)
        {
          var c = t.Cols[k];
          if (c.Computed != null) row[k] = Query.Convert(Query.Eval(ParseExpr(c.Computed), RowCtx(s, t, row)), c.Type);
          if (row[k] == null && !c.Nullable)
            throw new SqlError(515, $"Cannot insert the value NULL into column '{c.Name}', table '{s.DbName}.{s.Db.SchemaName(t.SchemaId)}.{t.Name}'; column does not allow nulls. INSERT fails.");
        }
        added.Add(row);
      }
      t.Rows.AddRange(added);
      return added.Count;
    }
    static readonly object DefaultMark = new();

    public static long Delete(Session s, DeleteSpecification del)
    {
      var t = Target(s, del.Target);
      var keep = new List<object[]>(); long n = 0;
      foreach (var r in t.Rows)
        if (del.WhereClause == null || Query.Test(del.WhereClause.SearchCondition, RowCtx(s, t, r)) == true) n++; else keep.Add(r);
      t.Rows = keep;
      return n;
    }

    public static long Update(Session s, UpdateSpecification upd)
    {
      var t = Target(s, upd.Target); long n = 0;
      for (int i = 0; i < t.Rows.Count; i++)
      {
        var r = t.Rows[i];
        if (upd.WhereClause != null && Query.Test(upd.WhereClause.SearchCondition, RowCtx(s, t, r)) != true) continue;
        // Update assigns identity columns freely, leaves computed columns as they were and never
        // checks NOT NULL. SQL Server refuses to update an identity column, recomputes computed
        // columns and raises error 515 for a null in a NOT NULL column.
        var nr = (object[])r.Clone();
        foreach (var sc in upd.SetClauses)
        {
          if (sc is AssignmentSetClause a)
          {
            var c = t.Col(a.Column.MultiPartIdentifier.Identifiers.Last().Value);
            nr[t.Cols.IndexOf(c)] = Query.Convert(Query.Eval(a.NewValue, RowCtx(s, t, r)), c.Type);
          }
          else if (sc is FunctionCallSetClause fc && fc.MutatorFunction.CallTarget is MultiPartIdentifierCallTarget mt)
          {
            // col.WRITE(expr, offset, length): NULL offset appends
            var c = t.Col(mt.MultiPartIdentifier.Identifiers.Last().Value); int k = t.Cols.IndexOf(c);
            var ps = fc.MutatorFunction.Parameters.Select(p => Query.Eval(p, RowCtx(s, t, r))).ToList();
            // A NULL column value is treated as empty and extended here, while SQL Server refuses
            // .WRITE on a NULL value.
            if (nr[k] is byte[] b) nr[k] = ps[1] == null ? b.Concat((byte[])ps[0]).ToArray() : b.Take(Convert.ToInt32(ps[1])).Concat((byte[])ps[0]).Concat(ps[2] == null ? Array.Empty<byte>() : b.Skip(Convert.ToInt32(ps[1]) + Convert.ToInt32(ps[2]))).ToArray();
            else { var str = Query.Str(nr[k]) ?? ""; var add = Query.Str(ps[0]); nr[k] = ps[1] == null ? str + add : str.Substring(0, Math.Min(str.Length, Convert.ToInt32(ps[1]))) + add + (ps[2] == null ? "" : str.Substring(Math.Min(str.Length, Convert.ToInt32(ps[1]) + Convert.ToInt32(ps[2])))); }
          }
        }
        t.Rows[i] = nr; n++;
      }
      return n;
    }
  }

  static class Proc
  {
    /// <summary>EXEC inside T-SQL.</summary>
    public static void Execute(Session s, ExecuteSpecification spec)
    {
      var ctx = new Ctx(s);
      if (spec.ExecutableEntity is ExecutableStringList sl)
      {
        s.Nested(string.Concat(sl.Strings.Select(x => Query.Str(Query.Eval(x, ctx)))), new());
        return;
      }
      var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
      var name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
      var ps = pr.Parameters.Select(p => (p.Variable?.Name, (SqlType)null, Query.Eval(p.ParameterValue, ctx), p.IsOutput)).ToList();
      var outs = Call(s, name, ps);
      for (int i = 0; i < pr.Parameters.Count; i++)
        if (pr.Parameters[i].IsOutput && pr.Parameters[i].ParameterValue is VariableReference vr && outs.TryGetValue(i, out var v)) s.SetVar(vr.Name, v);
    }

    /// <summary>Calls a procedure by name; returns values of output parameters by position.</summary>
    public static Dictionary<int, object> Call(Session s, string name, List<(string name, SqlType t, object v, bool output)> ps)
    {
      var outs = new Dictionary<int, object>();
      switch (name.ToLowerInvariant())
      {
        case "sp_executesql":
          {
            string sql = Query.Str(ps.Count > 0 ? ps[0].v : null) ?? "";
            var defs = Session.ParseParamDefs(ps.Count > 1 ? Query.Str(ps[1].v) : null);
            var args = new List<(string, SqlType, object)>();
            for (int i = 0; i < defs.Count; i++)
            {
              int k = ps.FindIndex(2, p => p.name != null && Table.Eq(p.name, defs[i].name));
              if (k < 0 && ps.Count > 2 + i && ps[2 + i].name == null) k = 2 + i;
              args.Add((defs[i].name, defs[i].t, k < 0 ? null : ps[k].v));
            }
            s.Nested(sql, args, scope =>
            {
              for (int i = 2; i < ps.Count; i++)
                if (ps[i].output) { var dn = ps[i].name ?? (i - 2 < defs.Count ? defs[i - 2].name : null); if (dn != null && scope.TryGetValue(dn, out var v)) outs[i] = v.v; }
            });
            return outs;
          }
        case "xp_msver":
          {
            var rel = new Rel { Names = { "Index", "Name", "Internal_Value", "Character_Value" }, Types = { SqlType.SmallInt, SqlType.SysName, SqlType.Int, new SqlType("nvarchar", 255) } };
            rel.Rows.Add(new object[] { (short)16, "ProcessorCount", Environment.ProcessorCount, Environment.ProcessorCount.ToString() });
            // PhysicalMemory is fixed at 16384, while the processor count comes from the host.
            rel.Rows.Add(new object[] { (short)19, "PhysicalMemory", 16384, "16384 (17179869184)" });
            s.Out.Result(rel); s.Out.Done(Session.More | Session.Count, rel.Rows.Count, true);
            return outs;
          }
        case "xp_instance_regread":
          {
            string value = ps.Count > 2 ? Query.Str(ps[2].v) : null;
            // No registry is read. BackupDirectory gives a fixed path, and any other value gives
            // the same fixed instance name.
            if (ps.Count > 3) outs[3] = Table.Eq(value, "BackupDirectory") ? "/var/opt/mssql/data" : "MSSQL11.MSSQLSERVER";
            return outs;
          }
        // These procedures do nothing in this stub, so extended properties and role membership
        // never change, unlike in SQL Server.
        case "sp_addextendedproperty": case "sp_updateextendedproperty": case "sp_dropextendedproperty": case "sp_delete_database_backuphistory":
        case "sp_addrolemember": case "sp_droprolemember": case "sp_reset_connection":
          return outs;
        // Only the names above are known here. A procedure created in the database is not looked
        // up, so calling it raises 2812, where SQL Server would run it.
        default: throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
      }
    }
  }
}
