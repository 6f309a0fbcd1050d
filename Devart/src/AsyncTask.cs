using Devart.Parallel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Runtime.CompilerServices;

/// <summary>
/// Holds one unit of work and tracks it from Created through Starting and Running to a final state;
/// Completed, Faulted and Aborted are the only states IsCompleted treats as finished.
/// </summary>
public sealed class AsyncTask : IAsyncTask, IDisposable
{
  private TaskState _state;
  private Exception _exception;

  private ManualResetEvent _manualResetEvent;
  private List<EventHandler> _completedHandlers;

  private Hashtable _properties;


  private Func<AsyncTask, object> _taskDelegate;
  private TaskScheduler _threadProvider;
  private object _parentState;
  private Func<AsyncTask, object> _stateProvider;
  private bool _isAbortable;

  private object _result;

  private ISynchronizeInvoke _synchronizeInvoke;

  private Action<AsyncTask> _asyncDelegate;
  private bool _completedSynchronously;

  private CultureInfo _culture;
  private CultureInfo _uiCulture;

  private TaskJob _job;

  public AsyncTask(Func<AsyncTask, object> taskDelegate)
  {
    if (taskDelegate == null)
    {
      throw new ArgumentNullException("taskDelegate");
    }

    // Without an explicit scheduler the task runs on the shared 64-slot scheduler, not the one
    // sized to the processor count.
    InitCore(taskDelegate, null, TaskScheduler.GetMaxScheduler());
  }

  public AsyncTask(Func<AsyncTask, object> taskDelegate, TaskScheduler threadProvider)
  {
    if (taskDelegate == null)
    {
      throw new ArgumentNullException("taskDelegate");
    }
    if (threadProvider == null)
    {
      throw new ArgumentNullException("threadProvider");
    }

    InitCore(taskDelegate, null, threadProvider);
  }

  public AsyncTask(Func<AsyncTask, object> taskDelegate, Func<AsyncTask, object> stateProvider)
  {
    if (taskDelegate == null)
    {
      throw new ArgumentNullException("taskDelegate");
    }
    if (stateProvider == null)
    {
      throw new ArgumentNullException("stateProvider");
    }

    InitCore(taskDelegate, stateProvider, TaskScheduler.GetMaxScheduler());
  }

  public AsyncTask(Func<AsyncTask, object> taskDelegate, Func<AsyncTask, object> stateProvider, TaskScheduler threadProvider)
  {
    if (taskDelegate == null)
    {
      throw new ArgumentNullException("taskDelegate");
    }
    if (stateProvider == null)
    {
      throw new ArgumentNullException("stateProvider");
    }
    if (threadProvider == null)
    {
      throw new ArgumentNullException("threadProvider");
    }

    InitCore(taskDelegate, stateProvider, threadProvider);
  }

  /// <summary>
  /// Shared by every constructor; the null checks are done by the callers, so this never sees a
  /// null delegate or scheduler.
  /// </summary>
  private void InitCore(Func<AsyncTask, object> taskDelegate, Func<AsyncTask, object> stateProvider, TaskScheduler threadProvider)
  {
    _taskDelegate = taskDelegate;
    _threadProvider = threadProvider;

    _state = TaskState.Created;

    _properties = new Hashtable();

    _stateProvider = stateProvider;
  }

  public void Start()
  {
    RunTask(false, null);
  }

  public object RunSynchronously()
  {
    return RunTask(true, null);
  }

  /// <summary>
  /// Returns quietly only in the Completed state, which ExecuteDelegate sets when the delegate
  /// returns normally; Faulted carries the delegate's exception as the inner exception.
  /// </summary>
  public void EnsureCompleted()
  {
    if (_state == TaskState.Aborted)
    {
      throw new OperationCanceledException("The task is canceled by user request.");
    }
    else if (_state == TaskState.Faulted)
    {
      throw new InvalidOperationException(_exception.Message, _exception);
    }
    else if (_state != TaskState.Completed)
    {
      throw new InvalidOperationException("The task is not yet completed.");
    }
  }

  [Browsable(false)]
  public bool AbortOnCancel
  {
    get { return _isAbortable; }
    set { _isAbortable = value; }
  }

  [Browsable(false)]
  public bool IsFinalizing
  {
    get { return _state == TaskState.Cancelled; }
  }

  #region IDisposable Members

