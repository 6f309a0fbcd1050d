// Plain stand-in for SQL Server / Azure SQL Database (host stand-in for the tests): SQL types and the in-memory databases.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
  class SqlError : Exception
  {
    public int Number; public byte Class;
    public SqlError(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
  }

  /// <summary>A SQL type: name (lower case), length in characters/bytes (-1 = MAX), precision and scale.</summary>
  class SqlType
  {
    public string Name; public int Len; public byte Prec, Scale;
    public SqlType(string name, int len = 0, byte prec = 0, byte scale = 0) { Name = name; Len = len; Prec = prec; Scale = scale; }
    public static readonly SqlType Int = new("int"), BigInt = new("bigint"), SmallInt = new("smallint"), TinyInt = new("tinyint"),
      Bit = new("bit"), Float = new("float"), DateTime = new("datetime"), Guid = new("uniqueidentifier"), Variant = new("sql_variant"),
      SysName = new("nvarchar", 128), NMax = new("nvarchar", -1), VbMax = new("varbinary", -1);
    public bool IsUnicode => Name is "nvarchar" or "nchar" or "ntext" or "xml";
    public bool IsString => Name is "nvarchar" or "nchar" or "varchar" or "char" or "text" or "ntext" or "xml";
    public bool IsBinary => Name is "varbinary" or "binary" or "image" or "timestamp" or "rowversion";
    public bool IsMax => Len == -1 || Name is "xml" or "text" or "ntext" or "image";
    public override string ToString() => Len != 0 && (IsString || IsBinary) ? $"{Name}({(Len < 0 ? "max" : Len.ToString())})" : Name is "decimal" or "numeric" ? $"{Name}({Prec},{Scale})" : Name;

    static readonly Dictionary<string, (byte sys, int user, short len, byte prec, byte scale)> ids = new()
    {
      ["image"] = (34, 34, 16, 0, 0), ["text"] = (35, 35, 16, 0, 0), ["uniqueidentifier"] = (36, 36, 16, 0, 0), ["date"] = (40, 40, 3, 10, 0),
      ["time"] = (41, 41, 5, 16, 7), ["datetime2"] = (42, 42, 8, 27, 7), ["datetimeoffset"] = (43, 43, 10, 34, 7), ["tinyint"] = (48, 48, 1, 3, 0),
      ["smallint"] = (52, 52, 2, 5, 0), ["int"] = (56, 56, 4, 10, 0), ["smalldatetime"] = (58, 58, 4, 16, 0), ["real"] = (59, 59, 4, 24, 0),
      ["money"] = (60, 60, 8, 19, 4), ["datetime"] = (61, 61, 8, 23, 3), ["float"] = (62, 62, 8, 53, 0), ["sql_variant"] = (98, 98, 8016, 0, 0),
      ["ntext"] = (99, 99, 16, 0, 0), ["bit"] = (104, 104, 1, 1, 0), ["decimal"] = (106, 106, 17, 38, 38), ["numeric"] = (108, 108, 17, 38, 38),
      ["smallmoney"] = (122, 122, 4, 10, 4), ["bigint"] = (127, 127, 8, 19, 0), ["varbinary"] = (165, 165, 8000, 0, 0), ["varchar"] = (167, 167, 8000, 0, 0),
      ["binary"] = (173, 173, 8000, 0, 0), ["char"] = (175, 175, 8000, 0, 0), ["timestamp"] = (189, 189, 8, 0, 0), ["nvarchar"] = (231, 231, 8000, 0, 0),
      ["nchar"] = (239, 239, 8000, 0, 0), ["xml"] = (241, 241, -1, 0, 0), ["sysname"] = (231, 256, 256, 0, 0),
    };
    public static IEnumerable<(string name, byte sys, int user, short len, byte prec, byte scale)> SystemTypes => ids.Select(k => (k.Key, k.Value.sys, k.Value.user, k.Value.len, k.Value.prec, k.Value.scale));
    /// <summary>
    /// A type name missing from this table gives system type id 231 (that of nvarchar) in this
    /// stub, whereas SQL Server rejects an unknown type when it is declared.
    /// </summary>
    public byte SystemTypeId => ids.TryGetValue(Name, out var v) ? v.sys : (byte)231;
    public short MaxLength => IsString || IsBinary ? (short)(Len < 0 || IsMax ? -1 : IsUnicode ? Len * 2 : Len)
      : Name is "decimal" or "numeric" ? (short)(Prec <= 9 ? 5 : Prec <= 19 ? 9 : Prec <= 28 ? 13 : 17) : ids.TryGetValue(Name, out var v) ? v.len : (short)0;
    public byte Precision => Name is "decimal" or "numeric" ? Prec : Name is "datetime2" ? (byte)(20 + Scale) : ids.TryGetValue(Name, out var v) && !IsString && !IsBinary ? v.prec : (byte)0;
    public byte ScaleOf => Name is "decimal" or "numeric" or "datetime2" or "time" ? Scale : ids.TryGetValue(Name, out var v) && !IsString && !IsBinary ? v.scale : (byte)0;

    public static SqlType FromRef(DataTypeReference r)
    {
      if (r is XmlDataTypeReference) return new SqlType("xml", -1);
      string name = r.Name.BaseIdentifier.Value.ToLowerInvariant();
      var ps = (r as ParameterizedDataTypeReference)?.Parameters ?? new List<Literal>();
      int P(int i, int d) => ps.Count > i ? (ps[i] is MaxLiteral ? -1 : int.Parse(ps[i].Value)) : d;
      switch (name)
      {
        case "sysname": return SysName;
        case "varchar": case "nvarchar": case "varbinary": return new SqlType(name, P(0, 1));
        case "char": case "nchar": case "binary": return new SqlType(name, P(0, 1));
        case "decimal": case "numeric": return new SqlType(name, 0, (byte)P(0, 18), (byte)P(1, 0));
        case "datetime2": case "time": return new SqlType(name, 0, 0, (byte)P(0, 7));
        case "float": return P(0, 53) <= 24 ? new SqlType("real") : Float;
        case "rowversion": return new SqlType("timestamp");
        case "text": case "ntext": case "image": return new SqlType(name, -1);
        // Any other name becomes a type with no check here, unlike SQL Server, which raises an
        // error for a data type it cannot find.
        default: return new SqlType(name);
      }
    }
  }

  class Column
  {
    public int Id; public string Name; public SqlType Type; public bool Nullable = true; public string Collation;
    public bool Identity; public long Seed = 1, Incr = 1; public bool IdentityNfr;
    public int DefaultId; public string DefaultName, DefaultDef; public bool DefaultSysNamed;
    public string Computed; public bool Persisted;
    public Column Clone() => (Column)MemberwiseClone();
  }

  class IndexCol { public int ColId; public bool Desc, Included; }
  class Index
  {
    public int Id; public string Name; public byte Type; public bool IsPK, IsUQ, IsUnique, IgnoreDup, NoRecompute, SysNamed, Disabled;
    public int ConstraintId; public string Filter; public List<IndexCol> Cols = new();
    public Index Clone() { var c = (Index)MemberwiseClone(); c.Cols = new(Cols); return c; }
  }
  class ForeignKey
  {
    public int Id; public string Name; public int RefTable; public List<(int col, int refCol)> Cols = new();
    public byte OnDelete, OnUpdate; public bool Nfr, Disabled, NotTrusted, SysNamed;
    public ForeignKey Clone() { var c = (ForeignKey)MemberwiseClone(); c.Cols = new(Cols); return c; }
  }
  class CheckCon { public int Id, ColId; public string Name, Def; public bool Disabled, Nfr, NotTrusted, SysNamed; public CheckCon Clone() => (CheckCon)MemberwiseClone(); }
  class Stat { public int Id; public string Name, Filter; public bool NoRecompute; public List<int> Cols = new(); public Stat Clone() { var c = (Stat)MemberwiseClone(); c.Cols = new(Cols); return c; } }

  class DbObject { public int Id, SchemaId; public string Name, Type; public DateTime Created = System.DateTime.Now; }
  class Module : DbObject
  {
    public string Definition;
    /// <summary>Parameters in order; a scalar function's return value comes first, named '' and output.</summary>
    public List<(string name, SqlType type, bool output)> Params = new();
    /// <summary>The objects its text names (schema or null, name), resolved when sys.sql_expression_dependencies is read.</summary>
    public List<(string schema, string name)> Refs = new();
  }

  /// <summary>Collects the object names a module's text refers to: tables and views, functions, procedures.</summary>
  class RefCollector : TSqlFragmentVisitor
  {
    public List<(string schema, string name)> Names = new();
    public override void Visit(NamedTableReference t) => Add(t.SchemaObject);
    public override void Visit(SchemaObjectFunctionTableReference f) => Add(f.SchemaObject);
    public override void Visit(ExecutableProcedureReference p) => Add(p.ProcedureReference?.ProcedureReference?.Name);
    public override void Visit(FunctionCall f)
    {
      if (f.CallTarget is MultiPartIdentifierCallTarget t && t.MultiPartIdentifier.Count == 1) Names.Add((t.MultiPartIdentifier[0].Value, f.FunctionName.Value));
    }
    void Add(SchemaObjectName n) { if (n != null && n.DatabaseIdentifier == null) Names.Add((n.SchemaIdentifier?.Value, n.BaseIdentifier.Value)); }
  }

  class Table : DbObject
  {
    public List<Column> Cols = new(); public List<object[]> Rows = new();
    public long? LastIdentity; public bool IdentityInsert;
    public List<Index> Indexes = new(); public List<ForeignKey> Fks = new(); public List<CheckCon> Checks = new(); public List<Stat> Stats = new();
    public Table() { Type = "U"; }
    public Column Col(string name) => Cols.FirstOrDefault(c => Eq(c.Name, name)) ?? throw new SqlError(207, $"Invalid column name '{name}'.");
    public Table Clone()
    {
      var t = (Table)MemberwiseClone();
      t.Cols = Cols.Select(c => c.Clone()).ToList(); t.Rows = Rows.Select(r => (object[])r.Clone()).ToList();
      t.Indexes = Indexes.Select(i => i.Clone()).ToList(); t.Fks = Fks.Select(f => f.Clone()).ToList();
      t.Checks = Checks.Select(c => c.Clone()).ToList(); t.Stats = Stats.Select(s => s.Clone()).ToList();
      return t;
    }
    /// <summary>
    /// Names always compare case-insensitively here, whatever the Collation field holds; in SQL
    /// Server a case-sensitive collation makes identifiers case-sensitive too.
    /// </summary>
    public static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
  }

  class Schema { public int Id; public string Name; public int Owner = 1; }

  class Database
  {
    public int Id; public string Name, Collation = "SQL_Latin1_General_CP1_CI_AS", Edition = "web";
    public long MaxSize = 1L << 30; public DateTime CopyUntil, Created = DateTime.Now; public Guid Broker = Guid.NewGuid();
    public List<Schema> Schemas = new(); public List<Table> Tables = new(); public List<Module> Modules = new();
    public int NextId = 245575913;
    public Database(int id, string name)
    {
      Id = id; Name = name;
      // Only the four fixed schemas are created; a SQL Server database also holds the db_ role
      // schemas.
      foreach (var (sid, sn) in new[] { (1, "dbo"), (2, "guest"), (3, "INFORMATION_SCHEMA"), (4, "sys") }) Schemas.Add(new Schema { Id = sid, Name = sn, Owner = sid });
    }
    public int NewId() { int id = NextId; NextId += 16; return id; }
    public Database Clone(int id, string name)
    {
      var d = (Database)MemberwiseClone(); d.Id = id; d.Name = name;
      d.Schemas = Schemas.Select(s => new Schema { Id = s.Id, Name = s.Name, Owner = s.Owner }).ToList();
      // Tables are copied deeply but the Module objects are shared with the source, whereas a real
      // database copy is independent of its source.
      d.Tables = Tables.Select(t => t.Clone()).ToList(); d.Modules = Modules.Select(m => (Module)m).ToList();
      return d;
    }
    public Schema FindSchema(string name) => Schemas.FirstOrDefault(s => Table.Eq(s.Name, name));
    public Table FindTable(string schema, string name)
    {
      var s = FindSchema(schema ?? "dbo");
      return s == null ? null : Tables.FirstOrDefault(t => t.SchemaId == s.Id && Table.Eq(t.Name, name));
    }
    public string SchemaName(int id) => Schemas.FirstOrDefault(s => s.Id == id)?.Name;
    /// <summary>Every object held: tables, constraints, functions, as (object, parent, type).</summary>
    public IEnumerable<(int id, string name, int schema, int parent, string type, DateTime created)> Objects()
    {
      foreach (var t in Tables)
      {
        yield return (t.Id, t.Name, t.SchemaId, 0, "U", t.Created);
        foreach (var i in t.Indexes.Where(i => i.ConstraintId != 0)) yield return (i.ConstraintId, i.Name, t.SchemaId, t.Id, i.IsPK ? "PK" : "UQ", t.Created);
        foreach (var f in t.Fks) yield return (f.Id, f.Name, t.SchemaId, t.Id, "F", t.Created);
        foreach (var c in t.Cols.Where(c => c.DefaultId != 0)) yield return (c.DefaultId, c.DefaultName, t.SchemaId, t.Id, "D", t.Created);
        foreach (var c in t.Checks) yield return (c.Id, c.Name, t.SchemaId, t.Id, "C", t.Created);
      }
      foreach (var m in Modules) yield return (m.Id, m.Name, m.SchemaId, 0, m.Type, m.Created);
    }
  }

  /// <summary>The whole server: databases, logins, edition; one lock guards everything.</summary>
  class Server
  {
    public readonly object Lock = new();
    public List<Database> Databases = new();
    public bool Azure; public string Login = "sa", Password = "Passw0rd!";
    int nextDbId = 5;
    public string Edition => Azure ? "SQL Azure" : "Developer Edition (64-bit)";
    /// <summary>
    /// A fixed version string, whatever edition is chosen; a real server reports its own build.
    /// </summary>
    public const string Version = "11.0.2100.60";
    /// <summary>
    /// Only master exists at start; SQL Server also has tempdb, model and msdb, which take ids 2 to
    /// 4, so user databases begin at id 5 here as they do there.
    /// </summary>
    public Server() { Databases.Add(new Database(1, "master")); }
    public Database Find(string name) => Databases.FirstOrDefault(d => Table.Eq(d.Name, name));
    public Database Get(string name) => Find(name) ?? throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
    public Database Create(string name)
    {
      if (Find(name) != null) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
      var d = new Database(nextDbId++, name); Databases.Add(d); return d;
    }
    public Database Copy(Database src, string name)
    {
      if (Find(name) != null) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
      // The data is copied at once here, with CopyUntil set 1.2 seconds ahead; SQL Server copies a
      // database in the background for as long as its data takes.
      var d = src.Clone(nextDbId++, name); d.CopyUntil = DateTime.UtcNow.AddSeconds(1.2); d.Created = DateTime.Now; Databases.Add(d); return d;
    }
  }
}
