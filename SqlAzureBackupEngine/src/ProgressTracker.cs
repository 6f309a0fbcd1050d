/*
 * Turns stage and task weights into percent values for progress reports, and holds the flags and
 * timings of jobs. In ProgressTracker a caller enters each stage with AdvanceStage, wraps each
 * piece of work in BeginTask and CompleteTask, and can read either percent at any time. Each stage
 * weight is its share of the whole run, and each task weight is its share of its stage. JobRecord
 * and JobStatus only store what their internal setters are given.
 */
using System;

/// <summary>
/// Tracks weighted progress of stages and their tasks
/// </summary>
public sealed class ProgressTracker
{
    internal Devart.Parallel.IAsyncTask task;

    /// <summary>
    /// Sum of the weights of all stages left behind by AdvanceStage, as a fraction of the whole
    /// run.
    /// </summary>
    internal float completedStageWeight;
    internal float stageWeight;
    /// <summary>
    /// Sum of the weights of the tasks already completed in the current stage, as a fraction of
    /// that stage.
    /// </summary>
    internal float stageWork;

    /// <summary>
    /// Fraction done of the running task, scaled by taskWeight in both percent values and reset to
    /// 0 by CompleteTask.
    /// </summary>
    internal float taskProgress;

    internal float taskWeight;

    private ProgressStage _stage;
    private ProgressContext _context;

    /// <summary>
    /// Gets current stage
    /// </summary>
    public ProgressStage GetStage()
    {
        return _stage;
    }

    internal void SetStage(ProgressStage value)
    {
        _stage = value;
    }

    public ProgressContext GetContext()
    {
        return _context;
    }

    internal void SetContext(ProgressContext value)
    {
        _context = value;
    }

    public float GetTotalPercent()
    {
        // Example: completed stages 0.3, stage weight 0.5, finished tasks 0.4, running task at 0.5
        // of weight 0.2 gives (0.3 + (0.4 + 0.1) * 0.5) * 100 = 55; it reaches 100 only when stage
        // weights sum to 1 and task weights in each stage sum to 1.
        return (completedStageWeight + (stageWork + taskProgress * taskWeight) * stageWeight) * 100f;
    }

    public float GetStagePercent()
    {
        // The same inner sum without the stage weights: the example above gives (0.4 + 0.1) * 100
        // = 50.
        return (stageWork + taskProgress * taskWeight) * 100f;
    }

    internal void AdvanceStage(ProgressStage stage, float weight)
    {

        lock (this)
        {
            SetStage(stage);
            // The previous stage counts as fully done here, whatever its stageWork was; on the
            // first call stageWeight is still 0, so nothing is added.
            completedStageWeight += stageWeight;
            stageWeight = weight;
            // taskWeight and taskProgress are not reset here, so a task begun before this call
            // still adds to the new stage's percent until CompleteTask.
            stageWork = 0;
        }
    }

    internal void BeginTask(Devart.Parallel.IAsyncTask currentTask, float weight)
    {
        lock (this)
        {
            task = currentTask;
            taskWeight = weight;
        }
    }

    internal void CompleteTask()
    {
        lock (this)
        {
            task = null;
            // Moving the weight into stageWork and zeroing taskProgress counts the task once and
            // keeps a finished task's percent unchanged: stageWork 0.4 plus taskWeight 0.2 gives
            // 0.6.
            stageWork += taskWeight;
            taskProgress = 0;
            taskWeight = 0;
        }
    }

    public ProgressTracker()
    {
    }
}

/// <summary>
/// Tracks weighted progress of steps
/// </summary>
public sealed class StageProgressTracker
{
    internal float completedStageWeight;
    internal float stageWeight;
    internal float stageWork;
    internal float stageProgress;
    /// <summary>
    /// Scales stageProgress in both percent values; it is 0 on a new instance, so stageProgress has
    /// no effect until the first AdvanceStage sets it to 1.
    /// </summary>
    internal float stageMultiplier;
    private ProgressStep _stage;

    public ProgressStep GetStage()
    {
        return _stage;
    }

    internal void SetStage(ProgressStep value)
    {
        _stage = value;
    }

    public float GetTotalPercent()
    {
        // Same formula as ProgressTracker, with stageProgress * stageMultiplier in place of the
        // running task's share.
        return (completedStageWeight + (stageWork + stageProgress * stageMultiplier) * stageWeight) * 100f;
    }

    public float GetStagePercent()
    {
        return (stageWork + stageProgress * stageMultiplier) * 100f;
    }

    internal void AdvanceStage(ProgressStep step, float weight)
    {
        lock (this)
        {
            SetStage(step);
            completedStageWeight += stageWeight;
            stageWeight = weight;
            stageWork = 0;
            stageMultiplier = 1;
            // Every per-step value is reset here, so the new step starts at 0 percent of its own
            // weight.
            stageProgress = 0;
        }
    }

    public StageProgressTracker()
    {
    }
}

