using Devart.Parallel;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Represents the current progress of a Microsoft SQL tables data comparing operation.
  /// </summary>
  public class SqlDataCompareProgress
  {
    /// <summary>
    /// Creates an empty progress with every counter at zero and the default state.
    /// </summary>
    internal SqlDataCompareProgress()
    {
    }

    /// <summary>
    /// Takes a snapshot of another progress, so a caller can read consistent values while the
    /// source keeps being updated.
    /// </summary>
    internal SqlDataCompareProgress(SqlDataCompareProgress source)
    {
      _state = source.State;
      _sourceWorkDone = source._sourceWorkDone;
      _targetWorkDone = source._targetWorkDone;
      _sourceRecordsFetched = source._sourceRecordsFetched;
      _targetRecordsFetched = source._targetRecordsFetched;
      _sourceWorkDoneOverall = source._sourceWorkDoneOverall;
      _targetWorkDoneOverall = source._targetWorkDoneOverall;
      _sourceWorkDelta = source._sourceWorkDelta;
      _targetWorkDelta = source._targetWorkDelta;
    }

    /// <summary>
    /// All counters below are plain fields with no locking; a copy is only consistent if the source
    /// is not written meanwhile.
    /// </summary>
    private TaskState _state;

    private long _sourceWorkDone;
    private long _targetWorkDone;
    private long _sourceRecordsFetched;
    private long _targetRecordsFetched;
    private long _sourceWorkDoneOverall;
    private long _targetWorkDoneOverall;
    private long _sourceWorkDelta;
    private long _targetWorkDelta;

    /// <summary>
    /// Gets the state of the current operation.
    /// </summary>
    /// <value>The operation state.</value>
    public TaskState State
    {
      get { return _state; }
    }

    /// <summary>
    /// Gets the current amount of work done at the source database (in progress or done).
    /// </summary>
    /// <value>The amount of current work done at the source database (in progress or done).</value>
    public long SourceWorkDone
    {
      get { return _sourceWorkDone; }
    }

    /// <summary>
    /// Gets the amount of work done at the target database (in progress or done).
    /// </summary>
    /// <value>The amount of current work done at the target database (in progress or done).</value>
    public long TargetWorkDone
    {
      get { return _targetWorkDone; }
    }

    /// <summary>
    /// Gets the number of records fetched from the source database.
    /// </summary>
    /// <value>Gets the number of records fetched from the source database.</value>
    public long SourceRecordsFetched
    {
      get { return _sourceRecordsFetched; }
    }

    /// <summary>
    /// Gets the number of records fetched from the target database.
    /// </summary>
    /// <value>The number of records fetched from the target database.</value>
    public long TargetRecordsFetched
    {
      get { return _targetRecordsFetched; }
    }

    /// <summary>
    /// Gets the total amount of work done at both databases.
    /// </summary>
    /// <value>The total amount of work done at both databases.</value>
    public long TotalWorkDone
    {
      // Checked addition throws OverflowException instead of wrapping when the two sides together
      // exceed long.MaxValue.
      get { return checked(_sourceWorkDone + _targetWorkDone); }
    }

    /// <summary>
    /// Gets the amount of work performed at the source database since the last time the <see cref="SourceWorkDone"/> property has been checked.
    /// </summary>
    /// <value>Gets the amount of work performed at the source database since the last time the <see cref="SourceWorkDone"/> property has been checked.</value>
    public long SourceWorkDelta
    {
      get { return _sourceWorkDelta; }
    }

    /// <summary>
    /// Gets the amount of work performed at the target database since the last time the <see cref="TargetWorkDone"/> property has been checked.
    /// </summary>
    /// <value>Gets the amount of work performed at the target database since the last time the <see cref="TargetWorkDone"/> property has been checked.</value>
    public long TargetWorkDelta
    {
      get { return _targetWorkDelta; }
    }

    /// <summary>
    /// Gets the total amount of work performed since the last time the <see cref="TotalWorkDone"/> property has been checked.
    /// </summary>
    /// <value>Gets the total amount of work performed since the last time the <see cref="TotalWorkDone"/> property has been checked.</value>
    public long TotalWorkDelta
    {
      // Checked for the same reason as TotalWorkDone; a negative delta is possible when a side's
      // estimate was larger than the work actually done.
      get { return checked(_sourceWorkDelta + _targetWorkDelta); }
    }
  }
}
