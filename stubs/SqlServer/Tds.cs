// Plain stand-in for SQL Server / Azure SQL Database (host stand-in for the tests): the TDS 7.4 protocol side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SqlServerStandIn
{
  /// <summary>During the TLS handshake every TLS record travels inside PRELOGIN packets; afterwards bytes pass through.</summary>
  class PreloginWrapStream : Stream
  {
    readonly Stream inner; int left; public bool Passthrough;
    public PreloginWrapStream(Stream inner) { this.inner = inner; }
    public override int Read(byte[] buffer, int offset, int count)
    {
      if (Passthrough) return inner.Read(buffer, offset, count);
      if (left == 0)
      {
        var h = Tds.ReadExact(inner, 8);
        left = (h[2] << 8 | h[3]) - 8;
      }
      int n = inner.Read(buffer, offset, Math.Min(count, left));
      left -= n; return n;
    }
    public override void Write(byte[] buffer, int offset, int count)
    {
      if (Passthrough) { inner.Write(buffer, offset, count); return; }
      while (count > 0)
      {
        int n = Math.Min(count, 4088);
        inner.Write(new byte[] { 0x12, 1, (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 0, 0 }, 0, 8);
        inner.Write(buffer, offset, n); offset += n; count -= n;
      }
    }
    public override void Flush() => inner.Flush();
    public override bool CanRead => true; public override bool CanWrite => true; public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException(); public override long Position { get => 0; set { } }
    public override long Seek(long o, SeekOrigin s) => throw new NotSupportedException();
    public override void SetLength(long v) => throw new NotSupportedException();
  }

  /// <summary>Writes TDS tokens into a buffer, then sends them as packets.</summary>
  class TokenWriter : IOut
  {
    public MemoryStream Buf = new(); readonly BinaryWriter w;
    public TokenWriter() { w = new BinaryWriter(Buf, Encoding.Unicode); }
    /// <summary>
    /// Every string column and the collation ENVCHANGE carry this one fixed collation, whereas SQL
    /// Server sends each column's own collation.
    /// </summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    void BVar(string s) { s ??= ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVar(string s) { s ??= ""; w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    byte[] Token(Action<BinaryWriter> body)
    {
      var ms = new MemoryStream(); var bw = new BinaryWriter(ms); body(bw); return ms.ToArray();
    }
    void Sized(byte token, Action<BinaryWriter> body) { var b = Token(body); w.Write(token); w.Write((ushort)b.Length); w.Write(b); }

    public void EnvChange(byte type, string newV, string oldV) => Sized(0xE3, b => { b.Write(type); B(b, newV); B(b, oldV); });
    static void B(BinaryWriter b, string s) { s ??= ""; b.Write((byte)s.Length); b.Write(Encoding.Unicode.GetBytes(s)); }
    public void EnvDatabase(string n, string o) => EnvChange(1, n, o);
    public void EnvCollation() => Sized(0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0); });
    public void EnvResetAck() => Sized(0xE3, b => { b.Write((byte)18); b.Write((byte)0); b.Write((byte)0); });

    public void LoginAck()
    {
      Sized(0xAD, b =>
      {
        b.Write((byte)1); b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); B(b, "Microsoft SQL Server");
        var v = Version.Parse(Server.Version); b.Write((byte)v.Major); b.Write((byte)v.Minor); b.Write((byte)(v.Build >> 8)); b.Write((byte)v.Build);
      });
    }

    void Message(byte token, int number, byte cls, string msg, byte state = 1) =>
      Sized(token, b => { b.Write(number); b.Write(state); b.Write(cls); b.Write((ushort)msg.Length); b.Write(Encoding.Unicode.GetBytes(msg)); B(b, "localhost"); B(b, ""); b.Write(1); });
    public void Error(SqlError e) => Message(0xAA, e.Number, e.Class, e.Message);
    public void Info(int number, string msg) => Message(0xAB, number, 0, msg);

    public void Done(ushort status, long count, bool inProc, bool select = true) { w.Write(inProc ? (byte)0xFF : (byte)0xFD); w.Write(status); w.Write((ushort)(select ? 0xC1 : 0xC3)); w.Write(count); }
    public void EndProc(ushort status) { w.Write((byte)0x79); w.Write(0); w.Write((byte)0xFE); w.Write(status); w.Write((ushort)0xE0); w.Write(0L); }
    public void Attention() { w.Write((byte)0xFD); w.Write((ushort)0x20); w.Write((ushort)0); w.Write(0L); }

    // ---------------------------------------------------------------- result sets
    static SqlType Wire(SqlType t) => t.Name switch
    {
      "text" => new SqlType("varchar", -1), "ntext" => SqlType.NMax, "image" => SqlType.VbMax, "sysname" => SqlType.SysName,
      "timestamp" or "rowversion" => new SqlType("binary", 8), "smalldatetime" => SqlType.DateTime, _ => t
    };
    static byte DecSize(byte p) => (byte)(p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17);

    public void Result(Rel rel)
    {
      var types = rel.Types.Select(Wire).ToList();
      w.Write((byte)0x81); w.Write((ushort)types.Count);
      for (int i = 0; i < types.Count; i++)
      {
        w.Write(0); w.Write((ushort)0x09); TypeInfo(types[i]); BVar(rel.Names[i]);
      }
      foreach (var row in rel.Rows)
      {
        w.Write((byte)0xD1);
        for (int i = 0; i < types.Count; i++) Value(types[i], row[i]);
      }
    }

    void TypeInfo(SqlType t)
    {
      switch (t.Name)
      {
        case "tinyint": w.Write((byte)0x26); w.Write((byte)1); break;
        case "smallint": w.Write((byte)0x26); w.Write((byte)2); break;
        case "int": w.Write((byte)0x26); w.Write((byte)4); break;
        case "bigint": w.Write((byte)0x26); w.Write((byte)8); break;
        case "bit": w.Write((byte)0x68); w.Write((byte)1); break;
        case "decimal": case "numeric": w.Write((byte)(t.Name == "decimal" ? 0x6A : 0x6C)); w.Write(DecSize(t.Prec)); w.Write(t.Prec); w.Write(t.Scale); break;
        case "money": w.Write((byte)0x6E); w.Write((byte)8); break;
        case "smallmoney": w.Write((byte)0x6E); w.Write((byte)4); break;
        case "float": w.Write((byte)0x6D); w.Write((byte)8); break;
        case "real": w.Write((byte)0x6D); w.Write((byte)4); break;
        case "datetime": w.Write((byte)0x6F); w.Write((byte)8); break;
        case "date": w.Write((byte)0x28); break;
        case "datetime2": w.Write((byte)0x2A); w.Write(t.Scale); break;
        case "time": w.Write((byte)0x29); w.Write(t.Scale); break;
        case "uniqueidentifier": w.Write((byte)0x24); w.Write((byte)16); break;
        case "sql_variant": w.Write((byte)0x62); w.Write(8009); break;
        case "xml": w.Write((byte)0xF1); w.Write((byte)0); break;
        case "nvarchar": case "nchar": w.Write((byte)(t.Name == "nvarchar" ? 0xE7 : 0xEF)); w.Write((ushort)(t.Len < 0 ? 0xFFFF : Math.Min(8000, t.Len * 2))); w.Write(Collation); break;
        case "varchar": case "char": w.Write((byte)(t.Name == "varchar" ? 0xA7 : 0xAF)); w.Write((ushort)(t.Len < 0 ? 0xFFFF : t.Len)); w.Write(Collation); break;
        case "varbinary": case "binary": w.Write((byte)(t.Name == "varbinary" ? 0xA5 : 0xAD)); w.Write((ushort)(t.Len < 0 ? 0xFFFF : t.Len)); break;
        default: throw new SqlError(40000, "Type not supported on the wire: " + t.Name);
      }
    }

    static byte[] Bytes(SqlType t, object v) => v is byte[] b ? b : t.IsUnicode ? Encoding.Unicode.GetBytes((string)v) : Encoding.Latin1.GetBytes((string)v);

    void Value(SqlType t, object v)
    {
      if (v != null && t.Name != "sql_variant") v = Query.Convert(v, t);
      if (t.IsMax)
      {
        if (v == null) { w.Write(ulong.MaxValue); return; }
        var b = Bytes(t, v);
        w.Write((ulong)b.Length);
        for (int i = 0; i < b.Length; i += 4000) { int n = Math.Min(4000, b.Length - i); w.Write(n); w.Write(b, i, n); }
        w.Write(0); return;
      }
      if (t.IsString || t.IsBinary)
      {
        if (v == null) { w.Write((ushort)0xFFFF); return; }
        var b = Bytes(t, v); w.Write((ushort)b.Length); w.Write(b); return;
      }
      if (t.Name == "sql_variant") { Variant(v); return; }
      if (v == null) { w.Write((byte)0); return; }
      Fixed(t, v, true);
    }

    /// <summary>A fixed-size value, with its length byte when <paramref name="len"/>.</summary>
    void Fixed(SqlType t, object v, bool len)
    {
      switch (t.Name)
      {
        case "tinyint": if (len) w.Write((byte)1); w.Write((byte)v); break;
        case "smallint": if (len) w.Write((byte)2); w.Write((short)v); break;
        case "int": if (len) w.Write((byte)4); w.Write((int)v); break;
        case "bigint": if (len) w.Write((byte)8); w.Write((long)v); break;
        case "bit": if (len) w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); break;
        case "float": if (len) w.Write((byte)8); w.Write((double)v); break;
        case "real": if (len) w.Write((byte)4); w.Write((float)v); break;
        case "money": { if (len) w.Write((byte)8); long m = (long)((decimal)v * 10000); w.Write((int)(m >> 32)); w.Write((uint)m); break; }
        case "smallmoney": if (len) w.Write((byte)4); w.Write((int)((decimal)v * 10000)); break;
        case "decimal": case "numeric":
          {
            byte size = len ? DecSize(t.Prec) : (byte)17;
            var d = (decimal)v; var mag = BigInteger.Abs(new BigInteger(Math.Round(Math.Abs(d) * Pow10(t.Scale))));
            var bytes = mag.ToByteArray(); Array.Resize(ref bytes, size - 1);
            if (len) w.Write(size);
            w.Write(d < 0 ? (byte)0 : (byte)1); w.Write(bytes); break;
          }
        case "datetime":
          {
            var dt = (DateTime)v; if (len) w.Write((byte)8);
            w.Write((int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays); w.Write((uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond)); break;
          }
        case "date": { if (len) w.Write((byte)3); Date3((DateTime)v); break; }
        case "datetime2":
          {
            var dt = (DateTime)v; int tl = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
            if (len) w.Write((byte)(tl + 3));
            long ticks = dt.TimeOfDay.Ticks / (long)Math.Pow(10, 7 - t.Scale);
            for (int i = 0; i < tl; i++) w.Write((byte)(ticks >> (8 * i)));
            Date3(dt); break;
          }
        case "time":
          {
            int tl = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5; if (len) w.Write((byte)tl);
            long ticks = ((TimeSpan)v).Ticks / (long)Math.Pow(10, 7 - t.Scale);
            for (int i = 0; i < tl; i++) w.Write((byte)(ticks >> (8 * i)));
            break;
          }
        case "uniqueidentifier": if (len) w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); break;
        default: throw new SqlError(40000, "Type not supported on the wire: " + t.Name);
      }
    }
    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
    void Date3(DateTime d) { int days = (int)(d.Date - DateTime.MinValue).TotalDays; w.Write((byte)days); w.Write((byte)(days >> 8)); w.Write((byte)(days >> 16)); }

    void Variant(object v)
    {
      if (v == null) { w.Write(0); return; }
      if (v is string s)
      {
        var b = Encoding.Unicode.GetBytes(s);
        w.Write(2 + 7 + b.Length); w.Write((byte)0xE7); w.Write((byte)7); w.Write(Collation); w.Write((ushort)Math.Max(b.Length, 2)); w.Write(b); return;
      }
      if (v is byte[] bin) { w.Write(2 + 2 + bin.Length); w.Write((byte)0xA5); w.Write((byte)2); w.Write((ushort)Math.Max(bin.Length, 1)); w.Write(bin); return; }
      if (v is decimal d)
      {
        var t = Query.DecType(d); t = new SqlType("numeric", 0, Math.Max((byte)1, t.Prec), t.Scale);
        w.Write(2 + 2 + 17); w.Write((byte)0x6C); w.Write((byte)2); w.Write(t.Prec); w.Write(t.Scale); Fixed(t, d, false); return;
      }
      var (code, st, size) = v switch
      {
        int => ((byte)0x38, SqlType.Int, 4), long => ((byte)0x7F, SqlType.BigInt, 8), short => ((byte)0x34, SqlType.SmallInt, 2), byte => ((byte)0x30, SqlType.TinyInt, 1),
        bool => ((byte)0x32, SqlType.Bit, 1), double => ((byte)0x3E, SqlType.Float, 8), float => ((byte)0x3B, new SqlType("real"), 4),
        DateTime => ((byte)0x3D, SqlType.DateTime, 8), Guid => ((byte)0x24, SqlType.Guid, 16), _ => throw new SqlError(40000, "Variant type not supported: " + v.GetType().Name)
      };
      w.Write(2 + size); w.Write(code); w.Write((byte)0); Fixed(st, v, false);
    }

    /// <summary>Sends the buffered tokens as TABULAR RESULT packets.</summary>
    public void Flush(Stream s, int packetSize)
    {
      w.Flush();
      var data = Buf.ToArray(); Buf.SetLength(0);
      int pos = 0; byte id = 1; int max = packetSize - 8;
      do
      {
        int n = Math.Min(max, data.Length - pos); bool last = pos + n >= data.Length;
        var pkt = new byte[n + 8];
        pkt[0] = 4; pkt[1] = (byte)(last ? 1 : 0); pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8); pkt[5] = 51; pkt[6] = id++;
        Array.Copy(data, pos, pkt, 8, n); s.Write(pkt, 0, pkt.Length); pos += n;
      } while (pos < data.Length);
      s.Flush();
    }
  }

  /// <summary>One client connection: PRELOGIN (with TLS), LOGIN7, then batches, RPCs and attentions.</summary>
  class Tds
  {
    readonly Server srv; readonly X509Certificate2 cert; readonly TcpClient client;
    Stream io; int packetSize = 4096; Session session; string loginDb;
    public Tds(Server srv, X509Certificate2 cert, TcpClient client) { this.srv = srv; this.cert = cert; this.client = client; }

    public static byte[] ReadExact(Stream s, int n)
    {
      var b = new byte[n]; int got = 0;
      while (got < n) { int r = s.Read(b, got, n - got); if (r <= 0) throw new EndOfStreamException(); got += r; }
      return b;
    }

    static (byte type, byte status, byte[] data) ReadMessage(Stream s)
    {
      var ms = new MemoryStream(); byte type = 0, status = 0; bool first = true;
      while (true)
      {
        var h = ReadExact(s, 8);
        if (first) { type = h[0]; status = h[1]; first = false; }
        ms.Write(ReadExact(s, (h[2] << 8 | h[3]) - 8));
        if ((h[1] & 1) != 0) return (type, status, ms.ToArray());
      }
    }

    public void Run()
    {
      using var _ = client;
      var raw = client.GetStream(); io = raw;
      try
      {
        var (type, _, pre) = ReadMessage(raw);
        if (type != 0x12) return;
        byte clientEnc = 2;
        // Only the ENCRYPTION option of the client's PRELOGIN is read. Every other option is
        // skipped, and the reply gives fixed values for the rest, so MARS is always reported as
        // off. SQL Server, by contrast, takes account of what the client sent for options such as
        // MARS.
        for (int i = 0; pre[i] != 0xFF; i += 5) if (pre[i] == 1) clientEnc = pre[(pre[i + 1] << 8) | pre[i + 2]];
        // ENCRYPT_ON (1) / REQ (3): whole session; OFF (0): the login packet only; NOT_SUP (2) or no certificate: none.
        byte enc = cert == null || clientEnc == 2 ? (byte)2 : clientEnc == 0 ? (byte)0 : (byte)1;
        var resp = new MemoryStream();
        byte[][] opts = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new[] { enc }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] ids = { 0, 1, 2, 4 }; int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++) { resp.Write(new[] { ids[i], (byte)(off >> 8), (byte)off, (byte)0, (byte)opts[i].Length }); off += opts[i].Length; }
        resp.WriteByte(0xFF); foreach (var o in opts) resp.Write(o);
        var tw = new TokenWriter(); tw.Buf.Write(resp.ToArray()); tw.Flush(raw, 4096);
        SslStream ssl = null;
        if (enc != 2)
        {
          var wrap = new PreloginWrapStream(raw);
          ssl = new SslStream(wrap, true);
          // Only TLS 1.2 is accepted here, whereas SQL Server can negotiate other TLS versions as
          // well.
          ssl.AuthenticateAsServer(cert, false, SslProtocols.Tls12, false);
          wrap.Passthrough = true; io = ssl;
        }
        var (ltype, _, login) = ReadMessage(io);
        if (enc == 0) io = raw;
        if (ltype != 0x10) return;
        if (!Login(login)) return;
        while (true)
        {
          var (t, status, data) = ReadMessage(io);
          var outw = new TokenWriter(); session.Out = outw;
          if ((status & 0x08) != 0) { session.Reset(loginDb); outw.EnvResetAck(); }
          switch (t)
          {
            case 1: session.Batch(SqlText(data)); break;
            case 3: try { Rpc(data); } catch (SqlError e) { session.Fail(e); outw.EndProc(2); } break;
            case 6: outw.Attention(); break;
            // A transaction manager request gets a bare DONE, and its content is never read. SQL
            // Server carries out the begin, commit or rollback and reports it with an ENVCHANGE.
            case 0x0E: outw.Done(0, 0, false); break;
            default: return;
          }
          outw.Flush(io, packetSize);
        }
      }
      catch (Exception e) when (e is EndOfStreamException or IOException or AuthenticationException or ObjectDisposedException) { }
      catch (Exception e) { Console.Error.WriteLine("connection error: " + e); }
    }

    static int Skip(byte[] d) => d.Length >= 4 && BitConverter.ToInt32(d, 0) is int n && n >= 4 && n <= d.Length && n < 1000 ? n : 0;
    static string SqlText(byte[] d) { int h = Skip(d); return Encoding.Unicode.GetString(d, h, d.Length - h); }

    bool Login(byte[] d)
    {
      string Str(int at) { int o = BitConverter.ToUInt16(d, at), n = BitConverter.ToUInt16(d, at + 2); return Encoding.Unicode.GetString(d, o, n * 2); }
      packetSize = Math.Clamp((int)BitConverter.ToUInt32(d, 8), 512, 32767);
      string user = Str(40), db = Str(68);
      int po = BitConverter.ToUInt16(d, 44), pn = BitConverter.ToUInt16(d, 46);
      var pw = new byte[pn * 2];
      for (int i = 0; i < pw.Length; i++) { byte b = (byte)(d[po + i] ^ 0xA5); pw[i] = (byte)((b << 4) | (b >> 4)); }
      string password = Encoding.Unicode.GetString(pw);
      var w = new TokenWriter();
      Database target;
      lock (srv.Lock) target = srv.Find(string.IsNullOrEmpty(db) ? "master" : db);
      if (user != srv.Login || password != srv.Password)
      {
        w.Error(new SqlError(18456, $"Login failed for user '{user}'.", 14)); w.Done(2, 0, false); w.Flush(io, 4096); return false;
      }
      if (target == null || target.CopyUntil > DateTime.UtcNow)
      {
        w.Error(new SqlError(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.", 11));
        w.Error(new SqlError(18456, $"Login failed for user '{user}'.", 14)); w.Done(2, 0, false); w.Flush(io, 4096); return false;
      }
      loginDb = target.Name;
      session = new Session(srv, loginDb) { Out = w };
      w.EnvDatabase(loginDb, "master"); w.Info(5701, $"Changed database context to '{loginDb}'.");
      w.EnvChange(2, "us_english", ""); w.Info(5703, "Changed language setting to us_english.");
      w.EnvCollation(); w.LoginAck(); w.EnvChange(4, packetSize.ToString(), "4096"); w.Done(0, 0, false);
      w.Flush(io, 4096);
      return true;
    }

    // ---------------------------------------------------------------- RPC
    void Rpc(byte[] d)
    {
      int p = Skip(d);
      string proc;
      ushort nameLen = BitConverter.ToUInt16(d, p); p += 2;
      // Only the procedure IDs of sp_executesql and sp_execute get a name. Other IDs, such as
      // sp_prepexec, become "proc" plus the number, where SQL Server would run the built-in
      // procedure.
      if (nameLen == 0xFFFF) { ushort id = BitConverter.ToUInt16(d, p); p += 2; proc = id == 10 ? "sp_executesql" : id == 12 ? "sp_execute" : "proc" + id; }
      else { proc = Encoding.Unicode.GetString(d, p, nameLen * 2); p += nameLen * 2; }
      p += 2; // option flags
      var ps = new List<(string, SqlType, object, bool)>();
      while (p < d.Length && d[p] != 0x80 && d[p] != 0xFF)
      {
        int nl = d[p++]; string name = nl == 0 ? null : Encoding.Unicode.GetString(d, p, nl * 2); p += nl * 2;
        byte flags = d[p++];
        var (t, v) = ReadParam(d, ref p);
        ps.Add((name, t, v, (flags & 1) != 0));
      }
      session.Rpc(proc.Split('.').Last().Trim('[', ']'), ps);
    }

    static (SqlType, object) ReadParam(byte[] d, ref int p)
    {
      byte type = d[p++];
      switch (type)
      {
        case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: // fixed with length byte
          {
            p++; int len = d[p++]; var b = d.AsSpan(p, len).ToArray(); p += len;
            if (len == 0) return (SqlType.Int, null);
            return type switch
            {
              0x26 => len switch { 1 => (SqlType.TinyInt, b[0]), 2 => (SqlType.SmallInt, BitConverter.ToInt16(b)), 4 => (SqlType.Int, BitConverter.ToInt32(b)), _ => (SqlType.BigInt, (object)BitConverter.ToInt64(b)) },
              0x68 => (SqlType.Bit, b[0] != 0),
              0x6D => len == 4 ? (new SqlType("real"), BitConverter.ToSingle(b)) : (SqlType.Float, BitConverter.ToDouble(b)),
              0x6E => (new SqlType("money"), len == 4 ? BitConverter.ToInt32(b) / 10000m : ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000m),
              0x6F => (SqlType.DateTime, len == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddTicks((long)(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)))),
              _ => (SqlType.Guid, new Guid(b))
            };
          }
        case 0x6A: case 0x6C:
          {
            p++; byte prec = d[p++], scale = d[p++]; int len = d[p++];
            if (len == 0) return (new SqlType("numeric", 0, prec, scale), null);
            bool pos = d[p] == 1; var mag = new BigInteger(d.AsSpan(p + 1, len - 1), true); p += len;
            decimal v = (decimal)mag; for (int i = 0; i < scale; i++) v /= 10;
            return (new SqlType("numeric", 0, prec, scale), pos ? v : -v);
          }
        case 0x28: { int len = d[p++]; if (len == 0) return (new SqlType("date"), null); int days = d[p] | d[p + 1] << 8 | d[p + 2] << 16; p += 3; return (new SqlType("date"), DateTime.MinValue.AddDays(days)); }
        case 0x2A:
          {
            byte scale = d[p++]; int len = d[p++]; var t = new SqlType("datetime2", 0, 0, scale);
            if (len == 0) return (t, null);
            long ticks = 0; for (int i = 0; i < len - 3; i++) ticks |= (long)d[p + i] << (8 * i);
            int days = d[p + len - 3] | d[p + len - 2] << 8 | d[p + len - 1] << 16; p += len;
            return (t, DateTime.MinValue.AddDays(days).AddTicks(ticks * (long)Math.Pow(10, 7 - scale)));
          }
        case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
          {
            ushort max = BitConverter.ToUInt16(d, p); p += 2;
            bool chars = type is 0xE7 or 0xEF or 0xA7 or 0xAF, uni = type is 0xE7 or 0xEF;
            if (chars) p += 5;
            var t = new SqlType(type switch { 0xE7 => "nvarchar", 0xEF => "nchar", 0xA7 => "varchar", 0xAF => "char", 0xA5 => "varbinary", _ => "binary" }, max == 0xFFFF ? -1 : uni ? max / 2 : max);
            byte[] b;
            if (max == 0xFFFF)
            {
              ulong total = BitConverter.ToUInt64(d, p); p += 8;
              if (total == ulong.MaxValue) return (t, null);
              var ms = new MemoryStream();
              while (true) { int n = BitConverter.ToInt32(d, p); p += 4; if (n == 0) break; ms.Write(d, p, n); p += n; }
              b = ms.ToArray();
            }
            else
            {
              ushort len = BitConverter.ToUInt16(d, p); p += 2;
              if (len == 0xFFFF) return (t, null);
              b = d.AsSpan(p, len).ToArray(); p += len;
            }
            return (t, chars ? (uni ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b)) : b);
          }
        case 0x63: case 0x23: case 0x22: // ntext / text / image
          {
            int max = BitConverter.ToInt32(d, p); p += 4;
            if (type != 0x22) p += 5;
            int len = BitConverter.ToInt32(d, p); p += 4;
            if (len == -1) return (SqlType.NMax, null);
            var b = d.AsSpan(p, len).ToArray(); p += len;
            return type == 0x63 ? (SqlType.NMax, Encoding.Unicode.GetString(b)) : type == 0x23 ? (new SqlType("varchar", -1), Encoding.Latin1.GetString(b)) : (SqlType.VbMax, b);
          }
        // Parameters of types outside these cases, such as time, datetimeoffset, xml or
        // table-valued ones, get error 40000 here, while SQL Server accepts them.
        default: throw new SqlError(40000, $"Parameter type 0x{type:X2} not supported by the stand-in.");
      }
    }
  }
}
