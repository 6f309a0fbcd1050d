/*
 * Runs the azbackup program end to end against local processes started by StandIn and checks what
 * reaches the other side. That means blobs and metadata in the blob service, and request text
 * logged by the DAC service and the backup service. Each test runs a good command first, then
 * repeats it with one mistake and checks exit code 1, the message and that nothing new arrived.
 * Args adds the storage account options to every command line, and Container opens a container on
 * the local endpoint with the same account.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Azure.Storage;
using Azure.Storage.Blobs;
using Tests.Support;
using Xunit;

namespace Tests.Jobs
{
  /// <summary>
  /// Jobs 3-5: azbackup -bD BF into a blob (Azurite), -bD AS (DAC export service stand-in) and
  /// -bD DS (remote backup service stand-in), each with one mistake the program checks for.
  /// </summary>
  public class CloudJobTests
  {
    /// <summary>
    /// These are the account name and key that StartAzurite configures, passed as -b and -ak.
    /// </summary>
    private static readonly string[] Storage = { "-b", StandIn.AzuriteAccount, "-ak", StandIn.AzuriteKey };

    private static string[] Args(string[] first, params string[] more)
    {
      // The order is source options first, then the storage options, then the rest.
      List<string> args = new List<string>(first);
      args.AddRange(Storage);
      args.AddRange(more);
      return args.ToArray();
    }

    private static BlobContainerClient Container(StandIn azurite, string name)
    {
      Uri account = new Uri(string.Format(azurite.BlobEndpoint, StandIn.AzuriteAccount));
      return new BlobServiceClient(account, new StorageSharedKeyCredential(StandIn.AzuriteAccount, StandIn.AzuriteKey)).GetBlobContainerClient(name);
    }

    [Fact]
    public void BackupFileIsUploadedAsBlobWithMetadata()
    {
      using (StandIn sql = StandIn.StartSqlServer("azure", "source.sql"))
      using (StandIn azurite = StandIn.StartAzurite())
      {
        // The local endpoint reaches the program only through this environment variable.
        Dictionary<string, string> env = new Dictionary<string, string> { { "AZBACKUP_BLOB_ENDPOINT", azurite.BlobEndpoint } };
        string output;
        // -o backups/sales.zip names both the container, backups, and the blob, sales.zip.
        Assert.Equal(0, Azbackup.Run(out output, env, Args(Azbackup.Source(sql, "-bD", "BF"), "-o", "backups/sales.zip")));

        BlobClient blob = Container(azurite, "backups").GetBlobClient("sales.zip");
        IDictionary<string, string> metadata = blob.GetProperties().Value.Metadata;
        Assert.Equal("True", metadata["HasSchema"]);
        Assert.Equal("True", metadata["HasData"]);
        Assert.Equal(sql.Server, metadata["Server"]);
        Assert.Equal(StandIn.Login, metadata["Login"]);
        Assert.NotEqual(StandIn.Password, metadata["Password"]);
        // The stored password differs from the plain one, yet StringCipher.Decrypt turns it back
        // into the plain one.
        Assert.Equal(StandIn.Password, StringCipher.Decrypt(metadata["Password"]));
        Assert.Equal("SalesDb", metadata["Database"]);
        using (ZipArchive zip = new ZipArchive(blob.OpenRead()))
        {
          // Entry names are the blob's base name, sales, plus _server, _schema or _data and .sql.
          foreach (string part in new[] { "server", "schema", "data" })
            Assert.Contains(zip.Entries, entry => entry.FullName == "sales_" + part + ".sql");
          using (StreamReader reader = new StreamReader(zip.GetEntry("sales_data.sql").Open()))
            Assert.Contains("INSERT", reader.ReadToEnd());
        }

        // A wrong access key: the blob service refuses it and no blob is written.
        string[] wrongKey = Args(Azbackup.Source(sql, "-bD", "BF"), "-o", "backups/other.zip");
        // Array.IndexOf finds where the key sits among the arguments. It is replaced there by a
        // well-formed Base64 value of three bytes that is not the account key.
        wrongKey[Array.IndexOf(wrongKey, StandIn.AzuriteKey)] = Convert.ToBase64String(new byte[] { 1, 2, 3 });
        Assert.Equal(1, Azbackup.Run(out output, env, wrongKey));
        Assert.Contains("AuthorizationFailure", output);
        Assert.False(Container(azurite, "backups").GetBlobClient("other.zip").Exists().Value);
      }
    }

    [Fact]
    public void DacExportIsRequestedForTheBlob()
    {
      string log = Path.GetTempFileName();
      using (StandIn sql = StandIn.StartSqlServer("azure", "source.sql"))
      using (StandIn azurite = StandIn.StartAzurite())
      using (StandIn dac = StandIn.StartDacService(log))
      {
        // The DAC endpoint variable points at the DAC service's port.
        Dictionary<string, string> env = new Dictionary<string, string> {
          { "AZBACKUP_BLOB_ENDPOINT", azurite.BlobEndpoint }, { "AZBACKUP_DAC_ENDPOINT", "http://127.0.0.1:" + dac.Port } };
        string output;
        Assert.Equal(0, Azbackup.Run(out output, env, Args(Azbackup.Source(sql, "-bD", "AS"), "-o", "exports/sales.bacpac")));
        Assert.True(Container(azurite, "exports").Exists().Value);
        string request = File.ReadAllText(log);
        Assert.Contains("<ServerName>" + sql.Server + "</ServerName>", request);
        Assert.Contains("<DatabaseName>SalesDb</DatabaseName>", request);
        // The blob URL in the request uses the account's public blob host name, not the local
        // endpoint the program itself writes to.
        Assert.Contains("<BlobUrl>http://" + StandIn.AzuriteAccount + ".blob.core.windows.net/exports/sales.bacpac</BlobUrl>", request);

        // No container in -o: refused before anything is sent.
        Assert.Equal(1, Azbackup.Run(out output, env, Args(Azbackup.Source(sql, "-bD", "AS"), "-o", "sales.bacpac")));
        Assert.Contains("The BLOB storage container is not defined.", output);
        // An unchanged log shows that the refused run sent no request.
        Assert.Equal(request, File.ReadAllText(log));
      }
      // The log is deleted only after the using block has stopped the service processes.
      File.Delete(log);
    }

    [Fact]
    public void BackupServiceReceivesTaggedRequest()
    {
      string log = Path.GetTempFileName();
      using (StandIn service = StandIn.StartBackupService(log))
      {
        // No SQL server process is started here; the source options only travel inside the request
        // to the backup service.
        string[] source = { "-bD", "DS", "-S", "sales.example", "-U", "admin", "-P", "secret", "-d", "SalesDb" };
        string output;
        // -w gives the service address, and no environment variables are needed.
        Assert.Equal(0, Azbackup.Run(out output, null, Args(source, "-w", "127.0.0.1:" + service.Port, "-o", "backups/sales.zip")));
        Assert.Contains("Reading database objects: OK", output);
        Assert.Contains("Estimating work to do:    OK", output);
        Assert.Contains("Generating backup script: OK", output);
        string request = File.ReadAllText(log);
        // Each property appears after a tab in the log. Keys 1 to 4 carry -S, -U, -P and -d; 10
        // and 11 carry the folder and base name from -o; 20 and 21 carry the -b and -ak values.
        foreach (string property in new[] { "flags=3", "1=sales.example", "2=admin", "3=secret", "4=SalesDb", "10=backups", "11=sales", "20=" + StandIn.AzuriteAccount, "21=" + StandIn.AzuriteKey, "accepted" })
          Assert.Contains("\t" + property, request);

        // No -w: the service address is missing, nothing is sent.
        Assert.Equal(1, Azbackup.Run(out output, null, Args(source, "-o", "backups/sales.zip")));
        // Comparing the whole log again shows that the run without -w sent nothing.
        Assert.Contains("service url is not defined.", output);
        Assert.Equal(request, File.ReadAllText(log));
      }
      File.Delete(log);
    }
  }
}
