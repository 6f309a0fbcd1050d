using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Devart.DataCompare;
using Devart.DataCompare.SQLServer;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using Devart.Parallel;
using Tests.Support;
using Xunit;

namespace Tests.DataCompare
{
  /// <summary>
  /// The data path of the backup and restore on the SQL Server stand-in: compare, sync script,
  /// direct sync. tests/data/source.sql seeds the source, datacompare_target.sql a changed target.
  /// </summary>
  public class DataScriptTests
  {
    private static void Wait(IAsyncTask task)
    {
      Assert.True(task.AsyncWaitHandle.WaitOne(120000));
      Assert.True(task.State == TaskState.Completed, task.Error == null ? task.State.ToString() : task.Error.ToString());
    }

    private static string ConnectionString(StandIn sql)
    {
      return string.Format("Data Source={0};Initial Catalog=SalesDb;User ID={1};Password={2};Encrypt=True", sql.Server, StandIn.Login, StandIn.Password);
    }

    private static void Execute(StandIn sql, string text)
    {
      using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(ConnectionString(sql)))
      {
        connection.Open();
        using (System.Data.SqlClient.SqlCommand command = connection.CreateCommand())
        {
          command.CommandText = text;
          command.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// SalesDb of one stand-in against SalesDb of another, or against itself when no target is
    /// given, read and mapped as the backup job does it.
    /// </summary>
    private sealed class Project
    {
      public readonly SqlLiveDbDataSource Source = new SqlLiveDbDataSource();
      public readonly SqlDataProject DataProject;
      public readonly SqlDatabasePair Pair;

      public Project(StandIn sql, StandIn targetSql = null)
      {
        SqlLiveDbDataSource target = new SqlLiveDbDataSource();
        ((SqlServerDbSource)Source).ConnectionString = ConnectionString(sql);
        ((SqlServerDbSource)target).ConnectionString = ConnectionString(targetSql ?? sql);
        SqlDatabase database = ((SqlServerDbSource)Source).FindDatabase("SalesDb");
        Wait(Source.StartReadTableEntities(database, TableEntities.TablesStructure));
        SqlDatabase targetDatabase = database;
        if (targetSql == null)
          ((ISqlDbSourceInternal)target).CopyFrom(Source);
        else
        {
          targetDatabase = ((SqlServerDbSource)target).FindDatabase("SalesDb");
          Wait(target.StartReadTableEntities(targetDatabase, TableEntities.TablesStructure));
        }
        DataProject = new SqlDataProject(Source, target);
        Pair = DataProject.Mapping.Map(database, targetDatabase);
        Pair.SchemaMapping.DoMapping();
        Pair.TableMapping.DoMapping();
        Options.IncludeHeader.Set(Pair, false);
      }

      public SqlDataCompareOptionsStorage Options
      {
        get { return DataProject.Mapping.OptionsStorage; }
      }

      /// <summary>
      /// The options the backup job (SqlAzureBackupEngine's BackupJob) sets for its data compare.
      /// </summary>
      public void SetBackupOptions(bool scriptingMode)
      {
        Options.Overwrite.Set(Pair, true);
        Options.ScriptingMode.Set(Pair, scriptingMode);
        Options.ForceTruncate.Set(Pair, true);
        Options.SafeAzureSupport.Set(Pair, true);
        Options.SafeDropSystemNamed.Set(Pair, true);
        Options.ShowIncompatible.Set(Pair, false);
        Options.ExcludeComputed.Set(Pair, true);
        Options.ExcludeRowVersion.Set(Pair, true);
        Options.CompressCache.Set(Pair, true);
      }

      public DataCompareResult Compare()
      {
        using (SqlDataCompareSession compare = new SqlDataCompareSession(DataProject))
        {
          IAsyncTask task = compare.StartCompare();
          Wait(task);
          DataCompareResult result = (DataCompareResult)task.Result;
          foreach (TableCompareResult table in result)
            Assert.True(table.GetState() == TaskState.Completed, table.GetError() == null ? table.GetState().ToString() : table.GetError().ToString());
          return result;
        }
      }

      public TableCompareResult Table(DataCompareResult result, string name)
      {
        return result.Single(table => ((SqlTablePair)table.GetPair()).Source.Name == name);
      }

      private void Synchronize(DataCompareResult result, object package = null)
      {
        SqlDataSyncSession sync = new SqlDataSyncSession(DataProject, result);
        Wait(sync.StartPrepare());
        sync.SetPackageObject(package);
        IAsyncTask synchronize = sync.StartSynchronize();
        Assert.True(synchronize.AsyncWaitHandle.WaitOne(120000));
        SqlDataSyncSessionResult synchronized = (SqlDataSyncSessionResult)synchronize.Result;
        Assert.True(synchronized.Errors.Count == 0, synchronized.Errors.Count == 0 ? "" : synchronized.Errors[0].Error.ToString());
        sync.SetPackageObject(null);
      }

      /// <summary>
      /// The sync script, saved to a file (or into the zip entry SalesDb_data.sql of package).
      /// </summary>
      public string Script(DataCompareResult result, Devart.Streams.ZipStream package = null)
      {
        string directory = Path.Combine(Path.GetTempPath(), "azbackup-tests-007-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        try
        {
          Options.SyncDatabase.Set(Pair, false);
          Options.SaveSyncScript.Set(Pair, true);
          Options.OutputDirectory.Set(Pair, directory);
          Options.OutputFileName.Set(Pair, "SalesDb_data.sql");
          if (package != null)
          {
            Options.ZipOutput.Set(Pair, true);
            Options.ZipName.Set(Pair, "SalesDb");
            Options.AppendOutput.Set(Pair, true);
          }
          Synchronize(result, package);
          return package != null ? null : File.ReadAllText(Path.Combine(directory, "SalesDb_data.sql"));
        }
        finally
        {
          Directory.Delete(directory, true);
        }
      }

      /// <summary>
      /// Applies the differences to the target server.
      /// </summary>
      public void SyncTarget(DataCompareResult result)
      {
        Options.SyncDatabase.Set(Pair, true);
        Options.SaveSyncScript.Set(Pair, false);
        Synchronize(result);
      }
    }

    private static void AssertInsertsOfSeededRows(string script)
    {
      Assert.Contains("SET IDENTITY_INSERT [dbo].[Customers] ON", script);
      Assert.Contains("SET IDENTITY_INSERT [dbo].[Customers] OFF", script);
      // The script sets DATEFORMAT mdy, prints a plain literal for ASCII text and N'' otherwise,
      // money with its four decimals, and binary as hex.
      Assert.Contains("INSERT [dbo].[Customers] ([Id], [Name], [Code], [IsActive], [Balance], [Created], [Birthday], [Token], [Photo]) VALUES (1, 'O''Neil & Sons', 'ON-1', 1, 1250.7500, '01/02/2020 03:04:05.123', '05/17/1980', '6F9619FF-8B86-D011-B42D-00C04FC964FF', 0x0102FF)", script);
      Assert.Contains("VALUES (2, N'Zoë Müller – Köln', NULL, 0, NULL, '12/31/2021 23:59:59.997', NULL, NULL, NULL)", script);
      Assert.Contains("VALUES (3, N'Иван \"Ivan\" Petrov', 'IP-3', 1, -10.5000, '06/15/2022 12:00:00', '12/31/1999', 'A0EEBC99-9C0B-4EF8-BB6D-6BB9BD380A11', 0x)", script);
      Assert.Contains("VALUES (100, 1, 99.99, 0.25E0, 'first order', '03/01/2023 10:00:00')", script);
      Assert.Contains("VALUES (110, 1, 1234567.89, -15000000000E0, NULL, '03/02/2023 11:30:00')", script);
      // Overwrite empties the target first; the foreign key is dropped and re-added around the data.
      Assert.Contains("DELETE [dbo].[Customers]", script);
      Assert.Contains("WITH NOCHECK ADD CONSTRAINT [FK_Orders_Customers]", script);
    }

    /// <summary>
    /// The INSERT script of the seeded rows. Scripting mode streams the rows straight from the
    /// reader; without it they go through the comparison and the data cache (serialized, stored,
    /// read back), so every value must survive the round trip. The backup options compress the
    /// cache; Azure SQL Database has no USE.
    /// </summary>
    [Theory]
    [InlineData(true, false, "local")]
    [InlineData(false, false, "local")]
    [InlineData(true, true, "local")]
    [InlineData(false, true, "local")]
    [InlineData(true, true, "azure")]
    [InlineData(false, true, "azure")]
    public void InsertScriptOfSeededRows(bool scriptingMode, bool backupOptions, string edition)
    {
      using (StandIn sql = StandIn.StartSqlServer(edition, "source.sql"))
      {
        Project project = new Project(sql);
        if (backupOptions)
          project.SetBackupOptions(scriptingMode);
        project.Options.Overwrite.Set(project.Pair, true);
        project.Options.ScriptingMode.Set(project.Pair, scriptingMode);
        using (DataCompareResult result = project.Compare())
        {
          string script = project.Script(result);
          AssertInsertsOfSeededRows(script);
          Assert.Equal(edition == "local", script.Contains("USE [SalesDb]"));
        }
      }
    }

    /// <summary>
    /// Overwrite empties the referenced table: the foreign key is dropped around the data even
    /// when its delete rule cascades, since no key allows a truncate.
    /// </summary>
    [Fact]
    public void ACascadingKeyIsDroppedAroundATruncatedTable()
    {
      using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
      {
        Execute(sql, "ALTER TABLE [sales].[Orders] DROP CONSTRAINT [FK_Orders_Customers]\r\n" +
          "ALTER TABLE [sales].[Orders] ADD CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers] ([Id]) ON DELETE CASCADE");
        Project project = new Project(sql);
        project.Options.Overwrite.Set(project.Pair, true);
        project.Options.NoTruncate.Set(project.Pair, false);
        using (DataCompareResult result = project.Compare())
        {
          string script = project.Script(result);
          Assert.Contains("TRUNCATE TABLE [dbo].[Customers]", script);
          Assert.Contains("DROP CONSTRAINT [FK_Orders_Customers]", script);
        }
      }
    }

    /// <summary>
    /// Foreign keys in cycles that share an edge (A-B-A and A-B-C-A) keep the data steps from
    /// being ordered, so keys are cut: each one is dropped and re-added once.
    /// </summary>
    [Fact]
    public void KeysOfCyclesSharingAnEdgeAreDroppedOnce()
    {
      using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
      using (StandIn targetSql = StandIn.StartSqlServer("local", "source.sql"))
      {
        const string tables = "CREATE TABLE [dbo].[A] ([Id] int NOT NULL PRIMARY KEY, [B] int NULL)\r\n" +
          "CREATE TABLE [dbo].[B] ([Id] int NOT NULL PRIMARY KEY, [A] int NULL, [C] int NULL)\r\n" +
          "CREATE TABLE [dbo].[C] ([Id] int NOT NULL PRIMARY KEY, [A] int NULL)\r\n" +
          "ALTER TABLE [dbo].[A] ADD CONSTRAINT [FK_A_B] FOREIGN KEY ([B]) REFERENCES [dbo].[B] ([Id])\r\n" +
          "ALTER TABLE [dbo].[B] ADD CONSTRAINT [FK_B_A] FOREIGN KEY ([A]) REFERENCES [dbo].[A] ([Id])\r\n" +
          "ALTER TABLE [dbo].[B] ADD CONSTRAINT [FK_B_C] FOREIGN KEY ([C]) REFERENCES [dbo].[C] ([Id])\r\n" +
          "ALTER TABLE [dbo].[C] ADD CONSTRAINT [FK_C_A] FOREIGN KEY ([A]) REFERENCES [dbo].[A] ([Id])";
        Execute(sql, tables);
        Execute(targetSql, tables);
        Execute(sql, "INSERT INTO [dbo].[A] VALUES (1, NULL)\r\nINSERT INTO [dbo].[B] VALUES (1, NULL, NULL)\r\nINSERT INTO [dbo].[C] VALUES (1, NULL)");
        Project project = new Project(sql, targetSql);
        using (DataCompareResult result = project.Compare())
        {
          string script = project.Script(result);
          Assert.Contains("DROP CONSTRAINT", script);
          int firstInsert = script.IndexOf("INSERT [dbo]"), lastInsert = script.LastIndexOf("INSERT [dbo]");
          foreach (string key in new[] { "FK_A_B", "FK_B_A", "FK_B_C", "FK_C_A" })
          {
            int drop = script.IndexOf("DROP CONSTRAINT [" + key + "]");
            Assert.Equal(drop, script.LastIndexOf("DROP CONSTRAINT [" + key + "]"));
            Assert.True(drop < 0 || (drop < firstInsert && script.IndexOf("ADD CONSTRAINT [" + key + "]") > lastInsert), key);
          }
        }
      }
    }

    /// <summary>
    /// A database compared with itself: every row of both tables is matched by key and every
    /// column value (int, nvarchar, varchar, bit, money, datetime, date, uniqueidentifier,
    /// varbinary, bigint, decimal, float) compares equal.
    /// </summary>
    [Fact]
    public void DatabaseComparedWithItselfIsIdentical()
    {
      using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
      using (DataCompareResult result = new Project(sql).Compare())
      {
        Assert.Equal(2, result.Count);
        foreach (TableCompareResult table in result)
        {
          PairStatistics statistics = table.GetStatistics();
          Assert.Equal(3, statistics.GetIdenticalRowCount());
          Assert.Equal(0, statistics.GetDifferentRowCount() + statistics.GetSourceOnlyRowCount() + statistics.GetTargetOnlyRowCount());
          Assert.Equal(ComparisonStatus.Identical, table.GetStatus());
        }
      }
    }

    /// <summary>
    /// The SELECT that reads one side of a table pair: the mapped columns, the key first, ordered
    /// by the key so both sides can be merged.
    /// </summary>
    [Fact]
    public void SelectOfTableWithKeyIsOrderedByKey()
    {
      using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
      {
        Project project = new Project(sql);
        Assert.Equal(new[] { "Customers", "Orders" }, project.Source.ReadTableEntities(project.Pair.Source, TableEntities.Tables).Select(table => table.Name).OrderBy(name => name, StringComparer.Ordinal));

        SqlTablePair customers = project.Pair.TableMapping.Single(tablePair => tablePair.Source.Name == "Customers");
        customers.ColumnMapping.DoMapping();
        List<Devart.Compare.IPair> columns = new List<Devart.Compare.IPair>();
        foreach (SqlColumnPair columnPair in customers.ColumnMapping)
          columns.Insert(project.Options.IsKey.GetLocalOrDefault(columnPair) ? 0 : columns.Count, columnPair);

        TableDescriptor sourceQuery, targetQuery;
        SelectQueryBuilder.BuildQueries(customers, columns, false, out sourceQuery, out targetQuery);
        using (LiveDbSelectCommand command = (LiveDbSelectCommand)((ISqlDataSourceInternal)project.Source).CreateSelectCommand(30))
        {
          command.Table = sourceQuery;
          Assert.Equal(
            "USE [SalesDb]\r\nSELECT [Id], [Name], [Code], [IsActive], [Balance], [Created], [Birthday], [Token], [Photo] FROM [dbo].[Customers] WITH (NOLOCK) ORDER BY [Id] ASC",
            command.SelectStatement.Replace(Environment.NewLine, "\r\n"));
        }
      }
    }

    /// <summary>
    /// Source and target differ: the merge finds the changed, missing and extra rows by key, the
    /// sync script updates, deletes and inserts just those, and after a direct sync both servers
    /// compare identical.
    /// </summary>
    [Fact]
    public void DifferencesAreScriptedAndSynchronized()
    {
      using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
      using (StandIn targetSql = StandIn.StartSqlServer("local", "datacompare_target.sql"))
      {
        Project project = new Project(sql, targetSql);
        using (DataCompareResult result = project.Compare())
        {
          PairStatistics customers = project.Table(result, "Customers").GetStatistics();
          Assert.Equal(new long[] { 1, 1, 1 }, new[] { customers.GetDifferentRowCount(), customers.GetSourceOnlyRowCount(), customers.GetTargetOnlyRowCount() });
          PairStatistics orders = project.Table(result, "Orders").GetStatistics();
          Assert.Equal(new long[] { 0, 1, 0 }, new[] { orders.GetDifferentRowCount(), orders.GetSourceOnlyRowCount(), orders.GetTargetOnlyRowCount() });
          // A side with no rows gives an empty reader.
          using (IOneSideRecordReader reader = (IOneSideRecordReader)project.Table(result, "Orders").CreateRecordReader(RecordReaderKind.TargetOnly))
            Assert.False(reader.Advance());

          string script = project.Script(result);
          Assert.Contains("DELETE [dbo].[Customers] WHERE [Id]=4", script);
          Assert.Contains("UPDATE [dbo].[Customers] SET [Name]=N'Zoë Müller – Köln', [Balance]=NULL WHERE [Id]=2", script);
          Assert.Contains("VALUES (3, N'Иван \"Ivan\" Petrov', 'IP-3', 1, -10.5000, '06/15/2022 12:00:00', '12/31/1999', 'A0EEBC99-9C0B-4EF8-BB6D-6BB9BD380A11', 0x)", script);
          // The nvarchar(max) note comes from the shared value stream of the cache.
          Assert.Contains("VALUES (120, 3, 0.01, NULL, 'multi\nline ''quoted'' note', '02/29/2024 00:00:00')", script.Replace("\r\n", "\n"));
          Assert.DoesNotContain("[Id]=1", script);
          Assert.DoesNotContain("[OrderId]=100", script);

          project.SyncTarget(result);
        }
        using (DataCompareResult result = new Project(sql, targetSql).Compare())
          Assert.All(result, table => Assert.Equal(ComparisonStatus.Identical, table.GetStatus()));
      }
    }

    /// <summary>
    /// As the backup job writes it: the script goes into an entry of a zip the caller hands over
    /// with SetPackageObject, and the zip stays open for the caller's next entries.
    /// </summary>
    [Fact]
    public void ScriptIsWrittenIntoCallersZip()
    {
      MemoryStream zipBytes = new MemoryStream();
      using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
      {
        Project project = new Project(sql);
        project.SetBackupOptions(false);
        using (DataCompareResult result = project.Compare())
        using (Devart.Streams.ZipStream zip = new Devart.Streams.ZipStream(zipBytes))
        {
          zip.IsStreamOwner = false;
          zip.AddEntry("SalesDb_schema.sql");
          zip.Write(new byte[] { (byte)'-', (byte)'-' }, 0, 2);
          project.Script(result, zip);
          zip.AddEntry("after.txt");
        }
      }

      zipBytes.Position = 0;
      using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(zipBytes))
      {
        Assert.Equal(new[] { "SalesDb_schema.sql", "SalesDb_data.sql", "after.txt" }, archive.Entries.Select(entry => entry.FullName));
        using (StreamReader reader = new StreamReader(archive.GetEntry("SalesDb_data.sql").Open()))
          AssertInsertsOfSeededRows(reader.ReadToEnd());
      }
    }

    private static string LargeText(int length, string tail)
    {
      System.Text.StringBuilder text = new System.Text.StringBuilder();
      for (int i = 0; text.Length < length; i++)
        text.Append("line ").Append(i).Append(i % 7 == 0 ? " it''s\r\n" : "; ");
      return text.Append(tail).ToString();
    }

    /// <summary>
    /// Values too large for the record (an nvarchar(max) of 300,000 characters, a varbinary(max)
    /// of 200,000 bytes, an xml of 320,007 characters) travel outside it, through the compressed
    /// cache or straight from the reader, and reach the script whole.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LargeValuesReachTheScriptWhole(bool scriptingMode)
    {
      string note = LargeText(300000, "end");
      byte[] photo = new byte[200000];
      for (int i = 0; i < photo.Length; i++)
        photo[i] = (byte)(i * 31 + i / 256);
      string photoHex = "0x" + Convert.ToHexString(photo);
      string doc = "<r>" + string.Concat(System.Linq.Enumerable.Repeat("<i>é</i>", 40000)) + "</r>";

      using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
      {
        Execute(sql, "SET IDENTITY_INSERT [dbo].[Customers] ON\r\n" +
          "INSERT INTO [dbo].[Customers] ([Id], [Name], [Created], [Photo]) VALUES (5, N'Large', '2024-01-01', " + photoHex + ")\r\n" +
          "SET IDENTITY_INSERT [dbo].[Customers] OFF\r\n" +
          "INSERT INTO [sales].[Orders] ([CustomerId], [Amount], [Note], [Placed]) VALUES (5, 1, N'" + note + "', '2024-01-02')");
        Execute(sql, "CREATE TABLE [dbo].[Docs] ([Id] int NOT NULL PRIMARY KEY, [Doc] xml NULL)\r\nINSERT INTO [dbo].[Docs] VALUES (1, N'" + doc + "')");
        Project project = new Project(sql);
        project.SetBackupOptions(scriptingMode);
        using (DataCompareResult result = project.Compare())
        {
          string script = project.Script(result);
          Assert.Contains(photoHex, script);
          Assert.Contains("'" + note + "'", script);
          Assert.Contains("CONVERT(xml, N'" + doc + "')", script);
          AssertInsertsOfSeededRows(script);
        }
      }
    }

    /// <summary>
    /// Large values on both sides: an equal one is matched and dropped, a changed one (differing
    /// only at its end) is found and updated, a source-only one inserted; after the sync both
    /// servers compare identical.
    /// </summary>
    [Fact]
    public void LargeValuesAreComparedAndSynchronized()
    {
      string same = LargeText(200000, "same");
      string changed = LargeText(300000, "source");
      string added = LargeText(150000, "added");
      using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
      using (StandIn targetSql = StandIn.StartSqlServer("local", "source.sql"))
      {
        const string insert = "SET IDENTITY_INSERT [sales].[Orders] ON\r\nINSERT INTO [sales].[Orders] ([OrderId], [CustomerId], [Amount], [Note], [Placed]) VALUES ";
        Execute(sql, insert + "(130, 1, 1, N'" + same + "', '2024-01-02'), (140, 1, 2, N'" + changed + "', '2024-01-03'), (150, 1, 3, N'" + added + "', '2024-01-04')");
        Execute(targetSql, insert + "(130, 1, 1, N'" + same + "', '2024-01-02'), (140, 1, 2, N'" + LargeText(300000, "target") + "', '2024-01-03')");

        Project project = new Project(sql, targetSql);
        project.Options.CompressCache.Set(project.Pair, true);
        using (DataCompareResult result = project.Compare())
        {
          PairStatistics orders = project.Table(result, "Orders").GetStatistics();
          Assert.Equal(new long[] { 1, 1, 0 }, new[] { orders.GetDifferentRowCount(), orders.GetSourceOnlyRowCount(), orders.GetTargetOnlyRowCount() });
          Assert.Equal(ComparisonStatus.Identical, project.Table(result, "Customers").GetStatus());

          string script = project.Script(result);
          Assert.Contains("WHERE [OrderId]=140", script);
          Assert.Contains(changed.Substring(changed.Length - 100), script);
          Assert.Contains(added.Substring(added.Length - 100), script);
          Assert.DoesNotContain("[OrderId]=130", script);

          project.SyncTarget(result);
        }
        using (DataCompareResult result = new Project(sql, targetSql).Compare())
          Assert.All(result, table => Assert.Equal(ComparisonStatus.Identical, table.GetStatus()));
      }
    }

    /// <summary>
    /// More column types (datetimeoffset is left out: the stand-in cannot send it): the script is
    /// the same whether the rows come straight from the reader or through the compressed cache,
    /// and each value is printed as SQL Server reads it back.
    /// </summary>
    [Fact]
    public void MoreTypesPrintTheSameThroughCacheAndDirectly()
    {
      using (StandIn sql = StandIn.StartSqlServer("local", "source.sql"))
      {
        Execute(sql, "CREATE TABLE [dbo].[Types] ([Id] int NOT NULL PRIMARY KEY, [D2] datetime2(7) NULL, [T] time(3) NULL, " +
          "[Sdt] smalldatetime NULL, [Dec] decimal(38, 10) NULL, [R] real NULL, [Ti] tinyint NULL, [Si] smallint NULL, [Big] bigint NULL, [Ch] char(10) NULL, " +
          "[Nch] nchar(5) NULL, [Vb] varbinary(50) NULL, [Sm] smallmoney NULL)");
        Execute(sql, "INSERT INTO [dbo].[Types] VALUES " +
          "(1, '2021-03-04 05:06:07.1234567', '13:14:15.678', '2020-02-03 04:05:00', 1234567890123456.0123456789, 1.5, 255, -32768, -9223372036854775808, 'abc', N'äö', 0x00FF10, 214748.3647), " +
          "(2, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL), " +
          "(3, '0001-01-01 00:00:00', '00:00:00', '1900-01-01 00:00:00', -0.0000000001, -3.25E-10, 0, 32767, 9223372036854775807, '', N'', 0x, -214748.3648)");

        string[] scripts = new string[2];
        for (int i = 0; i < 2; i++)
        {
          Project project = new Project(sql);
          project.SetBackupOptions(i == 1);
          using (DataCompareResult result = project.Compare())
            scripts[i] = project.Script(result);
        }
        Assert.Equal(scripts[1], scripts[0]);
        // datetime2(7) keeps all seven digits, time(3) three, smalldatetime stops at minutes, char
        // and nchar keep their padding.
        Assert.Contains("VALUES (1, '03/04/2021 05:06:07.1234567', '13:14:15.678', '02/03/2020 04:05', 1234567890123456.0123456789, 1.5E0, 255, -32768, -9223372036854775808, 'abc       ', N'äö   ', 0x00FF10, 214748.3647)", scripts[0]);
        Assert.Contains("VALUES (2, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL)", scripts[0]);
        Assert.Contains("VALUES (3, '01/01/0001 00:00:00', '00:00:00', '01/01/1900 00:00', -0.0000000001, -3.25E-10, 0, 32767, 9223372036854775807, '          ', '     ', 0x, -214748.3648)", scripts[0]);
      }
    }
  }
}
