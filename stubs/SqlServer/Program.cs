// Plain stand-in for SQL Server / Azure SQL Database (host stand-in for the tests): command line, listener, seed script.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
  /// <summary>Discards results; prints errors (used for the seed script).</summary>
  class ConsoleOut : IOut
  {
    public void Result(Rel rel) { }
    public void Done(ushort status, long count, bool inProc, bool select = true) { }
    public void Error(SqlError e) => Console.Error.WriteLine($"seed: error {e.Number}: {e.Message}");
    public void Info(int number, string msg) { }
    public void EnvDatabase(string newDb, string oldDb) { }
    public void EndProc(ushort status) { }
  }

  static class Program
  {
    static int Main(string[] args)
    {
      int port = 0; string seed = null, certFile = null, keyFile = null, certPassword = null;
      var srv = new Server();
      for (int i = 0; i < args.Length; i++)
      {
        string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value for " + args[i]);
        switch (args[i])
        {
          case "--port": port = int.Parse(Next()); break;
          case "--edition": srv.Azure = Next().Equals("azure", StringComparison.OrdinalIgnoreCase); break;
          case "--seed": seed = Next(); break;
          case "--cert": certFile = Next(); break;
          case "--key": keyFile = Next(); break;
          case "--cert-password": certPassword = Next(); break;
          case "--login": { var v = Next(); int k = v.IndexOf(':'); srv.Login = v[..k]; srv.Password = v[(k + 1)..]; break; }
          case "--password": srv.Password = Next(); break;
          default:
            Console.Error.WriteLine("usage: SqlServerStandIn [--port N] [--edition azure|local] [--seed file.sql] [--cert file.pfx|file.pem [--key key.pem] [--cert-password p]] [--login user:password]");
            return 2;
        }
      }
      X509Certificate2 cert = null;
      if (certFile != null)
      {
        var loaded = certFile.EndsWith(".pfx", StringComparison.OrdinalIgnoreCase) || certFile.EndsWith(".p12", StringComparison.OrdinalIgnoreCase)
          ? X509CertificateLoader.LoadPkcs12FromFile(certFile, certPassword)
          : X509Certificate2.CreateFromPemFile(certFile, keyFile ?? Path.ChangeExtension(certFile, ".key"));
        cert = X509CertificateLoader.LoadPkcs12(loaded.Export(X509ContentType.Pkcs12), null);
      }
      if (seed != null)
      {
        var s = new Session(srv, "master") { Out = new ConsoleOut() };
        // Splits on lines holding only GO, as sqlcmd does, but a GO with a repeat count is not
        // taken as a separator here.
        foreach (var batch in Regex.Split(File.ReadAllText(seed), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim().Length > 0))
          s.Batch(batch);
      }
      // Listens on loopback only; port 0 lets the system pick a free port, which is printed below,
      // where SQL Server defaults to 1433.
      var listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start(200);
      Console.WriteLine($"listening on {((IPEndPoint)listener.LocalEndpoint).Port}");
      Console.Out.Flush();
      while (true)
      {
        var client = listener.AcceptTcpClient();
        client.NoDelay = true;
        new Thread(new Tds(srv, cert, client).Run) { IsBackground = true }.Start();
      }
    }
  }
}
