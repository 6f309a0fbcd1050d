/*
 * Builds SQL batches in a growable character buffer and runs them on a background task against one
 * SQL Server connection, tracking progress and reporting errors. The script generator drives the
 * overrides: WriteActions sets the progress total, WriteAction and SetOffset mark the range a
 * batch covers, Append adds text, and FlushBatch hands the text to a two-slot ring of CommandSlot
 * objects and waits until it has run. ExecutorProc takes slots in the same ring order and updates
 * counters that CurrentBatch and Cancel read under lock(this). BeginBatch stops the executor and
 * returns the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using Devart.Parallel;

internal sealed class SqlBatchWriter : ScriptWriter, IDisposable
{

  /// <summary>
  /// Growth unit in chars (4,194,304); buffer sizes are rounded up to a multiple of it.
  /// </summary>
  private const int CapacityIncrement = 0x400000;

  private SqlServerDbSource _liveSource;
  private SqlConnection _connection;
  /// <summary>
  /// Batch being built; only the first _scriptLength chars are meaningful.
  /// </summary>
  private char[] _query;
  private int _scriptLength;
  private CommandSlot[] _commands;
  private AsyncTask _scheduler;

  private bool _deleteFiles;
  private bool _continueOnError;

  private SqlServerVersionInfo _executor;
  private Action _executorAction;

  private IList<ScriptAction> _scripts;
  /// <summary>
  /// Sum of all action weights, the denominator of CurrentBatch's progress fraction.
  /// </summary>
  private long _totalLength;
  private long _completedCount;
  private ScriptAction _executedScript;

  private ScriptAction _script;
  /// <summary>
  /// Start and end offsets, in weight units within _script, of the buffered text.
  /// </summary>
  private long _position;
  private long _posLength;

  private int _progress;
  /// <summary>
  /// Statements completed in the current batch; EndStatement decides on a separator from it.
  /// </summary>
  private int _scriptCount;
  private int _cmdAdded;
  private int _commandsCompleted;

  private bool _abortCallback;
  /// <summary>
  /// Slot the executor is running, or null between slots; guarded by lock(this).
  /// </summary>
  private CommandSlot _currentCommand;
  /// <summary>
  /// Both indices start at 0 and are incremented before use, so writer and reader begin at slot 1
  /// and stay in step, giving execution in submission order.
  /// </summary>
  private int _cmdReaderPos;
  private int _cmdWriterPos;

  public SqlBatchWriter(SqlServerDbSource liveSource, int commandTimeout) {

    if (liveSource == null)
      throw new ArgumentNullException("liveSource");

    _liveSource = liveSource;
    _query = new char[CapacityIncrement];
    _scriptLength = 0;

    _commands = new CommandSlot[2];
    for (int i = 0; i < _commands.Length; i++) {
      _commands[i] = new CommandSlot();
      _commands[i].Command.CommandTimeout = commandTimeout;
    }

    // The executor blocks in GetFullCommand until the first Submit.
    _scheduler = new AsyncTask(ExecutorProc);
    _scheduler.Start();

    Init(null);
  }

  /// <summary>
  /// When a connection exists, an empty command is first submitted into each slot; GetEmptyCommand
  /// waits for each slot's release, so every earlier batch has finished before the old connection
  /// is released. ExecuteScriptInternal skips empty text, so these sentinels touch no connection.
  /// </summary>
  private void Init(string database) {
    if (_connection != null) {
      for (int i = 0; i < _commands.Length; i++) {
        CommandSlot item = GetEmptyCommand();
        item.Script = null;
        item.ScriptLength = 0L;
        item.PosLength = 0L;
        item.Command.CommandText = string.Empty;
        item.Submit();
      }

      _connection.InfoMessage -= new SqlInfoMessageEventHandler(ConnectionInfoMessage);
      _liveSource.ReleaseConnection(_connection);
      _connection = null;
    }

    if (string.IsNullOrEmpty(database)) {
      _connection = _liveSource.OpenConnection();
    }
    else {
      _liveSource.Disconnect();
      _connection = _liveSource.CreateConnectionForDatabase(database);
    }

    // Removed again before the connection is released.
    _connection.InfoMessage += new SqlInfoMessageEventHandler(ConnectionInfoMessage);

    for (int i = 0; i < _commands.Length; i++) {
      _commands[i].Command.Connection = _connection;
    }
  }

  public bool DeleteFiles {
    get { return _deleteFiles; }
    set { _deleteFiles = value; }
  }

  public bool ContinueOnError {
    get { return _continueOnError; }
    set { _continueOnError = value; }
  }

  public override void BeginSection(SqlServerVersionInfo executor, Action action) {
    _executor = executor;
    _executorAction = action;
  }

  /// <summary>
  /// Example: weights 100, 250 and 650 give _totalLength = 1000.
  /// </summary>
  public override void WriteActions(IList<ScriptAction> scripts) {

    long totalCount = 0L;
    for (int i = 0; i < scripts.Count; i++) {
      totalCount += scripts[i].Weight;
    }

    _scripts = scripts;
    _totalLength = totalCount;
  }

  public override void WriteAction(ScriptAction script) {
    // A header action moves to a connection for the database it names.
    if (script.Kind == ActionKind.Header) {
      Init(((UseDatabase)script).DatabaseName);
    }

    _script = script;
    _position = 0L;
    _posLength = 0L;
  }

  public override void BeginStatement() {
    _script = null;
    _position = 0L;
    _posLength = 0L;
  }

  public override void EndBatch() {
    _progress = 0;
  }

  /// <summary>
  /// Sends the buffered text as one batch. A failure to build the string still submits the slot
  /// with empty text so the executor releases it and the wait below returns; the error is then
  /// reported and the run cancelled.
  /// </summary>
  public override void FlushBatch() {
    if (_scriptLength > 0) {
      Exception flushError = null;
      CommandSlot item = GetEmptyCommand();
      try {
        try {
          item.Command.CommandText = new string(_query, 0, _scriptLength);
        }
        catch (OutOfMemoryException) {
          for (int i = 0; i < GC.MaxGeneration; i++)
            GC.Collect();
          item.Command.CommandText = new string(_query, 0, _scriptLength);
        }
        // The executor advances progress from ScriptLength to PosLength.
        item.Script = _script;
        item.ScriptLength = _position;
        item.PosLength = _posLength;
        item.Submit();
      }
      catch (Exception ex) {
        item.Command.CommandText = string.Empty;
        item.Submit();
        flushError = ex;
      }
      // A buffer grown past 16,777,216 chars drops back to one unit.
      if (_query.Length > CapacityIncrement * 4) {
        _query = new char[CapacityIncrement];
      }
      _scriptLength = 0;
      // The slot is released only after execution, so this batch has run before the next is built.
      item.WaitForSlot();
      // A batch that could not be built never reaches the server, so the run stops with the
      // error, as it does when a batch fails there.
      if (flushError != null) {
        if (ErrorHandler != null)
          ErrorHandler(this, flushError, _script, false);
        Cancel();
      }
    }
    _scriptCount = 0;
    _progress = 0;
    // The next batch's range starts where this one ended.
    _position = _posLength;
  }

  /// <summary>
  /// The first statement of a batch gets no leading separator.
  /// </summary>
  public override void EndStatement() {
    if (_scriptCount != 0 && _progress > 0)
      Append(";");
    _cmdAdded = 0;
  }

  /// <summary>
  /// A statement that appended nothing is not counted.
  /// </summary>
  public override void CompleteStatement() {
    if (_cmdAdded > 0) {
      _scriptCount++;
      _cmdAdded = 0;
    }
  }

  public override ScriptWriter Append(string commandText) {
    if (string.IsNullOrEmpty(commandText))
      return this;

    // + binds tighter than &, so the sum is rounded up to a multiple of CapacityIncrement:
    // 4,194,300 plus 10 chars gives 4,194,310, rounded to 8,388,608.
    int reqLength = _scriptLength + commandText.Length + CapacityIncrement - 1 & -CapacityIncrement;

    if (reqLength > _query.Length) {
      try {
        Array.Resize(ref _query, reqLength);
      }
      catch (OutOfMemoryException) {
        for (int i = 0; i < GC.MaxGeneration; i++)
          GC.Collect();
        Array.Resize(ref _query, reqLength);
      }
    }

    // Copies UTF-16 code units as bytes, hence length * 2, to the current end of the buffer.
    unsafe {
      fixed (char* pStr1 = commandText)
      fixed (char* pStr2 = _query) {
        if (IntPtr.Size > 4)
          MemoryCopy.CopyBlock64Bit((byte*)pStr1, (byte*)(pStr2 + _scriptLength), commandText.Length * 2);
        else
          MemoryCopy.CopyBlock32Bit((byte*)pStr1, (byte*)(pStr2 + _scriptLength), commandText.Length * 2);
      }
    }

    _scriptLength += commandText.Length;
    _progress += commandText.Length;
    _cmdAdded += commandText.Length;
    return this;
  }

  /// <summary>
  /// Same growth and copy as Append, from a slice starting at startIndex.
  /// </summary>
  public override ScriptWriter AppendChars(char[] commandText, int startIndex, int length) {
    if (length == 0)
      return this;

    int reqLength = _scriptLength + length + CapacityIncrement - 1 & -CapacityIncrement;

    if (reqLength > _query.Length) {
      try {
        Array.Resize(ref _query, reqLength);
      }
      catch (OutOfMemoryException) {
        for (int i = 0; i < GC.MaxGeneration; i++)
          GC.Collect();
        Array.Resize(ref _query, reqLength);
      }
    }

    unsafe {
      fixed (char* pStr1 = commandText)
      fixed (char* pStr2 = _query) {
        if (IntPtr.Size > 4)
          MemoryCopy.CopyBlock64Bit((byte*)(pStr1 + startIndex), (byte*)(pStr2 + _scriptLength), length * 2);
        else
          MemoryCopy.CopyBlock32Bit((byte*)(pStr1 + startIndex), (byte*)(pStr2 + _scriptLength), length * 2);
      }
    }

    _scriptLength += length;
    _progress += length;
    _cmdAdded += length;
    return this;
  }

  public override int GetBatchLength() {
    return _progress;
  }

  public override int GetStatementLength() {
    return _cmdAdded;
  }

  public override void SetOffset(long pos) {
    _posLength = pos;
  }

  /// <summary>
  /// Example: _totalLength 1000, _completedCount 400, running slot range 100..300 with Progress 200
  /// gives (400 + 100) / 1000 = 0.5. Between slots the last executed action is reported at offset
  /// 0.
  /// </summary>
  public override ScriptPosition CurrentBatch() {
    ScriptPosition result = new ScriptPosition();

    CommandSlot item;

    lock (this) {

      item = _currentCommand;

      result.Actions = _scripts;
      result.CurrentAction = item == null ? _executedScript : item.Script;
      result.Offset = item == null ? 0L : item.Progress;
      result.Progress = (_completedCount + (item == null ? 0L : item.Progress - item.ScriptLength)) / (float)_totalLength;
    }

    return result;
  }

  public override bool IsCancelled {
    get { return _abortCallback; }
  }

  /// <summary>
  /// The flag is set first so the executor loop sees it; the lock keeps _currentCommand from being
  /// cleared mid-call.
  /// </summary>
  public override void Cancel() {
    _abortCallback = true;

    lock (this) {
      if (_currentCommand != null)
        _currentCommand.Command.Cancel();
    }
  }

  /// <summary>
  /// If the executor is still active, a null-text slot is submitted with the stop flag briefly
  /// forced on; the executor wakes, sees the flag and exits, and this thread waits for the task
  /// before restoring the caller's flag.
  /// </summary>
  public override void BeginBatch() {
    if (!_abortCallback && _scheduler != null && (_scheduler.State == TaskState.Starting || _scheduler.State == TaskState.Running)) {
      CommandSlot item = GetEmptyCommand();

      item.Script = null;
      item.ScriptLength = 0;
      item.PosLength = 0;
      item.Command.CommandText = null;

      bool abort = _abortCallback;
      _abortCallback = true;

      try {
        item.Submit();
        if (!_scheduler.IsCompleted)
          _scheduler.AsyncWaitHandle.WaitOne();
      }
      finally {
        _abortCallback = abort;
      }
    }

    if (_connection != null) {
      _connection.InfoMessage -= ConnectionInfoMessage;

      // After a cancellation an open transaction is rolled back; errors are ignored so the
      // connection is still released.
      if (_abortCallback && (_connection.State & ConnectionState.Open) == ConnectionState.Open) {
        using (SqlCommand cmd = _connection.CreateCommand()) {
          cmd.CommandTimeout = _commands[0].Command.CommandTimeout;
          cmd.CommandText = "IF @@TRANCOUNT>0 ROLLBACK";
          try {
            cmd.ExecuteNonQuery();
          }
          catch {
          }
        }
      }

      _liveSource.ReleaseConnection(_connection);
      _connection = null;
    }
  }

  public override void Dispose() {
    BeginBatch();
    _commands = null;
    _scheduler = null;
    _query = null;
  }

  void IDisposable.Dispose() {
    Dispose();
  }

  /// <summary>
  /// Blocks until the executor has released this slot's previous batch.
  /// </summary>
  private CommandSlot GetEmptyCommand() {
    if (++_cmdWriterPos == _commands.Length)
      _cmdWriterPos = 0;
    CommandSlot item = _commands[_cmdWriterPos];
    item.WaitForSlot();
    return item;
  }

  /// <summary>
  /// Blocks until the writer submits to this slot.
  /// </summary>
  private CommandSlot GetFullCommand() {
    if (++_cmdReaderPos == _commands.Length)
      _cmdReaderPos = 0;
    CommandSlot item = _commands[_cmdReaderPos];
    item.WaitForWork();
    return item;
  }

  /// <summary>
  /// Each slot is marked current under the lock and run; in finally its range counts as done and
  /// the slot is released, waking FlushBatch. The loop ends on the stop flag or a batch failure
  /// that stops the run; other exceptions are reported and cancel the run.
  /// </summary>
  private object ExecutorProc(AsyncTask sender) {

    try {

      while (!_abortCallback) {

        CommandSlot item = GetFullCommand();

        // Checked after waking, since BeginBatch wakes the loop with the flag set.
        if (_abortCallback)
          break;

        lock (this) {
          // ConnectionInfoMessage may raise Progress while the batch runs.
          item.Progress = item.ScriptLength;
          _currentCommand = item;
        }

        try {

          if (!ExecuteScriptInternal(item))
            break;

        }
        finally {

          lock (this) {
            item.Progress = item.PosLength;
            _completedCount += item.PosLength - item.ScriptLength;

            _executedScript = item.Script;
            _currentCommand = null;
          }

          item.Release();
        }
      }
    }
    catch (Exception ex) {
      if (ErrorHandler != null)
        ErrorHandler(this, ex, null, false);
      Cancel();
    }

    return null;
  }

  /// <summary>
  /// Returns false when the run must stop. Errors after a cancellation go unreported; otherwise the
  /// error is wrapped with the query text and the run stops unless ContinueOnError is set and the
  /// action is not a footer.
  /// </summary>
  private bool ExecuteScriptInternal(CommandSlot item) {

    SqlCommand cmd;

    try {

      cmd = item.Command;
      if (cmd.CommandText == string.Empty)
        return true;

      if ((_connection.State & ConnectionState.Open) != ConnectionState.Open) {
        try {
          _connection.Open();
        }
        catch (Exception ex) {
          if (ErrorHandler != null)
            ErrorHandler(this, ex, item.Script, false);
          Cancel();
          return false;
        }

        if (_abortCallback)
          return false;
      }

      try {

        // Rows are read and discarded so the command works through its results before the slot is
        // released.
        SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
        if (reader != null && !reader.IsClosed)
          try {
            while (reader.Read()) {
            }
          }
          finally {
            reader.Dispose();
          }
      }
      catch (Exception firstException) {

        if (_abortCallback)
          return false;

        bool ignore = ContinueOnError && item.Script.Kind != ActionKind.Footer;

        if (ErrorHandler != null) {
          string commandText = cmd.CommandText;
          if (commandText.Length > 16384)
              commandText = commandText.Substring(0, 0x4000) + "...";

          string message = string.Format("{0}\nQuery: {1}", firstException.Message, commandText);
          InvalidOperationException secondException = new InvalidOperationException(message, firstException);
          ErrorHandler(this, secondException, item.Script, ignore);
        }

        if (!ignore) {
          Cancel();
          return false;
        }
      }
      finally {
        // The slot holds no large string until its next use.
        cmd.CommandText = null;
      }
    }
    finally {
      // Delete failures are ignored so they cannot stop the run.
      if (item.CommandFiles != null) {
        if (DeleteFiles) {
          for (int i = 0; i < item.CommandFiles.Count; i++) {
            try {
              File.Delete(item.CommandFiles[i]);
            }
            catch {
            }
          }
        }
        item.CommandFiles = null;
      }
      _commandsCompleted++;
    }

    return true;
  }

  /// <summary>
  /// For a NoExecOn action, a message line moves the slot's progress when it has at most 50 chars,
  /// no comma past index 0, a space in the first four chars with only digits before it, and a value
  /// 0 to 100. Example: "40 ..." in range 100..300 gives 100 + 40 * 200 / 100 = 180.
  /// </summary>
  private void ConnectionInfoMessage(object sender, SqlInfoMessageEventArgs e) {
    if (_currentCommand != null && _currentCommand.Script != null && _currentCommand.Script.Kind == ActionKind.NoExecOn) {
      string s = e.Message;
      StringReader reader = new StringReader(s);
      string s1;
      while ((s1 = reader.ReadLine()) != null) {
        if (s1.Length <= 50 && s1.IndexOf(',') <= 0) {
          int k = s1.IndexOf(' ');
          if (k >= 0 && k <= 3) {
            bool hasNonDigit = false;
            for (int i = 0; i < k; i++)
              if (!char.IsDigit(s1[i])) {
                // A non-digit rejects the line.
                hasNonDigit = true;
                break;
              }
            int n;
            if (!hasNonDigit && int.TryParse(s1.Substring(0, k), out n) && n >= 0 && n <= 100)
              _currentCommand.Progress = _currentCommand.ScriptLength + n * (_currentCommand.PosLength - _currentCommand.ScriptLength) / 100L;
          }
        }
      }
    }
  }

  /// <summary>
  /// Hand-off slot: full means submitted and awaiting execution, empty means free for the writer;
  /// it starts empty.
  /// </summary>
  private sealed class CommandSlot : IDisposable
  {

    public SqlCommand Command;
    public IList<string> CommandFiles;
    public ScriptAction Script;
    /// <summary>
    /// Start and end offsets within Script, in weight units; Progress lies between them.
    /// </summary>
    public long ScriptLength;
    public long PosLength;
    public long Progress;

    private ManualResetEvent _fullEvent;
    private ManualResetEvent _emptyEvent;

    public CommandSlot() {
      Command = new SqlCommand();
      _fullEvent = new ManualResetEvent(false);
      _emptyEvent = new ManualResetEvent(true);
    }

    public void Dispose() {
      if (Command != null) {
        Command.Dispose();
        Command = null;
      }

      if (_fullEvent != null) {
        _fullEvent.Close();
        _fullEvent = null;
      }

      if (_emptyEvent != null) {
        _emptyEvent.Close();
        _emptyEvent = null;
      }
    }

    public void Submit() {
      // Resetting empty before setting full keeps the executor's later Release from being undone
      // by this reset.
      _emptyEvent.Reset();
      _fullEvent.Set();
    }

    public void Release() {
      // Full is cleared before empty is set so an immediately following Submit is not erased.
      _fullEvent.Reset();
      _emptyEvent.Set();
    }

    public void WaitForWork() {
      _fullEvent.WaitOne();
    }

    public void WaitForSlot() {
      _emptyEvent.WaitOne();
    }

  }

}
