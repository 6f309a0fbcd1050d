using System;
using System.IO;
using System.Text;
using System.Threading;
using Devart.Foundation;

/// <summary>
/// Implements output of the automatically synchronized trace messages to a stream or a daily log file.
/// </summary>
public sealed class FileTracer: ITracer, IDisposable
{
  #region Constants

  /// <summary>
  /// The error prefix text.
  /// </summary>
  private const string ERROR_PREFIX = "ERROR: ";

  /// <summary>
  /// The warning prefix text.
  /// </summary>
  private const string WARNING_PREFIX = "WARNING: ";

  /// <summary>
  /// The info prefix text.
  /// </summary>
  private const string INFO_PREFIX = "INFO: ";
  #endregion
  #region Auxiliary variables

  /// <summary>
  /// The reporting level for the <see cref="FileTracer"/> events.
  /// </summary>
  private TraceLevel level;
  /// <summary>
  /// Root directory name
  /// </summary>
  private string traceDir;
  /// <summary>
  /// Trace file name
  /// </summary>
  private string traceFile;
  /// <summary>
  /// Trace file extension
  /// </summary>
  private string traceFileExt;
  /// <summary>
  /// Encoding
  /// </summary>
  private Encoding encoding;

  /// <summary>
  /// The full path of the file being traced.
  /// </summary>
  private string tracedfileName;

  /// <summary>
  /// The data output stream.
  /// </summary>
  private Stream stream;
  /// <summary>
  /// A value indicating whether the underlying stream must be closed when the underlying writer is disposed.
  /// </summary>
  private bool needCloseStream;
  /// <summary>
  /// A value indicating whether flushing after each event is skipped.
  /// </summary>
  private bool syncEventInvokation;
  /// <summary>
  /// The stream writer.
  /// </summary>
  private TextWriter textWriter;

  #endregion

  /// <summary>
  /// A value indicating whether the timestamp is included in the trace.
  /// </summary>
  private bool timeStampShow;

  /// <summary>
  /// The ID of the thread that created the tracer.
  /// </summary>
  private int currentThreadId;

  /// <summary>
  /// The file system used to create the trace file.
  /// </summary>
  private IFileSystem fileSystem;

  /// <summary>
  /// The synchronization object.
  /// </summary>
  private object syncObject = new object();

  /// <summary>
  /// <b>True</b> if the message prefix is included in the trace.
  /// </summary>
  private bool enabled = true;
  /// <summary>
  /// <b>True</b> if the thread ID and name are included in the trace.
  /// </summary>
  private bool threadIdShow = true;

  /// <summary>
  /// The history of the last events.
  /// </summary>
  private StringBuilder events;

  /// <summary>
  /// Maximum size of the history
  /// </summary>
  private int eventsMaxLength;

  /// <summary>
  /// Initializes an instance of <see cref="FileTracer"/> with specified the file system.
  /// </summary>
  /// <param name="fs">The file system to write to.</param>
  public FileTracer(IFileSystem fs)
  {
    // Output goes through this file system; with no stream attached, the first logged event
    // creates the daily file through it.
    if (fs == null)
      throw new ArgumentNullException("fs");

    fileSystem = fs;
    syncEventInvokation = false;
    timeStampShow = true;
    this.currentThreadId = Thread.CurrentThread.ManagedThreadId;
    events = new StringBuilder();
    // This is 524288 characters. CheckEventsLength keeps the history at no more than half of it,
    // 262144 characters.
    eventsMaxLength = 0x80000;
  }

  /// <summary>
  /// Directs the trace output to the specified stream.
  /// </summary>
  /// <param name="stream">The writable output stream.</param>
  /// <param name="closeStream">A value indicating whether the stream is closed when the tracer is disposed.</param>
  /// <param name="encoding">The output encoding, or <b>null</b> for UTF-8.</param>
  public void AttachStream(Stream stream, bool closeStream, Encoding encoding)
  {
    if (stream == null)
      throw new ArgumentNullException("stream");
    // A read-only stream is refused here rather than failing later on the first write.
    if (!stream.CanWrite)
      throw new ArgumentException("The stream must not be read-only.", "stream");

    this.stream = stream;
    this.needCloseStream = closeStream;
    this.encoding = encoding;

    // A null encoding means UTF-8 is used. The field keeps the null, so it does not record the
    // default.
    this.textWriter = new StreamWriter(stream, encoding ?? this.DefaultEncoding);

    SetTracerParameters();
  }

