using System;
using System.Collections.Generic;

namespace Devart.DataCompare.SQLServer
{
  internal class SqlScriptConsumingProgress
  {
    /// <summary>
    /// Set through SetPlan before steps are started.
    /// </summary>
    public IList<SqlDataSyncStep> Plan;  // the list of the steps
    public SqlDataSyncStep CurStep;      // step that is currently executing / has already been executed
    public long CurStepProgress;         // progress of the currently executing step
    /// <summary>
    /// A fraction of the whole plan, independent of CurStepProgress units.
    /// </summary>
    public float TotalProgress;          // total progress of the consumer
  }

	// Base abstract class for classes that serve to "execute" generated sync script
	internal abstract class SqlScriptConsumer : IDisposable
  {
    public SqlScriptConsumeErrorHandler ErrorHandler;

    public abstract void SetPlan(IList<SqlDataSyncStep> steps);
    public abstract void StartStep(SqlDataSyncStep step);
    public abstract void FinishStep();
    public abstract void BeginBatch();
    public abstract void EndBatch();
    public abstract void BeginStatement();
    public abstract void EndStatement();
    /// <summary>
    /// Returns the consumer so several Out calls can be chained.
    /// </summary>
    public abstract SqlScriptConsumer Out(string codeSnippet);
    public abstract SqlScriptConsumer Out(char[] codeSnippet, int offset, int count);
    public abstract void OnLobFileGenerated(string filePath);
    /// <summary>
    /// Size of output written since the batch began; lets the generator decide where to split
    /// batches.
    /// </summary>
    public abstract int CurrentBatchSize { get; }
    public abstract int CurrentStatementSize { get; }
    public abstract void OnStepGenProgress(long progress);
    public abstract SqlScriptConsumingProgress GetProgress();
    public abstract void Cancel();
    public abstract void Close();
    public abstract void Dispose();
  }
}