  /// <summary>
  /// Refused while Running or Cancelled so that a worker thread still inside ExecuteDelegate or
  /// Complete never meets a closed wait handle or a nulled handler list.
  /// </summary>
  public void Dispose()
  {
    lock (this)
    {
      if (_state == TaskState.Running ||
        _state == TaskState.Cancelled)
      {
        throw new InvalidOperationException("The task cannot be disposed while in progress.");
      }

      _exception = null;

      if (_manualResetEvent != null)
      {
        _manualResetEvent.Close();
        _manualResetEvent = null;
      }

      if (_completedHandlers != null)
      {
        _completedHandlers.Clear();
        _completedHandlers = null;
      }
      if (_properties != null)
      {
        _properties.Clear();
        _properties = null;
      }
    }
  }

  #endregion

  /// <summary>
  /// Only a final state is accepted, and a second call throws, so waiters and handlers are
  /// signalled exactly once.
  /// </summary>
  internal void Complete(TaskState result, Exception error)
  {
    if (result != TaskState.Completed &&
      result != TaskState.Faulted &&
      result != TaskState.Aborted)
    {
      throw new ArgumentException(string.Format("The state '{0}' is not a valid value for completion.", result), "result");
    }

    if (_state == TaskState.Faulted && error == null)
    {
      throw new ArgumentNullException("error");
    }
    List<EventHandler> handlers = null;

    // The job is locked before this task, matching the order the job is expected to use, so the
    // two locks are always taken job first.
    if (Job != null)
    {
      Monitor.Enter(Job);
    }
    try
    {
      lock (this)
      {
        if (IsCompleted)
        {
          throw new InvalidOperationException("The operation is already completed.");
        }

        _state = result;
        _exception = error;

        if (Job != null)
        {
          Job.OnTaskCompleted(this);
        }

        // Fire wait handle
        if (_manualResetEvent != null)
        {
          _manualResetEvent.Set();
        }

        // Need to fire the handlers outside the lock to avoid deadlocks
        if (_completedHandlers != null)
        {
          handlers = new List<EventHandler>(_completedHandlers);
        }
      } // lock(this)
    }
    finally
    {
      if (Job != null)
      {
        Monitor.Exit(Job);
      }
    }

    if (handlers != null)
    {
      // Handlers run on the synchronizing object when one is set and on the completing thread
      // otherwise; either way this happens after both locks are released.
      ISynchronizeInvoke si = SynchronizingObject;

      object[] pass = null;
      if (si != null)
      {
        // Invoke member only takes an array of args to pass to the target delegate
        pass = new object[2];
        pass[0] = this;
        pass[1] = EventArgs.Empty;
      }

      foreach (EventHandler eh in handlers)
      {
        if (si != null)
        {
          // Fire the completion method using the ISynchronizeInvoke
          si.BeginInvoke(eh, pass);
        }
        else
        {
          // Fire the completion method on the thread that marked the task as complete
          eh(this, EventArgs.Empty);
        }
      }
    }
  }

  #region IAsyncTask Members

  [Browsable(false)]
  public TaskState State
  {
    get { return _state; }
  }

  public object Result
  {
    get { return _result; }
  }

  private void SetResult(object result)
  {
    _result = result;
  }

  public Exception Error
  {
    get { return _exception; }
  }

  public IDictionary Items
  {
    get { return _properties; }
  }

  public ISynchronizeInvoke SynchronizingObject
  {
    get { return _synchronizeInvoke; }
  }

  public void SetSynchronizingObject(ISynchronizeInvoke value)
  {
    _synchronizeInvoke = value;
  }

  public Action<AsyncTask> CompletionCallback
  {
    get { return _asyncDelegate; }
  }

  public void SetCompletionCallback(Action<AsyncTask> value)
  {
    _asyncDelegate = value;
  }

  #region IAsyncResult Members (not IAsyncTask Members)

  /// <summary>
  /// A state provider, when present, wins over any value passed to SetAsyncState, which is why that
  /// setter refuses to run once a provider exists.
  /// </summary>
  object IAsyncResult.AsyncState
  {
    get
    {
      if (_stateProvider != null)
      {
        return _stateProvider(this);
      }
      return _parentState;
    }
  }

  public void SetAsyncState(object value)
  {
    if (_stateProvider != null)
    {
      throw new InvalidOperationException("The AsyncState could not be set when a state providing delegate is defined.");
    }

    _parentState = value;
  }

  /// <summary>
  /// The event is made on first request; if the task already finished, it is set at once so a late
  /// waiter does not block forever.
  /// </summary>
  public WaitHandle AsyncWaitHandle
  {
    get
    {
      lock (this)
      {
        // Delay creation of wait handle until needed
        if (_manualResetEvent == null)
        {
          // Create the wait handle
          _manualResetEvent = new ManualResetEvent(false);
          // Perhaps though the op has already completed by the time
          // the wait handle is created
          if (IsCompleted)
          {
            _manualResetEvent.Set();
          }
        }
        return _manualResetEvent;
      }
    }
  }