  /// <summary>
  /// Sets the directory, name, extension and encoding of the trace file created on the first event.
  /// </summary>
  /// <param name="traceDir">The trace directory.</param>
  /// <param name="traceFile">The trace file name.</param>
  /// <param name="traceExt">The trace file extension.</param>
  /// <param name="encoding">The output encoding.</param>
  public void ConfigureFile(string traceDir, string traceFile, string traceExt, Encoding encoding)
  {
    this.traceDir = traceDir;
    this.traceFile = traceFile;
    this.traceFileExt = traceExt;
    this.encoding = encoding;

    SetTracerParameters();
  }

  /// <summary>
  /// Reads the trace level from the "TraceLevel" application setting.
  /// </summary>
  private void SetTracerParameters()
  {
    try
    {
      // Parsing ignores case and also accepts a numeric string. A missing, empty or invalid
      // setting leaves the current level unchanged.
      string lv = System.Configuration.ConfigurationManager.AppSettings.Get("TraceLevel");
      if (!String.IsNullOrEmpty(lv))
      {
        TraceLevel l = (TraceLevel)Enum.Parse(typeof(TraceLevel), lv, true);
        Level = l;
      }
    }
    catch {}
  }

  /// <summary>
  /// Releases all resources used by the <see cref="FileTracer"/>.
  /// </summary>
  public void Dispose()
  {
    if (textWriter != null)
    {
      if (needCloseStream)
      {
        textWriter.Close();
        textWriter.Dispose();
      }
      else
        textWriter.Flush();
      textWriter = null;
    }

    if (this.stream != null)
    {
      // Only a stream the tracer was told to own is closed; otherwise it is just released.
      if (needCloseStream)
      {
        stream.Close();
        stream.Dispose();
      }

      stream = null;
    }

    tracedfileName = null;
    fileSystem = null;
  }

  /// <summary>
  /// Gets the name of the currently opened output file or <b>null</b> if the output stream is not the file.
  /// </summary>
  public string FilePath
  {
    get { return tracedfileName; }
  }

  string ITracer.FilePath
  {
    get { return FilePath; }
  }

  /// <summary>
  /// Gets or sets the reporting level.
  /// </summary>
  public TraceLevel Level
  {
    get { return level; }
    set { level = value; }
  }

  /// <summary>
  /// Gets the last events output.
  /// </summary>
  public string LastEvents
  {
    get
    {
      string buffer;
      lock(syncObject)
      {
        buffer = events.ToString();
      }
      return buffer;
    }
  }

  string ITracer.LastEvents
  {
    get { return LastEvents; }
  }

  /// <summary>
  /// Gets or sets the maximum size of the events history.
  /// </summary>
  public int BufferSize
  {
    get { return eventsMaxLength; }
    set 
    {
      // The allowed range is 1024 to 33554432 characters. Shrinking the size trims the history at
      // once, under the same lock the writers use.
      if (value < 1024)
        throw new ArgumentException("The specified buffer size it too small.");
      if (value > 33554432)
        throw new ArgumentException("The specified buffer size it too big.");
      
      lock(syncObject)
      {
        eventsMaxLength = value;
        CheckEventsLength();
      }
    }
  }

  #region Error methods

  /// <summary>
  /// Outputs a specified error message.
  /// </summary>
  /// <param name="message">The error message text.</param>
  public void LogError(string message)
  {
    // Compares the numeric level values: Off (0) drops everything, and Verbose (4) lets every
    // message through.
    if ((int)level < (int)TraceLevel.Error) 
      return;

    lock(syncObject)
    {
      // The file is opened on the first event that passes the level check. If the directory test
      // fails, the writer stays null, the message is dropped, and the next event tries again.
      if (stream == null)
        CreateWriter();

      if (textWriter != null)
        WriteLineInternal(ERROR_PREFIX, message);
    }
  }

  void ITracer.LogError(string message)
  {
    LogError(message);
  }

  /// <summary>
  /// Outputs a specified formatted error message.
  /// </summary>
  /// <param name="format">The error message format specifier.</param>
  /// <param name="args">The error message arguments.</param>
  public void LogErrorFormat(string format, params object[] args)
  {
    if ((int)level < (int)TraceLevel.Error) 
      return;

    lock(syncObject)
    {
      if (stream == null)
        CreateWriter();

      if (textWriter != null)
      {
        // Null arguments are replaced in the caller's own array, so the caller sees "<null>" in it
        // afterwards.
        FileTracer.ReplaceNullParameters(args);
        WriteLineInternal(ERROR_PREFIX, string.Format(format, args));
      }
    }
  }

  void ITracer.LogErrorFormat(string format, params object[] args)
  {
    LogErrorFormat(format, args);
  }

  #endregion

  #region Warning methods

