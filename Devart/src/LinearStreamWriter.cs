using System;
using System.IO;
using System.Threading;

/// <summary>
/// Implements the stream writer that uses four buffers and a background task for writing data to a stream sequentially.
/// </summary>
public sealed partial class LinearStreamWriter: Stream
{
  #region Private fields

  /// <summary>
  /// The stream being written to.
  /// </summary>
  private Stream baseStream;
  /// <summary>
  /// The current position in the stream.
  /// </summary>
  private long position;
  /// <summary>
  /// The cyclic array of data buffers.
  /// </summary>
  private BufferSlot[] buffers;
  /// <summary>
  /// The producer index.
  /// </summary>
  private int produceIndex;
  /// <summary>
  /// The consumer index.
  /// </summary>
  private int consumeIndex;
  /// <summary>
  /// The background task that writes the filled buffers to the underlying stream.
  /// </summary>
  private AsyncTask token;
  /// <summary>
  /// The current data buffer being filled in with the producer.
  /// </summary>
  private BufferSlot currentBuffer;
  /// <summary>
  /// The exception occured in the token method.
  /// </summary>
  private volatile Exception error;

  #endregion

  #region Constructors/destructors

  /// <summary>
  /// Creates a new instance of the <see cref="LinearStreamWriter"/> class that buffers the specified amount of data 
  /// in memory.
  /// </summary>
  /// <param name="baseStream">The output stream being written to.</param>
  /// <param name="bufferSize">The size of the data buffers used for the asynchronous writing.</param>
  internal LinearStreamWriter(Stream baseStream, int bufferSize)
  {
    // The writer owns the stream from here on: Close closes it and Dispose disposes it.
    if (baseStream == null)
      throw new ArgumentNullException("baseStream");

    this.baseStream = baseStream;

    // Four slots let the producer fill up to three buffers ahead while the background task writes
    // one. Filling blocks only when every slot is still waiting to be written.
    buffers = new BufferSlot[4];
    for (int i = 0; i < buffers.Length; i++)
      buffers[i] = new BufferSlot(bufferSize);

    // The consumer task starts at once and blocks on the first slot's ready event until data or
    // the final marker arrives.
    token = new AsyncTask(new Func<AsyncTask, object>(Token));
    token.Start();
  }

  #endregion

  #region Closing

  /// <summary>
  /// Flushes all data to the underlying stream and closes the writer.
  /// </summary>
  public override void Close()
  {
    // After the first call the task is set to null, so a repeated Close or the Close inside
    // Dispose does nothing here.
    if (token != null)
    {
      if (error == null)
      {
        // With no partly filled buffer, an empty slot is taken only to carry the end marker. Its
        // zero byte count makes the consumer stop without writing.
        if (currentBuffer == null)
        {
          currentBuffer = AcquireAvailableBuffer();
          currentBuffer.byteCount = 0;
        }

        // The flag must be set before MarkReady, because the consumer reads it only after the
        // ready event fires.
        currentBuffer.isLast = true;

        currentBuffer.MarkReady();

        // Waiting here ensures every queued buffer reaches the base stream before that stream is
        // closed.
        if (!token.IsCompleted)
          token.AsyncWaitHandle.WaitOne();
      }
      token = null;

      try
      {
        baseStream.Close();
      }
      catch
      {
        // If the background write already failed, that error matters more than a second failure
        // while closing, so only the stored error is thrown.
        if (error == null)
          throw;
      }

      if (error != null)
        throw error;
    }
  }

  /// <summary>
  /// Releases the unmanaged resources used by the <see cref="LinearStreamWriter"/>.
  /// </summary>
  /// <param name="disposing"><b>True</b> to release both managed and unmanaged resources; false to release only 
  /// unmanaged resources.</param>
  protected override void Dispose(bool disposing)
  {
    try
    {
      Close();
    }
    finally
    {
      if (baseStream != null)
      {
        baseStream.Dispose();
        baseStream = null;
      }
    }
  }

  #endregion

  #region Overridden properties

  /// <summary>
  /// Gets a value indicating whether the current stream supports reading.
  /// </summary>
  public override bool CanRead
  {
    get { return false; }
  }

