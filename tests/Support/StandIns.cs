using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tests.Support
{
  /// <summary>
  /// Starts the stand-ins of stubs/ on 127.0.0.1 for the tests and stops them when disposed.
  /// </summary>
  public sealed class StandIn : IDisposable
  {
    public const string Login = "sa";
    public const string Password = "Passw0rd!";

    private readonly Process process;

    private StandIn(Process process, int port)
    {
      this.process = process;
      Port = port;
    }

    public int Port { get; private set; }

    /// <summary>The Data Source of the SQL Server stand-in (with a dot, as the Azure path expects).</summary>
    public string Server { get { return "127.0.0.1," + Port; } }

    public static string RepoRoot
    {
      get
      {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "AzBackup.slnx")))
          dir = Path.GetDirectoryName(dir);
        return dir;
      }
    }

    public static string DataFile(string name)
    {
      return Path.Combine(RepoRoot, "tests", "data", name);
    }

    /// <summary>
    /// Starts the SQL Server stand-in; edition is "azure" or "local", seed a file of tests/data or null.
    /// The certificate is made (and trusted) by stubs/SqlServer/make-cert.sh in AZBACKUP_CERT_DIR.
    /// </summary>
    public static StandIn StartSqlServer(string edition, string seed)
    {
      string certDir = Environment.GetEnvironmentVariable("AZBACKUP_CERT_DIR") ?? Path.Combine(Path.GetTempPath(), "azbackup-cert");
      if (!File.Exists(Path.Combine(certDir, "stand-in.pfx")))
        Run("sh", Path.Combine(RepoRoot, "stubs", "SqlServer", "make-cert.sh"), certDir);
      List<string> args = new List<string> { Program("SqlServer", "SqlServerStandIn"), "--port", "0", "--edition", edition,
        "--cert", Path.Combine(certDir, "stand-in.pfx"), "--login", Login + ":" + Password };
      if (seed != null)
      {
        args.Add("--seed");
        args.Add(DataFile(seed));
      }
      return Start("dotnet", args, "listening on ");
    }

    /// <summary>Starts the remote backup service stand-in; every request it decodes goes to logFile.</summary>
    public static StandIn StartBackupService(string logFile)
    {
      return Start("dotnet", new[] { Program("BackupService", "BackupService"), "--port", "0", "--log", logFile }, "listening on ");
    }

    /// <summary>Starts the DAC export service stand-in; every request body goes to logFile.</summary>
    public static StandIn StartDacService(string logFile)
    {
      return Start("dotnet", new[] { Program("DacService", "DacServiceStandIn"), "--port", "0", "--log", logFile }, "listening on ");
    }

    /// <summary>
    /// Starts Azurite (stubs/azurite) on a free port with the test account; Endpoint is the value
    /// for AZBACKUP_BLOB_ENDPOINT.
    /// </summary>
    public static StandIn StartAzurite()
    {
      int port = FreePort();
      ProcessStartInfo info = new ProcessStartInfo("bash") { RedirectStandardOutput = true, UseShellExecute = false };
      info.ArgumentList.Add(Path.Combine(RepoRoot, "stubs", "azurite", "start.sh"));
      info.ArgumentList.Add(port.ToString());
      info.Environment["AZURITE_ACCOUNTS"] = AzuriteAccount + ":" + AzuriteKey;
      int pid = 0;
      using (Process script = Process.Start(info))
      {
        string line;
        while ((line = script.StandardOutput.ReadLine()) != null)
          if (line.StartsWith("AZURITE_PID="))
            pid = int.Parse(line.Substring("AZURITE_PID=".Length));
        script.WaitForExit();
        if (script.ExitCode != 0 || pid == 0)
          throw new InvalidOperationException("Azurite did not start.");
      }
      return new StandIn(Process.GetProcessById(pid), port);
    }

    /// <summary>A port on 127.0.0.1 that is free now.</summary>
    public static int FreePort()
    {
      System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
      probe.Start();
      int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }

    public const string AzuriteAccount = "azbackuptest";
    public static readonly string AzuriteKey = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("azbackup-test-account-key"));

    public string BlobEndpoint { get { return "http://127.0.0.1:" + Port + "/{0}"; } }

    internal static string Program(string folder, string assembly)
    {
      // The stand-ins are built beside the tests, in the same configuration.
      string config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
      return Path.Combine(RepoRoot, "stubs", folder, "bin", config, "net10.0", assembly + ".dll");
    }

    internal static StandIn Start(string file, IEnumerable<string> args, string readyPrefix)
    {
      ProcessStartInfo info = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
      foreach (string arg in args)
        info.ArgumentList.Add(arg);
      Process process = Process.Start(info);
      process.ErrorDataReceived += (s, e) => { };
      process.BeginErrorReadLine();
      string line;
      while ((line = process.StandardOutput.ReadLine()) != null)
      {
        int at = line.IndexOf(readyPrefix, StringComparison.Ordinal);
        if (at >= 0)
        {
          System.Threading.Tasks.Task.Run(() => process.StandardOutput.ReadToEnd());
          return new StandIn(process, int.Parse(line.Substring(at + readyPrefix.Length).Trim()));
        }
      }
      throw new InvalidOperationException(file + " " + string.Join(" ", args) + " ended before it was ready.");
    }

    private static void Run(string file, params string[] args)
    {
      ProcessStartInfo info = new ProcessStartInfo(file) { UseShellExecute = false, RedirectStandardOutput = true };
      foreach (string arg in args)
        info.ArgumentList.Add(arg);
      using (Process process = Process.Start(info))
      {
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
          throw new InvalidOperationException(file + " failed with exit code " + process.ExitCode);
      }
    }

    public void Dispose()
    {
      try
      {
        if (!process.HasExited)
          process.Kill(true);
      }
      catch (InvalidOperationException)
      {
      }
      process.Dispose();
    }
  }
}