  /// <summary>
  /// Outputs a specified warning message.
  /// </summary>
  /// <param name="message">The warning message text.</param>
  public void LogWarning(string message)
  {
    if ((int)level < (int)TraceLevel.Warning) 
      return;

    lock(syncObject)
    {
      if (stream == null)
        CreateWriter();

      if (textWriter != null)
        WriteLineInternal(WARNING_PREFIX, message);
    }
  }

  void ITracer.LogWarning(string message)
  {
    LogWarning(message);
  }

  /// <summary>
  /// Outputs a specified formatted warning message.
  /// </summary>
  /// <param name="format">The warning message format specifier.</param>
  /// <param name="args">The warning message arguments.</param>
  public void LogWarningFormat(string format, params object[] args)
  {
    if ((int)level < (int)TraceLevel.Warning) 
      return;

    lock(syncObject)
    {
      if (stream == null)
        CreateWriter();

      if (textWriter != null)
      {
        FileTracer.ReplaceNullParameters(args);
        WriteLineInternal(WARNING_PREFIX, string.Format(format, args));
      }
    }
  }

  void ITracer.LogWarningFormat(string format, params object[] args)
  {
    LogWarningFormat(format, args);
  }

  #endregion

  #region Info methods

  /// <summary>
  /// Outputs a specified info message.
  /// </summary>
  /// <param name="message">The info message text.</param>
  public void LogInfo(string message)
  {
    if ((int)level < (int)TraceLevel.Information) 
      return;

    lock(syncObject)
    {
      if (stream == null)
        CreateWriter();

      if (textWriter != null)
        WriteLineInternal(INFO_PREFIX, message);
    }
  }

  void ITracer.LogInfo(string message)
  {
    LogInfo(message);
  }

  /// <summary>
  /// Outputs a specified formatted info message.
  /// </summary>
  /// <param name="format">The info message format specifier.</param>
  /// <param name="args">The info message arguments.</param>
  public void LogInfoFormat(string format, params object[] args)
  {
    if ((int)level < (int)TraceLevel.Information) 
      return;

    lock(syncObject)
    {
      if (stream == null)
        CreateWriter();

      if (textWriter != null)
      {
        FileTracer.ReplaceNullParameters(args);
        WriteLineInternal(INFO_PREFIX, string.Format(format, args));
      }
    }
  }

  #endregion

  #region Verbose methods

  /// <summary>
  /// Outputs a specified message.
  /// </summary>
  /// <param name="message">The message text.</param>
  public void LogVerbose(string message)
  {
    if ((int)level < (int)TraceLevel.Verbose) 
      return;

    lock(syncObject)
    {
      if (stream == null)
        CreateWriter();

      if (textWriter != null)
        WriteLineInternal(null, message);
    }
  }

  /// <summary>
  /// Outputs a specified formatted message.
  /// </summary>
  /// <param name="format">The message format specifier.</param>
  /// <param name="args">The message arguments.</param>
  public void LogVerboseFormat(string format, params object[] args)
  {
    if ((int)level < (int)TraceLevel.Verbose) 
      return;

    lock(syncObject)
    {
      if (stream == null)
        CreateWriter();

      if (textWriter != null)
      {
        FileTracer.ReplaceNullParameters(args);
        WriteLineInternal(null, string.Format(format, args));
      }
    }
  }

  void ITracer.LogVerboseFormat(string format, params object[] args)
  {
    LogVerboseFormat(format, args);
  }

  #endregion

  /// <summary>
  /// Gets a value indicating whether the timestamp is included in the trace.
  /// </summary>
  public bool IncludeTimestamp
  {
    get { return timeStampShow; }
    set { timeStampShow = value; }
  }

  /// <summary>
  /// Gets a value indicating whether the thread ID and name is included in the trace.
  /// </summary>
  public bool IncludeThreadInfo
  {
    get { return threadIdShow; }
    set { threadIdShow = value; }
  }

  /// <summary>
  /// Gets a value indicating whether the message prefix is included in the trace.
  /// </summary>
  public bool IncludeMessagePrefix
  {
    get { return enabled; }
    set { enabled = value; }
  }

  /// <summary>
  /// Gets default encoding for opening new files.
  /// </summary>
  private Encoding DefaultEncoding
  {
    get { return Encoding.UTF8; }
  }

  /// <summary>
  /// Trims the events history to half of its maximum size.
  /// </summary>
  private void CheckEventsLength()
  {
    // Trims from the front so that only the newest half of the maximum remains. For a maximum of
    // 1024 and a 700-character history, the first 188 characters are removed, leaving 512.
    int actualLength = eventsMaxLength >> 1;
    int bufferLength = events.Length;
    if (bufferLength > actualLength)
      events.Remove(0, bufferLength - actualLength);
  }

