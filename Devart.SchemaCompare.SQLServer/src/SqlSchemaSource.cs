using System;
using Devart.SchemaCompare.SQLServer;

public sealed class SqlSchemaSource : SqlServerDbSource, ISqlSchemaSource
{
  ///<summary>
  /// Reads the source model from SQL Server database.
  ///</summary>
  ///<param name="targetDbEntity">the target database or null.</param>
  public void Load(SqlDatabase targetDbEntity)
  {
    // A null database is rejected before any read begins.
    if (targetDbEntity == null)
      throw new ArgumentNullException("targetDatabase");

    Devart.Parallel.IAsyncTask task = this.LoadAsync(targetDbEntity);
    // Blocks the caller until the asynchronous read ends; a task already finished skips the wait.
    if (!task.IsCompleted)
      task.AsyncWaitHandle.WaitOne();
    // A faulted task is rethrown with its stored exception as the inner exception;
    // other end states return normally.
    if (task.State == Devart.Parallel.TaskState.Faulted)
    {
      throw new InvalidOperationException("Failed read object model.", task.Error);
    }
  }

  ///<summary>
  /// Reads the source model from SQL Server database asynchronously.
  ///</summary>
  ///<param name="targetDbEntity">the target database or null.</param>
  public Devart.Parallel.IAsyncTask LoadAsync(SqlDatabase targetDbEntity)
  {
    if (targetDbEntity == null)
      throw new ArgumentNullException("targetDatabase");

    // A fresh context is made for each load, so no state is shared between calls.
    LoadOptions ctx = new LoadOptions();
    return base.StartLoad(targetDbEntity, ctx);
  }
}
