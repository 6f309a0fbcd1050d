// Plain stand-in for SQL Server / Azure SQL Database (host stand-in for the tests): SELECT evaluation, expressions, functions, conversions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
  class Source { public string Alias, Name; public Rel Rel; public int Offset; }

  /// <summary>Evaluation context: the session, the FROM sources and the current row (or group of rows).</summary>
  class Ctx
  {
    public Session S; public List<Source> Srcs = new(); public object[] Row; public List<object[]> Group; public Ctx Outer;
    public Rel Out; public object[] OutRow;
    public Ctx(Session s, Ctx outer = null) { S = s; Outer = outer; }
    public Ctx With(object[] row) => new Ctx(S, Outer) { Srcs = Srcs, Row = row };
  }

  static class Query
  {
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // ---------------------------------------------------------------- query expressions
    public static Rel Run(QueryExpression q, Session s, Ctx outer)
    {
      Rel rel;
      switch (q)
      {
        case QuerySpecification spec: return Spec(spec, s, outer);
        case QueryParenthesisExpression p: rel = Run(p.QueryExpression, s, outer); break;
        case BinaryQueryExpression b:
          var l = Run(b.FirstQueryExpression, s, outer); var r = Run(b.SecondQueryExpression, s, outer);
          // Only UNION and UNION ALL run in this stub; EXCEPT and INTERSECT raise error 40000
          // here, while SQL Server evaluates them.
          if (b.BinaryQueryExpressionType != BinaryQueryExpressionType.Union) throw new SqlError(40000, "Only UNION is supported by the stand-in.");
          rel = new Rel { Names = l.Names, Types = l.Types, Rows = l.Rows.Concat(r.Rows).ToList() };
          if (!b.All) rel.Rows = Distinct(rel.Rows);
          break;
        default: throw new SqlError(40000, "Unsupported query " + q.GetType().Name);
      }
      if (q.OrderByClause != null)
      {
        var keys = q.OrderByClause.OrderByElements;
        rel.Rows = Sort(rel.Rows, row => keys.Select(k => { var c = new Ctx(s, outer) { Out = rel, OutRow = row }; return Eval(k.Expression, c); }).ToArray(),
          keys.Select(k => k.SortOrder == SortOrder.Descending).ToArray(), keys.Select(k => Bin(k.Expression)).ToArray());
      }
      return rel;
    }

    static bool Bin(ScalarExpression e) => (e as PrimaryExpression)?.Collation?.Value.Contains("BIN", StringComparison.OrdinalIgnoreCase) == true;

    static List<object[]> Distinct(List<object[]> rows)
    {
      var res = new List<object[]>();
      foreach (var r in rows) if (!res.Any(x => Enumerable.Range(0, r.Length).All(i => Compare(x[i], r[i]) == 0 && (x[i] == null) == (r[i] == null)))) res.Add(r);
      return res;
    }

    static List<object[]> Sort(List<object[]> rows, Func<object[], object[]> key, bool[] desc, bool[] bin)
    {
      var keyed = rows.Select(r => (r, k: key(r))).ToList();
      var sorted = keyed.OrderBy(x => x.k, Comparer<object[]>.Create((a, b) =>
      {
        for (int i = 0; i < a.Length; i++) { int c = Compare(a[i], b[i], bin[i]); if (c != 0) return desc[i] ? -c : c; }
        return 0;
      }));
      return sorted.Select(x => x.r).ToList();
    }

    static Rel Spec(QuerySpecification q, Session s, Ctx outer)
    {
      var ctx = new Ctx(s, outer);
      List<object[]> rows = new() { Array.Empty<object>() };
      if (q.FromClause != null)
      {
        rows = null;
        foreach (var tr in q.FromClause.TableReferences) rows = rows == null ? From(tr, ctx) : Cross(rows, From(tr, ctx));
      }
      if (q.WhereClause != null) rows = rows.Where(r => Test(q.WhereClause.SearchCondition, ctx.With(r)) == true).ToList();

      var elems = q.SelectElements;
      bool agg = q.GroupByClause != null || elems.Any(e => e is SelectScalarExpression se && HasAgg(se.Expression) || e is SelectSetVariable sv && HasAgg(sv.Expression));
      List<Ctx> ctxs;
      if (agg)
      {
        if (q.GroupByClause != null)
        {
          var gexprs = q.GroupByClause.GroupingSpecifications.Cast<ExpressionGroupingSpecification>().Select(g => g.Expression).ToList();
          var groups = new List<(object[] key, List<object[]> rows)>();
          foreach (var r in rows)
          {
            var k = gexprs.Select(g => Eval(g, ctx.With(r))).ToArray();
            var grp = groups.FirstOrDefault(g => g.key.Zip(k).All(p => Compare(p.First, p.Second) == 0));
            if (grp.rows == null) groups.Add((k, new List<object[]> { r })); else grp.rows.Add(r);
          }
          ctxs = groups.Select(g => new Ctx(s, outer) { Srcs = ctx.Srcs, Row = g.rows[0], Group = g.rows }).ToList();
        }
        else ctxs = new() { new Ctx(s, outer) { Srcs = ctx.Srcs, Row = rows.FirstOrDefault() ?? new object[ctx.Srcs.Sum(x => x.Rel.Names.Count)], Group = rows } };
        if (q.HavingClause != null) ctxs = ctxs.Where(c => Test(q.HavingClause.SearchCondition, c) == true).ToList();
      }
      else ctxs = rows.Select(r => ctx.With(r)).ToList();

      // variable assignment: SELECT @v = expr ...
      if (elems.All(e => e is SelectSetVariable))
      {
        if (q.TopRowFilter != null) ctxs = ctxs.Take(System.Convert.ToInt32(Eval(q.TopRowFilter.Expression, ctx))).ToList();
        foreach (var c in ctxs)
          foreach (SelectSetVariable sv in elems) s.SetVar(sv.Variable.Name, Eval(sv.Expression, c));
        s.RowCount = ctxs.Count;
        return null;
      }

      var rel = new Rel();
      var items = new List<(ScalarExpression e, int src)>();
      foreach (var e in elems)
      {
        if (e is SelectStarExpression star)
        {
          string qual = star.Qualifier?.Identifiers.Last().Value;
          foreach (var src in ctx.Srcs.Where(x => qual == null || Table.Eq(x.Alias, qual)))
            for (int i = 0; i < src.Rel.Names.Count; i++) { rel.Names.Add(src.Rel.Names[i]); rel.Types.Add(src.Rel.Types[i]); items.Add((null, src.Offset + i)); }
        }
        else if (e is SelectScalarExpression se)
        {
          rel.Names.Add(se.ColumnName?.Value ?? (se.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers.Last().Value ?? "");
          rel.Types.Add(TypeOf(se.Expression, ctx)); items.Add((se.Expression, -1));
        }
        else throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
      }
      var outRows = ctxs.Select(c => items.Select(it => it.e == null ? c.Row[it.src] : Eval(it.e, c)).ToArray()).ToList();
      if (q.OrderByClause != null)
      {
        var keys = q.OrderByClause.OrderByElements;
        var idx = Enumerable.Range(0, outRows.Count).ToList();
        var keyed = idx.Select(i => keys.Select(k => OrderKey(k.Expression, ctxs[i], rel, outRows[i])).ToArray()).ToList();
        var order = Sort(idx.Select(i => new object[] { i }).ToList(), r => keyed[(int)r[0]], keys.Select(k => k.SortOrder == SortOrder.Descending).ToArray(), keys.Select(k => Bin(k.Expression)).ToArray());
        outRows = order.Select(r => outRows[(int)r[0]]).ToList();
      }
      if (q.UniqueRowFilter == UniqueRowFilter.Distinct) outRows = Distinct(outRows);
      if (q.TopRowFilter != null) outRows = outRows.Take(System.Convert.ToInt32(Eval(q.TopRowFilter.Expression, ctx))).ToList();
      for (int i = 0; i < rel.Types.Count; i++)
        if (rel.Types[i] == null) rel.Types[i] = Infer(outRows.Select(r => r[i]).FirstOrDefault(v => v != null));
      rel.Rows = outRows;
      return rel;
    }

    static object OrderKey(ScalarExpression e, Ctx c, Rel rel, object[] outRow)
    {
      if (e is IntegerLiteral il) return outRow[int.Parse(il.Value) - 1];
      if (e is ColumnReferenceExpression cr && cr.MultiPartIdentifier.Count == 1)
      {
        string n = cr.MultiPartIdentifier.Identifiers[0].Value;
        if (TryResolve(c, cr.MultiPartIdentifier, out _, out _) == false) { int i = rel.Names.FindIndex(x => Table.Eq(x, n)); if (i >= 0) return outRow[i]; }
      }
      return Eval(e, c);
    }

    static bool HasAgg(ScalarExpression e)
    {
      var v = new AggFinder(); e.Accept(v); return v.Found;
    }
    class AggFinder : TSqlFragmentVisitor
    {
      public bool Found;
      public override void Visit(FunctionCall f) { if (f.FunctionName.Value.ToUpperInvariant() is "COUNT" or "COUNT_BIG" or "SUM" or "MIN" or "MAX" or "AVG") Found = true; }
      public override void Visit(ScalarSubquery node) { }
    }

    static List<object[]> Cross(List<object[]> a, List<object[]> b) => a.SelectMany(x => b.Select(y => x.Concat(y).ToArray())).ToList();

    static List<object[]> From(TableReference tr, Ctx ctx)
    {
      switch (tr)
      {
        case NamedTableReference nt:
          {
            var rel = Resolve(nt.SchemaObject, ctx.S);
            return Add(ctx, nt.Alias?.Value ?? nt.SchemaObject.BaseIdentifier.Value, nt.SchemaObject.BaseIdentifier.Value, rel);
          }
        case BuiltInFunctionTableReference bf:
          return Add(ctx, bf.Alias?.Value ?? bf.Name.Value, bf.Name.Value, Catalog.Build(bf.Name.Value, ctx.S.Srv, ctx.S.Db));
        case SchemaObjectFunctionTableReference sf:
          {
            string n = sf.SchemaObject.BaseIdentifier.Value;
            if (!Catalog.Has(n)) throw new SqlError(208, $"Invalid object name '{n}'.");
            return Add(ctx, sf.Alias?.Value ?? n, n, Catalog.Build(n, ctx.S.Srv, ctx.S.Db));
          }
        case QueryDerivedTable dt:
          return Add(ctx, dt.Alias?.Value, null, Run(dt.QueryExpression, ctx.S, ctx.Outer));
        case JoinParenthesisTableReference jp: return From(jp.Join, ctx);
        case QualifiedJoin j:
          {
            var left = From(j.FirstTableReference, ctx);
            int leftWidth = ctx.Srcs.Sum(x => x.Rel.Names.Count);
            var right = From(j.SecondTableReference, ctx);
            int rightWidth = ctx.Srcs.Sum(x => x.Rel.Names.Count) - leftWidth;
            var res = new List<object[]>();
            var rightUsed = new bool[right.Count];
            foreach (var l in left)
            {
              bool any = false;
              for (int k = 0; k < right.Count; k++)
              {
                var row = l.Concat(right[k]).ToArray();
                if (Test(j.SearchCondition, ctx.With(row)) == true) { res.Add(row); any = true; rightUsed[k] = true; }
              }
              if (!any && j.QualifiedJoinType is QualifiedJoinType.LeftOuter or QualifiedJoinType.FullOuter) res.Add(l.Concat(new object[rightWidth]).ToArray());
            }
            if (j.QualifiedJoinType is QualifiedJoinType.RightOuter or QualifiedJoinType.FullOuter)
              for (int k = 0; k < right.Count; k++) if (!rightUsed[k]) res.Add(new object[leftWidth].Concat(right[k]).ToArray());
            return res;
          }
        case UnqualifiedJoin uj: return Cross(From(uj.FirstTableReference, ctx), From(uj.SecondTableReference, ctx));
        default: throw new SqlError(40000, "Unsupported FROM item " + tr.GetType().Name);
      }
    }

    static List<object[]> Add(Ctx ctx, string alias, string name, Rel rel)
    {
      ctx.Srcs.Add(new Source { Alias = alias, Name = name, Rel = rel, Offset = ctx.Srcs.Sum(x => x.Rel.Names.Count) });
      return rel.Rows;
    }

    /// <summary>A named table: a catalog view (sys.x) or a user table of the current (or named) database.</summary>
    public static Rel Resolve(SchemaObjectName n, Session s)
    {
      var db = n.DatabaseIdentifier != null ? s.Srv.Get(n.DatabaseIdentifier.Value) : s.Db;
      string schema = n.SchemaIdentifier?.Value, name = n.BaseIdentifier.Value;
      if (Table.Eq(schema, "sys") || schema == null && Table.Eq(name, "syslanguages"))
      {
        if (!Catalog.Has(name)) throw new SqlError(208, $"Invalid object name 'sys.{name}'.");
        return Catalog.Build(name, s.Srv, db);
      }
      var t = db.FindTable(schema, name) ?? throw new SqlError(208, $"Invalid object name '{(schema == null ? name : schema + "." + name)}'.");
      return new Rel { Names = t.Cols.Select(c => c.Name).ToList(), Types = t.Cols.Select(c => c.Type).ToList(), Rows = t.Rows };
    }

    // ---------------------------------------------------------------- expressions
    static bool? TryResolve(Ctx c, MultiPartIdentifier mp, out object value, out SqlType type)
    {
      value = null; type = null;
      var ids = mp.Identifiers; string col = ids[ids.Count - 1].Value, qual = ids.Count > 1 ? ids[ids.Count - 2].Value : null;
      for (var x = c; x != null; x = x.Outer)
      {
        foreach (var src in x.Srcs)
        {
          if (qual != null && !Table.Eq(src.Alias, qual) && !Table.Eq(src.Name, qual)) continue;
          int i = src.Rel.Names.FindIndex(n => Table.Eq(n, col));
          if (i < 0) continue;
          type = src.Rel.Types[i]; value = x.Row == null ? null : x.Row[src.Offset + i];
          return true;
        }
        if (x.Out != null && qual == null)
        {
          int i = x.Out.Names.FindIndex(n => Table.Eq(n, col));
          if (i >= 0) { type = x.Out.Types[i]; value = x.OutRow[i]; return true; }
        }
      }
      return false;
    }

    static SqlType Infer(object v) => v switch
    {
      null => SqlType.Int, int => SqlType.Int, long => SqlType.BigInt, short => SqlType.SmallInt, byte => SqlType.TinyInt, bool => SqlType.Bit,
      decimal d => DecType(d), double => SqlType.Float, TimeSpan => new SqlType("time", 0, 0, 7), float => new SqlType("real"), DateTime => SqlType.DateTime, Guid => SqlType.Guid,
      byte[] b => new SqlType("varbinary", b.Length > 8000 ? -1 : Math.Max(1, b.Length)), string s => new SqlType("nvarchar", s.Length > 4000 ? -1 : Math.Max(1, s.Length)),
      _ => SqlType.NMax
    };
    public static SqlType DecType(decimal d)
    {
      byte scale = (byte)((decimal.GetBits(d)[3] >> 16) & 0xFF);
      int digits = Math.Abs(d).ToString(Inv).Replace(".", "").TrimStart('0').Length;
      return new SqlType("numeric", 0, (byte)Math.Max(Math.Max(digits, scale), 1), scale);
    }

    public static SqlType TypeOf(ScalarExpression e, Ctx c)
    {
      switch (e)
      {
        case ColumnReferenceExpression cr: return TryResolve(c, cr.MultiPartIdentifier, out _, out var t) == true ? t : null;
        case VariableReference v: return c.S.VarType(v.Name);
        case IntegerLiteral il: return long.Parse(il.Value) is >= int.MinValue and <= int.MaxValue ? SqlType.Int : DecType(decimal.Parse(il.Value));
        case StringLiteral sl: return new SqlType(sl.IsNational ? "nvarchar" : "varchar", Math.Max(1, sl.Value.Length));
        case NumericLiteral nl: return DecType(decimal.Parse(nl.Value, Inv));
        case RealLiteral: return SqlType.Float;
        case MoneyLiteral: return new SqlType("money");
        case BinaryLiteral bl: return new SqlType("varbinary", Math.Max(1, (bl.Value.Length - 2) / 2));
        case NullLiteral: return SqlType.Int;
        case CastCall cc: return SqlType.FromRef(cc.DataType);
        case ConvertCall cv: return SqlType.FromRef(cv.DataType);
        case ParenthesisExpression p: return TypeOf(p.Expression, c);
        case UnaryExpression u: return TypeOf(u.Expression, c);
        case SearchedCaseExpression sc: return TypeOf(sc.WhenClauses[0].ThenExpression, c);
        case SimpleCaseExpression sc: return TypeOf(sc.WhenClauses[0].ThenExpression, c);
        case CoalesceExpression co: return co.Expressions.Where(x => x is not NullLiteral).Select(x => TypeOf(x, c)).FirstOrDefault();
        case NullIfExpression ni: return TypeOf(ni.FirstExpression, c);
        case GlobalVariableExpression g: return g.Name.ToUpperInvariant() switch { "@@DBTS" => new SqlType("varbinary", 8), "@@VERSION" or "@@SERVERNAME" => new SqlType("nvarchar", 300), _ => SqlType.Int };
        case BinaryExpression b:
          {
            var l = TypeOf(b.FirstExpression, c); var r = TypeOf(b.SecondExpression, c);
            if (l == null || r == null) return null;
            if (l.IsBinary && r.IsBinary) return new SqlType("varbinary", l.IsMax || r.IsMax || l.Len + r.Len > 8000 ? -1 : l.Len + r.Len);
            if (l.IsString || r.IsString) return new SqlType(l.IsUnicode || r.IsUnicode ? "nvarchar" : "varchar", l.IsMax || r.IsMax ? -1 : Math.Min(4000, l.Len + r.Len));
            string[] prec = { "float", "real", "money", "decimal", "numeric", "bigint", "int", "smallint", "tinyint", "bit" };
            var w = Array.IndexOf(prec, l.Name) <= Array.IndexOf(prec, r.Name) ? l : r;
            return w.Name is "decimal" or "numeric" ? new SqlType("numeric", 0, 38, Math.Max(l.ScaleOf, r.ScaleOf)) : w.Name is "bit" or "tinyint" or "smallint" ? SqlType.Int : w;
          }
        case FunctionCall f:
          {
            string n = f.FunctionName.Value.ToUpperInvariant();
            SqlType A(int i) => f.Parameters.Count > i ? TypeOf(f.Parameters[i], c) : null;
            switch (n)
            {
              case "SERVERPROPERTY": case "DATABASEPROPERTYEX": case "SQL_VARIANT_PROPERTY": return SqlType.Variant;
              case "COUNT": case "BINARY_CHECKSUM": case "CHARINDEX": case "OBJECT_ID": case "DB_ID": case "ABS" when A(0)?.Name == "int": return SqlType.Int;
              case "LEN": case "DATALENGTH": return A(0)?.IsMax == true ? SqlType.BigInt : SqlType.Int;
              case "COUNT_BIG": return SqlType.BigInt;
              case "SUM": var st = A(0); return st == null ? null : st.Name is "decimal" or "numeric" ? new SqlType("numeric", 0, 38, st.ScaleOf) : st.Name is "tinyint" or "smallint" or "bit" ? SqlType.Int : st;
              case "YEAR": case "MONTH": case "DAY": case "DATEPART": return SqlType.Int;
              case "RTRIM" or "LTRIM" when A(0)?.Name is "char" or "nchar": return new SqlType(A(0).IsUnicode ? "nvarchar" : "varchar", A(0).Len);
              case "MIN": case "MAX": case "ISNULL": case "REPLICATE": case "RTRIM": case "LTRIM": case "UPPER": case "LOWER": case "REPLACE": case "SUBSTRING": case "ABS": return A(0);
              case "OBJECT_NAME": case "OBJECT_SCHEMA_NAME": case "DB_NAME": case "SCHEMA_NAME": case "USER_NAME": case "SUSER_SNAME": return SqlType.SysName;
              case "GETDATE": case "GETUTCDATE": return SqlType.DateTime;
              case "SYSDATETIME": return new SqlType("datetime2", 0, 0, 7);
              case "NEWID": return SqlType.Guid;
              case "XML_SCHEMA_NAMESPACE": return new SqlType("xml", -1);
              case "PATHNAME": return new SqlType("nvarchar", -1);
            }
            return null;
          }
        case LeftFunctionCall lf: return TypeOf(lf.Parameters[0], c);
        case RightFunctionCall rf: return TypeOf(rf.Parameters[0], c);
        case ScalarSubquery sq: { var r = Run(sq.QueryExpression, c.S, c); return r.Types.Count > 0 ? r.Types[0] : null; }
        default: return null;
      }
    }

    public static object Eval(ScalarExpression e, Ctx c)
    {
      switch (e)
      {
        case ColumnReferenceExpression cr:
          if (cr.ColumnType == ColumnType.Wildcard) return 1;
          if (TryResolve(c, cr.MultiPartIdentifier, out var v, out _) != true) throw new SqlError(207, $"Invalid column name '{string.Join(".", cr.MultiPartIdentifier.Identifiers.Select(i => i.Value))}'.");
          return v;
        case VariableReference vr: return c.S.GetVar(vr.Name);
        case IntegerLiteral il: { long l = long.Parse(il.Value); return l is >= int.MinValue and <= int.MaxValue ? (int)l : (object)(decimal)l; }
        case StringLiteral sl: return sl.Value;
        case NumericLiteral nl: return decimal.Parse(nl.Value, Inv);
        case RealLiteral rl: return double.Parse(rl.Value, Inv);
        case MoneyLiteral ml: return decimal.Parse(ml.Value.TrimStart('$'), Inv);
        case BinaryLiteral bl: return System.Convert.FromHexString(bl.Value.Substring(2).Length % 2 == 1 ? "0" + bl.Value.Substring(2) : bl.Value.Substring(2));
        case NullLiteral: return null;
        case ParenthesisExpression p: return Eval(p.Expression, c);
        case CastCall cc: return Cast(cc.Parameter, SqlType.FromRef(cc.DataType), c);
        case ConvertCall cv:
          {
            var t = SqlType.FromRef(cv.DataType); int style = cv.Style == null ? 0 : System.Convert.ToInt32(Eval(cv.Style, c));
            var cvv = Eval(cv.Parameter, c);
            // Any CONVERT style other than 108, 112, 121 and 126 gives the yyyy-MM-dd HH:mm:ss
            // layout in this stub, while SQL Server gives each style its own layout (style 101,
            // for example, gives mm/dd/yyyy).
            if (t.IsString && cvv is DateTime dt && style != 0) return Convert(dt.ToString(style switch { 108 => "HH:mm:ss", 112 => "yyyyMMdd", 126 => "yyyy-MM-ddTHH:mm:ss.fff", 121 => "yyyy-MM-dd HH:mm:ss.fff", _ => "yyyy-MM-dd HH:mm:ss" }, Inv), t);
            if (t.IsString && cvv is byte[] bin && style is 1 or 2) return Convert((style == 1 ? "0x" : "") + System.Convert.ToHexString(bin), t);
            if (t.IsBinary && cvv is string hex && style is 1 or 2) return Convert(System.Convert.FromHexString(hex.StartsWith("0x") ? hex[2..] : hex), t);
            return Cast(cv.Parameter, t, c);
          }
        case UnaryExpression u:
          {
            var x = Eval(u.Expression, c);
            if (x == null) return null;
            return u.UnaryExpressionType switch
            {
              UnaryExpressionType.Negative => x switch { int i => -i, long l => -l, decimal d => -d, double d => -d, float f => -f, short s => -s, byte b => -b, _ => throw new SqlError(8117, "Operand data type is invalid for minus operator.") },
              UnaryExpressionType.BitwiseNot => ~System.Convert.ToInt64(x),
              _ => x
            };
          }
        case BinaryExpression b: return Arith(b.BinaryExpressionType, Eval(b.FirstExpression, c), Eval(b.SecondExpression, c));
        case SearchedCaseExpression sc:
          foreach (var w in sc.WhenClauses) if (Test(w.WhenExpression, c) == true) return Eval(w.ThenExpression, c);
          return sc.ElseExpression == null ? null : Eval(sc.ElseExpression, c);
        case SimpleCaseExpression sc:
          {
            var x = Eval(sc.InputExpression, c);
            foreach (var w in sc.WhenClauses) { var y = Eval(w.WhenExpression, c); if (x != null && y != null && Compare(x, y) == 0) return Eval(w.ThenExpression, c); }
            return sc.ElseExpression == null ? null : Eval(sc.ElseExpression, c);
          }
        case CoalesceExpression co:
          foreach (var x in co.Expressions) { var y = Eval(x, c); if (y != null) return y; }
          return null;
        case NullIfExpression ni: { var a = Eval(ni.FirstExpression, c); var b2 = Eval(ni.SecondExpression, c); return a != null && b2 != null && Compare(a, b2) == 0 ? null : a; }
        case IIfCall ii: return Test(ii.Predicate, c) == true ? Eval(ii.ThenExpression, c) : Eval(ii.ElseExpression, c);
        case GlobalVariableExpression g: return c.S.Global(g.Name);
        case ScalarSubquery sq:
          {
            var r = Run(sq.QueryExpression, c.S, c);
            if (r.Rows.Count > 1) throw new SqlError(512, "Subquery returned more than 1 value.");
            return r.Rows.Count == 0 ? null : r.Rows[0][0];
          }
        case FunctionCall f: return Func(f, c);
        case LeftFunctionCall lf: { var lv = Str(Eval(lf.Parameters[0], c)); return lv?.Substring(0, Math.Min(lv.Length, System.Convert.ToInt32(Eval(lf.Parameters[1], c)))); }
        case RightFunctionCall rf: { var rv = Str(Eval(rf.Parameters[0], c)); int k = System.Convert.ToInt32(Eval(rf.Parameters[1], c)); return rv?.Substring(Math.Max(0, rv.Length - k)); }
        default: throw new SqlError(40000, "Unsupported expression " + e.GetType().Name);
      }
    }

    static object Cast(ScalarExpression e, SqlType t, Ctx c)
    {
      var v = Eval(e, c);
      if (v is string s && t.IsBinary && TypeOf(e, c)?.IsUnicode == true) return Convert(Encoding.Unicode.GetBytes(s), t);
      return Convert(v, t);
    }

    static object Arith(BinaryExpressionType op, object a, object b)
    {
      if (a == null || b == null) return null;
      if (op == BinaryExpressionType.Add && (a is string || b is string)) return Str(a) + Str(b);
      if (op == BinaryExpressionType.Add && a is byte[] ba && b is byte[] bb) return ba.Concat(bb).ToArray();
      if (op is BinaryExpressionType.BitwiseAnd or BinaryExpressionType.BitwiseOr or BinaryExpressionType.BitwiseXor)
      {
        long x = System.Convert.ToInt64(a is byte[] xa ? ToLong(xa) : a), y = System.Convert.ToInt64(b is byte[] ya ? ToLong(ya) : b);
        long r = op == BinaryExpressionType.BitwiseAnd ? x & y : op == BinaryExpressionType.BitwiseOr ? x | y : x ^ y;
        return a is long || b is long ? r : (int)r;
      }
      if (a is DateTime da) return da.AddDays(System.Convert.ToDouble(b) * (op == BinaryExpressionType.Subtract ? -1 : 1));
      if (a is byte[] ab) a = ToLong(ab);
      if (a is double || b is double || a is float || b is float)
      {
        double x = System.Convert.ToDouble(a, Inv), y = System.Convert.ToDouble(b, Inv);
        // A float or real division by zero yields infinity or NaN here, while SQL Server raises
        // error 8134 under its default settings.
        return op switch { BinaryExpressionType.Add => x + y, BinaryExpressionType.Subtract => x - y, BinaryExpressionType.Multiply => x * y, BinaryExpressionType.Divide => x / y, _ => x % y };
      }
      if (a is decimal || b is decimal)
      {
        decimal x = System.Convert.ToDecimal(a, Inv), y = System.Convert.ToDecimal(b, Inv);
        if (op is BinaryExpressionType.Divide or BinaryExpressionType.Modulo && y == 0) throw new SqlError(8134, "Divide by zero error encountered.");
        return op switch { BinaryExpressionType.Add => x + y, BinaryExpressionType.Subtract => x - y, BinaryExpressionType.Multiply => x * y, BinaryExpressionType.Divide => x / y, _ => x % y };
      }
      {
        long x = System.Convert.ToInt64(a), y = System.Convert.ToInt64(b);
        if (op is BinaryExpressionType.Divide or BinaryExpressionType.Modulo && y == 0) throw new SqlError(8134, "Divide by zero error encountered.");
        // The result is computed in 64 bits and narrowed to int without a check, so an int
        // overflow wraps here (2147483647 + 1 gives -2147483648), while SQL Server raises an
        // arithmetic overflow error.
        long r = op switch { BinaryExpressionType.Add => x + y, BinaryExpressionType.Subtract => x - y, BinaryExpressionType.Multiply => x * y, BinaryExpressionType.Divide => x / y, _ => x % y };
        return a is long || b is long ? r : (int)r;
      }
    }
    static long ToLong(byte[] b) { long r = 0; foreach (var x in b) r = (r << 8) | x; return r; }

    static object Func(FunctionCall f, Ctx c)
    {
      string n = f.FunctionName.Value.ToUpperInvariant();
      var ps = f.Parameters;
      object A(int i) => ps.Count > i ? Eval(ps[i], c) : null;
      var s = c.S;
      switch (n)
      {
        // Only these six aggregates are handled; others such as STDEV or STRING_AGG reach error
        // 195 below in this stub, while SQL Server evaluates them.
        case "COUNT": case "COUNT_BIG": case "SUM": case "MIN": case "MAX": case "AVG":
          {
            var rows = c.Group ?? new List<object[]> { c.Row };
            var vals = ps[0] is ColumnReferenceExpression cr && cr.ColumnType == ColumnType.Wildcard ? rows.Select(r => (object)1).ToList()
              : rows.Select(r => Eval(ps[0], c.With(r))).Where(x => x != null).ToList();
            if (f.UniqueRowFilter == UniqueRowFilter.Distinct) vals = Distinct(vals.Select(x => new[] { x }).ToList()).Select(x => x[0]).ToList();
            switch (n)
            {
              case "COUNT": return vals.Count;
              case "COUNT_BIG": return (long)vals.Count;
              case "MIN": return vals.Count == 0 ? null : vals.OrderBy(x => x, Comparer<object>.Create((x, y) => Compare(x, y))).First();
              case "MAX": return vals.Count == 0 ? null : vals.OrderBy(x => x, Comparer<object>.Create((x, y) => Compare(x, y))).Last();
              default:
                if (vals.Count == 0) return null;
                object sum = vals.Aggregate((x, y) => Arith(BinaryExpressionType.Add, x is byte or short or bool ? System.Convert.ToInt32(x) : x, y));
                return n == "AVG" ? Arith(BinaryExpressionType.Divide, sum, vals.Count) : sum;
            }
          }
        case "SERVERPROPERTY":
          // ProductLevel, Collation, MachineName, ServerName and IsSingleUser come back as fixed
          // values in this stub, while SQL Server reports the running instance's actual values.
          return Str(A(0)).ToUpperInvariant() switch
          {
            "PRODUCTVERSION" => Server.Version, "EDITION" => s.Srv.Edition, "ENGINEEDITION" => s.Srv.Azure ? 5 : 3, "PRODUCTLEVEL" => "RTM",
            "COLLATION" => "SQL_Latin1_General_CP1_CI_AS", "MACHINENAME" or "SERVERNAME" => "localhost", "INSTANCENAME" => null, "ISSINGLEUSER" => 0, _ => null
          };
        case "DATABASEPROPERTYEX":
          {
            var db = s.Srv.Find(Str(A(0)));
            if (db == null) return null;
            // ServiceObjective, Status, Updateability and Recovery come back as fixed values in
            // this stub, whatever the database's state, while SQL Server reports each database's
            // real settings.
            return Str(A(1)).ToUpperInvariant() switch
            {
              "EDITION" => s.Srv.Azure ? db.Edition : null, "MAXSIZEINBYTES" => s.Srv.Azure ? db.MaxSize : null, "SERVICEOBJECTIVE" => s.Srv.Azure ? "Shared" : null,
              "COLLATION" => db.Collation, "STATUS" => "ONLINE", "UPDATEABILITY" => "READ_WRITE", "RECOVERY" => "FULL", _ => null
            };
          }
        case "SQL_VARIANT_PROPERTY":
          {
            var v = A(0); if (v == null) return null;
            var t = TypeOf(ps[0], c); if (t == null || t.Name == "sql_variant") t = Infer(v);
            return Str(A(1)).ToUpperInvariant() switch
            {
              "BASETYPE" => t.Name, "PRECISION" => (int)t.Precision, "SCALE" => (int)t.ScaleOf, "MAXLENGTH" => (int)(t.IsString || t.IsBinary ? (t.IsUnicode ? 2 : 1) * Str(v).Length : t.MaxLength),
              "COLLATION" => t.IsString ? s.Db.Collation : null, _ => null
            };
          }
        case "ISNULL": return A(0) ?? A(1);
        case "RTRIM": return A(0) is string r ? r.TrimEnd(' ') : null;
        case "LTRIM": return A(0) is string l ? l.TrimStart(' ') : null;
        case "UPPER": return Str(A(0))?.ToUpperInvariant();
        case "LOWER": return Str(A(0))?.ToLowerInvariant();
        case "LEN": { var v = A(0); return v == null ? null : Len(TypeOf(ps[0], c), Str(v).TrimEnd(' ').Length); }
        case "DATALENGTH":
          {
            var v = A(0); if (v == null) return null;
            var t = TypeOf(ps[0], c) ?? Infer(v);
            int len = v switch { byte[] b => b.Length, string str => str.Length * (t.IsUnicode || t.Name == "sql_variant" ? 2 : 1), _ => Infer(v).MaxLength };
            return Len(t, len);
          }
        case "SUBSTRING": { var v = Str(A(0)); if (v == null) return null; int st = System.Convert.ToInt32(A(1)) - 1, ln = System.Convert.ToInt32(A(2)); st = Math.Max(0, st); return st >= v.Length ? "" : v.Substring(st, Math.Min(ln, v.Length - st)); }
        case "YEAR": return A(0) == null ? null : ((DateTime)Convert(A(0), SqlType.DateTime)).Year;
        case "MONTH": return A(0) == null ? null : ((DateTime)Convert(A(0), SqlType.DateTime)).Month;
        case "DAY": return A(0) == null ? null : ((DateTime)Convert(A(0), SqlType.DateTime)).Day;
        case "DATEPART":
          {
            var d = A(1); if (d == null) return null; var dt = (DateTime)Convert(d, SqlType.DateTime);
            return (ps[0] is ColumnReferenceExpression part ? part.MultiPartIdentifier.Identifiers[0].Value : Str(A(0))).ToLowerInvariant() switch
            { "year" or "yy" or "yyyy" => dt.Year, "month" or "mm" or "m" => dt.Month, "day" or "dd" or "d" => dt.Day, "hour" or "hh" => dt.Hour, "minute" or "mi" or "n" => dt.Minute, "second" or "ss" or "s" => dt.Second, _ => dt.Millisecond };
          }
        case "REPLICATE": { var v = Str(A(0)); return v == null ? null : string.Concat(Enumerable.Repeat(v, System.Convert.ToInt32(A(1)))); }
        // REPLACE always matches case-insensitively in this stub, while SQL Server follows the
        // collation of the input.
        case "REPLACE": return Str(A(0))?.Replace(Str(A(1)), Str(A(2)), StringComparison.OrdinalIgnoreCase);
        case "CHARINDEX": return (Str(A(1))?.IndexOf(Str(A(0)), StringComparison.OrdinalIgnoreCase) ?? -1) + 1;
        case "ABS": return A(0) switch { int i => Math.Abs(i), long l2 => Math.Abs(l2), decimal d => Math.Abs(d), double d2 => Math.Abs(d2), var o => o };
        case "OBJECT_ID": { var v = Str(A(0)); return v == null ? null : s.ObjectId(v); }
        // Only the first argument is read here; SQL Server also accepts a database id as a second
        // argument and looks the object up in that database.
        case "OBJECT_NAME": case "OBJECT_SCHEMA_NAME":
          {
            var v = A(0); if (v == null) return null;
            var o = s.Db.Objects().FirstOrDefault(x => x.id == System.Convert.ToInt32(v));
            return o.name == null ? null : n == "OBJECT_NAME" ? o.name : s.Db.SchemaName(o.schema);
          }
        // With no argument this stub always gives "dbo", while SQL Server gives the caller's
        // default schema.
        case "SCHEMA_NAME": return ps.Count == 0 ? "dbo" : s.Db.SchemaName(System.Convert.ToInt32(A(0)));
        case "DB_NAME": return ps.Count == 0 ? s.Db.Name : s.Srv.Databases.FirstOrDefault(d => d.Id == System.Convert.ToInt32(A(0)))?.Name;
        case "DB_ID": return ps.Count == 0 ? s.Db.Id : s.Srv.Find(Str(A(0)))?.Id;
        // The argument is ignored and "dbo" is always returned, while SQL Server gives the current
        // user's name or the name for the given user id.
        case "USER_NAME": return "dbo";
        case "SUSER_SNAME": case "SUSER_NAME": return s.Srv.Login;
        case "GETDATE": case "SYSDATETIME": return DateTime.Now;
        case "GETUTCDATE": case "SYSUTCDATETIME": return DateTime.UtcNow;
        case "NEWID": return Guid.NewGuid();
        case "SCOPE_IDENTITY": return s.LastIdentity == null ? null : (decimal)s.LastIdentity.Value;
        case "IDENT_CURRENT": { var id = s.ObjectId(Str(A(0))); var t = s.Db.Tables.FirstOrDefault(x => id is int i && x.Id == i); return t?.LastIdentity == null ? null : (decimal)t.LastIdentity.Value; }
        // This always returns null in this stub, while SQL Server returns the schemas held in the
        // named XML schema collection.
        case "XML_SCHEMA_NAMESPACE": return null;
        // Both checksums are a fixed 0 here, whatever the arguments, while SQL Server computes a
        // hash over the argument values.
        case "BINARY_CHECKSUM": case "CHECKSUM": return 0;
        // This always returns null in this stub, while SQL Server returns the path of a FILESTREAM
        // value.
        case "PATHNAME": return null;
        // These permission checks always give 1 here and ignore their arguments, while SQL Server
        // checks the actual role membership or database access.
        case "IS_SRVROLEMEMBER": case "IS_MEMBER": case "HAS_DBACCESS": return 1;
      }
      // Any built-in not listed above, such as DATEADD or CONCAT, raises error 195 in this stub,
      // while SQL Server evaluates it.
      throw new SqlError(195, $"'{f.FunctionName.Value}' is not a recognized built-in function name.");
    }
    static object Len(SqlType t, int len) => t?.IsMax == true ? (long)len : len;

    // ---------------------------------------------------------------- predicates
    public static bool? Test(BooleanExpression e, Ctx c)
    {
      switch (e)
      {
        case BooleanParenthesisExpression p: return Test(p.Expression, c);
        case BooleanNotExpression n: return !Test(n.Expression, c);
        case BooleanBinaryExpression b:
          {
            var l = Test(b.FirstExpression, c);
            if (b.BinaryExpressionType == BooleanBinaryExpressionType.And) { if (l == false) return false; var r = Test(b.SecondExpression, c); return r == false ? false : l == true && r == true ? true : null; }
            else { if (l == true) return true; var r = Test(b.SecondExpression, c); return r == true ? true : l == false && r == false ? false : null; }
          }
        case BooleanComparisonExpression cmp:
          {
            var a = Eval(cmp.FirstExpression, c); var b = Eval(cmp.SecondExpression, c);
            if (a == null || b == null) return null;
            int r = Compare(a, b);
            return cmp.ComparisonType switch
            {
              BooleanComparisonType.Equals => r == 0, BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => r != 0,
              BooleanComparisonType.GreaterThan => r > 0, BooleanComparisonType.GreaterThanOrEqualTo => r >= 0, BooleanComparisonType.LessThan => r < 0,
              BooleanComparisonType.LessThanOrEqualTo => r <= 0, BooleanComparisonType.NotLessThan => r >= 0, BooleanComparisonType.NotGreaterThan => r <= 0, _ => null
            };
          }
        case BooleanIsNullExpression isn: { bool isNull = Eval(isn.Expression, c) == null; return isn.IsNot ? !isNull : isNull; }
        case InPredicate ip:
          {
            var a = Eval(ip.Expression, c);
            if (a == null) return null;
            var vals = ip.Subquery != null ? Run(ip.Subquery.QueryExpression, c.S, c).Rows.Select(r => r[0]) : ip.Values.Select(v => Eval(v, c));
            bool found = vals.Any(v => v != null && Compare(a, v) == 0);
            return ip.NotDefined ? !found : found;
          }
        // Any ESCAPE clause of the predicate is not read here, so escaped wildcards stay
        // wildcards, while SQL Server treats the character after the escape as a literal.
        case LikePredicate lp:
          {
            var a = Str(Eval(lp.FirstExpression, c)); var p = Str(Eval(lp.SecondExpression, c));
            if (a == null || p == null) return null;
            bool m = Like(a, p);
            return lp.NotDefined ? !m : m;
          }
        case BooleanTernaryExpression bt:
          {
            var a = Eval(bt.FirstExpression, c); var lo = Eval(bt.SecondExpression, c); var hi = Eval(bt.ThirdExpression, c);
            if (a == null || lo == null || hi == null) return null;
            bool m = Compare(a, lo) >= 0 && Compare(a, hi) <= 0;
            return bt.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? !m : m;
          }
        case ExistsPredicate ex: return Run(ex.Subquery.QueryExpression, c.S, c).Rows.Count > 0;
        default: throw new SqlError(40000, "Unsupported predicate " + e.GetType().Name);
      }
    }

    public static bool Like(string a, string p)
    {
      var sb = new StringBuilder("^");
      for (int i = 0; i < p.Length; i++)
      {
        char ch = p[i];
        if (ch == '%') sb.Append(".*");
        else if (ch == '_') sb.Append('.');
        else if (ch == '[') { int j = p.IndexOf(']', i); if (j < 0) { sb.Append("\\["); continue; } sb.Append('[').Append(p.Substring(i + 1, j - i - 1).Replace("\\", "\\\\")).Append(']'); i = j; }
        else sb.Append(Regex.Escape(ch.ToString()));
      }
      // Matching is always case-insensitive in this stub, while SQL Server follows the collation
      // of the operands, so under a case-sensitive collation 'A' LIKE 'a' is false there.
      return Regex.IsMatch(a.TrimEnd(' '), sb.Append("$").ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    // ---------------------------------------------------------------- values
    public static string Str(object v) => v switch
    {
      null => null, string s => s, DateTime d => d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", Inv) : d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv),
      bool b => b ? "1" : "0", byte[] b => "0x" + System.Convert.ToHexString(b), double d => d.ToString("R", Inv), float f => f.ToString("R", Inv), IFormattable f => f.ToString(null, Inv), _ => v.ToString()
    };

    public static int Compare(object a, object b, bool bin = false)
    {
      if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
      if (a is bool ab) a = ab ? 1 : 0;
      if (b is bool bb) b = bb ? 1 : 0;
      if (a is string sa && b is string sb2)
        return bin ? string.CompareOrdinal(sa.TrimEnd(' '), sb2.TrimEnd(' ')) : string.CompareOrdinal(sa.TrimEnd(' ').ToLowerInvariant(), sb2.TrimEnd(' ').ToLowerInvariant());
      if (IsNum(a) && IsNum(b))
        return a is double || b is double || a is float || b is float ? System.Convert.ToDouble(a, Inv).CompareTo(System.Convert.ToDouble(b, Inv)) : System.Convert.ToDecimal(a, Inv).CompareTo(System.Convert.ToDecimal(b, Inv));
      if (a is DateTime || b is DateTime) return ((DateTime)Convert(a, SqlType.DateTime)).CompareTo((DateTime)Convert(b, SqlType.DateTime));
      if (a is Guid || b is Guid) return ((Guid)Convert(a, SqlType.Guid)).CompareTo((Guid)Convert(b, SqlType.Guid));
      if (a is byte[] xa && b is byte[] xb)
      {
        for (int i = 0; i < Math.Min(xa.Length, xb.Length); i++) if (xa[i] != xb[i]) return xa[i].CompareTo(xb[i]);
        return xa.Length.CompareTo(xb.Length);
      }
      if (IsNum(a) && b is string) return System.Convert.ToDecimal(a, Inv).CompareTo(decimal.Parse((string)b, NumberStyles.Float, Inv));
      if (a is string && IsNum(b)) return -Compare(b, a);
      return string.Compare(Str(a), Str(b), StringComparison.OrdinalIgnoreCase);
    }
    static bool IsNum(object v) => v is int or long or short or byte or decimal or double or float;

    /// <summary>Converts a value to the given SQL type (CAST, INSERT into a column).</summary>
    public static object Convert(object v, SqlType t)
    {
      if (v == null) return null;
      try
      {
        switch (t.Name)
        {
          case "int": return v is string s1 ? int.Parse(s1.Trim(), Inv) : v is byte[] b1 ? (int)ToLong(b1) : System.Convert.ToInt32(v is bool x1 ? (x1 ? 1 : 0) : Math.Round(System.Convert.ToDecimal(v, Inv), MidpointRounding.ToZero));
          case "bigint": return v is string s2 ? long.Parse(s2.Trim(), Inv) : v is byte[] b2 ? ToLong(b2) : System.Convert.ToInt64(v is bool x2 ? (x2 ? 1 : 0) : Math.Round(System.Convert.ToDecimal(v, Inv), MidpointRounding.ToZero));
          // The decimal-to-short conversion rounds to nearest, halves to even, so CAST(2.7 AS
          // smallint) gives 3 here, while SQL Server truncates and gives 2; the tinyint case below
          // behaves the same.
          case "smallint": return v is string s3 ? short.Parse(s3.Trim(), Inv) : System.Convert.ToInt16(v is bool x3 ? (x3 ? 1 : 0) : System.Convert.ToDecimal(v, Inv));
          case "tinyint": return v is string s4 ? byte.Parse(s4.Trim(), Inv) : System.Convert.ToByte(v is bool x4 ? (x4 ? 1 : 0) : System.Convert.ToDecimal(v, Inv));
          // A string that is not "0", "true" or "false" converts to 1 in this stub (for example
          // 'abc'), while SQL Server raises a conversion error for any non-numeric string other
          // than TRUE and FALSE.
          case "bit": return v is string s5 ? (s5.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) || s5.Trim() != "0" && !s5.Trim().Equals("false", StringComparison.OrdinalIgnoreCase)) : v is bool b ? b : System.Convert.ToDecimal(v, Inv) != 0;
          case "decimal": case "numeric": case "money": case "smallmoney":
            {
              decimal d = v is string s6 ? decimal.Parse(s6.Trim(), NumberStyles.Float, Inv) : v is bool b6 ? (b6 ? 1 : 0) : System.Convert.ToDecimal(v, Inv);
              int scale = t.Name is "money" or "smallmoney" ? 4 : t.Scale;
              return Math.Round(d, scale, MidpointRounding.AwayFromZero);
            }
          case "float": return v is string s7 ? double.Parse(s7.Trim(), NumberStyles.Float, Inv) : System.Convert.ToDouble(v is bool b7 ? (b7 ? 1 : 0) : v, Inv);
          case "real": return v is string s8 ? float.Parse(s8.Trim(), NumberStyles.Float, Inv) : System.Convert.ToSingle(v, Inv);
          case "datetime": case "smalldatetime": case "datetime2": case "date":
            {
              DateTime d = v switch { DateTime dt => dt, string s9 => DateTime.Parse(s9.Trim(), Inv, DateTimeStyles.AllowWhiteSpaces), _ => new DateTime(1900, 1, 1).AddDays(System.Convert.ToDouble(v, Inv)) };
              return t.Name == "date" ? d.Date : t.Name == "datetime" ? new DateTime(d.Year, d.Month, d.Day).AddTicks((long)Math.Round(d.TimeOfDay.Ticks / 33333.3333) * 10000000 / 300) : d;
            }
          case "time": return v is TimeSpan ? v : v is DateTime tdt ? tdt.TimeOfDay : TimeSpan.Parse(Str(v).Trim(), Inv);
          case "uniqueidentifier": return v is Guid ? v : v is byte[] g ? new Guid(g) : Guid.Parse(Str(v).Trim('{', '}', ' '));
          case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "xml": case "sysname":
            {
              string s = v is byte[] bytes ? (t.IsUnicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes)) : v is DateTime dt && t.Name != "xml" ? dt.ToString("MMM d yyyy h:mmtt", Inv) : Str(v);
              if (v is DateTime dt2 && t.Len > 0 && t.Len <= 20 || v is DateTime && t.Len == -1) s = Str(v);
              if (t.Len > 0 && s.Length > t.Len) s = s.Substring(0, t.Len);
              if (t.Name is "char" or "nchar" && t.Len > 0) s = s.PadRight(t.Len);
              return s;
            }
          case "varbinary": case "binary": case "image": case "timestamp":
            {
              byte[] bb = v switch
              {
                byte[] x => x, string s => Encoding.Latin1.GetBytes(s), int i => BitConverter.GetBytes(i).Reverse().ToArray(),
                long l => BitConverter.GetBytes(l).Reverse().ToArray(), short sh => BitConverter.GetBytes(sh).Reverse().ToArray(), byte by => new[] { by }, Guid gd => gd.ToByteArray(),
                decimal dd => BitConverter.GetBytes((long)dd).Reverse().ToArray(), _ => throw new InvalidCastException()
              };
              if (t.Len > 0 && bb.Length > t.Len) bb = bb.Take(t.Len).ToArray();
              if (t.Name == "binary" && t.Len > bb.Length) bb = bb.Concat(new byte[t.Len - bb.Length]).ToArray();
              return bb;
            }
          case "sql_variant": return v;
          default: return v;
        }
      }
      catch (SqlError) { throw; }
      catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
      {
        throw new SqlError(ex is OverflowException ? 8115 : 245, $"Conversion failed when converting the value '{Str(v)}' to data type {t.Name}.");
      }
    }
  }
}
