/*
 * Reads a database model through the full SqlServerDbSource load path, against a server process
 * that StandIn starts with the seed file source.sql. It then checks that the server info, schemas,
 * tables, columns and constraints match the seed. The nested ModelReader only opens up the
 * protected StartLoad so the test can drive it.
 */
using System.Linq;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.Parallel;
using Tests.Support;
using Xunit;

namespace Tests.DbSources
{
  public class SourceReaderTests
  {
    /// <summary>Starts a model load the way the schema source of Devart.SchemaCompare.SQLServer does.</summary>
    private sealed class ModelReader : SqlServerDbSource
    {
      public IAsyncTask Load(SqlDatabase database)
      {
        // A default LoadOptions is used, and the returned task carries out the load
        // asynchronously.
        return StartLoad(database, new LoadOptions());
      }
    }

    [Fact]
    public void ReadsTheSeededServerDatabaseAndTableModelFromTheStandIn()
    {
      using (StandIn sql = StandIn.StartSqlServer("azure", "source.sql"))
      {
        ModelReader reader = new ModelReader();
        // Encrypt=True makes the connection use TLS, served with the certificate that
        // StartSqlServer prepares in its certificate directory.
        reader.ConnectionString = string.Format("Data Source={0};Initial Catalog=SalesDb;User ID={1};Password={2};Encrypt=True", sql.Server, StandIn.Login, StandIn.Password);
        SqlServerInfo info = reader.GetInfo();
        Assert.Equal(SqlServerEditions.Azure, info.Edition);
        Assert.Equal(11, info.GetServerInfo().Version.Major);

        SqlDatabase database = reader.FindDatabase("SalesDb");
        Assert.Equal("SalesDb", database.Name);
        IAsyncTask load = reader.Load(database);
        // The load gets at most 120000 ms, two minutes, so a stuck load fails here instead of
        // blocking the run.
        Assert.True(load.AsyncWaitHandle.WaitOne(120000));
        // On failure the message shows the load's error when there is one, and otherwise its final
        // state.
        Assert.True(load.State == TaskState.Completed, load.Error == null ? load.State.ToString() : load.Error.ToString());

        Assert.Contains(database.Schemas.Cast<IDbEntity>(), s => s.Name == "sales");
        SqlTable customers = database.Tables.Cast<SqlTable>().Single(t => t.Name == "Customers");
        SqlTable orders = database.Tables.Cast<SqlTable>().Single(t => t.Name == "Orders");
        Assert.Equal(9, customers.Columns.Count);
        SqlColumn id = customers.Columns.Cast<SqlColumn>().First();
        Assert.Equal("Id", id.Name);
        Assert.True(id.IsIdentity);
        Assert.Equal(2, customers.DefaultConstraints.Count);
        Assert.False(Assert.Single(orders.ForeignKeys.Cast<SqlForeignKey>()).IsNotForReplication);
        Assert.Contains(orders.Indexes.Cast<IDbEntity>(), i => i.Name == "IX_Orders_CustomerId");
        // PK_Orders is searched for among both the unique keys and the indexes, so the check holds
        // whichever of the two collections the loader puts it in.
        Assert.Contains(orders.UniqueKeys.Cast<IDbEntity>().Concat(orders.Indexes.Cast<IDbEntity>()), k => k.Name == "PK_Orders");
        // Disconnect runs before the using block disposes the server process.
        reader.Disconnect();
      }
    }
  }
}
