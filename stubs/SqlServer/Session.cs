// Plain stand-in for SQL Server / Azure SQL Database (host stand-in for the tests): a session executing T-SQL statements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
  /// <summary>Where results go (the TDS token writer).</summary>
  interface IOut
  {
    void Result(Rel rel);
    void Done(ushort status, long count, bool inProc, bool select = true);
    void Error(SqlError e);
    void Info(int number, string msg);
    void EnvDatabase(string newDb, string oldDb);
    void EndProc(ushort status);
  }

  class Session
  {
    public const ushort More = 1, Err = 2, Count = 0x10;
    public Server Srv; public string DbName; public IOut Out;
    public int TranCount, Error, RowCount; public bool NoExec, NoCount; public long? LastIdentity;
    readonly Dictionary<Database, Database> undo = new();
    List<Dictionary<string, (SqlType t, object v)>> scopes = new() { new(StringComparer.OrdinalIgnoreCase) };
    Dictionary<string, (SqlType t, object v)> Vars => scopes[^1];
    int depth;

    public Session(Server srv, string db) { Srv = srv; DbName = db; }
    public Database Db => Srv.Find(DbName) ?? throw new SqlError(911, $"Database '{DbName}' does not exist.");

    public void Reset(string db)
    {
      if (TranCount > 0) Rollback();
      DbName = db; NoExec = false; NoCount = false; Error = 0; scopes = new() { new(StringComparer.OrdinalIgnoreCase) };
    }

    // ---------------------------------------------------------------- variables and globals
    public void SetVar(string name, object v)
    {
      if (!Vars.TryGetValue(name, out var x)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
      Vars[name] = (x.t, Query.Convert(v, x.t));
    }
    public object GetVar(string name) => Vars.TryGetValue(name, out var x) ? x.v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
    public SqlType VarType(string name) => Vars.TryGetValue(name, out var x) ? x.t : null;
    public void Declare(string name, SqlType t, object v) => Vars[name] = (t, Query.Convert(v, t));

    public object Global(string name) => name.ToUpperInvariant() switch
    {
      "@@TRANCOUNT" => TranCount, "@@ERROR" => Error, "@@ROWCOUNT" => RowCount, "@@DBTS" => BitConverter.GetBytes(2000L + Environment.TickCount % 1000).Reverse().ToArray(),
      "@@MAX_CONNECTIONS" => 32767, "@@SPID" => 51, "@@SERVERNAME" => "localhost", "@@IDENTITY" => LastIdentity == null ? null : (decimal)LastIdentity.Value,
      "@@VERSION" => $"Microsoft SQL Server 2012 - {Server.Version} (X64) {Srv.Edition}", "@@LANGID" => 0, "@@LANGUAGE" => "us_english", "@@OPTIONS" => 5496,
      _ => throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15)
    };

    public object ObjectId(string name)
    {
      var parts = Regex.Matches(name, @"\[([^\]]*)\]|([^.\[\]]+)|(?<=\.)(?=\.)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
      var db = parts.Count >= 3 && parts[^3] != "" ? Srv.Find(parts[^3]) : Db;
      if (db == null || parts.Count == 0) return null;
      string schema = parts.Count >= 2 && parts[^2] != "" ? parts[^2] : "dbo", obj = parts[^1];
      var s = db.FindSchema(schema);
      return s == null ? null : db.Objects().Where(o => o.schema == s.Id && Table.Eq(o.name, obj)).Select(o => (object)o.id).FirstOrDefault();
    }

    // ---------------------------------------------------------------- transactions
    public void Touch(Database db) { if (TranCount > 0 && !undo.ContainsKey(db)) undo[db] = db.Clone(db.Id, db.Name); }
    void Rollback()
    {
      foreach (var (orig, snap) in undo) { int i = Srv.Databases.IndexOf(orig); if (i >= 0) Srv.Databases[i] = snap; }
      undo.Clear(); TranCount = 0;
    }

    // ---------------------------------------------------------------- batches
    static TSqlScript Parse(string sql)
    {
      var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(sql), out var errors);
      if (errors.Count > 0)
      {
        if (Regex.IsMatch(sql, @"^\s*CREATE\s+DATABASE\s+(\[[^\]]+\]|\w+)\s*\(\s*\)\s*$", RegexOptions.IgnoreCase)) return Parse(Regex.Replace(sql, @"\(\s*\)\s*$", ""));
        throw new SqlError(102, $"Incorrect syntax near '{errors[0].Message}' (line {errors[0].Line}).", 15);
      }
      return script;
    }

    /// <summary>Runs a language batch: results, DONE per statement and a final DONE.</summary>
    public void Batch(string sql)
    {
      lock (Srv.Lock)
      {
        ushort status = 0;
        try { Run(sql, false); }
        catch (SqlError e) { Fail(e); status = Err; }
        catch (ReturnSignal) { }
        catch (Exception e) when (e is not IOException) { Fail(new SqlError(50000, "Stand-in failure: " + e.Message)); status = Err; }
        Out.Done(status, 0, false);
      }
    }

    public void Fail(SqlError e) { Error = e.Number; Out.Error(e); }

    void Run(string sql, bool inProc)
    {
      foreach (var b in Parse(sql).Batches) foreach (var st in b.Statements) Exec(st, inProc);
    }

    void Exec(TSqlStatement st, bool inProc)
    {
      if (NoExec && !(st is PredicateSetStatement ps && ps.Options.HasFlag(SetOptions.NoExec))) return;
      if (st is IfStatement ifs)
      {
        bool ok = Query.Test(ifs.Predicate, new Ctx(this)) == true;
        Error = 0;
        if (ok) Exec(ifs.ThenStatement, inProc); else if (ifs.ElseStatement != null) Exec(ifs.ElseStatement, inProc);
        return;
      }
      if (st is BeginEndBlockStatement be) { foreach (var s in be.StatementList.Statements) Exec(s, inProc); return; }
      long? count = Statement(st, inProc);
      Error = 0;
      if (count != null) { RowCount = (int)count.Value; Out.Done((ushort)(More | (NoCount ? 0 : Count)), count.Value, inProc || depth > 0, st is SelectStatement); }
    }

    /// <summary>Executes one statement; returns the row count to report, or null.</summary>
    long? Statement(TSqlStatement st, bool inProc)
    {
      switch (st)
      {
        case SelectStatement sel:
          {
            var rel = Query.Run(sel.QueryExpression, this, null);
            if (rel == null) return null;
            Out.Result(rel); return rel.Rows.Count;
          }
        case DeclareVariableStatement dv:
          foreach (var d in dv.Declarations) Declare(d.VariableName.Value, SqlType.FromRef(d.DataType), d.Value == null ? null : Query.Eval(d.Value, new Ctx(this)));
          return null;
        case SetVariableStatement sv:
          SetVar(sv.Variable.Name, Query.Eval(sv.Expression, new Ctx(this))); return null;
        case PredicateSetStatement ps:
          if (ps.Options.HasFlag(SetOptions.NoExec)) NoExec = ps.IsOn;
          if (ps.Options.HasFlag(SetOptions.NoCount)) NoCount = ps.IsOn;
          return null;
        // The statements listed in these cases are accepted and ignored. PRINT sends no
        // informational message, unlike SQL Server. SET ROWCOUNT does not limit rows, SET TEXTSIZE
        // does not truncate, and GRANT, DENY, REVOKE, logins, users and roles change no
        // permissions.
        case SetCommandStatement: case SetTransactionIsolationLevelStatement: case SetStatisticsStatement: case SetRowCountStatement: case SetOffsetsStatement:
        case SetTextSizeStatement: case SetErrorLevelStatement: case PrintStatement: case AlterTableTriggerModificationStatement: case CreateLoginStatement: case CreateUserStatement:
        case AlterRoleStatement: case CreateRoleStatement: case AlterAuthorizationStatement: case AlterLoginStatement: case GrantStatement: case DenyStatement:
        case RevokeStatement: case AlterTableSetStatement: case CreateTypeStatement: case UpdateStatisticsStatement:
          return null;
        case AlterIndexStatement ai:
          foreach (var ix in GetTable(ai.OnName).Indexes.Where(i => ai.All || Table.Eq(i.Name, ai.Name?.Value)))
            if (ai.AlterIndexType is AlterIndexType.Disable or AlterIndexType.Rebuild) ix.Disabled = ai.AlterIndexType == AlterIndexType.Disable;
          return null;
        case SetIdentityInsertStatement si: GetTable(si.Table).IdentityInsert = si.IsOn; return null;
        case UseStatement us:
          {
            var db = Srv.Get(us.DatabaseName.Value);
            if (db.CopyUntil > DateTime.UtcNow) throw new SqlError(40852, $"Cannot open database '{db.Name}': it is being copied.");
            if (db.Name != DbName) { var old = DbName; DbName = db.Name; Out.EnvDatabase(db.Name, old); }
            return null;
          }
        // BEGIN TRANSACTION only raises the nesting count here; no locks are taken and any
        // transaction name is ignored. Isolation comes only from the per-database snapshots that
        // Touch takes.
        case BeginTransactionStatement: TranCount++; return null;
        case CommitTransactionStatement:
          if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
          if (--TranCount == 0) undo.Clear();
          return null;
        // A named ROLLBACK is treated like a plain one: it always restores the snapshots and drops
        // the count to zero. In SQL Server, a savepoint name rolls back only to that savepoint and
        // leaves the count unchanged.
        case RollbackTransactionStatement:
          if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
          Rollback(); return null;
        case CreateDatabaseStatement cd:
          {
            if (TranCount > 0) throw new SqlError(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
            string name = cd.DatabaseName.Value;
            if (cd.CopyOf != null) { Srv.Copy(Srv.Get(cd.CopyOf.Identifiers.Last().Value), name); return null; }
            var db = Srv.Create(name);
            if (cd.Collation != null) db.Collation = cd.Collation.Value;
            foreach (var o in cd.Options)
            {
              if (o is LiteralDatabaseOption lo && o.OptionKind == DatabaseOptionKind.Edition) db.Edition = lo.Value.Value.ToLowerInvariant();
              if (o is MaxSizeDatabaseOption ms) db.MaxSize = long.Parse(ms.MaxSize.Value) << (ms.Units == MemoryUnit.GB ? 30 : ms.Units == MemoryUnit.MB ? 20 : 40);
            }
            return null;
          }
        case DropDatabaseStatement dd:
          foreach (var id in dd.Databases)
          {
            var db = Srv.Find(id.Value);
            if (db == null) { if (dd.IsIfExists) continue; throw new SqlError(3701, $"Cannot drop the database '{id.Value}', because it does not exist or you do not have permission."); }
            if (Table.Eq(db.Name, DbName)) throw new SqlError(3702, $"Cannot drop database \"{db.Name}\" because it is currently in use.");
            Srv.Databases.Remove(db);
          }
          return null;
        case AlterDatabaseModifyNameStatement mn:
          {
            var db = Srv.Get(mn.DatabaseName.Value);
            if (Srv.Find(mn.NewDatabaseName.Value) != null) throw new SqlError(1801, $"Database '{mn.NewDatabaseName.Value}' already exists.");
            db.Name = mn.NewDatabaseName.Value; return null;
          }
        // ALTER DATABASE forms other than MODIFY NAME do nothing in this stub. SQL Server would
        // change the named option, such as edition, size or compatibility level.
        case AlterDatabaseStatement: return null;
        case CreateSchemaStatement cs:
          {
            var db = Db; Touch(db);
            if (db.FindSchema(cs.Name.Value) != null) throw new SqlError(2714, $"There is already an object named '{cs.Name.Value}' in the database.");
            db.Schemas.Add(new Schema { Id = Math.Max(5, db.Schemas.Where(s => s.Id < 16384).Max(s => s.Id) + 1), Name = cs.Name.Value });
            return null;
          }
        case CreateTableStatement ct: Ddl.CreateTable(this, ct); return null;
        case AlterTableAddTableElementStatement at: Ddl.AddElements(this, GetTable(at.SchemaObjectName), at.Definition, at.ExistingRowsCheckEnforcement == ConstraintEnforcement.NoCheck); return null;
        case AlterTableConstraintModificationStatement cm:
          {
            var t = GetTable(cm.SchemaObjectName); bool enable = cm.ConstraintEnforcement == ConstraintEnforcement.Check;
            foreach (var f in t.Fks.Where(f => cm.All || cm.ConstraintNames.Any(n => Table.Eq(n.Value, f.Name)))) { f.Disabled = !enable; f.NotTrusted = !enable || cm.ExistingRowsCheckEnforcement != ConstraintEnforcement.Check; }
            foreach (var c in t.Checks.Where(c => cm.All || cm.ConstraintNames.Any(n => Table.Eq(n.Value, c.Name)))) { c.Disabled = !enable; c.NotTrusted = !enable || cm.ExistingRowsCheckEnforcement != ConstraintEnforcement.Check; }
            return null;
          }
        case AlterTableDropTableElementStatement dt:
          {
            var t = GetTable(dt.SchemaObjectName);
            foreach (var e in dt.AlterTableDropTableElements)
            {
              string n = e.Name.Value; int before = t.Fks.Count + t.Checks.Count + t.Indexes.Count + t.Cols.Count(c => c.DefaultId != 0) + t.Cols.Count;
              t.Fks.RemoveAll(f => Table.Eq(f.Name, n)); t.Checks.RemoveAll(c => Table.Eq(c.Name, n)); t.Indexes.RemoveAll(i => i.ConstraintId != 0 && Table.Eq(i.Name, n));
              foreach (var c in t.Cols.Where(c => c.DefaultId != 0 && Table.Eq(c.DefaultName, n))) { c.DefaultId = 0; c.DefaultName = c.DefaultDef = null; }
              if (e.TableElementType == TableElementType.Column)
              {
                int i = t.Cols.FindIndex(c => Table.Eq(c.Name, n));
                if (i >= 0) { t.Cols.RemoveAt(i); t.Rows = t.Rows.Select(r => r.Where((_, k) => k != i).ToArray()).ToList(); }
              }
              if (before == t.Fks.Count + t.Checks.Count + t.Indexes.Count + t.Cols.Count(c => c.DefaultId != 0) + t.Cols.Count)
                throw new SqlError(3728, $"'{n}' is not a constraint.");
            }
            return null;
          }
        case CreateIndexStatement ci: Ddl.CreateIndex(this, ci); return null;
        case DropIndexStatement di:
          foreach (var c in di.DropIndexClauses.OfType<DropIndexClause>())
          {
            var t = GetTable(c.Object);
            if (t.Indexes.RemoveAll(i => Table.Eq(i.Name, c.Index.Value)) == 0) throw new SqlError(3701, $"Cannot drop the index '{c.Index.Value}', because it does not exist or you do not have permission.");
          }
          return null;
        case CreateStatisticsStatement cst: Ddl.CreateStatistics(this, cst); return null;
        case DropTableStatement dtab:
          foreach (var o in dtab.Objects)
          {
            var db = o.DatabaseIdentifier != null ? Srv.Get(o.DatabaseIdentifier.Value) : Db; Touch(db);
            var t = db.FindTable(o.SchemaIdentifier?.Value, o.BaseIdentifier.Value);
            if (t == null) { if (dtab.IsIfExists) continue; throw new SqlError(3701, $"Cannot drop the table '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission."); }
            db.Tables.Remove(t);
          }
          return null;
        case CreateFunctionStatement: case CreateProcedureStatement: case CreateViewStatement:
          {
            var name = st switch { CreateFunctionStatement f => f.Name, CreateProcedureStatement p => p.ProcedureReference.Name, CreateViewStatement v => v.SchemaObjectName, _ => null };
            var db = Db; Touch(db);
            var fn = st as CreateFunctionStatement;
            var m = new Module { Id = db.NewId(), Name = name.BaseIdentifier.Value, SchemaId = db.FindSchema(name.SchemaIdentifier?.Value ?? "dbo")?.Id ?? 1, Definition = Ddl.Text(st),
              Type = fn == null ? (st is CreateViewStatement ? "V" : "P") : fn.ReturnType switch { SelectFunctionReturnType => "IF", TableValuedFunctionReturnType => "TF", _ => "FN" } };
            if (fn?.ReturnType is ScalarFunctionReturnType ret) m.Params.Add(("", SqlType.FromRef(ret.DataType), true));
            foreach (var p in fn?.Parameters ?? (st as CreateProcedureStatement)?.Parameters ?? new List<ProcedureParameter>())
              m.Params.Add((p.VariableName.Value, SqlType.FromRef(p.DataType), p.Modifier == ParameterModifier.Output));
            var refs = new RefCollector(); st.Accept(refs); m.Refs = refs.Names.Distinct().ToList();
            db.Modules.Add(m);
            return null;
          }
        case InsertStatement ins: return Dml.Insert(this, ins.InsertSpecification);
        case DeleteStatement del: return Dml.Delete(this, del.DeleteSpecification);
        case UpdateStatement upd: return Dml.Update(this, upd.UpdateSpecification);
        case TruncateTableStatement tt: { var t = GetTable(tt.TableName); t.Rows = new(); t.LastIdentity = null; return null; }
        // Only DBCC CHECKIDENT has an effect here, and it reseeds only when a third literal is
        // given. Every other DBCC command returns nothing, unlike SQL Server, which runs it and
        // reports its messages.
        case DbccStatement dbcc:
          if (dbcc.Command == DbccCommand.CheckIdent)
          {
            var name = Query.Str(Query.Eval(dbcc.Literals[0].Value, new Ctx(this)));
            var id = ObjectId(name); var t = Db.Tables.FirstOrDefault(x => id is int i && x.Id == i) ?? throw new SqlError(2501, $"Cannot find a table or object with the name \"{name}\".");
            Touch(Db);
            if (dbcc.Literals.Count >= 3) t.LastIdentity = Convert.ToInt64(Query.Eval(dbcc.Literals[2].Value, new Ctx(this)));
            Out.Info(2559, $"Checking identity information: current identity value '{t.LastIdentity}'.");
          }
          return null;
        case ExecuteStatement ex: Proc.Execute(this, ex.ExecuteSpecification); return null;
        case ReturnStatement: throw new ReturnSignal();
        // A statement type not handled above fails with error 40000 in this stub, where SQL Server
        // would execute it.
        default: throw new SqlError(40000, $"The stand-in does not support {st.GetType().Name}.");
      }
    }

    public class ReturnSignal : Exception { }

    public Table GetTable(SchemaObjectName n)
    {
      var db = n.DatabaseIdentifier != null ? Srv.Get(n.DatabaseIdentifier.Value) : Db;
      var t = db.FindTable(n.SchemaIdentifier?.Value, n.BaseIdentifier.Value) ?? throw new SqlError(208, $"Invalid object name '{n.BaseIdentifier.Value}'.");
      Touch(db); return t;
    }

    /// <summary>Runs T-SQL text in a new variable scope (sp_executesql, EXEC('...')), with the given parameters declared.</summary>
    public void Nested(string sql, List<(string name, SqlType t, object v)> ps, Action<Dictionary<string, (SqlType t, object v)>> after = null)
    {
      var scope = new Dictionary<string, (SqlType t, object v)>(StringComparer.OrdinalIgnoreCase);
      foreach (var p in ps) scope[p.name] = (p.t, Query.Convert(p.v, p.t));
      scopes.Add(scope); depth++;
      try { Run(sql, true); }
      catch (ReturnSignal) { }
      finally { depth--; scopes.RemoveAt(scopes.Count - 1); }
      after?.Invoke(scope);
    }

    /// <summary>A remote procedure call from the client: sp_executesql or a procedure by name.</summary>
    public void Rpc(string proc, List<(string name, SqlType t, object v, bool output)> ps)
    {
      lock (Srv.Lock)
      {
        ushort status = 0;
        try { Proc.Call(this, proc, ps); }
        catch (SqlError e) { Fail(e); status = Err; }
        catch (ReturnSignal) { }
        catch (Exception e) when (e is not IOException) { Fail(new SqlError(50000, "Stand-in failure: " + e.Message)); status = Err; }
        Out.EndProc(status);
      }
    }

    public static List<(string name, SqlType t)> ParseParamDefs(string defs)
    {
      var res = new List<(string, SqlType)>();
      if (string.IsNullOrWhiteSpace(defs)) return res;
      var script = Parse("DECLARE " + Regex.Replace(defs, @"\b(OUTPUT|OUT)\b", "", RegexOptions.IgnoreCase));
      foreach (DeclareVariableStatement d in script.Batches[0].Statements)
        foreach (var v in d.Declarations) res.Add((v.VariableName.Value, SqlType.FromRef(v.DataType)));
      return res;
    }
  }
}
