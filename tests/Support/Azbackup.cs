using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Support
{
  /// <summary>
  /// Runs the built command-line program (azbackup.dll, copied beside the tests) as a user runs it.
  /// </summary>
  public static class Azbackup
  {
    /// <summary>Runs azbackup with the arguments and extra environment; returns the exit code and the output.</summary>
    public static int Run(out string output, IDictionary<string, string> environment, params string[] args)
    {
      using (Process process = Start(environment, args))
      {
        output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(300000), "azbackup did not end");
        return process.ExitCode;
      }
    }

    /// <summary>Starts azbackup with its output redirected, for callers that watch it while it runs.</summary>
    public static Process Start(IDictionary<string, string> environment, params string[] args)
    {
      ProcessStartInfo start = new ProcessStartInfo("dotnet");
      start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "azbackup.dll"));
      foreach (string arg in args)
        start.ArgumentList.Add(arg);
      if (environment != null)
        foreach (KeyValuePair<string, string> pair in environment)
          start.Environment[pair.Key] = pair.Value;
      start.RedirectStandardOutput = true;
      start.RedirectStandardInput = true;
      start.UseShellExecute = false;
      return Process.Start(start);
    }

    /// <summary>The source options (-S -U -P -d) for the seeded database on a SQL Server stand-in.</summary>
    public static string[] Source(StandIn sql, params string[] more)
    {
      List<string> args = new List<string> { "-S", sql.Server, "-U", StandIn.Login, "-P", StandIn.Password, "-d", "SalesDb" };
      args.AddRange(more);
      return args.ToArray();
    }
  }
}
