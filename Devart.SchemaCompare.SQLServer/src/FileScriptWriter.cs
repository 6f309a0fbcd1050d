/*
 * Collects SQL script text on the caller's thread into a ring of three char buffers, which a
 * background task drains into a StreamWriter. That writer targets a file, a zip entry or a
 * supplied TextWriter. The caller drives it with WriteAction, BeginStatement, Append and
 * FlushBatch, and the writer adds GO separators and, between Begin and End actions, NOEXEC guards.
 * Buffers pass between the two threads through paired events. BeginBatch and Dispose queue a
 * length -1 sentinel and wait for the task to end. Progress comes from action weights and
 * per-action offsets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using Devart.Parallel;
using Devart.Streams;

internal sealed partial class FileScriptWriter : ScriptWriter, IDisposable
{
  /// <summary>
  /// Default capacity of each buffer, the hand-off threshold and the rounding unit in
  /// PrepareBuffer; it is 2^20, a power of two, which the mask rounding relies on.
  /// </summary>
  private const int DEFAULT_BUFFER_SIZE = 1048576;
  /// <summary>
  /// After being written, a buffer grown beyond this many characters is replaced with a
  /// default-size array, so one huge statement does not keep its memory.
  /// </summary>
  private const int MAX_RETAINED_BUFFER_SIZE = 16777216;

  #region Construction

  public FileScriptWriter(string targetPath, string fileName, bool useSeparateFile, Encoding encoding,
    bool append, bool saveInZip, object zipFile)
  {
    // An empty name is rejected with the same ArgumentNullException as null.
    if (string.IsNullOrEmpty(fileName))
      throw new System.ArgumentNullException("fileName");

    this.outputFolder = targetPath;
    this.fileName = fileName;
    this.encoding = encoding ?? Encoding.Default;
    this.separateFiles = useSeparateFile;

    // A supplied archive is used as is and not disposed here, and it must be a ZipStream because
    // OpenFile casts it. Without one, the writer creates and owns an archive named after fileName:
    // sync.sql becomes sync.zip.
    if (saveInZip)
    {
      this.zipArchive = zipFile;
      if (zipFile == null)
      {
        string zipPath = Path.Combine(targetPath, Path.ChangeExtension(fileName, ".zip"));
        PrepareForWrite(zipPath);
        ZipStream zipOutput = new ZipStream(File.Open(zipPath, append ? FileMode.OpenOrCreate : FileMode.Create));
        zipOutput.SetCompressionLevel(9);
        zipOutput.SetCompressionMethod(CompressionMethod.Deflated);
        this.zipArchive = zipOutput;
        this.ownsZipArchive = true;
      }
    }
    
    // Files.
    if (!useSeparateFile)
      this.OpenFile((ScriptTarget)(-1), append);

    // In single-file mode the output is already open with target -1, which adds no suffix; in
    // separate-file mode nothing can be appended until a Header action opens a file.
    Initialize();
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="FileScriptWriter"/> class.
  /// </summary>
  /// <param name="textWriter">The text writer.</param>
  public FileScriptWriter(TextWriter textWriter)
  {
    if (textWriter == null)
      throw new System.ArgumentNullException("textWriter");

    // Output goes straight to this writer, with no file or zip, and Dispose disposes it.
    this.writer = textWriter;
    Initialize();
  }

  /// <summary>
  /// Builds a ring of three buffers and starts the task that drains them. Both indexes start at 0
  /// and pre-increment, so producer and consumer both begin at buffer 1 and move in step.
  /// </summary>
  private void Initialize()
  {
    this.bufferThreshold = DEFAULT_BUFFER_SIZE;
    // The script starts unguarded; a Begin action switches to guarded mode.
    this.executeOnSuccess = true;

    // Threads
    this.buffers = new WriteBuffer[3];
    for (int i = 0; i < buffers.Length; i++)
      this.buffers[i] = new WriteBuffer();
    this.backgroundTask = new AsyncTask(new Func<AsyncTask, object>(this.WriterMethod));
    this.backgroundTask.Start();
  }

  #endregion

  #region IDisposable Members

  public override void Dispose()
  {
    // BeginBatch hands off pending text and waits for the background task to stop, so all queued
    // text is written before the writer is disposed.
    this.BeginBatch();
    if (this.writer != null)
    {
      this.writer.Dispose();
      this.writer = null;
    }
    if (this.zipArchive != null)
    {
      // A caller-supplied archive is released but not disposed.
      if (this.ownsZipArchive)
        ((IDisposable)this.zipArchive).Dispose();
      this.zipArchive = null;
    }
  }

  /// <summary>
  /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
  /// </summary>
  void IDisposable.Dispose()
  {
    this.Dispose();
  }

  #endregion

  #region Output files

  /// <summary>
  /// The name drops a .sql extension, then adds the target suffix and .sql again: sync.sql with
  /// Schema gives sync_schema.sql, while sync.txt gives sync.txt.sql.
  /// </summary>
  private void OpenFile(ScriptTarget target, bool append)
  {
    string name = this.fileName;
    string suffix = null;
    switch (target)
    {
      case ScriptTarget.Server:
        suffix = "_server";
        break;
      case ScriptTarget.Schema:
        suffix = "_schema";
        break;
      case ScriptTarget.Data:
        suffix = "_data";
        break;
    }

    string extension = Path.GetExtension(name);
    if (string.Equals(extension, ".sql", StringComparison.OrdinalIgnoreCase))
      name = Path.GetFileNameWithoutExtension(name);
    if (!string.IsNullOrEmpty(suffix))
      name += suffix;
    name += ".sql";

    Stream stream = null;
    if (this.zipArchive == null)
    {
      string path = Path.Combine(this.outputFolder, name);
      PrepareForWrite(path);
      stream = new FileStream(path, append ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write,
        FileShare.Read, MemoryCopy.CalcBestBufferSize(path));
      // In append mode an existing file is opened, so writing starts at its end; a created file
      // has length 0.
      stream.Position = stream.Length;
    }

    // Marks the current buffer full, then waits for each buffer in turn to be emptied. The
    // background task therefore writes all text queued for the previous file before its writer is
    // closed.
    if (this.currentBuffer != null)
    {
      for (int i = 0; i < this.buffers.Length; i++)
      {
        this.currentBuffer.MarkFull();
        this.currentBuffer = NextFillBuffer();
      }
    }

    // Closing flushes the previous writer before the new stream replaces it.
    if (this.writer != null)
    {
      this.writer.Close();
      this.writer.Dispose();
      this.writer = null;
    }

    // In zip mode each script becomes a new archive entry, written through a wrapper stream
    // instead of a disk file.
    if (this.zipArchive != null)
    {
      ZipStream archive = (ZipStream)this.zipArchive;
      archive.AddEntry(name);
      stream = new DelegatingStream(archive);
    }

    this.writer = new StreamWriter(stream, this.encoding);
    // The section callback runs each time an output opens, after the writer is ready.
    if (this.onAcquire != null)
      this.onAcquire();
  }

  /// <summary>
  /// Only clears the read-only attribute of an existing file so it can be overwritten; a missing
  /// path is left alone.
  /// </summary>
  private static void PrepareForWrite(string path)
  {
    if (File.Exists(path))
    {
      FileAttributes attributes = File.GetAttributes(path);
      if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
      {
        attributes &= ~FileAttributes.ReadOnly;
        File.SetAttributes(path, attributes);
      }
    }
  }

  #endregion

  #region Script writing

  /// <summary>
  /// Only stores the options and callback. OpenFile invokes the callback, so it is not called for a
  /// file opened before this.
  /// </summary>
  public override void BeginSection(SqlServerVersionInfo options, Action acquired)
  {
    this.progressOptions = options;
    this.onAcquire = acquired;
  }

  /// <summary>
  /// The weight sum is the denominator for progress in CurrentBatch.
  /// </summary>
  public override void WriteActions(IList<ScriptAction> actions)
  {
    long total = 0L;
    for (int i = 0; i < actions.Count; i++)
      total += actions[i].Weight;
    this.items = actions;
    this.totalBytes = total;
  }

  public override void WriteAction(ScriptAction action)
  {
    // In separate-file mode a Header action opens the file for its database target, replacing the
    // current output.
    if (action.Kind == ActionKind.Header && this.separateFiles)
      this.OpenFile(((UseDatabase)action).Database, false);

    this.currentItem = action;
    // lastItem outlives BeginStatement clearing currentItem, so FlushBatch and CurrentBatch still
    // see it. The offset restarts at 0 for each action.
    this.lastItem = action;
    this.currentOffset = 0L;
    // Tagging the buffer lets the writer thread report which action's text failed.
    if (this.currentBuffer != null)
      this.currentBuffer.item = action;
  }

  /// <summary>
  /// The kind of the action set by WriteAction toggles guarded mode: Begin turns executeOnSuccess
  /// off and End turns it back on. Clearing the action afterwards means Append's End substitution
  /// only affects text appended before this call.
  /// </summary>
  public override void BeginStatement()
  {
    if (this.currentItem.Kind == ActionKind.Begin)
      this.executeOnSuccess = false;
    else if (this.currentItem.Kind == ActionKind.End)
      this.executeOnSuccess = true;

    this.currentItem = null;
    this.currentOffset = 0L;
    if (this.currentBuffer != null)
      this.currentBuffer.item = null;
  }

  public override void EndBatch()
  {
    // A line break separates batches only once at least one batch has been flushed.
    if (this.batchCount > 0)
      this.WriteToBuffer("\r\n");
    this.charsWritten = 0;
  }

  /// <summary>
  /// Closes a non-empty batch with GO. In guarded mode, an End action adds SET NOEXEC OFF. Any
  /// other action except Begin adds a check that rolls back and turns NOEXEC on after an error or
  /// when no transaction is open, so later batches are compiled but not run.
  /// </summary>
  public override void FlushBatch()
  {
    if (this.charsWritten > 0)
    {
      this.WriteToBuffer("\r\nGO");
      if (!this.executeOnSuccess && this.lastItem != null)
      {
        if (this.lastItem.Kind == ActionKind.End)
          this.WriteToBuffer("\r\nSET NOEXEC OFF\r\nGO");
        else if (this.lastItem.Kind != ActionKind.Begin)
          this.WriteToBuffer("\r\nIF @@ERROR<>0 OR @@TRANCOUNT=0 BEGIN IF @@TRANCOUNT>0 ROLLBACK SET NOEXEC ON END\r\nGO");
      }
      this.batchCount++;
    }
    // Counters reset even for an empty batch, which writes nothing and is not counted.
    this.goCount = 0;
    this.charsWritten = 0;
  }

  public override void EndStatement()
  {
    // Within a batch, only statements after the first one that produced text get a leading line
    // break.
    if (this.goCount > 0 && this.charsWritten > 0)
      this.WriteToBuffer("\r\n");
    this.lineChars = 0;
  }

  public override void CompleteStatement()
  {
    // A statement is counted only if it produced text.
    if (this.lineChars > 0)
    {
      this.goCount++;
      this.lineChars = 0;
    }
  }

  public override ScriptWriter Append(string text)
  {
    // Throws when no output is open, as in separate-file mode before the first Header or after
    // Dispose.
    if (this.writer == null)
      throw new InvalidOperationException("The output is not acquired.");
    if (string.IsNullOrEmpty(text))
      return this;

    // In guarded mode, text for an End action is replaced by a conditional COMMIT.
    if (this.currentItem != null && this.currentItem.Kind == ActionKind.End && !this.executeOnSuccess)
      text = "IF @@TRANCOUNT>0 COMMIT";
    this.WriteToBuffer(text);
    return this;
  }

  public override ScriptWriter AppendChars(char[] chars, int index, int count)
  {
    if (this.writer == null)
      throw new InvalidOperationException("The output is not acquired.");
    if (count == 0)
      return this;

    // The whole chunk is replaced by the COMMIT, not each character.
    if (this.currentItem != null && this.currentItem.Kind == ActionKind.End && !this.executeOnSuccess)
      this.WriteToBuffer("IF @@TRANCOUNT>0 COMMIT");
    else
      this.WriteToBuffer(chars, index, count);
    return this;
  }

  /// <summary>
  /// Makes room for count more characters. A non-empty buffer that would pass the threshold is
  /// handed to the writer first, so a write larger than the threshold goes alone into a fresh
  /// buffer, which then grows.
  /// </summary>
  private void PrepareBuffer(int count)
  {
    if (this.currentBuffer == null)
    {
      this.currentBuffer = NextFillBuffer();
      this.currentBuffer.item = this.currentItem;
    }
    if (this.currentBuffer.length > 0 && this.currentBuffer.length + count > this.bufferThreshold)
    {
      this.currentBuffer.MarkFull();
      this.currentBuffer = NextFillBuffer();
      this.currentBuffer.item = this.currentItem;
    }

    // Rounds up to a multiple of 1,048,576 with a mask: length 1,000,000 plus count 100,000 is
    // 1,100,000, which rounds to 2,097,152.
    int size = (this.currentBuffer.length + count + DEFAULT_BUFFER_SIZE - 1) & -DEFAULT_BUFFER_SIZE;
    if (this.currentBuffer.chars == null || size > this.currentBuffer.chars.Length)
    {
      try
      {
        Array.Resize<char>(ref this.currentBuffer.chars, size);
      }
      catch (OutOfMemoryException)
      {
        // On out-of-memory, runs GC.Collect once per generation below GC.MaxGeneration and retries
        // the resize once; a second failure propagates.
        for (int i = 0; i < GC.MaxGeneration; i++)
          GC.Collect();
        Array.Resize<char>(ref this.currentBuffer.chars, size);
      }
    }
  }

  private unsafe void WriteToBuffer(string text)
  {
    PrepareBuffer(text.Length);

    fixed (char* source = text)
    fixed (char* target = this.currentBuffer.chars)
    {
      // Copies text.Length * 2 bytes, since chars are UTF-16 units, into space PrepareBuffer
      // reserved; the routine is chosen by pointer size.
      if (IntPtr.Size > 4)
        MemoryCopy.CopyBlock64Bit((byte*)source, (byte*)(target + this.currentBuffer.length), text.Length * 2);
      else
        MemoryCopy.CopyBlock32Bit((byte*)source, (byte*)(target + this.currentBuffer.length), text.Length * 2);
    }

    // The three counters track buffer fill, batch length and statement length.
    this.currentBuffer.length += text.Length;
    this.charsWritten += text.Length;
    this.lineChars += text.Length;
  }

  private unsafe void WriteToBuffer(char[] chars, int index, int count)
  {
    PrepareBuffer(count);

    fixed (char* source = chars)
    fixed (char* target = this.currentBuffer.chars)
    {
      if (IntPtr.Size > 4)
        MemoryCopy.CopyBlock64Bit((byte*)(source + index), (byte*)(target + this.currentBuffer.length), count * 2);
      else
        MemoryCopy.CopyBlock32Bit((byte*)(source + index), (byte*)(target + this.currentBuffer.length), count * 2);
    }

    this.currentBuffer.length += count;
    this.charsWritten += count;
    this.lineChars += count;
  }

  public override int GetBatchLength()
  {
    return this.charsWritten;
  }

  public override int GetStatementLength()
  {
    return this.lineChars;
  }

  /// <summary>
  /// Swaps the action's previous offset for the new one. With bytesWritten 500 and currentOffset
  /// 100, SetOffset(250) gives 650. WriteAction resets the offset, so each finished action's last
  /// offset stays in the total.
  /// </summary>
  public override void SetOffset(long offset)
  {
    this.bytesWritten = this.bytesWritten - this.currentOffset + offset;
    this.currentOffset = offset;
  }

  public override ScriptPosition CurrentBatch()
  {
    ScriptPosition position = new ScriptPosition();
    position.Actions = this.items;
    position.CurrentAction = this.lastItem;
    position.Offset = this.currentOffset;
    // This is float division, so a zero total gives NaN or infinity rather than an exception.
    position.Progress = (float)this.bytesWritten / (float)this.totalBytes;
    return position;
  }

  public override bool IsCancelled
  {
    get { return this.isAborted; }
  }

  /// <summary>
  /// The flag also makes WriterMethod drop a write error raised after cancellation.
  /// </summary>
  public override void Cancel()
  {
    this.backgroundTask.Cancel();
    this.isAborted = true;
  }

  /// <summary>
  /// Hands the current buffer to the writer. If the task is still running, it queues a length -1
  /// sentinel and blocks until the task ends, by which point all earlier buffers have been written
  /// in ring order.
  /// </summary>
  public override void BeginBatch()
  {
    if (this.currentBuffer != null)
    {
      this.currentBuffer.MarkFull();
      this.currentBuffer = null;
    }
    if (this.backgroundTask != null && (this.backgroundTask.State == TaskState.Starting || this.backgroundTask.State == TaskState.Running))
    {
      WriteBuffer last = NextFillBuffer();
      last.length = -1;
      last.MarkFull();
      if (!this.backgroundTask.IsCompleted)
        this.backgroundTask.AsyncWaitHandle.WaitOne();
    }
  }

  #endregion

  #region Background writing

  /// <summary>
  /// Producer side of the ring: advances fillIndex and blocks until the writer has emptied that
  /// buffer.
  /// </summary>
  private WriteBuffer NextFillBuffer()
  {
    if (++this.fillIndex == this.buffers.Length)
      this.fillIndex = 0;
    WriteBuffer buffer = this.buffers[this.fillIndex];
    buffer.WaitForEmpty();
    return buffer;
  }

  /// <summary>
  /// Consumer side of the ring: advances writeIndex and blocks until the producer marks that buffer
  /// full.
  /// </summary>
  private WriteBuffer NextWriteBuffer()
  {
    if (++this.writeIndex == this.buffers.Length)
      this.writeIndex = 0;
    WriteBuffer buffer = this.buffers[this.writeIndex];
    buffer.WaitForFill();
    return buffer;
  }

  /// <summary>
  /// Writes each filled buffer in ring order until it meets a length -1 sentinel or the task is
  /// cancelled.
  /// </summary>
  private object WriterMethod(AsyncTask task)
  {
    try
    {
      while (task.State != TaskState.Cancelled)
      {
        WriteBuffer buffer = NextWriteBuffer();
        if (buffer.length < 0 || task.State == TaskState.Cancelled)
          break;

        try
        {
          if (buffer.length > 0)
            this.writer.Write(buffer.chars, 0, buffer.length);
        }
        catch (Exception ex)
        {
          // After Cancel, the error is dropped and the task ends without reporting it.
          if (this.isAborted)
          {
            buffer.MarkEmpty();
            return null;
          }
          // Otherwise the error is reported, non-fatal, with the buffer's action, and the writer
          // cancels itself.
          if (this.ErrorHandler != null)
            this.ErrorHandler(this, ex, buffer.item, false);
          Cancel();
          buffer.MarkEmpty();
          break;
        }
        finally
        {
          // Runs after every write attempt, so the buffer is always reset and released to the
          // producer.
          if (buffer.chars != null && buffer.chars.Length > MAX_RETAINED_BUFFER_SIZE)
            buffer.chars = new char[DEFAULT_BUFFER_SIZE];
          buffer.length = 0;
          buffer.MarkEmpty();
        }
      }
    }
    catch (Exception ex)
    {
      // Failures outside a write, such as while waiting, are reported without an action.
      if (this.ErrorHandler != null)
        this.ErrorHandler(this, ex, null, false);
      Cancel();
    }
    return null;
  }

  #endregion

  #region Nested types

  private sealed partial class WriteBuffer : IDisposable
  {
    /// <summary>
    /// The empty event starts set, so the producer can claim each buffer at once; the fill event
    /// starts unset, so the writer waits.
    /// </summary>
    public WriteBuffer()
    {
      this.chars = new char[DEFAULT_BUFFER_SIZE];
      this.fillEvent = new ManualResetEvent(false);
      this.emptyEvent = new ManualResetEvent(true);
    }

    public void Dispose()
    {
      this.chars = null;
      if (this.fillEvent != null)
      {
        this.fillEvent.Close();
        this.fillEvent = null;
      }
      if (this.emptyEvent != null)
      {
        this.emptyEvent.Close();
        this.emptyEvent = null;
      }
    }

    /// <summary>
    /// The empty event is reset before fill is set (and the reverse in MarkEmpty), so the other
    /// thread never sees a buffer as both empty and full.
    /// </summary>
    public void MarkFull()
    {
      this.emptyEvent.Reset();
      this.fillEvent.Set();
    }

    public void MarkEmpty()
    {
      this.fillEvent.Reset();
      this.emptyEvent.Set();
    }

    public void WaitForFill()
    {
      this.fillEvent.WaitOne();
    }

    public void WaitForEmpty()
    {
      this.emptyEvent.WaitOne();
    }
  }
  #endregion
}
