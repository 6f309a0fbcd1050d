/*
 * Database source that loads a SqlDatabase either synchronously or as an asynchronous task.
 */
using Devart.DbSources.SQLServer;
using Devart.Parallel;

namespace Devart.SchemaCompare.SQLServer
{
  public interface ISqlSchemaSource : ISqlDbSource
  {
    void Load(SqlDatabase db);
    IAsyncTask LoadAsync(SqlDatabase db);
  }
}
