using System;
using System.ComponentModel;

namespace Devart.Parallel
{
  /// <summary>
  /// Represents an asynchronous task.
  /// </summary>
  public interface IAsyncTask : IAsyncResult
  {
    /// <summary>
    /// Gets the task state.
    /// </summary>
    TaskState State { get; }
    /// <summary>
    /// Gets the task result.
    /// </summary>
    object Result { get; }
    /// <summary>
    /// Gets the error that occurred in the task.
    /// </summary>
    Exception Error { get; }
    /// <summary>
    /// Gets the object used to marshal notifications.
    /// </summary>
    ISynchronizeInvoke SyncInvoke { get; }

    /// <summary>
    /// Runs the task.
    /// </summary>
    void Run();
  }

  /// <summary>
  /// Specifies the state of a task.
  /// </summary>
  public enum TaskState
  {
    /// <summary>
    /// Explicit values keep the codes stable wherever they are stored or compared as numbers.
    /// </summary>
    Created = 0,
    Starting = 1,
    Running = 2,
    Completed = 3,
    Faulted = 4,
    Cancelled = 5,
    Aborted = 6,
  }
}
