/*
 * Builds a small two-table model by hand, with no server, and scripts it through
 * DatabaseComparison and SchemaSynchronizer, once into loose files and once into a zip. The
 * helpers Entity, List, Column, KeyColumn and KeyIndex fill model objects through their setters,
 * and BuildServer wires them into one server with one database. Source hands that server to a
 * SqlSchemaSource through its private serverInfo field. Script maps the database, collects
 * dependency links from the model, sets the output options and runs the synchronizer. The tests
 * check statement order in the schema script and entry order in the zip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using ICSharpCode.SharpZipLib.Zip;
using Devart.Streams;
using Xunit;

namespace Tests.SchemaCompare
{
  /// <summary>
  /// Scripts an in-memory model (as Devart.DbSources.SQLServer would read it) through DatabaseComparison and
  /// SchemaSynchronizer, the way the backup job saves the schema into its zip.
  /// </summary>
  public class SchemaScriptTests
  {
    // SQL Server 2005: its dependency links come from the model alone (no sys.sql_expression_dependencies query).
    private static readonly SqlServerVersionInfo Server = new SqlServerVersionInfo(new Version(9, 0, 4035), SqlServerEditions.Standard);

    /// <summary>
    /// Gives each entity the shared 2005 version, a name and an ID. The cast through object lets
    /// the generic T reach SetServerInfo; it fails at run time for an entity that is not a
    /// ServerEntity.
    /// </summary>
    private static T Entity<T>(T entity, string name, long id) where T : DbEntity
    {
      ((ServerEntity)(object)entity).SetServerInfo(Server);
      entity.Name = name;
      entity.ID = id;
      return entity;
    }

    private static DbEntityCollection List(IDbEntity parent, params IDbEntity[] items)
    {
      DbEntityCollection list = new DbEntityCollection();
      // The collection is writable only while it is filled and is then made read-only again. With
      // no items the result is an empty read-only collection, used below for tables without
      // foreign keys, checks or defaults.
      list.IsReadOnly = false;
      foreach (IDbEntity item in items)
      {
        // A null parent adds the items without touching their Parent.
        if (parent != null)
          ((DbEntity)item).Parent = parent;
        list.Add(item);
      }
      list.IsReadOnly = true;
      return list;
    }

    private static SqlColumn Column(string name, long id, SqlDataType type, PrimitiveType typeRef, bool nullable)
    {
      SqlColumn column = Entity(new SqlColumn(), name, id);
      column.DataType = type;
      column.TypeRef = typeRef;
      column.IsNullable = nullable;
      // These are int defaults: precision 10, scale 0 and 4 bytes. Callers override MaxLength for
      // other types, as Name does with 200.
      column.Precision = 10;
      column.Scale = 0;
      column.MaxLength = 4;
      column.IsComputed = false;
      column.IsIdentity = false;
      return column;
    }

    private static IndexColumn KeyColumn(SqlColumn column, long id)
    {
      // The key column takes the table column's name, sorts ascending and is a key column, not an
      // included one.
      IndexColumn keyColumn = Entity(new IndexColumn(), column.Name, id);
      keyColumn.SetColumn(column);
      keyColumn.SetIsIncluded(false);
      keyColumn.SetSortOrder(SortOrder.Ascending);
      return keyColumn;
    }

    private static Index KeyIndex(string name, long id, bool primaryKey, bool clustered, params IndexColumn[] columns)
    {
      Index index = Entity(new Index(), name, id);
      index.SetIsEnabled(true);
      index.SetIsPrimaryKey(primaryKey);
      index.SetIsUniqueKey(false);
      // Only a primary-key index is unique, so IX_Orders_CustomerId comes out as a plain
      // non-unique index, scripted as NONCLUSTERED since clustered is false.
      index.SetIsUnique(primaryKey);
      index.SetIsClustered(clustered);
      index.SetHasFilter(false);
      index.SetIgnoreDupKey(false);
      index.SetStatisticsNoRecompute(false);
      // Through List the index becomes the parent of its columns.
      index.SetColumns(List(index, columns));
      return index;
    }

    /// <summary>
    /// [sales] schema; [dbo].[Customers] (identity, default, primary key) and [sales].[Orders]
    /// (identity from 1000, primary key, foreign key to Customers, index on CustomerId).
    /// </summary>
    private static SqlServerInfo BuildServer()
    {
      SqlServerInfo server = Entity(new SqlServerInfo(), "(local)", 0);
      SqlDatabase database = Entity(new SqlDatabase(), "SalesDb", 5);
      // The IDs of the two built-in types are their SqlDataType values, and the same values are
      // set as their system type IDs.
      PrimitiveType intType = Entity(new PrimitiveType(), "int", (long)SqlDataType.Integer);
      PrimitiveType textType = Entity(new PrimitiveType(), "nvarchar", (long)SqlDataType.NVarChar);
      intType.SetSystemTypeId((int)SqlDataType.Integer);
      intType.SetIsUserDefined(false);
      textType.SetIsUserDefined(false);
      textType.SetSystemTypeId((int)SqlDataType.NVarChar);
      DatabaseSchema dbo = Entity(new DatabaseSchema(), "dbo", 1);
      // Tables find their schema by ID: Customers uses 1 (dbo) and Orders uses 5 (sales). The
      // database also has ID 5, but it is a different kind of entity.
      DatabaseSchema sales = Entity(new DatabaseSchema(), "sales", 5);

      SqlTable customers = Entity(new SqlTable(), "Customers", 100);
      customers.SetSchemaId(1);
      customers.SetUsesAnsiNulls(true);
      SqlColumn id = Column("Id", 1, SqlDataType.Integer, intType, false);
      id.IsIdentity = true;
      id.IdentitySeed = 1;
      id.IdentityIncrement = 1;
      SqlColumn name = Column("Name", 2, SqlDataType.NVarChar, textType, false);
      // MaxLength is in bytes, so 200 bytes of nvarchar are scripted as NVARCHAR(100).
      name.MaxLength = 200;
      customers.SetColumns(List(customers, id, name));
      DefaultConstraint nameDefault = Entity(new DefaultConstraint(), "DF_Customers_Name", 101);
      nameDefault.SetExpression("(N'')");
      nameDefault.SetIsSystemNamed(false);
      nameDefault.SetColumnRef(name);
      customers.SetDefaultConstraints(List(customers, nameDefault));
      // The primary key and its clustered index point at each other through SetIndexReference and
      // SetKeyReference. Each of them gets its own KeyColumn for Id.
      Index customersPkIndex = KeyIndex("PK_Customers", 1, true, true, KeyColumn(id, 1));
      UniqueKey customersPk = Entity(new PrimaryKey(), "PK_Customers", 102);
      customersPk.SetIsSystemNamed(false);
      customersPk.SetIndexReference(customersPkIndex);
      customersPkIndex.SetKeyReference(customersPk);
      customersPk.SetColumns(List(customersPk, KeyColumn(id, 1)));
      customers.SetUniqueKeys(List(customers, customersPk));
      customers.SetIndexes(List(customers, customersPkIndex));
      // Every collection of the table is set, empty ones included.
      customers.SetForeignKeys(List(customers));
      customers.SetCheckConstraints(List(customers));

      SqlTable orders = Entity(new SqlTable(), "Orders", 200);
      orders.SetSchemaId(5);
      orders.SetUsesAnsiNulls(true);
      SqlColumn orderId = Column("OrderId", 1, SqlDataType.Integer, intType, false);
      SqlColumn customerId = Column("CustomerId", 2, SqlDataType.Integer, intType, false);
      orderId.IsIdentity = true;
      // A seed of 1000 is what the schema test later expects as IDENTITY(1000,1).
      orderId.IdentitySeed = 1000;
      orderId.IdentityIncrement = 1;
      orders.SetColumns(List(orders, orderId, customerId));
      Index ordersPkIndex = KeyIndex("PK_Orders", 1, true, true, KeyColumn(orderId, 1));
      UniqueKey ordersPk = Entity(new PrimaryKey(), "PK_Orders", 201);
      ordersPk.SetIsSystemNamed(false);
      ordersPk.SetIndexReference(ordersPkIndex);
      ordersPkIndex.SetKeyReference(ordersPk);
      ordersPk.SetColumns(List(ordersPk, KeyColumn(orderId, 1)));
      Index customerIndex = KeyIndex("IX_Orders_CustomerId", 2, false, false, KeyColumn(customerId, 2));
      SqlForeignKey foreignKey = Entity(new SqlForeignKey(), "FK_Orders_Customers", 202);
      foreignKey.SetIsEnabled(true);
      foreignKey.SetIsSystemNamed(false);
      foreignKey.SetIsNotForReplication(false);
      foreignKey.SetDeleteAction(ReplicationMode.None);
      foreignKey.SetUpdateAction(ReplicationMode.None);
      // SetTable and SetIndex name the referenced side, Customers and its primary-key index. The
      // column pair below links Orders.CustomerId to Customers.Id.
      foreignKey.SetTable(customers);
      foreignKey.SetIndex(customersPkIndex);
      ForeignKeyColumn keyColumn = Entity(new ForeignKeyColumn(), "CustomerId", 1);
      keyColumn.SetParentColumn(customerId);
      keyColumn.SetReferencedColumn(id);
      foreignKey.SetColumns(List(foreignKey, keyColumn));
      orders.SetUniqueKeys(List(orders, ordersPk));
      orders.SetIndexes(List(orders, ordersPkIndex, customerIndex));
      orders.SetForeignKeys(List(orders, foreignKey));
      orders.SetDefaultConstraints(List(orders));
      orders.SetCheckConstraints(List(orders));

      // Orders comes first, so only the dependency sort puts Customers before it.
      database.SetTables(List(database, orders, customers));
      // Both schemas are listed, so CREATE SCHEMA [sales] can be scripted ahead of the Orders
      // table.
      database.SetSchemas(List(database, dbo, sales));
      server.SetDatabases(List(server, database));
      // Built-in types are the server's; the database lists only user types.
      server.SetTypes(List(server, intType, textType));
      return server;
    }

    private static SqlSchemaSource Source(SqlServerInfo server)
    {
      SqlSchemaSource source = new SqlSchemaSource();
      // The server read (GetInfo) is what a connected source keeps.
      typeof(SqlServerDbSource).GetField("serverInfo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(source, server);
      return source;
    }

    /// <summary>Runs the backup's schema step into the given zip (or separate files when zip is null).</summary>
    private static ComparisonReport Script(string directory, ZipStream zip)
    {
      SqlServerInfo server = BuildServer();
      SqlDatabase database = (SqlDatabase)server.Databases[0];
      // Both sides of the comparison are sources over the same model object.
      using (DatabaseComparison comparison = new DatabaseComparison(Source(server), Source(server)))
      {
        // Only the database is mapped, with null as its counterpart, and the assertions below
        // expect its server, schema and tables to be created in full.
        comparison.GetMapping().Map(database, null);
        // The mapping must be complete before the single pair is taken at index 0.
        comparison.WaitForMapping();
        // LoadObjects without its connection: the links the collector finds in the model.
        using (DependencyCollector collector = new DependencyCollector(new System.Data.SqlClient.SqlConnection(), database))
          comparison.sourceObjects = collector.CollectLinks();
        DatabasePair pair = comparison.GetMapping()[0];
        // The script is saved to files but not run against any database; its names start with
        // outputFileName, SalesDb.
        comparison.GetOptions().syncDatabase.Set(pair, false);
        comparison.GetOptions().saveSyncScript.Set(pair, true);
        comparison.GetOptions().outputDirectory.Set(pair, directory);
        comparison.GetOptions().outputFileName.Set(pair, "SalesDb");
        // zipOutput follows whether a zip was given, and SetOutputTarget receives the same zip or
        // null.
        comparison.GetOptions().zipOutput.Set(pair, zip != null);
        SchemaSynchronizer synchronizer = new SchemaSynchronizer(comparison);
        synchronizer.SetOutputTarget(zip);
        return synchronizer.Synchronize();
      }
    }

    private static string TempDirectory()
    {
      // The GUID in "N" form, 32 hex digits without hyphens, gives each call its own directory.
      string directory = Path.Combine(Path.GetTempPath(), "azbackup-013-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(directory);
      return directory;
    }

    private static void AssertInOrder(string script, params string[] statements)
    {
      // Starting at -1 also makes a missing statement fail, because IndexOf then returns -1, which
      // is not greater than -1. Each statement must start after the one before it: positions 0,
      // 40, 95 pass, while 0, 95, 40 fail at the third.
      int last = -1;
      foreach (string statement in statements)
      {
        // Only the first occurrence of each statement counts.
        int at = script.IndexOf(statement, StringComparison.Ordinal);
        Assert.True(at > last, "'" + statement + "' out of order in:\n" + script);
        last = at;
      }
    }

    [Fact]
    public void SchemaScriptHasStatementsInDependencyOrder()
    {
      string directory = TempDirectory();
      ComparisonReport report = Script(directory, null);
      // The message carries the first error's exception only when there are errors.
      Assert.True(report.IsSuccessful, report.Errors.Count > 0 ? report.Errors[0].Exception.ToString() : null);

      // The schema file is named from outputFileName plus _schema.sql.
      string schema = File.ReadAllText(Path.Combine(directory, "SalesDb_schema.sql"));
      // Orders is listed first; its foreign key must wait for Customers, its index for the table.
      AssertInOrder(schema,
        "CREATE SCHEMA [sales]",
        "CREATE TABLE [sales].[Orders]",
        // A seed other than 1 is written with its step: SQL Server rejects "IDENTITY(1000)".
        "[OrderId] INT NOT NULL IDENTITY(1000,1),",
        "CREATE NONCLUSTERED INDEX [IX_Orders_CustomerId]");
      // With seed 1 and step 1 only IDENTITY is written. The foreign key comes as a separate ALTER
      // TABLE on Orders, after Customers and its primary key exist. The script ends by committing
      // any transaction still open.
      AssertInOrder(schema,
        "CREATE TABLE [dbo].[Customers]",
        "[Id] INT NOT NULL IDENTITY,",
        "[Name] NVARCHAR(100) NOT NULL CONSTRAINT [DF_Customers_Name] DEFAULT (N'')",
        "CONSTRAINT [PK_Customers] PRIMARY KEY CLUSTERED ([Id])",
        "ALTER TABLE [sales].[Orders]",
        "ADD CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers] ([Id])",
        "IF @@TRANCOUNT>0 COMMIT");
    }

    [Fact]
    public void ZipHoldsServerScriptThenSchemaScript()
    {
      string directory = TempDirectory();
      MemoryStream buffer = new MemoryStream();
      ZipStream zip = new ZipStream(buffer);
      // The buffer stays open after Finish, so it can be rewound and read back.
      zip.IsStreamOwner = false;
      ComparisonReport report = Script(directory, zip);
      zip.Finish();
      Assert.True(report.IsSuccessful, report.Errors.Count > 0 ? report.Errors[0].Exception.ToString() : null);

      // The restorer reads the entries in this order: server script, then schema script.
      List<string> names = new List<string>();
      string server = null;
      buffer.Position = 0;
      using (ZipInputStream input = new ZipInputStream(buffer))
      {
        ZipEntry entry;
        while ((entry = input.GetNextEntry()) != null)
        {
          names.Add(entry.Name);
          // Each entry is read to its end before the next one. The reader is not disposed, since
          // disposing a StreamReader closes the shared input stream.
          string text = new StreamReader(input, Encoding.UTF8).ReadToEnd();
          if (entry.Name == "SalesDb_server.sql")
            server = text;
        }
      }
      // The zip must hold exactly these two entries, in this order.
      Assert.Equal(new[] { "SalesDb_server.sql", "SalesDb_schema.sql" }, names);
      Assert.Contains("CREATE DATABASE [SalesDb]", server);
      // With a zip target, no loose file is written to the output directory.
      Assert.Empty(Directory.GetFiles(directory));
    }
  }
}