  /// <summary>
  /// Appends the specified text to the events history.
  /// </summary>
  private void WriteToBuffer(string value)
  {
    events.Append(value);
    CheckEventsLength();
  }

  #region Write methods

  /// <summary>
  /// Writes the text representation of the specified string to the events history and the stream.
  /// </summary>
  /// <param name="prefix">The message prefix, or <b>null</b>.</param>
  /// <param name="message">The message text.</param>
  private void WriteLineInternal(string prefix, string message)
  {
    StringBuilder output = new StringBuilder();

    if (timeStampShow)
    {
      DateTime timestamp = DateTime.Now;
      // The time is written as HH:mm:ss.fff, for example 09:05:07.042, using the local time.
      output.Append(timestamp.Hour.ToString().PadLeft(2, '0') + ":" + timestamp.Minute.ToString().PadLeft(2, '0') + ":" +
        timestamp.Second.ToString().PadLeft(2, '0') + "." + timestamp.Millisecond.ToString().PadLeft(3, '0'));
      output.Append(": ");
    }

    if (threadIdShow)
    {
      Thread currentThread = Thread.CurrentThread;
      int threadId = currentThread.ManagedThreadId;
      // Lines from the thread that created the tracer have no thread tag. Any other thread gets
      // "Thread#id" plus "-name" when it has a name.
      if (threadId != this.currentThreadId)
      {
        output.Append("Thread#" + threadId.ToString());
        string name = currentThread.Name;
        if (!String.IsNullOrEmpty(name))
          output.Append("-" + name);
        output.Append(": ");
      }
    }
    
    if (this.enabled && prefix != null)
      output.Append(prefix);
    output.AppendLine(message);

    string toOut = output.ToString();
    output.Length = 0;

    // The history receives the same text as the output, even if the write to the stream then
    // throws.
    WriteToBuffer(toOut);

    textWriter.Write(toOut);
    // The flag is always false, so every event is flushed through the writer and down to the
    // stream.
    if (!syncEventInvokation)
    {
      textWriter.Flush();
      stream.Flush();
    }
  }

  private static void ReplaceNullParameters(object[] args)
  {
    if (args != null)
    {
      for(int i=0;i<args.Length; i++)
      {
        if (args[i]==null)
          args[i] = "<null>";
      }
    }
  }

  #endregion

  #region File system functions

