/*
 * Runs T-SQL scripts by splitting them into batches at lines that begin with GO, and lists local
 * and network SQL Server instances. ScriptRunner streams a script on two threads. ReadScript
 * splits the text and passes each batch through a one-slot handoff, guarded by two
 * AutoResetEvents, to ExecuteBatches, which runs it, reports progress and finally raises
 * Completed. Callers construct it, call StartWorkers, and then may call WaitForFinish or Cancel.
 * ScriptExecutor splits an in-memory string the same way, synchronously through a tokenizer, and
 * stops at the first failure. ServerInstanceLocator is a singleton that reads installed instance
 * names from the registry and, on Refresh, collects network instances in a task, leaving out names
 * already listed locally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Devart.Foundation.SQLServer
{
    public interface IDefinitionReaderClient
    {
        bool CancelRequested { get; }

        void ReportProgress(double progress);

        void ReportDefinition(DefinitionItem item, byte[] data);
    }

    public interface IStringReader : IDisposable
    {
        int ReadNext();
    }
}

/// <summary>
/// The reader thread, the executor thread and callers share the cancel, progress and completion
/// state, so those fields are volatile. The connection and stream are disposed only when the
/// matching owns flag is true.
/// </summary>
public sealed class ScriptRunner : IDisposable
{
    private SqlConnection connection;
    private SqlCommand command;
    private bool ownsConnection;
    private Stream scriptStream;
    private bool ownsStream;
    private StreamReader reader;
    private Encoding encoding;
    private volatile bool finished;
    /// <summary>
    /// The reader thread sets this in its finally block; the executor treats it together with an
    /// empty slot as the end of the script.
    /// </summary>
    private volatile bool readingDone;
    private volatile bool cancelled;
    private volatile float progress;
    /// <summary>
    /// Set once when ExecuteBatches ends, whether the run finished, failed or was cancelled;
    /// WaitForFinish blocks on it.
    /// </summary>
    private AutoResetEvent finishedEvent;
    /// <summary>
    /// Starts signalled so the first EnqueueBatch call does not block; the executor sets it each
    /// time it empties the slot.
    /// </summary>
    private AutoResetEvent batchConsumed;
    private AutoResetEvent batchReady;
    /// <summary>
    /// Single-slot handoff between the threads: EnqueueBatch writes it, and ExecuteBatches reads it
    /// and clears it to null.
    /// </summary>
    private string pendingBatch;
    private float pendingProgress;
    /// <summary>
    /// Collects exceptions from both threads and is handed to Completed.
    /// </summary>
    private List<Exception> errors;
    private bool continueOnError;

    public ScriptRunner(SqlConnection connection, bool ownsConnection, Stream scriptStream, bool ownsStream, Encoding encoding)
    {
        if (connection == null)
            throw new ArgumentNullException("connection");
        if (scriptStream == null)
            throw new ArgumentNullException("scriptStream");
        this.connection = connection;
        this.command = connection.CreateCommand();
        this.ownsConnection = ownsConnection;
        this.scriptStream = scriptStream;
        this.ownsStream = ownsStream;
        // With no encoding given, the reader is asked to detect it from a byte order mark.
        if (encoding == null)
            this.reader = new StreamReader(scriptStream, true);
        else
            this.reader = new StreamReader(scriptStream, encoding);
        // The encoding is kept to turn char counts into byte counts for progress.
        this.encoding = this.reader.CurrentEncoding;
        this.finishedEvent = new AutoResetEvent(false);
        this.batchConsumed = new AutoResetEvent(true);
        this.batchReady = new AutoResetEvent(false);
        this.errors = new List<Exception>();
    }

    public bool ContinueOnError
    {
        get { return this.continueOnError; }
        set { this.continueOnError = value; }
    }

    public int CommandTimeout
    {
        get { return this.command.CommandTimeout; }
        set { this.command.CommandTimeout = value; }
    }

    public float Progress
    {
        get { return this.progress; }
    }

    public bool Finished
    {
        get { return this.finished; }
    }

    public event BatchPreparingHandler BatchPreparing;

    public event ErrorHandler ErrorOccurred;

    public event ProgressHandler ProgressChanged;

    public event CompletedHandler Completed;

    /// <summary>
    /// Does not stop the worker threads; the stream is closed by ReadScript when ownsStream is set.
    /// </summary>
    public void Dispose()
    {
        this.command.Dispose();
        if (this.ownsConnection)
            this.connection.Dispose();
    }

    private void ReadScript()
    {
        try
        {
            // Starts at 512K chars and grows 4096 at a time whenever fewer than three unread chars
            // remain, so a whole batch stays in memory until its separator is found.
            char[] buffer = new char[524288];
            bool lineStart = true;
            bool skipNewLines = false;
            long bytesDone = 0L;
            int length = 0;
            int batchStart = 0;
            int pos = 0;
            // pos is reset to -1 after each separator, so the loop increment starts the next batch
            // at index 0.
            for (; !this.cancelled; pos++)
            {
                int available = length - pos;
                // At least three chars must be buffered so the "GO" check can look at buffer[pos +
                // 2].
                if (available < 3)
                {
                    int chunk = 4096;
                    int required = length + chunk;
                    if (buffer.Length < required)
                        Array.Resize<char>(ref buffer, required);
                    int read = this.reader.Read(buffer, length, chunk);
                    // The loop ends only when the stream is exhausted and nothing is left
                    // unscanned; a short final read still lets the last chars be checked.
                    if (read == 0 && available == 0)
                        break;
                    length += read;
                    available += read;
                }
                char current = buffer[pos];
                // After a GO, the line breaks that follow are skipped by moving batchStart
                // forward, so the next batch does not start with blank lines.
                if (skipNewLines)
                {
                    if (current == '\r' || current == '\n')
                    {
                        batchStart++;
                        continue;
                    }
                    skipNewLines = false;
                }
                // lineStart stays true from a line break through any leading spaces or tabs, so GO
                // is found only as the first word on a line, as in "  go".
                if (lineStart)
                {
                    if ((current == 'G' || current == 'g') && available > 1)
                    {
                        char next = buffer[pos + 1];
                        // GO counts as a separator when the following char is not a letter, digit
                        // or underscore, so GOTO is left alone while "GO" followed by a space or
                        // line break splits. With fewer than three chars left, GO at the very end
                        // of the input also counts.
                        if ((next == 'O' || next == 'o') && (available < 3 || !(char.IsLetterOrDigit(buffer[pos + 2]) || buffer[pos + 2] == '_')))
                        {
                            int separatorPos = pos;
                            // The batch text stops just before the G of GO.
                            string batch = new string(buffer, batchStart, separatorPos - batchStart);
                            // The buffer begins right after the previous GO, so bytesDone plus
                            // this count is the stream position reached. For example, a 1000-byte
                            // ASCII stream with GO at char 200 gives 0.2, later shown as 20.
                            int byteCount = this.encoding.GetByteCount(buffer, 0, separatorPos);
                            float batchProgress;
                            try
                            {
                                // Length throws on streams that cannot seek, and progress then
                                // jumps to 1.
                                batchProgress = ((float)bytesDone + (float)byteCount) / (float)this.scriptStream.Length;
                            }
                            catch
                            {
                                batchProgress = 1f;
                            }
                            // Blocks until the executor has taken the previous batch, so at most
                            // one batch waits in the slot.
                            this.EnqueueBatch(batch, batchProgress);
                            if (this.cancelled)
                                break;
                            bytesDone += (long)byteCount;
                            skipNewLines = true;
                            // Moves the unread text after GO to the front of the buffer and resets
                            // the indexes, so the buffer holds only the current batch plus
                            // lookahead.
                            Array.Copy((Array)buffer, separatorPos + 2, (Array)buffer, 0, available - 2);
                            length -= separatorPos + 2;
                            pos = -1;
                            batchStart = 0;
                        }
                    }
                    else
                        lineStart = current == ' ' || current == '\t';
                }
                if (!lineStart)
                    lineStart = current == '\r' || current == '\n';
            }
            // Text after the last GO becomes the final batch, with progress 1.
            if (length > 0 && !this.cancelled)
                this.EnqueueBatch(new string(buffer, batchStart, length - batchStart), 1f);
        }
        catch (Exception ex)
        {
            this.errors.Add(ex);
            bool continueExecution = false;
            if (this.ErrorOccurred != null)
                this.ErrorOccurred((string)null, ex, ref continueExecution);
            this.Cancel();
        }
        finally
        {
            // Setting readingDone before batchReady lets a waiting executor wake and see that no
            // more batches will come.
            this.readingDone = true;
            this.batchReady.Set();
            // The reader thread alone uses the reader; closing it also closes the stream.
            if (this.ownsStream)
                this.reader.Dispose();
        }
    }

    /// <summary>
    /// Cancel sets batchConsumed, so a reader blocked here wakes and drops the batch instead of
    /// writing the slot.
    /// </summary>
    private void EnqueueBatch(string batch, float batchProgress)
    {
        this.batchConsumed.WaitOne();
        if (this.cancelled)
            return;
        this.pendingBatch = batch;
        this.pendingProgress = batchProgress;
        this.batchReady.Set();
    }

    private void ExecuteBatches()
    {
        try
        {
            while (true)
            {
                if (this.readingDone && this.pendingBatch == null)
                    break;
                this.batchReady.WaitOne();
                // The reader's finally block or Cancel can set batchReady without a new batch, so
                // the flags are checked again after waking.
                if (this.cancelled || (this.readingDone && this.pendingBatch == null))
                    break;
                string batch = this.pendingBatch;
                float batchProgress = this.pendingProgress;
                this.pendingBatch = (string)null;
                // Freeing the slot before executing lets the reader scan the next batch while this
                // one runs.
                this.batchConsumed.Set();
                // Handlers may rewrite the batch, or set it to null or empty to skip it; a skipped
                // batch still advances progress.
                if (this.BatchPreparing != null)
                    this.BatchPreparing(ref batch);
                if (!string.IsNullOrEmpty(batch))
                {
                    try
                    {
                        // Open is tested as a bit flag, so a state that combines Open with
                        // Executing or Fetching counts as open.
                        if ((this.connection.State & ConnectionState.Open) != ConnectionState.Open)
                            this.connection.Open();
                        this.command.CommandText = batch;
                        // Rows are read and discarded, and cancelled is checked between rows.
                        using (SqlDataReader dataReader = this.command.ExecuteReader())
                        {
                            do
                                ;
                            while (!dataReader.IsClosed && dataReader.Read() && !this.cancelled);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Once the run is cancelled, exceptions are neither recorded nor reported;
                        // the loop just ends.
                        if (this.cancelled)
                            break;
                        this.errors.Add(ex);
                        // ContinueOnError is the default answer, which the ErrorOccurred handler
                        // can override for this batch.
                        bool continueExecution = this.ContinueOnError;
                        if (this.ErrorOccurred != null)
                            this.ErrorOccurred(batch, ex, ref continueExecution);
                        if (!continueExecution)
                        {
                            this.Cancel();
                            break;
                        }
                    }
                }
                if (this.cancelled)
                    break;
                // Stored as a percentage: a batch fraction of 0.35 becomes 35.
                this.progress = batchProgress * 100f;
                if (this.ProgressChanged != null)
                    this.ProgressChanged(this.progress);
            }
        }
        finally
        {
            // A cancelled run keeps the last reported percentage; any other ending shows 100.
            if (!this.cancelled)
                this.progress = 100f;
            this.finished = true;
            this.finishedEvent.Set();
            // Completed runs on the executor thread after finishedEvent is set, so WaitForFinish
            // can return before the handlers finish.
            if (this.Completed != null)
                this.Completed(this.cancelled, (IList<Exception>)this.errors);
        }
    }

    /// <summary>
    /// Both threads are foreground threads, so an unfinished run keeps the process alive until it
    /// ends or is cancelled.
    /// </summary>
    public void StartWorkers()
    {
        Thread readerThread = new Thread(new ThreadStart(this.ReadScript));
        Thread executorThread = new Thread(new ThreadStart(this.ExecuteBatches));
        readerThread.Start();
        executorThread.Start();
    }

    public bool WaitForFinish(int timeout)
    {
        return this.finishedEvent.WaitOne(timeout);
    }

    /// <summary>
    /// Called by callers and by either worker on failure. Errors from command.Cancel are ignored,
    /// and both events are set so neither thread stays blocked in WaitOne.
    /// </summary>
    public void Cancel()
    {
        this.cancelled = true;
        try
        {
            this.command.Cancel();
        }
        catch
        {
        }
        this.batchConsumed.Set();
        this.batchReady.Set();
    }
}

/// <summary>
/// ScriptExecutor tests only for Word.
/// </summary>
public enum TokenType
{
    Unknown,
    Whitespace,
    LineComment,
    BlockComment,
    StringLiteral,
    Number,
    Word,
    Operator,
    Identifier,
    EndOfInput
}

public sealed class ServerInstanceLocator
{
    /// <summary>
    /// The static initializer builds the single instance, and the constructor reads the registry at
    /// that point.
    /// </summary>
    private static ServerInstanceLocator instance = new ServerInstanceLocator();
    private AsyncTask enumerationTask;
    private List<string> localInstances;
    private List<string> networkInstances;
    /// <summary>
    /// Read-only wrappers over the lists, so callers see later changes but cannot edit the lists.
    /// </summary>
    private ReadOnlyCollection<string> localInstancesView;
    private ReadOnlyCollection<string> networkInstancesView;

    private ServerInstanceLocator()
    {
        this.localInstances = new List<string>();
        this.networkInstances = new List<string>();
        this.localInstancesView = new ReadOnlyCollection<string>((IList<string>)this.localInstances);
        this.networkInstancesView = new ReadOnlyCollection<string>((IList<string>)this.networkInstances);
        this.LoadLocalInstances();
    }

    public static ServerInstanceLocator Instance
    {
        get { return ServerInstanceLocator.instance; }
    }

    public IList<string> LocalInstances
    {
        get { return (IList<string>)this.localInstancesView; }
    }

    public IList<string> NetworkInstances
    {
        get { return (IList<string>)this.networkInstancesView; }
    }

    /// <summary>
    /// Refresh uses this to ignore calls while an enumeration is still running.
    /// </summary>
    public bool IsRefreshing
    {
        get { return this.enumerationTask != null && !this.enumerationTask.IsCompleted; }
    }

    public event EventHandler RefreshStarted;

    public event EventHandler RefreshCompleted;

    public void Refresh()
    {
        if (this.IsRefreshing)
            return;
        if (this.RefreshStarted != null)
            this.RefreshStarted((object)this, (EventArgs)null);
        this.enumerationTask = new AsyncTask(new Func<AsyncTask, object>(ServerInstanceLocator.EnumerateNetworkInstances));
        this.enumerationTask.AddCompletedHandler(new EventHandler(this.OnEnumerationCompleted));
        this.enumerationTask.Start();
    }

    /// <summary>
    /// Rebuilds the local list from the registry. In a 64-bit process the 32-bit view under
    /// Wow6432Node is read as well, so instances from both views are listed.
    /// </summary>
    public void LoadLocalInstances()
    {
        this.localInstances.Clear();
        string[] names = ServerInstanceLocator.ReadInstalledInstances("SOFTWARE\\Microsoft\\Microsoft SQL Server\\");
        if (names != null && names.Length > 0)
            this.localInstances.AddRange((IEnumerable<string>)names);
        if (IntPtr.Size == 8)
        {
            names = ServerInstanceLocator.ReadInstalledInstances("SOFTWARE\\Wow6432Node\\Microsoft\\Microsoft SQL Server\\");
            if (names != null && names.Length > 0)
                this.localInstances.AddRange((IEnumerable<string>)names);
        }
        this.localInstances.Sort();
    }

    /// <summary>
    /// Returns null when the key or its InstalledInstances value is missing. The default instance
    /// MSSQLSERVER becomes the machine name and named ones become machine\name, so on host SRV1,
    /// {MSSQLSERVER, EXPRESS} gives {SRV1, SRV1\EXPRESS}.
    /// </summary>
    private static string[] ReadInstalledInstances(string keyPath)
    {
        string[] names = (string[])null;
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
        {
            if (key != null && key.ValueCount > 0)
            {
                names = key.GetValue("InstalledInstances") as string[];
                if (names != null)
                {
                    string machineName = Environment.MachineName;
                    for (int index = 0; index < names.Length; ++index)
                        names[index] = names[index].Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase) ? machineName : machineName + "\\" + names[index];
                }
            }
        }
        return names;
    }

    /// <summary>
    /// Takes the first column of each row from the OLE DB enumerator as the server name and skips
    /// repeats. If the task is cancelled, it returns null, which leaves the network list empty.
    /// </summary>
    private static object EnumerateNetworkInstances(AsyncTask task)
    {
        List<string> names = new List<string>();
        using (OleDbDataReader dataReader = OleDbEnumerator.GetEnumerator(Type.GetTypeFromProgID("SQLOLEDB Enumerator")))
        {
            while (dataReader.Read())
            {
                if (task.State == Devart.Parallel.TaskState.Cancelled)
                {
                    names.Clear();
                    return (object)null;
                }
                else
                {
                    object[] values = new object[dataReader.FieldCount];
                    dataReader.GetValues(values);
                    if (!names.Contains((string)values[0]))
                        names.Add((string)values[0]);
                }
            }
        }
        return (object)names;
    }

    private void OnEnumerationCompleted(object sender, EventArgs e)
    {
        // Detaching the handler and clearing enumerationTask makes IsRefreshing false, so a later
        // Refresh starts a new task.
        this.enumerationTask.RemoveCompletedHandler(new EventHandler(this.OnEnumerationCompleted));
        IList<string> names = this.enumerationTask.Result as IList<string>;
        this.enumerationTask = (AsyncTask)null;
        this.networkInstances.Clear();
        if (names != null)
        {
            foreach (string name in (IEnumerable<string>)names)
            {
                // Names already in the local list are left out, so a server appears in at most one
                // of the two lists.
                if (!this.localInstances.Contains(name))
                    this.networkInstances.Add(name);
            }
            this.networkInstances.Sort();
        }
        if (this.RefreshCompleted == null)
            return;
        this.RefreshCompleted((object)this, EventArgs.Empty);
    }
}

/// <summary>
/// Runs an in-memory script synchronously, one GO-separated batch at a time, on a connection it
/// does not dispose.
/// </summary>
public sealed class ScriptExecutor : IDisposable
{
    private SqlConnection connection;
    private string script;

    public ScriptExecutor(SqlConnection connection, string script)
    {
        if (connection == null)
            throw new ArgumentNullException("connection");
        // An empty script is rejected with ArgumentNullException, just like null.
        if (string.IsNullOrEmpty(script))
            throw new ArgumentNullException("script");
        this.connection = connection;
        this.script = script;
    }

    /// <summary>
    /// Returns false with the exception instead of throwing. Batches before the failing one have
    /// already run, and no transaction is used here.
    /// </summary>
    public bool TryExecute(out Exception error)
    {
        error = (Exception)null;
        try
        {
            // Only a Closed connection is opened, and it is left open afterwards.
            if (this.connection.State == ConnectionState.Closed)
                this.connection.Open();
            int batchStart = 0;
            using (SqlCommand command = this.connection.CreateCommand())
            {
                // CommandTimeout is in seconds, so each batch may run for up to an hour.
                command.CommandTimeout = 3600;
                using (BatchTokenizer tokenizer = new BatchTokenizer(new ScriptSource(this.script)))
                {
                    while (tokenizer.MoveNext())
                    {
                        // A batch ends only at a Word token whose text is GO in any case. The text
                        // from batchStart up to that token is run, and the next batch starts after
                        // it.
                        if (tokenizer.TokenType == TokenType.Word && string.Equals(tokenizer.TokenText, "GO", StringComparison.OrdinalIgnoreCase) && batchStart < tokenizer.TokenEnd)
                        {
                            command.CommandText = this.script.Substring(batchStart, tokenizer.TokenStart - batchStart);
                            batchStart = tokenizer.TokenEnd;
                            command.ExecuteNonQuery();
                        }
                    }
                }
                // Text after the last GO runs only if it holds more than whitespace.
                string rest = this.script.Substring(batchStart);
                if (rest.Trim().Length > 0)
                {
                    command.CommandText = rest;
                    command.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            error = ex;
        }
        return error == null;
    }

    /// <summary>
    /// Only drops the references; the connection stays open and belongs to the caller.
    /// </summary>
    public void Dispose()
    {
        this.connection = (SqlConnection)null;
        this.script = (string)null;
    }
}

/// <summary>
/// A handler may replace the batch text before it runs; null or empty skips the batch.
/// </summary>
public delegate void BatchPreparingHandler(ref string batch);

/// <summary>
/// batch is null for errors raised while reading the script. Setting continueExecution to true lets
/// ScriptRunner go on to the next batch.
/// </summary>
public delegate void ErrorHandler(string batch, Exception error, ref bool continueExecution);

/// <summary>
/// Receives progress as a percentage from 0 to 100.
/// </summary>
public delegate void ProgressHandler(float progress);

public delegate void TimeoutHandler(int timeout);

/// <summary>
/// errors holds the exceptions recorded during the run from both threads.
/// </summary>
public delegate void CompletedHandler(bool cancelled, IList<Exception> errors);