  /// <summary>
  /// Gets a value indicating whether the current stream supports seeking.
  /// </summary>
  public override bool CanSeek
  {
    get { return false; }
  }

  /// <summary>
  /// Gets a value indicating whether the current stream supports writing.
  /// </summary>
  public override bool CanWrite
  {
    get { return true; }
  }

  /// <summary>
  /// Gets the length in bytes of the stream.
  /// </summary>
  public override long Length
  {
    get { return position; }
  }

  /// <summary>
  /// Gets or sets the current position within the stream.
  /// </summary>
  public override long Position
  {
    get { return position; }
    set { Seek(value, SeekOrigin.Begin); }
  }

  #endregion

  #region Overridden methods

  /// <summary>
  /// Sets the current position of this stream to the given value.
  /// </summary>
  /// <param name="offset">The point relative to <c>origin</c> from which to begin seeking.</param>
  /// <param name="origin">Specifies the beginning, the end, or the current position as a reference point for 
  /// <c>offset</c>.</param>
  /// <returns>The new position in the stream.</returns>
  public override long Seek(long offset, SeekOrigin origin)
  {
    // Relative offsets are turned into absolute ones first. Only a seek that lands exactly on the
    // current end succeeds. For example, with 100 bytes written, Seek(0, Current) and Seek(0, End)
    // both return 100.
    if (origin == SeekOrigin.Current)
      offset = Position + offset;
    else if (origin == SeekOrigin.End)
      offset = Length + offset;

    if (offset == Length)
      return offset;
    else
      throw new NotSupportedException("Seeking is not supported in LinearStreamWriter.");
  }

  /// <summary>
  /// Reading is not supported.
  /// </summary>
  /// <param name="buffer">An array of bytes.</param>
  /// <param name="offset">The zero-based byte offset in <c>buffer</c>.</param>
  /// <param name="count">The number of bytes to be read.</param>
  public override int Read(byte[] buffer, int offset, int count)
  {
    throw new NotSupportedException();
  }

  /// <summary>
  /// Sets the length of the current stream.
  /// </summary>
  /// <param name="value">The desired length of the current stream in bytes.</param>
  public override void SetLength(long value)
  {
    throw new NotSupportedException();
  }

  /// <summary>
  /// Does nothing.
  /// </summary>
  public override void Flush()
  {
  }

  #endregion

  #region Private methods

  /// <summary>
  /// Takes the next data buffer for the producer and waits until it is free.
  /// </summary>
  /// <returns>The next free data buffer.</returns>
  private BufferSlot AcquireAvailableBuffer()
  {
    // The index is moved before use, so the first slot used is index 1. The consumer index moves
    // the same way, which keeps both sides in step around the ring.
    if (++produceIndex == buffers.Length)
      produceIndex = 0;

    BufferSlot result = buffers[produceIndex];
    result.WaitForFree();

    return result;
  }

  /// <summary>
  /// Takes the next data buffer for the consumer and waits until it holds data.
  /// </summary>
  /// <returns>The next filled data buffer.</returns>
  private BufferSlot AcquireReadyBuffer()
  {
    // The consumer index must follow the same order as the producer index, or it would wait on a
    // slot that never gets filled.
    if (++consumeIndex == buffers.Length)
      consumeIndex = 0;

    BufferSlot result = buffers[consumeIndex];
    result.WaitForData();

    return result;
  }

  /// <summary>
  /// The background function that writes the filled buffers to the underlying stream.
  /// </summary>
  /// <param name="state">The task running this function.</param>
  /// <returns>Always <b>null</b>.</returns>
  private object Token(AsyncTask state)
  {
    BufferSlot buffer;

    do
    {
      buffer = AcquireReadyBuffer();

      // A zero byte count is the end marker sent by Close.
      if (buffer.byteCount == 0)
        break;

      try
      {
        baseStream.Write(buffer.buffer, 0, buffer.byteCount);
      }
      catch (Exception e)
      {
        // The stored error is rethrown to the caller from Close.
        error = e;

        // The slot is freed even on failure, so a producer waiting for it is not blocked forever.
        buffer.MarkConsumed();
        break;
      }

      buffer.MarkConsumed();
    }
    while (!buffer.isLast);

    return null;
  }