  /// <summary>
  /// Creates the file writer, reusing today's writable trace file or creating a new one.
  /// </summary>
  private void CreateWriter()
  {
    if (stream != null)
      throw new InvalidOperationException("The output stream is already defined.");

    // A null directory becomes an empty string, which tests the current directory. If that is not
    // writable, the TEMP directory is tried next.
    string dir = traceDir ?? string.Empty;
    if (!TestPath(dir))
    {
      dir = CalculateRootPath();
      if (dir == null || !TestPath(dir))
        return;
    }

    string name = traceFile;
    if (string.IsNullOrEmpty(name))
      name = "trace";
    string ext = traceFileExt;
    if (string.IsNullOrEmpty(ext))
      ext = ".log";

    Encoding enc = encoding ?? DefaultEncoding;

    DateTime timestamp = DateTime.Now;
    string postfix = string.Empty;
    int n = 1;
    string fullname;
    while (true)
    {
      // The name pattern is name-yyyy-MM-dd plus the postfix and extension, for example
      // trace-2020-03-05.log. Later candidates get a postfix starting at [2], as in
      // trace-2020-03-05[2].log.
      fullname = Path.Combine(dir,
        string.Format("{0}-{1}-{2:d2}-{3:d2}{4}{5}", name, timestamp.Year, timestamp.Month, timestamp.Day, postfix, ext));
      if (!fileSystem.FileExists(fullname))
        break; // create new file
      else
      {
        // Only a file that is not read-only is reused. A read-only file, or one that fails to open
        // with an IO, access or security error, moves the search on to the next numbered name.
        if ((fileSystem.GetAttributes(fullname) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
        { // File exists and is writable, try to use it
          Stream stm = null;
          try
          {
            stm = fileSystem.OpenFile(fullname, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            byte[] bom = new byte[4];
            // The first four bytes are checked for a byte order mark, so new text matches the
            // existing file's encoding. The stream then seeks to the end so it appends.
            stm.Read(bom, 0, 4);
            enc = FileTracer.GetEncoding(bom);
            stm.Seek(0, SeekOrigin.End);
          }
          catch (IOException)
          {
            if (stm != null) 
            {
              stm.Close();
              stm = null;
            }
          }
          catch (System.Security.SecurityException)
          {
            if (stm != null) 
            {
              stm.Close();
              stm = null;
            }
          }
          catch (UnauthorizedAccessException)
          {
            if (stm != null) 
            {
              stm.Close();
              stm = null;
            }
          }

          if (stm != null) // could use this one
          { 
            stream = stm;
            needCloseStream = true;
            break;
          }
        }

        // else, continue searching next name
        n++;
        postfix = "[" + n + "]";
      }
    }

    if (stream == null)
    {
      // CreateNew fails if another process created the same name in the meantime.
      stream = fileSystem.OpenFile(fullname, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
      needCloseStream = true;
      byte[] preamble = enc.GetPreamble();
      // The preamble is written here by hand, because the writer would not add one itself to a
      // stream that is already in use.
      if (preamble != null && preamble.Length > 0)
        stream.Write(preamble, 0, preamble.Length);
    }

    textWriter = new StreamWriter(stream, enc); 

    tracedfileName = fullname;
  }

  /// <summary>
  /// Checks whether a file can be created in the specified directory.
  /// </summary>
  /// <param name="path">The directory to test.</param>
  /// <returns><b>True</b> if the directory is writable.</returns>
  private bool TestPath(string path)
  {
    // A file with a random name is written and then deleted, to prove the directory accepts new
    // files. Only IO and security errors count as a failure.
    string testFile = Path.Combine(path, Guid.NewGuid().ToString("N"));
    try
    {
      Stream stm = fileSystem.OpenFile(testFile, FileMode.Create, FileAccess.Write, FileShare.Read, 512);
      try
      {
        stm.WriteByte(0);
        stm.Flush();
      }
      finally
      {
        if (stm != null)
          ((IDisposable)stm).Dispose();
      }
      fileSystem.DeleteFile(testFile);
    }
    catch (IOException)
    {
      return false;
    }
    catch (UnauthorizedAccessException)
    {
      return false;
    }
    catch (System.Security.SecurityException)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Gets the temporary directory used when the configured directory is not writable.
  /// </summary>
  /// <returns>The temporary directory, or <b>null</b>.</returns>
  private static string CalculateRootPath()
  {
    try
    {
      return Environment.GetEnvironmentVariable("TEMP");
    }
    catch (ArgumentException)
    {
      return null;
    }
    catch (System.Security.SecurityException)
    {
      return null;
    }
  }

  /// <summary>
  /// Detects the encoding from the byte order mark.
  /// </summary>
  /// <param name="bytes">The first four bytes of the file.</param>
  private static Encoding GetEncoding(byte[] bytes)
  {
    if (bytes == null) 
      throw new ArgumentNullException("bom"); 
    if (bytes.Length < 4) 
      throw new ArgumentException("BOM must be a 4-bytes array.", "bom"); 

    // The order matters: FF FE 00 00 has to be checked as UTF-32 before the shorter FF FE test for
    // UTF-16. Bytes that match nothing fall back to the system default encoding.
    if (bytes[0] == (byte)0xef && bytes[1] == (byte)0xbb && bytes[2] == (byte)0xbf) 
      return Encoding.UTF8; 

    if (bytes[0] == (byte)0xFF && bytes[1] == (byte)0xFE && bytes[2] == (byte)0x00 && bytes[3] == (byte)0x00) 
      return Encoding.UTF32; 

    if (bytes[0] == (byte)0x00 && bytes[1] == (byte)0x00 && bytes[2] == (byte)0xFE && 
      bytes[3] == (byte)0xFF) 
      return Encoding.GetEncoding(12001); 

    if (bytes[0] == (byte)0x2B && bytes[1] == (byte)0x2F && bytes[2] == (byte)0x76 &&
      (bytes[3] == (byte)0x38 || bytes[3] == (byte)0x39 || bytes[3] == (byte)0x2b || bytes[3] == (byte)0x2f)) 
      return Encoding.UTF7; 

    if (bytes[0] == (byte)0x84 && bytes[1] == (byte)0x31 && bytes[2] == (byte)0x95 && bytes[3] == (byte)0x33) 
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      return Encoding.GetEncoding(54936);
    }

    if (bytes[0] == (byte)0xFF && bytes[1] == (byte)0xFE) 
      return Encoding.Unicode; 

    if (bytes[0] == (byte)0xFE && bytes[1] == (byte)0xFF) 
      return Encoding.BigEndianUnicode; 

    return Encoding.Default; 
  }

  #endregion
}
