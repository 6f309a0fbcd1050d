using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using Devart.Parallel;

/// <summary>
/// Represents the collection of asynchronous tasks that are executed in the order defined by dependency relations.
/// </summary>
/// <remarks>
/// <para>
/// The job starts every task whose dependencies are resolved. When a task finishes, the tasks that depend on it
/// are started as soon as all their dependencies are finished.
/// </para>
/// <para>
/// Tasks and relations can be added only while the job is in the <b>Created</b> state. The job can be cancelled
/// while it is running.
/// </para>
/// </remarks>
public sealed partial class TaskJob : IAsyncTask
{
  object syncRoot;
  TaskState taskState;
  List<TaskNode> tasks;
  /// <summary>
  /// Maps each task to its node so completion callbacks and relation lookups avoid a list scan.
  /// </summary>
  Dictionary<AsyncTask, TaskNode> taskTable;
  ManualResetEvent asyncWaitHandle;
  List<EventHandler> onFinish;
  /// <summary>
  /// Counts tasks that finished normally; when it reaches the task total the job reaches its final
  /// state.
  /// </summary>
  int completedTasks;
  Hashtable attrs;
  List<AsyncTask> taskList;
  ReadOnlyCollection<AsyncTask> readOnlyTaskList;

  Func<TaskJob, object> stateProvider;
  Action<TaskJob, TaskState> finalizeMethod;
  ISynchronizeInvoke syncInvoker;

  /// <summary>
  /// Initializes a new instance of the TaskJob class.
  /// </summary>
  public TaskJob()
  {
    Init(null, null);
  }

  /// <summary>
  /// Initializes a new instance of the TaskJob class with job state provider.
  /// </summary>
  /// <param name="stateProvider">The delegate that returns the state object, associated with job.</param>
  public TaskJob(Func<TaskJob, object> stateProvider)
  {
    if (stateProvider == null)
      throw new ArgumentNullException("stateProvider");

    Init(stateProvider, null);
  }

  /// <summary>
  /// Initializes a new instance of the TaskJob class with finalize method.
  /// </summary>
  /// <param name="finalizeMethod">The delegate method that will be called when the job reaches its final state.</param>
  public TaskJob(Action<TaskJob, TaskState> finalizeMethod)
  {
    if (finalizeMethod == null)
      throw new ArgumentNullException("finalizeMethod");

    Init(null, finalizeMethod);
  }

  /// <summary>
  /// Initializes a new instance of the TaskJob class with job state provider and finalize method.
  /// </summary>
  /// <param name="stateProvider">The delegate that returns the state object, associated with job.</param>
  /// <param name="finalizeMethod">The delegate method that will be called when the job reaches its final state.</param>
  public TaskJob(Func<TaskJob, object> stateProvider, Action<TaskJob, TaskState> finalizeMethod)
  {
    Init(stateProvider, finalizeMethod);
  }

  private void Init(Func<TaskJob, object> stateProvider, Action<TaskJob, TaskState> finalizeMethod)
  {
    this.syncRoot = new object();
    this.tasks = new List<TaskNode>();
    this.taskTable = new Dictionary<AsyncTask, TaskNode>();
    this.attrs = new Hashtable();
    this.taskList = new List<AsyncTask>();
    // Callers get a read-only view of the live task list, so adding tasks is only possible through
    // AddTask.
    this.readOnlyTaskList = new ReadOnlyCollection<AsyncTask>(this.taskList);
    this.stateProvider = stateProvider;
    this.finalizeMethod = finalizeMethod;
  }

  /// <summary>
  /// Returns the list of tasks in the job.
  /// </summary>
  /// <remarks>
  /// Tasks can be added by using the AddTask method for a job in <b>TaskState.Created</b> state.
  /// </remarks>
  public IList<AsyncTask> Tasks
  {
    get { return readOnlyTaskList; }
  }

  /// <summary>
  /// Returns the first task in the <b>Faulted</b> state when the job itself is in the <b>Faulted</b> state; otherwise <b>null</b>.
  /// </summary>
  public AsyncTask FailedTask
  {
    get
    {
      lock (syncRoot)
      {
        if (this.taskState != TaskState.Faulted)
          return null;

        for (int i = 0; i < tasks.Count; i++)
        {
          TaskNode task = tasks[i];
          if (task.Task.State == TaskState.Faulted)
            return task.Task;
        }
        return null;
      }
    }
  }

  /// <summary>
  /// Returns all tasks in the <b>Faulted</b> state when the job itself is in the <b>Faulted</b> state; otherwise <b>null</b>.
  /// </summary>
  public IList<AsyncTask> FailedTasks
  {
    get
    {
      lock (syncRoot)
      {
        if (this.taskState != TaskState.Faulted)
          return null;

        List<AsyncTask> list = new List<AsyncTask>();
        for (int i = 0; i < tasks.Count; i++)
        {
          TaskNode task = tasks[i];
          if (task.Task.State == TaskState.Faulted)
            list.Add(task.Task);
        }
        return list;
      }
    }
  }

