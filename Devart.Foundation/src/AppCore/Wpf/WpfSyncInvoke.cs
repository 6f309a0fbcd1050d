/*
 * Wraps a WPF Dispatcher as an ISynchronizeInvoke so callers can run delegates on that
 * dispatcher's thread. Current creates one shared instance on first use. BeginInvoke wraps the
 * queued DispatcherOperation in an OperationResult, and EndInvoke unwraps it and blocks until the
 * operation finishes.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Devart.AppCore.Wpf
{
  /// <summary>
  /// Runs delegates on the UI thread through its dispatcher, so background tasks can report their
  /// completion to WPF code.
  /// </summary>
  internal sealed class WpfSyncInvoke : ISynchronizeInvoke
  {
    private static WpfSyncInvoke current;
    private readonly Dispatcher dispatcher;

    private WpfSyncInvoke(Dispatcher dispatcher)
    {
      this.dispatcher = dispatcher;
    }

    /// <summary>
    /// The invoker of the application's dispatcher (or of the calling thread when there is no
    /// application), created on first use.
    /// </summary>
    internal static WpfSyncInvoke Current
    {
      get
      {
        if (current == null)
          current = new WpfSyncInvoke(Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher);
        return current;
      }
    }

    public bool InvokeRequired
    {
      get { return !this.dispatcher.CheckAccess(); }
    }

    public IAsyncResult BeginInvoke(Delegate method, object[] args)
    {
      // A null args becomes an empty array before the delegate is queued.
      return new OperationResult(this.dispatcher.BeginInvoke(method, args ?? new object[0]));
    }

    public object EndInvoke(IAsyncResult result)
    {
      // Only results returned by this class's BeginInvoke can be passed here; any other
      // IAsyncResult fails the cast. Wait returns once the operation is completed or aborted.
      DispatcherOperation operation = ((OperationResult)result).Operation;
      operation.Wait();
      return operation.Result;
    }

    public object Invoke(Delegate method, object[] args)
    {
      // On the dispatcher's own thread, the delegate runs directly with args as given.
      if (!this.InvokeRequired)
        return method.DynamicInvoke(args);
      return this.dispatcher.Invoke(method, args ?? new object[0]);
    }

    private sealed class OperationResult : IAsyncResult
    {
      internal readonly DispatcherOperation Operation;

      internal OperationResult(DispatcherOperation operation)
      {
        this.Operation = operation;
      }

      public object AsyncState
      {
        get { return null; }
      }

      public WaitHandle AsyncWaitHandle
      {
        // The wait handle is taken from the task behind the dispatcher operation.
        get { return ((IAsyncResult)this.Operation.Task).AsyncWaitHandle; }
      }

      public bool CompletedSynchronously
      {
        get { return false; }
      }

      public bool IsCompleted
      {
        // An aborted operation counts as completed, so callers polling this stop waiting for one
        // that will never run.
        get { return this.Operation.Status == DispatcherOperationStatus.Completed || this.Operation.Status == DispatcherOperationStatus.Aborted; }
      }
    }
  }
}