  bool IAsyncResult.CompletedSynchronously
  {
    get { return _completedSynchronously; }
  }

  private void SetCompletedSynchronously(bool value)
  {
    _completedSynchronously = value;
  }

  /// <summary>
  /// IsCompleted can be called multiple times while the state
  /// changes just once to a completed state
  /// </summary>
  public bool IsCompleted
  {
    get
    {
      lock (this)
      {
        return ((_state == TaskState.Completed) ||
          (_state == TaskState.Faulted) ||
          (_state == TaskState.Aborted));
      }
    }
  }

  #endregion

  #endregion  // IAsyncTask Members

  /// <summary>
  /// Has an effect only while Running: the state becomes Cancelled, the callback runs under the
  /// lock with its exceptions swallowed, and the scheduler drops the task from its queue or, if
  /// AbortOnCancel is set, aborts its thread.
  /// </summary>
  public void Cancel()
  {
    lock (this)
    {
      if (_state == TaskState.Running)
      {
        _state = TaskState.Cancelled;

        Action<AsyncTask> callback = CompletionCallback;
        if (callback != null)
        {
          try
          {
            callback(this);
          }
          catch
          {
            //here we cancel execution of the callback, so we do not need to analyze any exception it could throw 
          }
        }
        _threadProvider.Remove(this, AbortOnCancel);
      }
    }
  }

  #region Public Methods and Events

  /// <summary>
  /// A handler added after completion runs at once on the caller's thread, under this task's lock.
  /// </summary>
  public void AddCompletedHandler(EventHandler value)
  {
    lock (this)
    {
      if (IsCompleted)
      {
        // Already done, just fire it
        value(this, EventArgs.Empty);
      }
      else
      {
        if (_completedHandlers == null)
        {
          _completedHandlers = new List<EventHandler>(1);
        }
        _completedHandlers.Add(value);
      }
    }
  }

  public void RemoveCompletedHandler(EventHandler value)
  {
    lock (this)
    {
      if (_completedHandlers != null)
      {
        _completedHandlers.Remove(value);
        if (_completedHandlers.Count == 0)
        {
          _completedHandlers = null;
        }
      }
    }
  }

  #endregion // Public Methods and Events


  /// <summary>
  /// A task runs only once, and a task bound to a job may be started only through that job.
  /// </summary>
  internal object RunTask(bool isLinear, TaskJob job)
  {
    lock (this)
    {
      if (_job != null && _job != job)
      {
        throw new InvalidOperationException("The task can be started within a job only.");
      }

      if (_state != TaskState.Created)
      {
        throw new InvalidOperationException("The task is in progress or already completed.");
      }

      SetCompletedSynchronously(isLinear);
      _state = TaskState.Starting;

      if (isLinear)
      {
        // The delegate runs outside the task's lock, so Cancel and IsCompleted on other threads
        // do not wait for it.
        Monitor.Exit(this);
        try
        {
          ExecuteDelegate();
        }
        finally
        {
          Monitor.Enter(this);
        }
        return Result;
      }
      else
      {
        // The caller's cultures are captured here because the worker thread sets them before
        // running the delegate.
        _culture = Thread.CurrentThread.CurrentCulture;
        _uiCulture = Thread.CurrentThread.CurrentUICulture;
        _threadProvider.Enqueue(this);
        return null;
      }
    }
  }

  internal CultureInfo Culture
  {
    get { return _culture; }
  }

  internal CultureInfo UICulture
  {
    get { return _uiCulture; }
  }

  internal TaskJob Job
  {
    get { return _job; }
  }

  internal void SetJob(TaskJob value)
  {
    _job = value;
  }

  /// <summary>
  /// A delegate that throws OperationCanceledException ends Aborted; any other exception ends
  /// Faulted with that error; a normal return ends Completed unless Cancel moved the state to
  /// Cancelled meanwhile, which turns it into Aborted.
  /// </summary>
  internal void ExecuteDelegate()
  {
    _state = TaskState.Running;
    try
    {
      SetResult(_taskDelegate(this));
    }
    catch (OperationCanceledException)
    {
      Complete(TaskState.Aborted, null);
      return;
    }
    catch (Exception error)
    {
      Complete(TaskState.Faulted, error);
      return;
    }

    if (_state == TaskState.Cancelled)
    {
      Complete(TaskState.Aborted, null);
      return;
    }

    Complete(TaskState.Completed, null);
  }
}