  /// <summary>
  /// Adds the specified task to the job.
  /// </summary>
  /// <param name="task">The task to add.</param>
  /// <remarks>
  /// The <b>AddTask</b> method allows to add a task to the job. The task must be in the <b>TaskState.Created</b> state.
  /// </remarks>
  public void AddTask(AsyncTask task)
  {
    if (task == null)
      throw new ArgumentNullException("task");

    // Ensure
    lock (syncRoot)
    {
      if (this.taskState != TaskState.Created)
        throw new InvalidOperationException("A task could not be added when the job is in progress or finished.");

      // Insert
      AsyncTask syncRootTask = task;
      // The task is locked so that its job and state checks and the assignment happen together.
      lock (syncRootTask)
      {
        if (task.Job == this)
          throw new ArgumentException("The specified task is already on a list.", "task");
        if (task.Job != null)
          throw new ArgumentException("The specified task belongs to another job.", "task");
        if (task.State != TaskState.Created)
          throw new ArgumentException("The specified task must not be started or finished.", "task");

        task.SetJob(this);
      }
      TaskNode taskNode = new TaskNode();
      taskNode.Task = task;

      tasks.Add(taskNode);
      taskTable.Add(task, taskNode);
      taskList.Add(task);
    }
  }

  /// <summary>
  /// Defines the dependency relation <b>before/after</b> for two tasks.
  /// </summary>
  /// <param name="task">The task which should be executed after <b>dependsOn</b> task.</param>
  /// <param name="dependsOn">The task which should be executed before <b>task</b>.</param>
  /// <remarks>
  /// Use this method to define the dependency relation <b>before/after</b> for two tasks. For example, if
  /// you need to execute the <b>task2</b> only after the <b>task1</b> has been finished, define the following
  /// relation:
  /// <code>
  ///   job.AddDependency(task2, task1)
  /// </code>
  /// </remarks>
  public void AddDependency(AsyncTask task, AsyncTask dependsOn)
  {
    if (task == null)
      throw new ArgumentNullException("task");

    if (dependsOn == null)
      throw new ArgumentNullException("dependsOn");

    // Ensure
    lock (syncRoot)
    {
      if (this.taskState != TaskState.Created)
        throw new InvalidOperationException("A relation could not be defined when the job is in progress or finished.");

      TaskNode taskObj;
      TaskNode dependsOnObj;

      // Relation
      if (!taskTable.TryGetValue(task, out taskObj))
        throw new ArgumentException("The specified task is not on a list.", "task");

      if (!taskTable.TryGetValue(dependsOn, out dependsOnObj))
        throw new ArgumentException("The specified task is not on a list.", "dependsOn");

      // Duplicate relations are rejected because each one would add one more to the pending count
      // that a single completion resolves only once.
      if (taskObj.Dependencies != null && taskObj.Dependencies.Contains(dependsOnObj))
        throw new InvalidOperationException("The specified relation already exists.");

      if (taskObj.Dependencies == null)
        taskObj.Dependencies = new List<TaskNode>();
      taskObj.Dependencies.Add(dependsOnObj);

      if (dependsOnObj.Dependents == null)
        dependsOnObj.Dependents = new List<TaskNode>();
      dependsOnObj.Dependents.Add(taskObj);

      // Cycle defence
      if (this.FindCycle())
      {
        taskObj.Dependencies.Remove(dependsOnObj);
        dependsOnObj.Dependents.Remove(taskObj);
        throw new InvalidOperationException("The specified relation makes a cycle in the dependency graph.");
      }
    }
  }

  /// <summary>
  /// Runs the job asynchronously.
  /// </summary>
  public void Start()
  {
    lock (syncRoot)
    {
      if (this.taskState != TaskState.Created)
        throw new InvalidOperationException("The job is in progress or finished.");

      if (tasks.Count == 0)
        throw new InvalidOperationException("The job has no tasks.");

      // Reset the dependency counters of all tasks
      ResetDependencyCounters();
      taskState = TaskState.Running;

      for (int i = 0; i < tasks.Count; i++)
      {
        TaskNode task = tasks[i];
        // Only tasks with no dependencies are started here; the rest are started from
        // OnTaskCompleted.
        if (task.Pending == 0)
        {
          task.Task.RunTask(false, this);
        }
      }
    }
  }

