using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.Parallel;
using Tests.Support;
using Xunit;
namespace Tests.Scratch
{
  public class ZzDump
  {
    private sealed class ModelReader : SqlServerDbSource
    { public IAsyncTask Load(SqlDatabase database) { return StartLoad(database, new LoadOptions()); } }
    static System.Text.StringBuilder sb = new System.Text.StringBuilder();
    static System.Collections.Generic.HashSet<object> seen = new System.Collections.Generic.HashSet<object>();
    static string N(object x){ try { return (x as IDbEntity)?.Name; } catch { return "<noname>"; } }
    static void D(object o, int depth, string ind)
    {
      if (o == null || depth > 4 || !seen.Add(o)) return;
      foreach (MethodInfo m in o.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
      {
        if (m.GetParameters().Length > 0 || m.IsSpecialName || m.ReturnType == typeof(void) || m.DeclaringType == typeof(object) || m.Name.StartsWith("Get") || m.Name=="Clone") continue;
        try { object v = m.Invoke(o, null); sb.AppendLine(ind + m.Name + "() = " + (v is IDbEntity e2 ? N(e2) : v)); } catch (Exception e) { sb.AppendLine(ind + m.Name + "() !" + (e.InnerException ?? e).GetType().Name); }
      }
      foreach (PropertyInfo p in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
      {
        if (p.GetIndexParameters().Length > 0 || p.Name == "Parent" || p.Name=="Owner" || p.Name=="SyncRoot") continue;
        object v;
        try { v = p.GetValue(o); } catch (Exception e) { sb.AppendLine(ind + p.Name + " !" + (e.InnerException ?? e).GetType().Name); continue; }
        if (v is IDbEntity ent) { sb.AppendLine(ind + p.Name + " -> " + ent.GetType().Name + " " + N(ent)); }
        else if (v is IEnumerable en && !(v is string) && !(v is byte[]))
        {
          int n = 0; sb.AppendLine(ind + p.Name + " [");
          try { foreach (object x in en) { if (++n > 40) break; sb.AppendLine(ind + "  - " + x.GetType().Name + " " + N(x)); if (x is IDbEntity) D(x, depth + 1, ind + "    "); } } catch (Exception e) { sb.AppendLine(ind + "  !enum " + e.Message); }
          sb.AppendLine(ind + "]");
        }
        else sb.AppendLine(ind + p.Name + " = " + v);
      }
    }
    [Fact]
    public void Dump()
    {
      using (StandIn sql = StandIn.StartSqlServer("azure", "source.sql"))
      {
        ModelReader reader = new ModelReader();
        reader.ConnectionString = string.Format("Data Source={0};Initial Catalog=SalesDb;User ID={1};Password={2};Encrypt=True", sql.Server, StandIn.Login, StandIn.Password);
        SqlServerInfo info = reader.GetInfo();
        SqlDatabase database = reader.FindTable("SalesDb");
        IAsyncTask load = reader.Load(database);
        load.AsyncWaitHandle.WaitOne(120000);
        sb.AppendLine("STATE " + load.State + " " + load.Error);
        D(info.GetServerInfo(), 3, "");
        D(database, 0, "");
        System.IO.File.WriteAllText("/tmp/h010_dump.txt", sb.ToString());
        reader.Disconnect();
      }
    }
  }
}
