using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
  /// <summary>The seeded Azure source and an empty local server, shared by the script and copy jobs.</summary>
  public sealed class ScriptJobServers : IDisposable
  {
    /// <summary>
    /// The tests rely on this seed for SalesDb, its two tables and its modules. The local server
    /// gets no script, and the copy tests create their databases on it.
    /// </summary>
    public readonly StandIn Source = StandIn.StartSqlServer("azure", "source.sql");
    public readonly StandIn Local = StandIn.StartSqlServer("local", null);

    /// <summary>
    /// xUnit calls this once, after every test in the class has run, because the fixture is shared
    /// through IClassFixture.
    /// </summary>
    public void Dispose()
    {
      Source.Dispose();
      Local.Dispose();
    }
  }

  /// <summary>
  /// Jobs 1, 2 and 6: azbackup -bD BF scripts the source into a zip, -bD LS copies it to a local server
  /// (with -t through a temporary copy on the source), and Ctrl+C cancels a run.
  /// </summary>
  public class ScriptJobTests : IClassFixture<ScriptJobServers>
  {
    private readonly ScriptJobServers servers;
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test writes its zips into a folder
    /// of its own.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "azb-script-" + Guid.NewGuid().ToString("N"));

    public ScriptJobTests(ScriptJobServers servers)
    {
      this.servers = servers;
      Directory.CreateDirectory(folder);
    }

    /// <summary>
    /// Keys each entry by its full name and reads its content as UTF-8. CRLF becomes LF so the
    /// expected strings can use \n whatever line endings the tool writes.
    /// </summary>
    private static Dictionary<string, string> Entries(string zip)
    {
      using (ZipArchive archive = ZipFile.OpenRead(zip))
        return archive.Entries.ToDictionary(e => e.FullName, e => new StreamReader(e.Open(), Encoding.UTF8).ReadToEnd().Replace("\r\n", "\n"));
    }

    /// <summary>
    /// Runs the queries in order on one connection and flattens each row into a pipe-joined string,
    /// so whole result sets compare as plain lists. DBNull converts to an empty string, a bit to
    /// True or False, and byte arrays to uppercase hex.
    /// </summary>
    private static List<string> Query(StandIn sql, string database, params string[] queries)
    {
      List<string> rows = new List<string>();
      using (SqlConnection connection = new SqlConnection("Data Source=" + sql.Server + ";User ID=" + StandIn.Login + ";Password=" + StandIn.Password + ";Initial Catalog=" + database + ";Encrypt=True"))
      {
        connection.Open();
        foreach (string query in queries)
          using (SqlCommand command = new SqlCommand(query, connection))
          using (SqlDataReader reader = command.ExecuteReader())
            while (reader.Read())
            {
              object[] values = new object[reader.FieldCount];
              reader.GetValues(values);
              rows.Add(string.Join("|", values.Select(v => v is byte[] ? Convert.ToHexString((byte[])v) : v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(v, CultureInfo.InvariantCulture))));
            }
      }
      return rows;
    }

    private static List<string> Tables(StandIn sql, string database)
    {
      // Customers rows come first, then Orders rows; with three of each the list holds 6 entries.
      return Query(sql, database, "SELECT * FROM [dbo].[Customers] ORDER BY [Id]", "SELECT * FROM [sales].[Orders] ORDER BY [OrderId]");
    }

    /// <summary>The views, procedures and functions a database holds, as name|type.</summary>
    internal static List<string> Modules(StandIn sql, string database)
    {
      // sys.objects.type is char(2), so RTRIM turns 'V ' into 'V'. Only views, procedures and
      // scalar functions are listed.
      return Query(sql, database, "SELECT name, RTRIM(type) FROM sys.objects WHERE type IN ('V', 'P', 'FN') ORDER BY name");
    }

    private List<string> SourceDatabases()
    {
      return Query(servers.Source, "master", "SELECT name FROM sys.databases ORDER BY name");
    }

    [Fact]
    public void BackupFileHoldsServerSchemaAndDataScripts()
    {
      string output;
      Assert.Equal(0, Azbackup.Run(out output, null, Azbackup.Source(servers.Source, "-bD", "BF", "-o", Path.Combine(folder, "Sales.zip"))));
      Dictionary<string, string> zip = Entries(Path.Combine(folder, "Sales.zip"));
      // Ordinal ordering fixes the key order, so the comparison with the expected array does not
      // depend on the order of the archive.
      Assert.Equal(new[] { "Sales_data.sql", "Sales_schema.sql", "Sales_server.sql" }, zip.Keys.OrderBy(k => k, StringComparer.Ordinal));
      Assert.Contains("CREATE DATABASE [SalesDb]", zip["Sales_server.sql"]);

      string schema = zip["Sales_schema.sql"];
      foreach (string part in new[] { "CREATE SCHEMA [sales] AUTHORIZATION [dbo]", "[Id] INT NOT NULL IDENTITY,", "[OrderId] BIGINT NOT NULL IDENTITY(100,10),",
        "[IsActive] BIT NOT NULL CONSTRAINT [DF_Customers_IsActive] DEFAULT ((1)),", "[Created] DATETIME NOT NULL DEFAULT (getdate()),",
        "CONSTRAINT [PK_Customers] PRIMARY KEY CLUSTERED ([Id])", "CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers] ([Id])",
        "CREATE NONCLUSTERED INDEX [IX_Orders_CustomerId]\n\tON [sales].[Orders] ([CustomerId], [Placed] DESC)",
        "CREATE STATISTICS [ST_Orders_Placed]\n\tON [sales].[Orders] ([Placed])\n\tWHERE ([Placed] > '20230101')" })
        Assert.Contains(part, schema);
      // Modules come through, and the view stands after the table it reads.
      Assert.Contains("CREATE PROCEDURE [sales].[OrdersOf] @customerId int, @minimum decimal(18, 2) = 0 AS", schema);
      Assert.Contains("CREATE FUNCTION [dbo].[Twice](@x int) RETURNS int AS", schema);
      // The whole schema is passed as the message, so a failure shows the script.
      Assert.True(schema.IndexOf("CREATE TABLE [sales].[Orders]") < schema.IndexOf("CREATE VIEW [dbo].[BigOrders] AS SELECT"), schema);

      // An Azure source gets no USE, so the script also restores under another database name.
      string data = zip["Sales_data.sql"];
      Assert.DoesNotContain("USE [", data);
      // These rows show the value formats the data script uses: datetimes as MM/dd/yyyy with
      // optional milliseconds, money with four decimals, floats with an E0 suffix, an empty
      // varbinary as 0x, doubled single quotes, an N prefix on non-ASCII text, and a kept embedded
      // newline.
      foreach (string values in new[] {
        "VALUES (1, 'O''Neil & Sons', 'ON-1', 1, 1250.7500, '01/02/2020 03:04:05.123', '05/17/1980', '6F9619FF-8B86-D011-B42D-00C04FC964FF', 0x0102FF)\n",
        "VALUES (2, N'Zoë Müller – Köln', NULL, 0, NULL, '12/31/2021 23:59:59.997', NULL, NULL, NULL)\n",
        "VALUES (3, N'Иван \"Ivan\" Petrov', 'IP-3', 1, -10.5000, '06/15/2022 12:00:00', '12/31/1999', 'A0EEBC99-9C0B-4EF8-BB6D-6BB9BD380A11', 0x)\n",
        "VALUES (100, 1, 99.99, 0.25E0, 'first order', '03/01/2023 10:00:00')\n",
        "VALUES (110, 1, 1234567.89, -15000000000E0, NULL, '03/02/2023 11:30:00')\n",
        "VALUES (120, 3, 0.01, NULL, 'multi\nline ''quoted'' note', '02/29/2024 00:00:00')\n" })
        Assert.Contains(values, data);
    }

    [Theory]
    [InlineData("-schema", "Sales_schema.sql", "Sales_server.sql")]
    [InlineData("-data", "Sales_data.sql")]
    public void SchemaOrDataOnlyZipHoldsOnlyThoseScripts(string option, params string[] expected)
    {
      string output;
      // Both cases use the same zip name in this test's own folder.
      Assert.Equal(0, Azbackup.Run(out output, null, Azbackup.Source(servers.Source, "-bD", "BF", option, "-o", Path.Combine(folder, "Sales.zip"))));
      Assert.Equal(expected, Entries(Path.Combine(folder, "Sales.zip")).Keys.OrderBy(k => k, StringComparer.Ordinal));
    }

    [Theory]
    [InlineData("SalesCopy")]
    [InlineData("SalesCopyTemp", "-t")]
    public void LocalServerCopyHoldsTheSameRows(string database, params string[] more)
    {
      string output;
      // The extra options in more go first, so -t comes before -bD.
      Assert.Equal(0, Azbackup.Run(out output, null, Azbackup.Source(servers.Source, more.Concat(new[] { "-bD", "LS", "-lS", servers.Local.Server,
        "-lU", StandIn.Login, "-lP", StandIn.Password, "-ld", database }).ToArray())));
      // The message about the temporary copy must appear exactly when -t was given.
      Assert.Equal(more.Length > 0, output.Contains("Creating temporary copy:  OK"));
      List<string> rows = Tables(servers.Local, database);
      Assert.Equal(6, rows.Count);
      Assert.Equal(Tables(servers.Source, "SalesDb"), rows);
      // The second Customers row, traced: Id 2, the name, a NULL code as empty, bit 0 as False, a
      // NULL amount as empty, the datetime with .997 milliseconds, and three trailing NULLs giving
      // three empty fields.
      Assert.Equal("2|Zoë Müller – Köln||False||2021-12-31 23:59:59.997|||", rows[1]);
      // A server that is not Azure also gets the project's helper function get_new_rowversion.
      Assert.Equal(new[] { "BigOrders|V", "get_new_rowversion|FN", "OrdersOf|P", "Twice|FN" }, Modules(servers.Local, database));
      // The temporary copy is dropped from the source.
      Assert.Equal(new[] { "master", "SalesDb" }, SourceDatabases());
    }

    [Fact]
    public void MistakesAreReported()
    {
      string output;
      // The output folder's parent does not exist, so the run exits with 1 and prints the IO
      // error.
      Assert.Equal(1, Azbackup.Run(out output, null, Azbackup.Source(servers.Source, "-bD", "BF", "-o", Path.Combine(folder, "missing", "Sales.zip"))));
      Assert.Contains("Could not find a part of the path", output);
      // The wrong local password makes the run fail at login with exit code 1.
      Assert.Equal(1, Azbackup.Run(out output, null, Azbackup.Source(servers.Source, "-bD", "LS", "-lS", servers.Local.Server, "-lU", StandIn.Login, "-lP", "wrong", "-ld", "Nope")));
      Assert.Contains("Login failed for user 'sa'.", output);
      // Windows authentication (-lE, no local login) passes validation; here the connection is refused, as this machine has no Windows login.
      Assert.Equal(1, Azbackup.Run(out output, null, Azbackup.Source(servers.Source, "-bD", "LS", "-lS", servers.Local.Server, "-lE", "-ld", "Nope")));
      // The source was read before the local connection failed.
      Assert.Contains("Reading database objects: OK", output);
      Assert.Contains("Type: System.Data.SqlClient.SqlException", output);
    }

    [Fact]
    public void CtrlCCancelsTheRun()
    {
      string zip = Path.Combine(folder, "Cancelled.zip");
      // The output is read from StandardOutput below, and -t makes the run pass through the
      // temporary-copy step.
      using (Process process = Azbackup.Start(null, Azbackup.Source(servers.Source, "-bD", "BF", "-t", "-o", zip)))
      {
        // The temporary copy takes about a second on the stand-in: Ctrl+C is sent as soon as it starts.
        StringBuilder output = new StringBuilder();
        // Reads one character at a time until the step's prefix shows, so the signal arrives while
        // the copy runs. A -1 means the process ended first, and the assert fails the test.
        while (!output.ToString().Contains("Creating temporary copy:"))
        {
          int c = process.StandardOutput.Read();
          Assert.NotEqual(-1, c);
          output.Append((char)c);
        }
        // Sends SIGINT with kill, which needs a Unix-like host. .NET raises Console.CancelKeyPress
        // for it, as it does for Ctrl+C.
        Process.Start("kill", "-INT " + process.Id).WaitForExit();
        output.Append(process.StandardOutput.ReadToEnd());
        // Waits at most 60 seconds for the tool to stop after cancelling.
        Assert.True(process.WaitForExit(60000));
        Assert.True(output.ToString().Contains(" Canceled "), output.ToString());
      }
      // A cancelled run must leave no zip behind and must have dropped its temporary copy on the
      // source.
      Assert.False(File.Exists(zip));
      Assert.Equal(new[] { "master", "SalesDb" }, SourceDatabases());
    }
  }
}