  /// <summary>
  /// Throws an exception if the job was not successfully completed.
  /// </summary>
  /// <remarks>
  /// Use this method to ensure that the job was successfully completed. It throws an exception if the job
  /// was cancelled by the user, failed or is not completed yet.
  /// </remarks>
  public void ValidateResult()
  {
    // Only the Completed state passes without an exception, since it is the state set after every
    // task completed.
    if (this.taskState == TaskState.Aborted)
      throw new OperationCanceledException("The job is canceled by user request.");

    if (this.taskState == TaskState.Faulted)
      throw new InvalidOperationException(Error.Message, Error);

    if (this.taskState != TaskState.Completed)
      throw new InvalidOperationException("The job is not yet completed.");
  }

  /// <summary>
  /// Returns the current state of the job.
  /// </summary>
  public TaskState State
  {
    get { return this.taskState; }
  }

  /// <summary>
  /// Returns the result object of the job; always <b>null</b>.
  /// </summary>
  public object Result
  {
    get { return null; }
  }

  /// <summary>
  /// Returns an exception, representing the job error.
  /// </summary>
  public Exception Error
  {
    get
    {
      AsyncTask task = this.FailedTask;
      return task == null ? null : task.Error;
    }
  }

  /// <summary>
  /// Returns user's dictionary, used by other task to associate attributes.
  /// </summary>
  public System.Collections.IDictionary Data
  {
    get { return this.attrs; }
  }

  System.Collections.IDictionary IAsyncTask.Items
  {
    get { return Data; }
  }

  /// <summary>
  /// Gets or sets the ISynchronizeInvoke object to which the completion handler calls should be marshaled.
  /// </summary>
  /// <remarks>
  /// Note that the <b>SynchronizeInvoke</b> object is not assigned to any property of added task.
  /// </remarks>
  public ISynchronizeInvoke SynchronizingObject
  {
    get { return this.syncInvoker; }
    set { this.syncInvoker = value; }
  }

  /// <summary>
  /// Cancels the job.
  /// </summary>
  /// <remarks>
  /// This method allows to cancel a running job.
  /// </remarks>
  public void Cancel()
  {
    lock (syncRoot)
    {
      // Cancelling a job that is not running has no effect.
      if (taskState == TaskState.Running)
      {
        // The state is moved out of Running before the tasks are cancelled, so the completion
        // callbacks they trigger return early.
        taskState = TaskState.Cancelled;
        CancelAsync();
        SetAsyncTaskCompleted(TaskState.Aborted);
      }
    }
  }

  /// <summary>
  /// Adds an event handler that will be called when the job reaches its final state. If the job is already
  /// completed the handler is called immediately.
  /// </summary>
  /// <param name="handler">The delegate of type <b>EventHandler</b> to run.</param>
  public void AddCompletedHandler(EventHandler handler)
  {
    lock (syncRoot)
    {
      // A handler added after completion runs at once on the calling thread while the lock is
      // held.
      if (IsCompleted)
      {
        handler(this, EventArgs.Empty);
      }
      else
      {
        if (onFinish == null)
          onFinish = new List<EventHandler>(1);
        onFinish.Add(handler);
      }
    }
  }

  /// <summary>
  /// Removes an event handler from the job.
  /// </summary>
  /// <param name="handler">The delegate of type <b>EventHandler</b> to stop invoke when the job reaches its final state.</param>
  public void RemoveCompletedHandler(EventHandler handler)
  {
    lock (syncRoot)
    {
      if (onFinish != null)
      {
        onFinish.Remove(handler);
        if (onFinish.Count == 0)
          onFinish = null;
      }
    }
  }

  object IAsyncResult.AsyncState
  {
    get
    {
      if (this.stateProvider == null)
        return null;
      return this.stateProvider(this);
    }
  }

  public WaitHandle AsyncWaitHandle
  {
    get
    {
      lock (syncRoot)
      {
        if (this.asyncWaitHandle == null)
        {
          asyncWaitHandle = new ManualResetEvent(false);
          // A handle created after completion starts signalled so that waiters do not block.
          if (IsCompleted)
            asyncWaitHandle.Set();
        }
        return this.asyncWaitHandle;
      }
    }
  }

  bool IAsyncResult.CompletedSynchronously
  {
    get { return false; }
  }

  public bool IsCompleted
  {
    get
    {
      lock (syncRoot)
      {
        // Completed, Faulted and Aborted are the final states set by SetAsyncTaskCompleted.
        return this.taskState == TaskState.Completed || this.taskState == TaskState.Faulted || this.taskState == TaskState.Aborted;
      }
    }
  }

  /// <summary>
  /// Resets the dependency counters and the visited flags of all tasks.
  /// </summary>
  private void ResetDependencyCounters()
  {
    for (int i = 0; i < tasks.Count; i++)
    {
      TaskNode task = tasks[i];
      task.Visited = false;
      task.Resolved = 0;
      task.Pending = 0;
      if (task.Dependencies != null)
        task.Pending = task.Dependencies.Count;
    }
  }