  /// <summary>
  /// Copies the block of memory between the specified pointers.
  /// </summary>
  /// <param name="from">The source pointer.</param>
  /// <param name="to">The destination pointer.</param>
  /// <param name="n">The number of bytes to copy.</param>
  private static unsafe void CopyMemory(byte* from, byte* to, int n)
  {
    // Whole 4-byte words are copied first, then the remaining bytes. For n = 11 that is 2 words (8
    // bytes) and 3 single bytes.
    int* pFrom = (int*)from;
    int* pTo = (int*)to;

    int q = n >> 2;
    while (q > 0)
    {
      *pTo = *pFrom;
      q--;

      pFrom++;
      pTo++;
    }

    from = (byte*)pFrom;
    to = (byte*)pTo;

    int r = n & 0x3;

    while (r > 0)
    {
      *to = *from;
      r--;

      from++;
      to++;
    }
  }

  /// <summary>
  /// Copies the block of memory between the specified pointers.
  /// </summary>
  /// <param name="from">The source pointer.</param>
  /// <param name="to">The destination pointer.</param>
  /// <param name="n">The number of bytes to copy.</param>
  private static unsafe void CopyMemoryLong(byte* from, byte* to, int n)
  {
    // Same as CopyMemory but with 8-byte words. For n = 11 that is 1 long (8 bytes) and 3 single
    // bytes.
    long* pFrom = (long*)from;
    long* pTo = (long*)to;

    int q = n >> 3;
    while (q > 0)
    {
      *pTo = *pFrom;
      q--;

      pFrom++;
      pTo++;
    }

    from = (byte*)pFrom;
    to = (byte*)pTo;

    int r = n & 0x7;

    while (r > 0)
    {
      *to = *from;
      r--;

      from++;
      to++;
    }
  }

  #endregion

  #region BufferSlot class
  /// <summary>
  /// Encapsulates the data buffer.
  /// </summary>
  private sealed class BufferSlot: IDisposable
  {
    /// <summary>
    /// The data buffer.
    /// </summary>
    public byte[] buffer;
    /// <summary>
    /// The length of the data in the data buffer.
    /// </summary>
    public int byteCount;
    /// <summary>
    /// Indicates whether it is the last packet with a data.
    /// </summary>
    public bool isLast;
    /// <summary>
    /// The data-ready event.
    /// </summary>
    private ManualResetEvent readyEvent;
    /// <summary>
    /// The buffer-free event.
    /// </summary>
    private ManualResetEvent grantedEvent;

    /// <summary>
    /// Initializes an instance of the <see cref="BufferSlot"/> class with the specified data buffer size.
    /// </summary>
    /// <param name="size">The data buffer size.</param>
    public BufferSlot(int size)
    {
      buffer = new byte[size];
      // A new slot starts free and empty: ready is reset and granted is set, so the producer can
      // fill it straight away.
      readyEvent = new ManualResetEvent(false);
      grantedEvent = new ManualResetEvent(true);
    }

    /// <summary>
    /// Releases resources currently used by the <see cref="BufferSlot"/>.
    /// </summary>
    public void Dispose()
    {
      buffer = null;
      if (readyEvent != null)
      {
        readyEvent.Close();
        readyEvent = null;
      }

      if (grantedEvent != null)
      {
        grantedEvent.Close();
        grantedEvent = null;
      }
    }

    /// <summary>
    /// Sets the ready event and resets the free event.
    /// </summary>
    public void MarkReady()
    {
      // Free is cleared before ready is signalled, so the producer cannot take the slot again
      // while the consumer still owns it.
      grantedEvent.Reset();
      readyEvent.Set();
    }

    /// <summary>
    /// Resets the ready event and sets the free event.
    /// </summary>
    public void MarkConsumed()
    {
      // Ready is cleared before free is signalled, so the consumer cannot see stale data in the
      // slot once the producer refills it.
      readyEvent.Reset();
      grantedEvent.Set();
    }

    /// <summary>
    /// Waits until the buffer holds data.
    /// </summary>
    public void WaitForData()
    {
      readyEvent.WaitOne();
    }

    /// <summary>
    /// Waits until the buffer is free.
    /// </summary>
    public void WaitForFree()
    {
      grantedEvent.WaitOne();
    }
  }
  #endregion
}
