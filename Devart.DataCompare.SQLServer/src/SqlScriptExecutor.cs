/*
 * Takes SQL text produced in steps, batches and statements and either runs it on a SQL Server
 * connection (SqlScriptExecutor) or writes it as a script (SqlScriptSaver). Each consumer has a
 * background task fed through a small ring of slots. Paired ManualResetEvents on each slot pass
 * ownership between the generating thread and that task. An empty slot is the signal that ends the
 * task's loop, and after a cancel Close deletes every LOB file reported through
 * OnLobFileGenerated. Progress is reported as the sum of step weights done divided by the sum of
 * all plan weights.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using Devart.Parallel;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
  #region SqlScriptExecutor

  internal sealed class SqlScriptExecutor : SqlScriptConsumer {
                                        
    /// <summary>
    /// Growth rounds lengths up to a multiple of this size with a bit mask, so it must stay a power
    /// of two; it counts chars, not bytes.
    /// </summary>
    public const int DefaultBufferSize = 4 * 1024 * 1024;

    /// <summary>
    /// Takes one connection from the target for the executor's lifetime and starts the execution
    /// task right away; that task blocks until the first batch is handed over. Both batch commands
    /// get the same connection and commandTimeout.
    /// </summary>
    public SqlScriptExecutor(ISqlScriptTarget liveSource, int commandTimeout) {
      if (liveSource == null) throw new ArgumentNullException("liveSource");
      this.liveSource = liveSource;

      connection = liveSource.GetConnection();
      // Hooked so that server info messages can advance the progress of a running backup batch;
      // Close unhooks it.
      connection.InfoMessage += new SqlInfoMessageEventHandler(connection_InfoMessage);

      curQuery = new char[DefaultBufferSize];
      curQueryLength = 0;

      // Two slots let a batch be set up in one while the other is still owned by the execution
      // thread. setupIndex and execIndex both start at 0 and pre-increment, so each side uses slot
      // 1 first, then 0, 1 and so on in lockstep.
      execBatches = new ExecBatch[2];
      for (int i = 0; i < execBatches.Length; i++) {
        execBatches[i] = new ExecBatch();
        execBatches[i].Command.Connection = connection;
        execBatches[i].Command.CommandTimeout = commandTimeout;
      }

      execTask = new AsyncTask(ExecuteRoutine);
      execTask.Start();

      allLobFiles = new List<string>();
    }

    public string CurQuery {
      get { return new string(curQuery); }
    }

    public bool DeleteLobFiles {
      get { return deleteLobFiles; }
      set { deleteLobFiles = value; }
    }

    public bool ContinueOnError {
      get { return continueOnError; }
      set { continueOnError = value; }
    }
    
    /// <summary>
    /// Sums the step weights; for example, weights 10, 30 and 60 give 100, the denominator of
    /// TotalProgress.
    /// </summary>
    public override void SetPlan(IList<SqlDataSyncStep> steps) {
      long totalWeight = 0;
      for (int i = 0; i < steps.Count; i++)
        totalWeight += steps[i].Weight;

      plan = steps;
      allStepsWeight = totalWeight;
    }

    /// <summary>
    /// Generation progress restarts at 0 for each step; EndBatch uses lastStepGenProgress to
    /// curStepGenProgress as the span a batch covers.
    /// </summary>
    public override void StartStep(SqlDataSyncStep step) {
      curStep = step;
      lastStepGenProgress = 0;
      curStepGenProgress = 0;
    }
    
    public override void FinishStep() {
      curStep = null;
      lastStepGenProgress = 0;
      curStepGenProgress = 0;
    }
    
    public override void BeginBatch() {
    }
    
    /// <summary>
    /// Hands the accumulated text to the execution thread. It returns only after that thread has
    /// finished this very batch, because of the final WaitExecComplete.
    /// </summary>
    public override void EndBatch() {
      ExecBatch execBatch = NextSetupBatch();
      try {
        // Swapped under the lock because OnLobFileGenerated adds to the same list under it; the
        // batch now owns these files, and ExecuteBatch may delete them after running.
        lock (this) {
          execBatch.LobFiles = lobFileList;
          lobFileList = null; 
        }

        try {
          execBatch.Command.CommandText = new string(curQuery, 0, curQueryLength);
        } catch (OutOfMemoryException) {
          for (int i = 0; i < GC.MaxGeneration; i++)
            GC.Collect();
          execBatch.Command.CommandText = new string(curQuery, 0, curQueryLength);
        }

        execBatch.Step = curStep;
        // For example, lastStepGenProgress 200 and curStepGenProgress 500 make this batch worth
        // 300 once it has executed.
        execBatch.StartProgress = lastStepGenProgress;
        execBatch.FinishProgress = curStepGenProgress;

        // Must come after every field is set, since the execution thread reads them as soon as its
        // wait ends.
        execBatch.OnSetupDone();
      } catch (Exception e) {
        if (ErrorHandler != null)
          ErrorHandler(this, e, curStep, false);
        Cancel();
        execBatch.Command.CommandText = string.Empty;
        execBatch.OnSetupDone();        
      }

      // A buffer grown past 16M chars is replaced by a fresh default-sized one, so one huge batch
      // does not hold its memory for the rest of the run.
      if (curQuery.Length > 16 * 1024 * 1024)
        curQuery = new char[DefaultBufferSize];
      curQueryLength = 0;
      statementCounter = 0;
      currentBatchSize = 0;
      // The next batch's span starts where this one's ended.
      lastStepGenProgress = curStepGenProgress;

      execBatch.WaitExecComplete();
    }

    /// <summary>
    /// Statements in one batch are joined with ';', written before every statement but the first.
    /// </summary>
    public override void BeginStatement() {
      if (statementCounter > 0)
        Out(";");
    }

    public override void EndStatement() {
      statementCounter++;
      currentStatementSize = 0;
    }

    public override SqlScriptConsumer Out(string codeSnippet) {
      if (string.IsNullOrEmpty(codeSnippet))
        return this;

      // Rounds the needed length up to whole blocks. For example, 4,000,000 used plus a
      // 500,000-char snippet gives 4,500,000 + 4,194,303 = 8,694,303, masked down to 8,388,608,
      // which is two blocks.
      int numBuffers = curQueryLength + codeSnippet.Length + DefaultBufferSize - 1;
      numBuffers &= ~(DefaultBufferSize - 1);
      if (numBuffers > curQuery.Length) {
        try {
          Array.Resize<char>(ref curQuery, numBuffers);
        } catch (OutOfMemoryException) {
          for (int i = 0; i < GC.MaxGeneration; i++)
            GC.Collect();
          Array.Resize<char>(ref curQuery, numBuffers);
        }

      }
      // Copies the snippet's UTF-16 chars as raw bytes (2 per char) right after curQueryLength,
      // using the 64-bit routine when pointers are 8 bytes.
      unsafe {
        fixed (char* data = codeSnippet) {
          fixed (char* dataPtr = curQuery) {
            if (IntPtr.Size > 4)
              MemoryCopy.CopyBlock64Bit((byte*)data, (byte*)(&dataPtr[curQueryLength]), codeSnippet.Length * 2);
            else
              MemoryCopy.CopyBlock((byte*)data, (byte*)(&dataPtr[curQueryLength]), codeSnippet.Length * 2);
          }
        }
      }
      curQueryLength += codeSnippet.Length;
      currentBatchSize += codeSnippet.Length;
      currentStatementSize += codeSnippet.Length;

      return this;
    }

    /// <summary>
    /// Same growth and copy as the string overload, taking count chars of codeSnippet starting at
    /// offset.
    /// </summary>
    public override SqlScriptConsumer Out(char[] codeSnippet, int offset, int count) {
      if (count == 0)
        return this;

      int numBuffers = curQueryLength + count + DefaultBufferSize - 1;
      numBuffers &= ~(DefaultBufferSize - 1);
      if (numBuffers > curQuery.Length) {
        try {
          Array.Resize<char>(ref curQuery, numBuffers);
        } catch (OutOfMemoryException) {
          for (int i = 0; i < GC.MaxGeneration; i++)
            GC.Collect();
          Array.Resize<char>(ref curQuery, numBuffers);
        }
      }

      unsafe {
        fixed (char* data = codeSnippet) {
          fixed (char* dataPtr = curQuery) {
            if (IntPtr.Size > 4)
              MemoryCopy.CopyBlock64Bit((byte*)(&data[offset]), (byte*)(&dataPtr[curQueryLength]), count * 2);
            else
              MemoryCopy.CopyBlock((byte*)(&data[offset]), (byte*)(&dataPtr[curQueryLength]), count * 2);
          }
        }
      }
      curQueryLength += count;
      currentBatchSize += count;
      currentStatementSize += count;

      return this;
    }

    /// <summary>
    /// Each file goes to the pending list for the next batch and also to allLobFiles, which Close
    /// uses for cleanup after a cancel.
    /// </summary>
    public override void OnLobFileGenerated(string filePath) {
      lock (this) {
        if (lobFileList == null)
          lobFileList = new List<string>();
        lobFileList.Add(filePath);
        allLobFiles.Add(filePath);
      }
    }

    public override int CurrentBatchSize {
      get { return currentBatchSize; }
    }

    public override int CurrentStatementSize {
      get { return currentStatementSize; }
    }

    public override void OnStepGenProgress(long progress) {
      curStepGenProgress = progress;
    }

    /// <summary>
    /// Reads the running batch under the same lock ExecuteRoutine uses, so its progress and
    /// totalProgress agree. While no batch runs, the last executed step is reported with step
    /// progress 0.
    /// </summary>
    public override SqlScriptConsumingProgress GetProgress() {
      SqlScriptConsumingProgress res = new SqlScriptConsumingProgress();

      lock (this) {
        ExecBatch execBatch = curExecBatch;
        res.Plan = plan;
        res.CurStep = execBatch == null ? lastExecStep : execBatch.Step;
        res.CurStepProgress = execBatch == null ? 0 : execBatch.Progress;
        // For example, totalProgress 400 plus a batch at Progress 650 from StartProgress 500, over
        // a weight sum of 1000, gives 0.55.
        res.TotalProgress = (float)(totalProgress + (execBatch == null ? 0 : execBatch.Progress - execBatch.StartProgress)) / (float)allStepsWeight;
      }
      return res;
    }

    /// <summary>
    /// The flag ends the execution loop; cancelling the running command interrupts the call already
    /// on the server.
    /// </summary>
    public override void Cancel() {
      isCanceled = true;

        lock (this) {
          if (curExecBatch != null)
            curExecBatch.Command.Cancel();
        }

    }

    public override void Close() {
      // An empty batch is queued only while the execution thread is waiting, which wakes it up and
      // makes it leave its loop.
      // A task that is queued but not yet picked up by a worker is Starting; it runs its loop
      // all the same, so it is told to stop too.
      if (!isCanceled && execTask != null && (execTask.State == TaskState.Starting || execTask.State == TaskState.Running)) {
        ExecBatch execBatch = NextSetupBatch();
        execBatch.Step = null;
        execBatch.StartProgress = 0;
        execBatch.FinishProgress = 0;
        execBatch.Command.CommandText = string.Empty;
        execBatch.OnSetupDone();

        // The batch before the stop signal may still be running; the connection is released only
        // after the execution thread has left its loop.
        if (!execTask.IsCompleted)
          execTask.AsyncWaitHandle.WaitOne();
      }

      if (connection != null) {
        connection.InfoMessage -= new SqlInfoMessageEventHandler(connection_InfoMessage);
        // Runs only after a cancel and on an open connection; errors from the rollback attempt are
        // swallowed so the connection is still released.
        if (isCanceled && (connection.State & ConnectionState.Open) == ConnectionState.Open) {
          // we need to rollback the transaction, since command.Cancel won't cancel long transactions
          using (SqlCommand setupCommand = connection.CreateCommand()) {
            setupCommand.CommandTimeout = execBatches[0].Command.CommandTimeout;
            setupCommand.CommandText = "IF @@TRANCOUNT>0 ROLLBACK";
            try {
              setupCommand.ExecuteNonQuery();
            } catch {
            }
          }
        }
        // Nulling the field makes a later Close, such as the one in Dispose, skip this block.
        liveSource.ReleaseConnection(connection);
        connection = null;
      }

      // After a cancel, every LOB file generated during the run is removed, including those of
      // batches that did run; delete errors are ignored.
      if (isCanceled) {
        for (int i = 0; i < allLobFiles.Count; i++) {
          string lobFile = allLobFiles[i];
          try {
            if (File.Exists(lobFile))
              File.Delete(lobFile);
          } catch {
          }
        }
        allLobFiles.Clear();
      }
    }

    /// <summary>
    /// Close runs first so the execution task is stopped and the connection released before the
    /// references are dropped.
    /// </summary>
    public override void Dispose() {
      Close();

      execBatches = null;
      execTask = null;
      curQuery = null;
    }
    
    #region Implementation

    /// <summary>
    /// One hand-over slot between the setup thread and the execution thread. Its fields are written
    /// only by the side that currently owns it, as the two events decide.
    /// </summary>
    class ExecBatch : IDisposable {

      public SqlCommand Command;
      public List<string> LobFiles;

      public SqlDataSyncStep Step;
      public long StartProgress;
      public long FinishProgress;
      /// <summary>
      /// Moves from StartProgress toward FinishProgress while the batch runs, in steps from backup
      /// messages, and is set to FinishProgress when the batch completes.
      /// </summary>
      public long Progress;

      // event from the setup thread to execution one
      private System.Threading.ManualResetEvent setupDoneEvent;
      // event from the execution thread to setup one
      private System.Threading.ManualResetEvent execCompleteEvent;

      public ExecBatch() {
        Command = new SqlCommand();
        setupDoneEvent = new System.Threading.ManualResetEvent(false);
        // Completion starts signalled so that a fresh slot can be taken for setup without waiting.
        execCompleteEvent = new System.Threading.ManualResetEvent(true);
      }

      public void Dispose() {
        if (Command != null) {
          Command.Dispose();
          Command = null;
        }

        if (setupDoneEvent != null) {
          setupDoneEvent.Close();
          setupDoneEvent = null;
        }
        if (execCompleteEvent != null) {
          execCompleteEvent.Close();
          execCompleteEvent = null;
        }
      }

      /// <summary>
      /// Completion is reset before setup-done is raised, so a later NextSetupBatch on this slot
      /// blocks until the execution thread releases it.
      /// </summary>
      public void OnSetupDone() {
        execCompleteEvent.Reset();
        setupDoneEvent.Set();
      }

      public void OnExecComplete() {
        setupDoneEvent.Reset();
        execCompleteEvent.Set();
      }

      public void WaitSetupDone() {
        setupDoneEvent.WaitOne();
      }

      public void WaitExecComplete() {
        execCompleteEvent.WaitOne();
      }
    }

    /// <summary>
    /// Advances to the next slot and blocks until the execution thread is finished with it.
    /// </summary>
    private ExecBatch NextSetupBatch() {
      if (++setupIndex == execBatches.Length)
        setupIndex = 0;
      ExecBatch execBatch = execBatches[setupIndex];
      execBatch.WaitExecComplete();
      return execBatch;
    }

    //only for one execution thread!
    private ExecBatch NextExecBatch() {
      if (++execIndex == execBatches.Length)
        execIndex = 0;
      ExecBatch execBatch = execBatches[execIndex];
      execBatch.WaitSetupDone();
      return execBatch;
    }

    /// <summary>
    /// Waits for each slot in turn and publishes it as curExecBatch so progress and Cancel can see
    /// it, then runs it. In finally it credits the batch's span to totalProgress and releases the
    /// slot, even if execution threw.
    /// </summary>
    private object ExecuteRoutine(AsyncTask task) {
      try {

        while (!isCanceled) {
          ExecBatch execBatch = NextExecBatch();
          
          lock(this) {
            execBatch.Progress = execBatch.StartProgress;
            curExecBatch = execBatch;
          }
          
          try {
            // A false result ends the loop: the empty stop text, a canceled run, or an error that
            // is not ignored.
            if (!ExecuteBatch(execBatch))
              break;
          } finally {
            lock(this) {
              execBatch.Progress = execBatch.FinishProgress;
              totalProgress += (execBatch.FinishProgress - execBatch.StartProgress);
              lastExecStep = execBatch.Step;
              curExecBatch = null;
            }
            // Released only after curExecBatch is cleared and progress is counted, so EndBatch
            // resumes with this batch already included in the totals.
            execBatch.OnExecComplete();
          }
        }

      } catch (Exception e) {
        if (ErrorHandler != null)
          ErrorHandler(this, e, null, false);
        Cancel();
      }

      return null;
    }

    /// <summary>
    /// Runs one batch and returns false to end the execution loop. The outer finally runs on every
    /// path, including the stop signal, so the batch's LOB files are handled and execBatchCounter
    /// counts every call.
    /// </summary>
    private bool ExecuteBatch(ExecBatch batch) {
      try {

      SqlCommand command = batch.Command;
      // This check comes before any use of batch.Step, because the stop batch queued by Close has
      // no step.
      if (string.IsNullOrEmpty(command.CommandText))
        return false;

      // The copy-database text runs on a separate connection to master, opened and disposed here.
      // batch.Command is swapped to that command while it runs, so Cancel, which cancels
      // curExecBatch.Command, reaches it; the original command is restored in finally.
      if (batch.Step.Type == SqlDataSyncStepType.CopyDatabase) {
        try {
                    using (var masterConnection = liveSource.GetConnection("master"))
                    {
                        masterConnection.Open();
                        using (SqlCommand backupCommand = masterConnection.CreateCommand())
                        {
                            backupCommand.CommandText = batch.Command.CommandText;
                            
                            batch.Command = backupCommand;
                            try
                            {
                                using (SqlDataReader reader = backupCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                                {
                                    do
                                    {
                                    } while (reader.Read());
                                }
                            }
                            finally
                            {
                                batch.Command = command;
                            }
                        }
                    }
        } catch (Exception e) {
                    // An error after a cancel is the expected result of that cancel, so it is not
                    // reported.
                    if (isCanceled)
                    {
                        return false;
                    }

          if (ErrorHandler != null)
            ErrorHandler(this, e, batch.Step, false);
          Cancel();
                    return false;
        }
        return true;
      }
      
      // open the connection before the first batch
      if (execBatchCounter == 0 && (connection.State & ConnectionState.Open) != ConnectionState.Open) {
                        try
                        {
                            connection.Open();
                        }
                        catch (Exception e)
                        {
                            if (ErrorHandler != null)
                                ErrorHandler(this, e, batch.Step, false);
                            Cancel();
                            return false;
                        }
                      
            // A cancel that arrived while the connection was opening ends the loop before any
            // statement runs.
            if (isCanceled)
              return false; 
      }
      
      try {
          {
                        try
                        {
                            // Any rows the batch returns are read and dropped.
                            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                            {
                                if (reader != null)
                                {
                                    do
                                    {
                                    } while (reader.Read());
                                }
                            }
              
                        } catch(Exception e) {

                            if (isCanceled)
                                return false;

                            // With ContinueOnError the error is reported as ignorable and the loop
                            // goes on, except in the SetupSession step, whose failure always
                            // cancels the run.
                            bool ignoreError = continueOnError && batch.Step.Type != SqlDataSyncStepType.SetupSession;

                            if (ErrorHandler != null)
                            {
                                string query = command.CommandText;
                                // Only the first 16384 chars of the failing query go into the
                                // message, followed by "...", so a multi-megabyte batch does not
                                // flood the error text.
                                if (query.Length > 16384)
                                    query = query.Substring(0, 16384) + "...";

                                string msg = string.Format("{0}\nQuery: {1}", e.Message, query);
                                Exception wrappedEx = new InvalidOperationException(msg, e);
                                ErrorHandler(this, wrappedEx, batch.Step, ignoreError);
                            }

                            if (!ignoreError)
                            {
                                Cancel();
                                return false;
                            }
                        }
                    }
                    }
                    finally
        {
          // Clearing the text drops the batch string and leaves the slot empty for its next setup.
          command.CommandText = null;
        }
      } finally {
        if (batch.LobFiles != null) {
          // Files are deleted right after their batch only when DeleteLobFiles is set; otherwise
          // they remain unless a cancel removes them in Close.
          if (deleteLobFiles) {
            for (int i = 0; i < batch.LobFiles.Count; i++)
              try {
                File.Delete(batch.LobFiles[i]);
              } catch {
              }
          }
          batch.LobFiles = null;
        }
        execBatchCounter++;
      }

      return true;

    }

    /// <summary>
    /// Can fire while a batch runs, so curExecBatch is read once into a local, because the volatile
    /// field may be cleared at any moment.
    /// </summary>
    void connection_InfoMessage(object sender, SqlInfoMessageEventArgs e) {

      ExecBatch execBatch = curExecBatch;
      // Only backup steps parse messages. A line counts as a percentage when it is at most 50
      // chars, has no comma after its first char, and starts with one to three digits followed by
      // a space; values outside 0 to 100 are skipped.
      if (execBatch != null && execBatch.Step != null && execBatch.Step.Type == SqlDataSyncStepType.BackupDatabase) {

        // backup progress
        string msg = e.Message;
        StringReader reader = new StringReader(msg);
        string line;
        while((line = reader.ReadLine()) != null) {
          if (line.Length > 50 || line.IndexOf(',') > 0)
            continue;

          int percentIndex = line.IndexOf(' ');
          if (percentIndex < 0 || percentIndex > 3)
            continue;

          bool t = false;
          for (int i = 0; i < percentIndex; i++) {
            if (!char.IsDigit(line[i])) {
              t = true;
              break;
            }
          }
          if (t)
            continue;

          int progress;
          if (int.TryParse(line.Substring(0, percentIndex), out progress)) {
            if (progress < 0 || progress > 100)
              continue;
                          
            // For example, 45 with StartProgress 1000 and FinishProgress 3000 gives 1000 + 45 *
            // 2000 / 100 = 1900. Multiplying before dividing keeps small spans from truncating to
            // 0.
            execBatch.Progress = execBatch.StartProgress + progress * (execBatch.FinishProgress-execBatch.StartProgress)/100;           
          }
        }

      }

    }

    #endregion

    #region Fields

    private bool deleteLobFiles;
    private bool continueOnError;

    // object to work with
    private ISqlScriptTarget liveSource;
    /// <summary>
    /// Held from the constructor until Close returns it through liveSource.ReleaseConnection.
    /// </summary>
    private SqlConnection connection;
    // query buffer
    private char[] curQuery;
    /// <summary>
    /// Number of chars in use; curQuery.Length is only the capacity.
    /// </summary>
    private int curQueryLength;

    // execution
    private ExecBatch[] execBatches;
    // index of the last executed batch
    private int execIndex;
    // index of the last setup batch
    private int setupIndex;
    // execute routine
    private AsyncTask execTask;

    // setup
    //   current step to be executed
    private SqlDataSyncStep curStep;
    // counters of executed statements and batches
    private int statementCounter;
    private int currentBatchSize;
    private int currentStatementSize;
    // lob files
    List<string> lobFileList;
    /// <summary>
    /// Kept only for the cleanup Close does after a cancel.
    /// </summary>
    private List<string> allLobFiles;

    // cancelation
    private volatile bool isCanceled;

    // progress
    private volatile ExecBatch curExecBatch;
    private volatile SqlDataSyncStep lastExecStep; // last executed step
    //   counter of executed batches
    private int execBatchCounter;
    //   plan of execution: list of steps
    private IList<SqlDataSyncStep> plan;
    //   weights of all steps in sum
    private long allStepsWeight;
    //   weights of fully executed and generated steps
    private long totalProgress;
    // dirty hack:
    //   we need to ignore generation progress until the batch is really ... generated
    private long lastStepGenProgress;
    /// <summary>
    /// Latest value from OnStepGenProgress; EndBatch copies it into lastStepGenProgress.
    /// </summary>
    private long curStepGenProgress;

    #endregion

  }

  #endregion

  #region SqlScriptSaver

  /// <summary>
  /// Writes the generated SQL as a GO-separated script, either to a file, to a zip entry, or to a
  /// caller's TextWriter, through three buffers drained by a write task.
  /// </summary>
  internal sealed class SqlScriptSaver : SqlScriptConsumer {

    public SqlScriptSaver(string filePath, Encoding encoding, bool appendOutput, bool zipFile, string zipName, object packageObject) {
      if (string.IsNullOrEmpty(filePath))
        throw new ArgumentNullException("filePath");

      string saveFileName = Path.GetFileName(filePath);
      if (zipFile) {
        // For example, filePath out/sync.sql with zipName pack becomes out/pack.zip, and the entry
        // is still named sync.sql; without zipName the file becomes out/sync.zip.
        if (!string.IsNullOrEmpty(zipName))
          filePath = Path.Combine(Path.GetDirectoryName(filePath), Path.ChangeExtension(zipName, ".zip"));
        else
          filePath = Path.ChangeExtension(filePath, ".zip");

      }
      // The read-only flag is cleared so the existing file can be overwritten or appended to.
      if (File.Exists(filePath)) {
        FileAttributes attr = File.GetAttributes(filePath);
        if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
          attr &= ~FileAttributes.ReadOnly;
          File.SetAttributes(filePath, attr);
        }
      }
      if (encoding == null)
        encoding = Encoding.Default;

      // A plain file is appended to or truncated according to appendOutput; FileShare.Read lets
      // others read it while it is being written.
      Stream output;
      if (!zipFile)
        output = new FileStream(filePath, appendOutput ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read, MemoryCopy.CalcBestBufferSize(filePath));
      else {

        this.packageObject = packageObject;

        ZipStream package;
        // Without a supplied package, a new ZipStream is created with Deflate at level 9 and owned
        // by this saver, which disposes it in Dispose. A supplied package is only borrowed, so
        // several savers can add entries to one archive.
        if (packageObject == null) {
          package = new ZipStream(File.Open(filePath, appendOutput ? FileMode.OpenOrCreate : FileMode.Create));
          package.SetCompressionLevel(9);
          package.SetCompressionMethod(CompressionMethod.Deflated);
          this.packageObject = package;
          disposePackageObject = true;
        }
        else
          package = (ZipStream)this.packageObject;

        package.AddEntry(saveFileName);
        // Text reaches the new entry through a DelegatingStream over the package.
        output = new DelegatingStream(package);
      }
      this.output = new StreamWriter(output, encoding);

      Initialize();

    }

    /// <summary>
    /// Dispose also disposes this writer, since it becomes output.
    /// </summary>
    public SqlScriptSaver(TextWriter textWriter) {
      if (textWriter == null)
        throw new ArgumentNullException("textWriter");

      this.output = textWriter;

      Initialize();
    }

    /// <summary>
    /// A flush threshold of 1M chars and three buffers let generation run ahead of the writer by up
    /// to two full buffers. noTransaction starts true, so no error-check tails are written before a
    /// BeginTransaction step finishes.
    /// </summary>
    private void Initialize() {
      this.flushThreshold = 1024 * 1024;
      this.noTransaction = true;
      this.allLobFiles = new List<string>();

      this.writeBuffers = new Buffer[3];
      for (int i = 0; i < this.writeBuffers.Length; i++)
        this.writeBuffers[i] = new Buffer();
      this.writeTask = new AsyncTask(WriteRoutine);
      this.writeTask.Start();
    }

    /// <summary>
    /// Close drains all queued text before output is disposed; the package is disposed last and
    /// only when this saver created it.
    /// </summary>
    public override void Dispose() {
      Close();

      if (output != null) {
        output.Dispose();
        output = null;
      }

      if (packageObject != null) {
        if (disposePackageObject)
          ((ZipStream)packageObject).Dispose();
        packageObject = null;
      }
    }

    public override void SetPlan(IList<SqlDataSyncStep> steps) {
      long totalWeight = 0;
      for (int i = 0; i < steps.Count; i++)
        totalWeight += steps[i].Weight;

      this.plan = steps;
      this.allStepsWeight = totalWeight;
    }

    /// <summary>
    /// lastStep outlives FinishStep, so GetProgress keeps reporting the step. The open buffer is
    /// retagged, so a write error in it is reported under the newest step.
    /// </summary>
    public override void StartStep(SqlDataSyncStep step) {
      curStep = step;
      lastStep = step;
      curStepProgress = 0;

      if (currentWriteBuffer != null)
        currentWriteBuffer.Step = step;
    }
    
    /// <summary>
    /// After a BeginTransaction step, batches get error-check tails; after a CommitTransaction step
    /// they stop. Batches ended before the commit step's FinishStep still see the transaction as
    /// open.
    /// </summary>
    public override void FinishStep() {
      if (curStep.Type == SqlDataSyncStepType.BeginTransaction)
        noTransaction = false;
      if (curStep.Type == SqlDataSyncStepType.CommitTransaction)
        noTransaction = true;
      
      curStep = null;
      curStepProgress = 0;

      if (currentWriteBuffer != null)
        currentWriteBuffer.Step = null;
    }

    /// <summary>
    /// Separates batches with a blank line, and puts a warning before the copy-database statement
    /// because it is not run from this script.
    /// </summary>
    public override void BeginBatch() {
      // out a separator to make all GO separated batched
      if (batchCounter > 0)
        InternalOut("\r\n\r\n");
      if (curStep.Type == SqlDataSyncStepType.CopyDatabase)
        InternalOut("--  WARNING: to make a backup copy of the database please connect to [master] database and execute this statement:\r\n");
      currentBatchSize = 0;
    }

    /// <summary>
    /// The copy batch gets no GO because its text is written commented out. Inside a transaction,
    /// each batch is followed by a check that rolls back and sets NOEXEC ON on error, so the rest
    /// of the script compiles but does not run; the commit step's batch sets NOEXEC OFF again.
    /// </summary>
    public override void EndBatch() {
      if (curStep.Type != SqlDataSyncStepType.CopyDatabase) {
        InternalOut("\r\nGO");

        if (!noTransaction) {
          if (curStep.Type == SqlDataSyncStepType.CommitTransaction)
            InternalOut("\r\nSET NOEXEC OFF\r\nGO");
          else
            InternalOut("\r\nIF @@ERROR<>0 OR @@TRANCOUNT=0 " + 
                        "BEGIN IF @@TRANCOUNT>0 ROLLBACK SET NOEXEC ON END" + 
                        "\r\nGO");
        }
      }

      batchCounter++;
      statementCounter = 0;
      currentBatchSize = 0;
    }

    /// <summary>
    /// Statements in a batch are separated by line breaks.
    /// </summary>
    public override void BeginStatement() {
      if (statementCounter > 0)
        InternalOut("\r\n");

      currentStatementSize = 0;
    }

    public override void EndStatement() {
      statementCounter++;
      currentStatementSize = 0;
    }

    public override SqlScriptConsumer Out(string codeSnippet) {
      if (string.IsNullOrEmpty(codeSnippet))
        return this;
      // a dirty check
      if (curStep != null) {
        // Inside a transaction, every snippet of the commit step is replaced by a conditional
        // COMMIT, so the script commits only if the transaction survived. Copy-database text is
        // turned into a comment.
        if (curStep.Type == SqlDataSyncStepType.CommitTransaction && !noTransaction)
          codeSnippet = "IF @@TRANCOUNT>0 COMMIT";
        else if (curStep.Type == SqlDataSyncStepType.CopyDatabase)
          codeSnippet = "--  " + codeSnippet;
      }
      InternalOut(codeSnippet);
      return this;
    }

    public override SqlScriptConsumer Out(char[] codeSnippet, int offset, int count) {
      if (count == 0)
        return this;

      // Same commit replacement as the string overload, for char ranges.
      if (curStep != null && curStep.Type == SqlDataSyncStepType.CommitTransaction && !noTransaction)
        InternalOut("IF @@TRANCOUNT>0 COMMIT");
      else
        InternalOut(codeSnippet, offset, count);

      return this;
    }

    public override void OnLobFileGenerated(string filePath) {
      allLobFiles.Add(filePath);
    }

    /// <summary>
    /// Takes a buffer on first use. It may block in NextSetupBuffer until the writer frees one.
    /// </summary>
    private void InternalOut(string codeSnippet) {

      if (currentWriteBuffer == null) {
        currentWriteBuffer = NextSetupBuffer();
        currentWriteBuffer.Step = curStep;
      }

      // For example, with 900,000 chars buffered, a 200,000-char snippet exceeds 1,048,576, so the
      // full buffer is queued and the snippet starts a new one. An empty buffer always accepts the
      // snippet, however long.
      if (currentWriteBuffer.QueryLength > 0 && currentWriteBuffer.QueryLength + codeSnippet.Length > flushThreshold) {
        // queue current query
        currentWriteBuffer.OnSetupDone();
        currentWriteBuffer = NextSetupBuffer();
        currentWriteBuffer.Step = curStep;
      }

      // For example, an empty buffer and a 3,000,000-char snippet give 3,000,000 + 1,048,575 =
      // 4,048,575, masked down to 3,145,728, which is three blocks.
      int numBuffers = currentWriteBuffer.QueryLength + codeSnippet.Length + Buffer.DefaultSize - 1;
      numBuffers &= ~(Buffer.DefaultSize - 1);
      if (currentWriteBuffer.Query == null || numBuffers > currentWriteBuffer.Query.Length) {
        try {
          Array.Resize<char>(ref currentWriteBuffer.Query, numBuffers);
        } catch (OutOfMemoryException) {
          for (int i = 0; i < GC.MaxGeneration; i++)
            GC.Collect();
          Array.Resize<char>(ref currentWriteBuffer.Query, numBuffers);
        }
      }

      // fast arrays copy
      unsafe {
        fixed (char* data = codeSnippet) {
          fixed (char* dataPtr = currentWriteBuffer.Query) {
            if (IntPtr.Size > 4)
              MemoryCopy.CopyBlock64Bit((byte*)data, (byte*) (&dataPtr[currentWriteBuffer.QueryLength]), codeSnippet.Length * 2);
            else
              MemoryCopy.CopyBlock((byte*)data, (byte*)(&dataPtr[currentWriteBuffer.QueryLength]), codeSnippet.Length * 2);
          }
        }
      }

      currentWriteBuffer.QueryLength += codeSnippet.Length;
      currentBatchSize += codeSnippet.Length;
      currentStatementSize += codeSnippet.Length;
    }

    /// <summary>
    /// Same buffering, threshold and copy as the string overload, for count chars from offset.
    /// </summary>
    private void InternalOut(char[] codeSnippet, int offset, int count) {
      if (currentWriteBuffer == null) {
        currentWriteBuffer = NextSetupBuffer();
        currentWriteBuffer.Step = curStep;
      }

      if (currentWriteBuffer.QueryLength > 0 && currentWriteBuffer.QueryLength + count > flushThreshold) {
        // queue current query
        currentWriteBuffer.OnSetupDone();
        currentWriteBuffer = NextSetupBuffer();
        currentWriteBuffer.Step = curStep;
      }

      int numBuffers = currentWriteBuffer.QueryLength + count + Buffer.DefaultSize - 1;
      numBuffers &= ~(Buffer.DefaultSize - 1);
      if (currentWriteBuffer.Query == null || numBuffers > currentWriteBuffer.Query.Length) {
        try {
          Array.Resize<char>(ref currentWriteBuffer.Query, numBuffers);
        } catch (OutOfMemoryException) {
          for (int i = 0; i < GC.MaxGeneration; i++)
            GC.Collect();
          Array.Resize<char>(ref currentWriteBuffer.Query, numBuffers);
        }
      }

      // fast arrays copy
      unsafe {
        fixed (char* data = codeSnippet) {
          fixed (char* dataPtr = currentWriteBuffer.Query) {
            if (IntPtr.Size > 4)
              MemoryCopy.CopyBlock64Bit((byte*)(&data[offset]), (byte*)(&dataPtr[currentWriteBuffer.QueryLength]), count * 2);
            else
              MemoryCopy.CopyBlock((byte*)(&data[offset]), (byte*)(&dataPtr[currentWriteBuffer.QueryLength]), count * 2);
          }
        }
      }

      currentWriteBuffer.QueryLength += count;
      currentBatchSize += count;
      currentStatementSize += count;
    }

    public override int CurrentBatchSize {
      get { return currentBatchSize; }
    }

    public override int CurrentStatementSize {
      get { return currentStatementSize; }
    }

    /// <summary>
    /// Adds only the change since the last report: going from 300 to 500 adds 200 to totalProgress.
    /// </summary>
    public override void OnStepGenProgress(long progress) {
      totalProgress += progress - curStepProgress;
      curStepProgress = progress;
    }

    /// <summary>
    /// Counts generated progress, not written progress.
    /// </summary>
    public override SqlScriptConsumingProgress GetProgress() {
      return new SqlScriptConsumingProgress() {
        Plan = this.plan,
        CurStep = lastStep,
        CurStepProgress = curStepProgress,
        TotalProgress = (float)totalProgress / (float)allStepsWeight
      };
    }

    /// <summary>
    /// Cancelling the task makes WriteRoutine's state checks end its loop; the flag triggers LOB
    /// cleanup in Close.
    /// </summary>
    public override void Cancel() {
      writeTask.Cancel();
      isCanceled = true;
    }

    /// <summary>
    /// The partly filled buffer is queued first so its text is written before the stop signal.
    /// </summary>
    public override void Close() {
      if (currentWriteBuffer != null) {
        currentWriteBuffer.OnSetupDone();
        currentWriteBuffer = null;
      }

      // An empty buffer is the stop signal for WriteRoutine. Close then waits until every queued
      // buffer has been written.
      // Starting counts as running: a write task not yet picked up by a worker would otherwise
      // miss the stop signal, and the script would be closed before it is written.
      if (writeTask != null && (writeTask.State == TaskState.Starting || writeTask.State == TaskState.Running)) {
        // closing write operations
        Buffer buffer = NextSetupBuffer();
        // A zero QueryLength is what WriteRoutine reads as the stop signal.
        buffer.QueryLength = 0;
        buffer.OnSetupDone();
        
        if (!writeTask.IsCompleted)
          writeTask.AsyncWaitHandle.WaitOne();
      }

      // Same cleanup as the executor: after a cancel, all generated LOB files are deleted and
      // delete errors are ignored.
      if (isCanceled) {
        for (int i = 0; i < allLobFiles.Count; i++) {
          string lobFile = allLobFiles[i];
          try {
            if (File.Exists(lobFile))
              File.Delete(lobFile);
          } catch {
          }
        }
        allLobFiles.Clear();
      }
    }

    #region Implementation

    /// <summary>
    /// Advances around the three buffers and blocks until the writer has released the next one.
    /// </summary>
    private Buffer NextSetupBuffer() {
      if (++setupIndex == writeBuffers.Length)
        setupIndex = 0;
      Buffer buffer = writeBuffers[setupIndex];
      buffer.WaitWriteComplete();
      return buffer;
    }

    /// <summary>
    /// Used only by the write task; blocks until the generator queues the next buffer.
    /// </summary>
    private Buffer NextWriteBuffer() {
      if (++writeIndex == writeBuffers.Length)
        writeIndex = 0;
      Buffer buffer = writeBuffers[writeIndex];
      buffer.WaitSetupDone();
      return buffer;
    }

    /// <summary>
    /// Writes queued buffers in ring order until the empty stop buffer or a cancel arrives. The
    /// finally resets each buffer and releases it to the generator.
    /// </summary>
    private object WriteRoutine(AsyncTask task) {
      try {
        while (task.State != TaskState.Cancelled) {
          Buffer buffer = NextWriteBuffer();
          if (buffer.QueryLength == 0 || task.State == TaskState.Cancelled)
            break;

          try {
            output.Write(buffer.Query, 0, buffer.QueryLength);
          } catch (Exception e) {
            // A write error after a cancel is expected and is not reported.
            if (isCanceled) {
              buffer.OnWriteComplete();
              return null;
            }

            if (ErrorHandler != null)
              ErrorHandler(this, e, buffer.Step, false);
            Cancel();
            buffer.OnWriteComplete();
            break;
          } finally {
            // A buffer grown past 16M chars is replaced by a 1M one so its memory is not held for
            // the rest of the run.
            if (buffer.Query != null && buffer.Query.Length > 16 * 1024 * 1024)
              buffer.Query = new char[1024*1024];
            buffer.QueryLength = 0;
            buffer.OnWriteComplete();
          }
        }
      } catch (Exception e) {
        if (ErrorHandler != null)
          ErrorHandler(this, e, null, false);
        Cancel();
      }

      return null;
    }

    /// <summary>
    /// One slot of the write ring; Query holds the text and QueryLength the chars in use.
    /// </summary>
    class Buffer : IDisposable {

      public const int DefaultSize = 1024 * 1024;

      private System.Threading.ManualResetEvent setupDoneEvent;
      private System.Threading.ManualResetEvent writeCompleteEvent;

      public char[] Query;
      public int QueryLength;
      public SqlDataSyncStep Step;

      public string CurQuery {
        get { return new string(Query); }
      }

      public Buffer() {
        Query = new char[DefaultSize];
        setupDoneEvent = new System.Threading.ManualResetEvent(false);
        // Write-complete starts signalled so each new buffer can be filled at once.
        writeCompleteEvent = new System.Threading.ManualResetEvent(true);
      }

      public void Dispose() {
        Query = null;

        if (setupDoneEvent != null) {
          setupDoneEvent.Close();
          setupDoneEvent = null;
        }
        if (writeCompleteEvent != null) {
          writeCompleteEvent.Close();
          writeCompleteEvent = null;
        }
      }

      // to be called by the setup thread
      public void OnSetupDone() {
        writeCompleteEvent.Reset();
        setupDoneEvent.Set();
      }

      // to be called by the write thread
      public void OnWriteComplete() {
        setupDoneEvent.Reset();
        writeCompleteEvent.Set();
      }

      // called by the write thread
      public void WaitSetupDone() {
        setupDoneEvent.WaitOne();
      }

      public void WaitWriteComplete() {
        writeCompleteEvent.WaitOne();
      }

    }

    #endregion

    #region Fields

    // misc. Save to file settings
    private bool noTransaction;

    // file related
    private TextWriter output;

    // package-related
    private object packageObject;
    /// <summary>
    /// True only when the constructor created the ZipStream itself.
    /// </summary>
    private bool disposePackageObject;

    // setup
    // current plan step
    private SqlDataSyncStep curStep;
    // last plan step
    private SqlDataSyncStep lastStep;

    // counters of plan, batches and statements
    private int batchCounter;
    /// <summary>
    /// Reset by EndBatch, so ';' is not involved here and line breaks start at the second statement
    /// of each batch.
    /// </summary>
    private int statementCounter;

    // maximum buffered text length before it is queued for writing
    private int flushThreshold;

    private int currentBatchSize;
    private int currentStatementSize;

    private List<string> allLobFiles;

    private volatile bool isCanceled;

    // write query
    private Buffer[] writeBuffers;
    private int writeIndex; // index of the last written buffer
    /// <summary>
    /// Index of the buffer last taken by the generator; starts at 0, so buffer 1 is used first.
    /// </summary>
    private int setupIndex;
    private AsyncTask writeTask;
    /// <summary>
    /// Null until the first output and again after Close queues it.
    /// </summary>
    private Buffer currentWriteBuffer;

    // progress states
    // plan of execution
    IList<SqlDataSyncStep> plan;
    // progress of current step
    private long curStepProgress;
    // weight of all steps
    private long allStepsWeight;
    // weight of sum of processed steps
    private long totalProgress;

    #endregion

  }

  #endregion
}
