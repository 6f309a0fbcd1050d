using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using Xunit;

namespace Tests.FoundationSqlServer
{
  public class ScriptRunnerTests
  {
    // Runs the script through ScriptRunner, taking each batch in BatchPreparing and clearing it so
    // nothing is sent to a server.
    private static List<string> Split(string script, out float progress)
    {
      List<string> batches = new List<string>();
      MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(script));
      ScriptRunner runner = new ScriptRunner(new SqlConnection(), false, stream, true, Encoding.UTF8);
      runner.BatchPreparing += (ref string batch) => { batches.Add(batch); batch = null; };
      runner.StartWorkers();
      Assert.True(runner.WaitForFinish(10000));
      progress = runner.Progress;
      return batches;
    }

    [Fact]
    public void ScriptIsSplitIntoBatchesAtGoLines()
    {
      float progress;
      List<string> batches = Split("CREATE TABLE t (a int)\r\nGO\r\nINSERT t VALUES (1)\r\n  go\r\nSELECT 1", out progress);
      Assert.Equal(new[] { "CREATE TABLE t (a int)\r\n", "INSERT t VALUES (1)\r\n  ", "SELECT 1" }, batches);
      Assert.Equal(100f, progress);
    }

    [Fact]
    public void GoInsideALineDoesNotSplit()
    {
      float progress;
      List<string> batches = Split("SELECT 'a' GO\nPRINT 'x'", out progress);
      Assert.Equal(new[] { "SELECT 'a' GO\nPRINT 'x'" }, batches);
      // Nor does a word that only starts with GO, such as GOTO at the start of a line.
      Assert.Equal(new[] { "IF 1 = 0\n  GOTO done\nSELECT 1\ndone:" }, Split("IF 1 = 0\n  GOTO done\nSELECT 1\ndone:", out progress));
    }
  }
}
