using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Runs tasks on at most maxThreads worker threads; bit i of _freeWorkers is set while slot i is
/// free, so the count can never exceed the 64 bits of a long.
/// </summary>
public sealed class TaskScheduler
{
  /// <summary>
  /// Double-checked creation of a scheduler sized to the processor count, clamped to 1..64.
  /// </summary>
  public static TaskScheduler GetCoreScheduler()
  {
    if (_default == null)
    {
      lock (_providerLock)
      {
        if (_default == null)
        {
          int threadMax = Environment.ProcessorCount;
          if (threadMax < 1)
            threadMax = 1;
          else if (threadMax > MaxPossibleThreadCount)
            threadMax = MaxPossibleThreadCount;

          _default = new TaskScheduler(threadMax);
        }
      }
    }
    return _default;
  }

  //it corresponds to the number of bits in Int64, used for _freeWorkers field
  private const int MaxPossibleThreadCount = 64;
  /// <summary>
  /// Milliseconds an idle worker waits for new work before its thread ends.
  /// </summary>
  private const int ThreadTimeout = 60000;

  private static TaskScheduler _default;
  private static object _providerLock = new object();

  public static TaskScheduler GetMaxScheduler()
  {
    if (_unlimited == null)
    {
      lock (_providerLock)
      {
        if (_unlimited == null)
        {
          _unlimited = new TaskScheduler(MaxPossibleThreadCount);
        }
      }
    }
    return _unlimited;
  }

  private static TaskScheduler _unlimited;

  private object _workerLocker = new object();

  private int _maxThreads;
  private WorkerSlot[] _workers;
  private long _freeWorkers;
  private Queue<AsyncTask> _taskQueue;

  public TaskScheduler(int maxThreads)
  {
    if (maxThreads < 1)
    {
      throw new ArgumentException("The maximum number of threads must be positive and greater than zero.");
    }
    if (maxThreads > MaxPossibleThreadCount)
    {
      throw new ArgumentException("The maximum number of threads is limited to " + MaxPossibleThreadCount + ".");
    }

    _maxThreads = maxThreads;
    _workers = new WorkerSlot[maxThreads];

    // Sets the low maxThreads bits; for maxThreads 4 the shift is 60, giving binary 1111 for slots
    // 0 to 3.
    _freeWorkers = (long)(ulong.MaxValue >> (MaxPossibleThreadCount - maxThreads));

    _taskQueue = new Queue<AsyncTask>();
  }

  public int ThreadCount
  {
    get { return _maxThreads; }
  }

  /// <summary>
  /// Counts the set (free) bits and subtracts them from the maximum, so the result is the number of
  /// busy slots.
  /// </summary>
  public int BusyThreads
  {
    get
    {
      int res = 0;
      long tmp = _freeWorkers;
      for (int k = 0; k < MaxPossibleThreadCount; ++k)
      {
        if ((tmp & 1L) != 0)
        {
          ++res;
        }
        tmp >>= 1;
      }
      return _maxThreads - res;
    }
  }


  /// <summary>
  /// Queues a user task providing necessary thread synchronization.
  /// If there is at least one free worker then the method 
  /// will assnign the task to a thread and start it. Otherwise, the method will
  /// place the task into its own queue (_taskQueue).
  /// </summary>
  /// <param name="task">An asynchronous opeartion (task) to execute.</param>
  internal void Enqueue(AsyncTask task)
  {
    if (task == null)
    {
      throw new ArgumentNullException("task");
    }

    lock (_workerLocker)
    {
      if (_freeWorkers != 0)
      {
        // Find a free worker
        int free = 0;
        for (; free < MaxPossibleThreadCount; free++)
        {
          if ((_freeWorkers & (1L << free)) != 0)
          {
            break;
          }
        }

        WorkerSlot worker = _workers[free];
        if (worker == null)
        {
          worker = new WorkerSlot();
          worker.SlotIndex = free;
          worker.WakeSignal = new AutoResetEvent(false);

          _workers[free] = worker;
        }

        worker.CurrentTask = task;
        SetWorkerOccupied(free);

        // If no thread in this worker then create one
        if (worker.WorkerThread == null || (worker.WorkerThread.ThreadState & (ThreadState.StopRequested | ThreadState.Stopped | ThreadState.AbortRequested | ThreadState.Aborted)) != 0)
        {
          worker.WorkerThread = new Thread(new ParameterizedThreadStart(WorkerMethod));
          worker.WorkerThread.IsBackground = true;
          worker.WorkerThread.Start(worker);
        }
        else if (worker.IsIdle)
        {
          worker.IsIdle = false;
          // Signal the thread to go do the work
          worker.WakeSignal.Set();
        }
      }
      else
      {
        // There are no free worker threads available - queue the task for later processing
        _taskQueue.Enqueue(task);

        return;
      }
    }
  }

