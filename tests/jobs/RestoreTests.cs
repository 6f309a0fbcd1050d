/*
 * Makes real backups with the command-line program against SQL Server processes started by
 * StandIn, then restores them with DatabaseRestorer. Restorer fills the connection settings, Rows
 * reads both seeded tables as flat strings, and AssertRestored runs a restore and compares the
 * target with SalesDb. The tests vary the backup's source (zip, loose scripts, HTTP, blob, remote
 * service), whether schema and data are imported together, and whether the transaction-safe path
 * is used; each temporary folder or log is deleted in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
  /// <summary>
  /// Job 7: DatabaseRestorer restores a backup made by azbackup -bD BF into the Azure stand-in
  /// under a new name, from the zip, from a folder of its scripts, from a web address and from a
  /// blob.
  /// </summary>
  public class RestoreTests
  {
    /// <summary>
    /// The GUID in N format gives each call its own folder, and every caller deletes it recursively
    /// when done.
    /// </summary>
    private static string NewFolder()
    {
      string folder = Path.Combine(Path.GetTempPath(), "azb-restore-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>
    /// Label, Title, Summary and Category receive the server address, login, password and target
    /// database in that order, and Reference adds Encrypt=True to match the connection Rows opens.
    /// A null database leaves the target name to the backup.
    /// </summary>
    private static DatabaseRestorer Restorer(StandIn sql, string database)
    {
      DatabaseRestorer restorer = new DatabaseRestorer();
      restorer.AzureServerSettings.Label = sql.Server;
      restorer.AzureServerSettings.Title = StandIn.Login;
      restorer.AzureServerSettings.Summary = StandIn.Password;
      restorer.AzureServerSettings.Category = database;
      restorer.AzureServerSettings.Reference = "Encrypt=True;";
      return restorer;
    }

    /// <summary>
    /// Each row becomes its values joined with |, Customers first and then Orders, each ordered by
    /// key. Two databases therefore compare equal only when both tables match row for row, and the
    /// seeded data gives six rows in all.
    /// </summary>
    private static List<string> Rows(StandIn sql, string database)
    {
      List<string> rows = new List<string>();
      using (SqlConnection connection = new SqlConnection("Data Source=" + sql.Server + ";User ID=" + StandIn.Login + ";Password=" + StandIn.Password + ";Initial Catalog=" + database + ";Encrypt=True"))
      {
        connection.Open();
        foreach (string query in new[] { "SELECT [Id], [Name], [Code], [Balance] FROM [dbo].[Customers] ORDER BY [Id]", "SELECT [OrderId], [CustomerId], [Amount], [Note] FROM [sales].[Orders] ORDER BY [OrderId]" })
          using (SqlCommand command = new SqlCommand(query, connection))
          using (SqlDataReader reader = command.ExecuteReader())
            while (reader.Read())
            {
              object[] values = new object[reader.FieldCount];
              reader.GetValues(values);
              rows.Add(string.Join("|", values));
            }
      }
      return rows;
    }

    private static void AssertRestored(StandIn sql, DatabaseRestorer restorer, string database)
    {
      // Run reports through the returned JobStatus; GetIsDisposed must be true exactly when
      // TransactionSafe is set.
      JobStatus result = restorer.Run();
      Assert.Null(result.GetError());
      Assert.True(result.GetIsSucceeded());
      // The swap from the temporary database is the last stage of the transaction-safe mode only.
      Assert.Equal(restorer.TransactionSafe, result.GetIsDisposed());
      List<string> restored = Rows(sql, database);
      Assert.Equal(6, restored.Count);
      // The target is compared with SalesDb on the same server, which the seed created, and its
      // modules must be the three listed name|type entries.
      Assert.Equal(Rows(sql, "SalesDb"), restored);
      Assert.Equal(new[] { "BigOrders|V", "OrdersOf|P", "Twice|FN" }, ScriptJobTests.Modules(sql, database));
    }

    [Fact]
    public void RestoresZipAndUnzippedScriptsUnderNewNames()
    {
      string folder = NewFolder();
      try
      {
        using (StandIn sql = StandIn.StartSqlServer("azure", "source.sql"))
        {
          string output;
          // The backup names its scripts after the zip, so Sales.zip holds Sales_server.sql,
          // Sales_schema.sql and Sales_data.sql.
          Assert.Equal(0, Azbackup.Run(out output, null, Azbackup.Source(sql, "-bD", "BF", "-o", Path.Combine(folder, "Sales.zip"))));

          DatabaseRestorer restorer = Restorer(sql, "SalesFromZip");
          restorer.BackupSettings.SetUser(Path.Combine(folder, "Sales.zip"));
          AssertRestored(sql, restorer, "SalesFromZip");

          // The schema alone, then the data alone, both from the zip.
          restorer = Restorer(sql, "SalesInTwoSteps");
          restorer.BackupSettings.SetUser(Path.Combine(folder, "Sales.zip"));
          // With ImportData off only the schema is created, so the new database exists but both
          // tables are empty.
          restorer.ImportData = false;
          Assert.True(restorer.Run().GetIsSucceeded());
          Assert.Empty(Rows(sql, "SalesInTwoSteps"));
          // The same restorer then imports only the data into that schema. AssertRestored needs
          // all six rows, which shows the second run filled the tables the first run made.
          restorer.ImportData = true;
          restorer.ImportSchema = false;
          AssertRestored(sql, restorer, "SalesInTwoSteps");

          string scripts = Path.Combine(folder, "scripts");
          ZipFile.ExtractToDirectory(Path.Combine(folder, "Sales.zip"), scripts);
          restorer = Restorer(sql, "SalesFromFolder");
          // Pointing at one extracted script is enough for the restorer to use the others in its
          // folder.
          restorer.BackupSettings.SetUser(Path.Combine(scripts, "Sales_schema.sql"));
          // Transaction-safe: restored into a temporary database, then renamed to the target.
          restorer.TransactionSafe = true;
          AssertRestored(sql, restorer, "SalesFromFolder");

          // The same scripts from a web address: the other two are fetched beside the one named.
          string address = "http://127.0.0.1:" + StandIn.FreePort() + "/backups/";
          using (System.Net.HttpListener web = new System.Net.HttpListener())
          {
            web.Prefixes.Add(address);
            web.Start();
            // The file server answers each request with the file of that name from the extracted
            // folder, or with 404 when there is none.
            System.Threading.Tasks.Task.Run(() =>
            {
              while (web.IsListening)
              {
                System.Net.HttpListenerContext request = web.GetContext();
                string file = Path.Combine(scripts, Path.GetFileName(request.Request.Url.AbsolutePath));
                if (File.Exists(file))
                  request.Response.OutputStream.Write(File.ReadAllBytes(file));
                else
                  request.Response.StatusCode = 404;
                request.Response.Close();
              }
            });
            restorer = Restorer(sql, "SalesFromWeb");
            restorer.BackupSettings.SetUser(address + "Sales_data.sql");
            AssertRestored(sql, restorer, "SalesFromWeb");
          }

          // A renamed zip no longer matches the script names inside it: refused before the restore starts.
          File.Copy(Path.Combine(folder, "Sales.zip"), Path.Combine(folder, "Renamed.zip"));
          restorer = Restorer(sql, "SalesRenamed");
          restorer.BackupSettings.SetUser(Path.Combine(folder, "Renamed.zip"));
          // The check happens inside Run and throws instead of returning an error status; the
          // message names both the expected and the found server script.
          InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => restorer.Run());
          Assert.Equal("The server-level script is not available: Expected \"Renamed_server.sql\", but found \"Sales_server.sql\" in the ZIP archive.", error.Message);
        }
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }

    /// <summary>
    /// Transaction-safe, with no target name, on a server that is not Azure: the database named in
    /// the backup is restored through a temporary copy, so a restore that fails leaves it as it was.
    /// </summary>
    [Fact]
    public void TransactionSafeRestoreUnderTheBackupsOwnNameKeepsTheDatabaseOnFailure()
    {
      string folder = NewFolder();
      try
      {
        using (StandIn azure = StandIn.StartSqlServer("azure", "source.sql"))
        using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
        {
          string output;
          // The backup is taken from the azure instance and restored into the local one. Both were
          // seeded from source.sql, so the local SalesDb already holds the same rows.
          Assert.Equal(0, Azbackup.Run(out output, null, Azbackup.Source(azure, "-bD", "BF", "-o", Path.Combine(folder, "SalesDb.zip"))));
          List<string> rows = Rows(sql, "SalesDb");
          ZipFile.ExtractToDirectory(Path.Combine(folder, "SalesDb.zip"), folder);
          // A batch inserting into [dbo].[Missing] is appended to the extracted data script so
          // that the restore from these loose scripts fails.
          File.AppendAllText(Path.Combine(folder, "SalesDb_data.sql"), "\r\nGO\r\nINSERT INTO [dbo].[Missing] VALUES (1)\r\nGO\r\n");

          // A null database keeps the backup's own name, SalesDb, which already exists on the
          // local server.
          DatabaseRestorer restorer = Restorer(sql, null);
          restorer.BackupSettings.SetUser(Path.Combine(folder, "SalesDb_server.sql"));
          restorer.TransactionSafe = true;
          Assert.NotNull(restorer.Run().GetError());
          Assert.Equal(rows, Rows(sql, "SalesDb"));

          restorer = Restorer(sql, null);
          // The append changed only the extracted copy, so a restore from the zip succeeds and
          // leaves the same rows.
          restorer.BackupSettings.SetUser(Path.Combine(folder, "SalesDb.zip"));
          restorer.TransactionSafe = true;
          Assert.True(restorer.Run().GetIsSucceeded());
          Assert.Equal(rows, Rows(sql, "SalesDb"));
        }
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void RestoresBlobUploadedByBackup()
    {
      using (StandIn azurite = StandIn.StartAzurite())
      using (StandIn sql = StandIn.StartSqlServer("azure", "source.sql"))
      {
        // The variable points the child process at the blob emulator, and the -o path
        // backups/Sales.zip becomes the blob's location.
        Dictionary<string, string> env = new Dictionary<string, string> { { "AZBACKUP_BLOB_ENDPOINT", azurite.BlobEndpoint } };
        string output;
        Assert.Equal(0, Azbackup.Run(out output, env, Azbackup.Source(sql, "-bD", "BF", "-b", StandIn.AzuriteAccount, "-ak", StandIn.AzuriteKey, "-o", "backups/Sales.zip")));

        // The restorer runs in this process: the blob client reads the endpoint from its environment.
        Environment.SetEnvironmentVariable("AZBACKUP_BLOB_ENDPOINT", azurite.BlobEndpoint);
        DatabaseRestorer restorer = Restorer(sql, "SalesFromBlob");
        restorer.AzureStorageSettings.SetUserName(StandIn.AzuriteAccount);
        restorer.AzureStorageSettings.SetPassword(StandIn.AzuriteKey);
        // SetHost and SetDatabase take the two parts of that -o path, backups and Sales.zip.
        restorer.BackupSettings.SetHost("backups");
        restorer.BackupSettings.SetDatabase("Sales.zip");
        AssertRestored(sql, restorer, "SalesFromBlob");
      }
    }

    [Fact]
    public void RemoteModeSendsTheRestoreRequestToTheService()
    {
      string log = Path.GetTempFileName();
      try
      {
        using (StandIn service = StandIn.StartBackupService(log))
        {
          DatabaseRestorer restorer = new DatabaseRestorer();
          // SetAddress sends the job to the service's port. The run then succeeds with GetIsPaused
          // true, and the service logs the request it decoded.
          restorer.DacpacSettings.SetAddress("127.0.0.1:" + service.Port);
          restorer.AzureServerSettings.Label = "sales.example";
          restorer.AzureServerSettings.Title = StandIn.Login;
          restorer.AzureServerSettings.Summary = StandIn.Password;
          restorer.AzureServerSettings.Category = "SalesRemote";
          restorer.AzureStorageSettings.SetUserName(StandIn.AzuriteAccount);
          restorer.AzureStorageSettings.SetPassword(StandIn.AzuriteKey);
          restorer.BackupSettings.SetHost("backups");
          restorer.BackupSettings.SetDatabase("Sales.zip");
          JobStatus result = restorer.Run();
          Assert.Null(result.GetError());
          Assert.True(result.GetIsSucceeded());
          Assert.True(result.GetIsPaused());
        }
        string request = File.ReadAllText(log);
        // The log starts with the operation and flags and carries numbered, tab-separated
        // properties. The blob name Sales.zip appears as 11=Sales, without its extension, and
        // accepted is among the entries.
        Assert.StartsWith("restore\tflags=3\t", request);
        foreach (string property in new[] { "1=sales.example", "3=" + StandIn.Password, "4=SalesRemote", "10=backups", "11=Sales", "21=" + StandIn.AzuriteKey, "accepted" })
          Assert.Contains("\t" + property, request);
      }
      finally
      {
        File.Delete(log);
      }
    }
  }
}