/// <summary>
/// State and timings of a job
/// </summary>
public sealed class JobRecord
{
    /// <summary>
    /// Flags start false, times at DateTime.MinValue or TimeSpan.Zero, error null; no duration is
    /// derived from another.
    /// </summary>
    private bool _isCompleted;
    private bool _isFaulted;
    private bool _isCancelled;
    private bool _isStarted;
    private Exception _error;
    private DateTime _startedAt;
    private DateTime _finishedAt;
    private TimeSpan _waitTime;
    private TimeSpan _activeTime;
    private TimeSpan _totalTime;
    private TimeSpan _pauseTime;
    private TimeSpan _idleTime;

    public bool GetIsCompleted()
    {
        return _isCompleted;
    }

    internal void SetIsCompleted(bool value)
    {
        _isCompleted = value;
    }

    public bool GetIsFaulted()
    {
        return _isFaulted;
    }

    internal void SetIsFaulted(bool value)
    {
        _isFaulted = value;
    }

    public bool GetIsCancelled()
    {
        return _isCancelled;
    }

    internal void SetIsCancelled(bool value)
    {
        _isCancelled = value;
    }

    public bool GetIsStarted()
    {
        return _isStarted;
    }

    internal void SetIsStarted(bool value)
    {
        _isStarted = value;
    }

    public Exception GetError()
    {
        return _error;
    }

    internal void SetError(Exception value)
    {
        _error = value;
    }

    public DateTime GetStartedAt()
    {
        return _startedAt;
    }

    internal void SetStartedAt(DateTime value)
    {
        _startedAt = value;
    }

    public DateTime GetFinishedAt()
    {
        return _finishedAt;
    }

    internal void SetFinishedAt(DateTime value)
    {
        _finishedAt = value;
    }

    public TimeSpan GetWaitTime()
    {
        return _waitTime;
    }

    internal void SetWaitTime(TimeSpan value)
    {
        _waitTime = value;
    }

    public TimeSpan GetActiveTime()
    {
        return _activeTime;
    }

    internal void SetActiveTime(TimeSpan value)
    {
        _activeTime = value;
    }

    public TimeSpan GetTotalTime()
    {
        return _totalTime;
    }

    internal void SetTotalTime(TimeSpan value)
    {
        _totalTime = value;
    }

    public TimeSpan GetPauseTime()
    {
        return _pauseTime;
    }

    internal void SetPauseTime(TimeSpan value)
    {
        _pauseTime = value;
    }

    public TimeSpan GetIdleTime()
    {
        return _idleTime;
    }

    internal void SetIdleTime(TimeSpan value)
    {
        _idleTime = value;
    }

    public JobRecord()
    {
    }
}

/// <summary>
/// State and timings of a running job
/// </summary>
public sealed class JobStatus
{
    /// <summary>
    /// Like JobRecord, but with pause and disposed flags, a succeeded flag in place of completed,
    /// and no idle time.
    /// </summary>
    private bool _isSucceeded;
    private bool _isFaulted;
    private bool _isCancelled;
    private bool _isStarted;
    private bool _isPaused;
    private bool _isDisposed;
    private Exception _error;
    private DateTime _startedAt;
    private DateTime _finishedAt;
    private TimeSpan _waitTime;
    private TimeSpan _activeTime;
    private TimeSpan _totalTime;
    private TimeSpan _pauseTime;

    public bool GetIsSucceeded()
    {
        return _isSucceeded;
    }

    internal void SetIsSucceeded(bool value)
    {
        _isSucceeded = value;
    }

    public bool GetIsFaulted()
    {
        return _isFaulted;
    }

    internal void SetIsFaulted(bool value)
    {
        _isFaulted = value;
    }

    public bool GetIsCancelled()
    {
        return _isCancelled;
    }

    internal void SetIsCancelled(bool value)
    {
        _isCancelled = value;
    }

    public bool GetIsStarted()
    {
        return _isStarted;
    }

    internal void SetIsStarted(bool value)
    {
        _isStarted = value;
    }

    public bool GetIsPaused()
    {
        return _isPaused;
    }

    internal void SetIsPaused(bool value)
    {
        _isPaused = value;
    }

    public bool GetIsDisposed()
    {
        return _isDisposed;
    }

    internal void SetIsDisposed(bool value)
    {
        _isDisposed = value;
    }

    public Exception GetError()
    {
        return _error;
    }

    internal void SetError(Exception value)
    {
        _error = value;
    }

    public DateTime GetStartedAt()
    {
        return _startedAt;
    }

    internal void SetStartedAt(DateTime value)
    {
        _startedAt = value;
    }

    public DateTime GetFinishedAt()
    {
        return _finishedAt;
    }

    internal void SetFinishedAt(DateTime value)
    {
        _finishedAt = value;
    }

    public TimeSpan GetWaitTime()
    {
        return _waitTime;
    }

    internal void SetWaitTime(TimeSpan value)
    {
        _waitTime = value;
    }

    public TimeSpan GetActiveTime()
    {
        return _activeTime;
    }

    internal void SetActiveTime(TimeSpan value)
    {
        _activeTime = value;
    }

    public TimeSpan GetTotalTime()
    {
        return _totalTime;
    }

    internal void SetTotalTime(TimeSpan value)
    {
        _totalTime = value;
    }

    public TimeSpan GetPauseTime()
    {
        return _pauseTime;
    }

    internal void SetPauseTime(TimeSpan value)
    {
        _pauseTime = value;
    }

    public JobStatus()
    {
    }
}