  internal void Remove(AsyncTask task, bool abortLongRunning)
  {
    if (task == null)
    {
      throw new ArgumentNullException("task");
    }

    lock (_workerLocker)
    {
      // Queue has no removal by item, so the queue is rebuilt without the task, keeping the order
      // of the rest.
      if (_taskQueue.Contains(task))
      {
        // This code is slow but .Net doesn't provide a more efficient method 
        Queue<AsyncTask> newQueue = new Queue<AsyncTask>(_taskQueue.Count - 1);

        AsyncTask node = _taskQueue.Dequeue();
        while (_taskQueue.Count > 0)
        {
          if (node != task)
          {
            newQueue.Enqueue(node);
          }
          node = _taskQueue.Dequeue();
        }
        if (node != task)
        {
          newQueue.Enqueue(node);
        }
        _taskQueue = newQueue;

      }
      else if (abortLongRunning)
      {
        // The aborted thread's slot is freed; a replacement thread is started only if queued work
        // is waiting, otherwise the next Enqueue starts one.
        for (int i = 0; i < _workers.Length; ++i)
        {
          WorkerSlot worker = _workers[i];
          if (worker != null && worker.CurrentTask == task)
          {
#if NETFRAMEWORK
            worker.WorkerThread.Abort();
#else
            // Threads cannot be aborted here: the cancelled task ends Aborted when its delegate returns.
            break;
#endif
            worker.CurrentTask = null;
            SetWorkerFree(worker.SlotIndex);
            worker.IsIdle = false;
            if (_taskQueue.Count > 0)
            {
              worker.WorkerThread = new Thread(new ParameterizedThreadStart(WorkerMethod));
              worker.WorkerThread.IsBackground = true;
              worker.WorkerThread.Start(worker);
            }
            break;
          }
        }
      }
    }
  }


  /// <summary>
  /// Loop of one worker thread: run the assigned task, then take queued ones, and after
  /// ThreadTimeout of idleness end unless a task arrived meanwhile.
  /// </summary>
  private void WorkerMethod(object param)
  {
    WorkerSlot worker = (WorkerSlot)param;

    while (true)
    {
      // First check to see if we already have a task to do
      if (worker.CurrentTask == null)
      {
        lock (this._workerLocker)
        {
          // Rechecked under the lock because Enqueue may have assigned a task between the first
          // check and taking the lock.
          if (worker.CurrentTask == null)
          {
            // No work - try to grab some work
            worker.CurrentTask = DequeueTask();

            if (worker.CurrentTask != null)
            {
              SetWorkerOccupied(worker.SlotIndex);
            }
          }
          worker.IsIdle = worker.CurrentTask == null;
        }
      }

      if (worker.CurrentTask != null)
      {
        // Applies the cultures captured when the task was started so the delegate sees the
        // caller's culture.
        worker.WorkerThread.CurrentCulture = worker.CurrentTask.Culture;
        worker.WorkerThread.CurrentUICulture = worker.CurrentTask.UICulture;

        worker.CurrentTask.ExecuteDelegate();
        worker.CurrentTask = null;
        SetWorkerFree(worker.SlotIndex);
      }
      // No task was assigned to us, so idle for a while (or until we have work)
      else if (!worker.WakeSignal.WaitOne(ThreadTimeout))
      {
        // The wait may time out just as Enqueue assigns a task, so CurrentTask is checked again
        // before the thread ends.
        lock (this._workerLocker)
        {
          if (worker.CurrentTask == null)
          {
            worker.IsIdle = false;
            // The slot forgets this ending thread, so the next Enqueue starts a new one.
            worker.WorkerThread = null;
            break;
          }
        }
      }
    }
  }

  private AsyncTask DequeueTask()
  {
    lock (_workerLocker)
    {
      if (_taskQueue.Count > 0)
      {
        return _taskQueue.Dequeue();
      }
    }
    return null;
  }

  /// <summary>
  /// Called only while _workerLocker is held, unlike SetWorkerFree, which takes the lock itself.
  /// </summary>
  private void SetWorkerOccupied(int workerIndex)
  {
    _freeWorkers &= ~(1L << workerIndex);
  }

  private void SetWorkerFree(int workerIndex)
  {
    lock (_workerLocker)
    {
      _freeWorkers |= (1L << workerIndex);
    }
  }

  #region Internal structures
  private sealed class WorkerSlot
  {
    public int SlotIndex;
    public Thread WorkerThread;
    public AsyncTask CurrentTask;
    public bool IsIdle;
    public AutoResetEvent WakeSignal;
  }
  #endregion
}
