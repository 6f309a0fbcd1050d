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
    /// Gets the dictionary that associates attributes with the task.
    /// </summary>
    System.Collections.IDictionary Items { get; }
    /// <summary>
    /// Gets the object used to marshal notifications.
    /// </summary>
    ISynchronizeInvoke SynchronizingObject { get; }

    /// <summary>
    /// Cancels the task.
    /// </summary>
    void Cancel();
    /// <summary>
    /// Adds a handler called when the task reaches its final state.
    /// </summary>
    void AddCompletedHandler(EventHandler handler);
    /// <summary>
    /// Removes a handler added by AddCompletedHandler.
    /// </summary>
    void RemoveCompletedHandler(EventHandler handler);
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
