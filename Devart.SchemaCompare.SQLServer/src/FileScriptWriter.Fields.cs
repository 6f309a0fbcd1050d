using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// The state of <see cref="FileScriptWriter"/>: output target, the buffer ring and the progress counters.
/// </summary>
internal sealed partial class FileScriptWriter
{
  // Output target.
  private string outputFolder;
  private string fileName;
  private Encoding encoding;
  private bool separateFiles;
  private object zipArchive;
  private bool ownsZipArchive;
  private TextWriter writer;
  private Action onAcquire;
  private SqlServerVersionInfo progressOptions;

  // Buffer ring and the writer task.
  private int bufferThreshold;
  private WriteBuffer[] buffers;
  private WriteBuffer currentBuffer;
  private int fillIndex;
  private int writeIndex;
  private AsyncTask backgroundTask;
  private bool isAborted;

  // Batch state.
  private bool executeOnSuccess;
  private int batchCount;
  private int goCount;
  private int charsWritten;
  private int lineChars;

  // Progress.
  private IList<ScriptAction> items;
  private ScriptAction currentItem;
  private ScriptAction lastItem;
  private long currentOffset;
  private long bytesWritten;
  private long totalBytes;

  private sealed partial class WriteBuffer
  {
    public char[] chars;
    public int length;
    public ScriptAction item;
    private ManualResetEvent fillEvent;
    private ManualResetEvent emptyEvent;
  }
}