  /// <summary>
  /// Finds cycle in the dependency graph.
  /// </summary>
  /// <returns><b>true</b> if the cycle is found; otherwise <b>false</b>.</returns>
  private bool FindCycle()
  {
    // Reuses the scheduling counters: Pending holds the number of dependencies and Resolved counts
    // those already released.
    ResetDependencyCounters();

    Queue<TaskNode> queue = new Queue<TaskNode>(tasks);
    int nodeCount = tasks.Count;

    // Count all nodes without depends
    int nodeWoDependsCount = 0;
    while (queue.Count > 0)
    {
      TaskNode v = queue.Dequeue();
      // Nodes not yet released are marked visited; they are queued again only when a dependency is
      // released, so each node can be counted at most once.
      v.Visited = true;

      // Is the node without dependencies
      if (v.Pending == v.Resolved)
      {
        nodeWoDependsCount++;

        // Take all nodes that depend on v
        if (v.Dependents != null)
        {
          for (int i = 0; i < v.Dependents.Count; i++)
          {
            TaskNode u = v.Dependents[i];

            u.Resolved++;
            if (u.Visited)
            {
              u.Visited = false;
              queue.Enqueue(u);
            }
          }
        }
      }
    }

    // Compare total count of nodes and nodes without depends
    return nodeWoDependsCount != nodeCount;
  }

  private void CancelAsync()
  {
    for (int i = 0; i < tasks.Count; i++)
    {
      TaskNode task = tasks[i];
      task.Task.Cancel();
    }
  }

  private void SetAsyncTaskCompleted(TaskState result)
  {
    // Only the three final states are accepted as a completion result.
    if (result != TaskState.Completed && result != TaskState.Faulted &&
      result != TaskState.Aborted)
      throw new ArgumentException(string.Format("The state '{0}' is not a valid value for completion.", result), "result");

    List<EventHandler> onFinishCopy = null;
    ISynchronizeInvoke syncInvoker;
    lock (this)
    {
      // A second completion is rejected so that handlers and the finalize method run at most once.
      if (IsCompleted)
        throw new InvalidOperationException("The operation is already completed.");

      this.taskState = result;

      if (finalizeMethod != null)
      {
        // Errors from the finalize method are ignored so the handle is still signalled and the
        // handlers still run.
        try
        {
          finalizeMethod(this, result);
        }
        catch { }
      }

      if (this.asyncWaitHandle != null)
        this.asyncWaitHandle.Set();

      if (this.onFinish != null)
      {
        // Handlers are copied under the lock and invoked after it is released, so a handler can
        // add or remove handlers without affecting this call.
        onFinishCopy = new List<EventHandler>(this.onFinish);
      }
    }

    if (onFinishCopy != null)
    {
      syncInvoker = SynchronizingObject;
      object[] args = null;
      if (syncInvoker != null)
      {
        args = new object[2];
        args[0] = this;
        args[1] = EventArgs.Empty;
      }

      for (int i = 0; i < onFinishCopy.Count; i++)
      {
        // With a synchronizing object the handlers are queued asynchronously and this method does
        // not wait for them.
        if (syncInvoker != null)
          syncInvoker.BeginInvoke(onFinishCopy[i], args);
        else
          onFinishCopy[i](this, EventArgs.Empty);
      }
    }
  }

  internal void OnTaskCompleted(AsyncTask task)
  {
    lock (syncRoot)
    {
      // Late completions after a cancel or an abort are ignored.
      if (this.taskState == TaskState.Cancelled || this.taskState == TaskState.Aborted
        || this.taskState == TaskState.Faulted)
        return; // Job is already completed

      if (task.State == TaskState.Faulted)
      {
        CancelAsync();
        SetAsyncTaskCompleted(TaskState.Faulted);
      }
      else if (task.State == TaskState.Aborted)
      {
        CancelAsync();
        SetAsyncTaskCompleted(TaskState.Aborted);
      }
      else
      {
        completedTasks++;
        // The last normal completion ends the job, so dependents do not need to be scanned.
        if (completedTasks == tasks.Count)
        {
          SetAsyncTaskCompleted(TaskState.Completed);
        }
        else
        {
          // Setup another tasks
          TaskNode taskObj = taskTable[task];
          if (taskObj.Dependents != null)
          {
            for (int i = 0; i < taskObj.Dependents.Count; i++)
            {
              TaskNode anotherTask = taskObj.Dependents[i];
              anotherTask.Resolved++;
              // A dependent starts when the last of its dependencies has finished; before that
              // Resolved is less than Pending.
              if (anotherTask.Resolved == anotherTask.Pending)
              {
                anotherTask.Task.RunTask(false, this);
              }
            }
          }
        }
      }
    }
  }

  private sealed class TaskNode
  {
    public AsyncTask Task;
    public List<TaskNode> Dependencies;
    public List<TaskNode> Dependents;
    public int Resolved;
    public int Pending;
    public bool Visited;
  }
}
