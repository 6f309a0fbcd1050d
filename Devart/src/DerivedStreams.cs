#region Using Directives
using System;
using System.IO;
using System.Threading;
using Devart.Parallel;
using Devart.Streams;
#if !PocketPC
#endif
#endregion

/// <summary>
/// Represents a stream that provides the ability to read a certain stream 
/// partially without creating a copy of the source stream, wrapped by the
/// SegmentStream class instance.
/// </summary>
/// <remarks>
/// All operations on a <see cref="SegmentStream"/> instance are translated
/// into the equivalent operations on its base stream, transparently 
/// recalculating the necessary offsets.
/// </remarks>
public sealed class SegmentStream : Stream
{
  #region Private variables

  private Stream _wrappedStream; // a stream passed into the constructor
  private bool _ownsBaseStream; // true if the base stream is owned by the SegmentStream instance

  private long _streamStart; // a start position of the data in the base stream
  private long _streamLength; // length of the data in the base stream
  private long _streamPosition; // current position in the data stream

  #endregion

  #region Constructors

  /// <summary>
  /// Initializes a new instance of the <see cref="SegmentStream"/> 
  /// class with a supplied <see cref="Stream"/> instance and read offset.
  /// </summary>
  /// <param name="baseStream">A <see cref="Stream"/> instance that should be used to read data from.</param>
  /// <param name="startOffset">An offset in bytes in the <paramref name="baseStream"/>, where the stream data is located</param>
  /// <param name="dataLength">Length of the data in the <paramref name="baseStream"/> to make available through this SegmentStream instance.</param>
  /// <param name="ownStream">True if the SegmentStream should control the lifetime of the base stream.</param>
  public SegmentStream(Stream baseStream, long startOffset, long dataLength, bool ownStream)
  {
    if( baseStream == null )
    {
      throw new ArgumentNullException("baseStream");
    }
    if (startOffset < 0 || startOffset > baseStream.Length)
    {
      throw new ArgumentException("Invalid stream start position.");
    }
    if (dataLength < 0)
    {
      throw new ArgumentException("Stream length must be a positive number.", "dataLength");
    }
    if (startOffset + dataLength > baseStream.Length)
    {
      throw new ArgumentException("Invalid startOffset/dataLength combination.", "startOffset/dataLength");
    }

    _wrappedStream = baseStream;
    _streamStart = startOffset;
    _streamLength = dataLength;
    _ownsBaseStream = ownStream;
  }

  #endregion

  #region System.IO.Stream overrided methods

  /// <summary>
  /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
  /// </summary>
  public override void Close()
  {
    if( _ownsBaseStream )
    {
      _wrappedStream.Close();
    }
  }

  /// <summary>
  /// Dispose stream
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if( _wrappedStream != null )
    {
      if( _ownsBaseStream )
      {
        _wrappedStream.Dispose();
      }
      _wrappedStream = null;
    }
  }

  /// <summary>
  /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
  /// </summary>
  /// <returns>true if the stream supports reading; otherwise, false.</returns>
  public override bool CanRead
  {
    get { return _wrappedStream.CanRead; }
  }

  /// <summary>
  /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
  /// </summary>
  /// <returns>true if the stream supports seeking; otherwise.</returns>
  public override bool CanSeek
  {
    get { return _wrappedStream.CanSeek; }
  }

  /// <summary>
  /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
  /// </summary>
  /// <returns>true if the stream supports writing; otherwise, false.</returns>
  public override bool CanWrite
  {
    get { return false; }
  }

  /// <summary>
  /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
  /// </summary>
  public override void Flush()
  {
    throw new NotSupportedException();
  }

  /// <summary>
  /// Gets the length in bytes of the stream.
  /// </summary>
  public override long Length
  {
    get { return _streamLength; }
  }

  /// <summary>
  /// When overridden in a derived class, gets or sets the position within the current stream.
  /// </summary>
  public override long Position
  {
    get 
    { 
      return _streamPosition; 
    }
    set 
    { 
      if( value < 0 )
      {
        _streamPosition = 0;
      }
      else if( value > _streamLength )
      {
        _streamPosition = _streamLength;
      }
      else 
      {
        _streamPosition = value;
      }
    }
  }

  /// <summary>
  /// When overridden in a derived class, sets the position within the current stream.
  /// </summary>
  /// <param name="offset">A byte offset relative to the <paramref name="origin"/> parameter.</param>
  /// <param name="origin">A value of type <see cref="SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
  /// <returns>The new position within the current stream.</returns>
  public override long Seek(long offset, SeekOrigin origin)
  {
    if (origin == SeekOrigin.Current)
    {
      offset = _streamPosition + offset;
    }
    else if (origin == SeekOrigin.End)
    {
      offset = _streamLength + offset;
    }
    Position = offset;

    return _streamPosition;
  }

  /// <summary>
  /// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
  /// </summary>
  /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the bytes read from the current source.</param>
  /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
  /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
  /// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
  public override int Read(byte[] buffer, int offset, int count)
  {
    long pos = _streamStart + _streamPosition;
    if (_wrappedStream.Position != pos)
    {
      _wrappedStream.Position = pos;
    }

    long available = (_streamLength - _streamPosition);
    if (count > available)
    {
      count = (int)available;
    }

    int bytesRead = _wrappedStream.Read(buffer, offset, count);
    _streamPosition = _wrappedStream.Position - _streamStart;

    return bytesRead;
  }

  /// <summary>
  /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
  /// </summary>
  /// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="buffer"/> to the current stream.</param>
  /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin copying bytes to the current stream.</param>
  /// <param name="count">The number of bytes to be written to the current stream.</param>
  public override void Write(byte[] buffer, int offset, int count)
  {
    throw new NotSupportedException();
  }

  /// <summary>
  /// When overridden in a derived class, sets the length of the current stream.
  /// </summary>
  /// <param name="value">The desired length of the current stream in bytes.</param>
  public override void SetLength(long value)
  {
    throw new NotSupportedException();
  }

  #endregion
}

public static class MemoryCopy
{
  /// <summary>
  /// Buffer size for writing a script file at the given path: 64 KB.
  /// </summary>
  public static int CalcBestBufferSize(string path)
  {
    return 65536;
  }

  public static unsafe void CopyBlock32Bit(byte* src, byte* dest, int count)
  {
    int width = count >> 2;
    while (width > 0) // copy integer size
    {
      *((int*)dest) = *((int*)src);
      --width;
      src += 4;
      dest += 4;
    }
    width = count & 3;
    while (width > 0) // copy the rest
    {
      *dest = *src;
      --width;
      ++src;
      ++dest;
    }
  }


  public static unsafe void CopyBlock64Bit(byte* src, byte* dest, int count)
  {
    int width = count >> 3;
    while (width > 0) // copy long size
    {
      *((long*)dest) = *((long*)src);
      --width;
      src += 8;
      dest += 8;
    }
    width = count & 7;
    while (width > 0) // copy the rest
    {
      *dest = *src;
      --width;
      ++src;
      ++dest;
    }
  }

  public static unsafe void CopyBlock(byte* src, byte* dest, int count)
  {
    if (IntPtr.Size > 4)
    {
      CopyBlock64Bit(src, dest, count);
    }
    else
    {
      CopyBlock32Bit(src, dest, count);
    }
  }
}

/// <summary>
/// Wraps a stream and reads UTF-16 characters from it.
/// </summary>
public sealed class CharStreamAdapter : Stream, ICharStream
{
  private Stream _wrappedStream; // a stream passed into the constructor
  private bool _ownsBaseStream; // true if the base stream is owned by the CharStreamAdapter instance

  #region Private variables

  private byte[] garbage = new byte[8192];
  #endregion

  #region Constructors

  /// <summary>
  /// Initializes a new instance of the <see cref="CharStreamAdapter"/> 
  /// class with a supplied <see cref="Stream"/> instance.
  /// </summary>
  /// <param name="baseStream">A <see cref="Stream"/> instance that should be used to read data from.</param>
  /// <param name="ownStream">True if the CharStreamAdapter should control the lifetime of the base stream.</param>
  public CharStreamAdapter(Stream baseStream, bool ownStream)
  {
    if (baseStream == null)
    {
      throw new ArgumentNullException("baseStream");
    }

    _wrappedStream = baseStream;
    _ownsBaseStream = ownStream;
  }

  #endregion

  #region System.IO.Stream overrided methods

  /// <summary>
  /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
  /// </summary>
  public override void Close()
  {
    garbage = null;
    if (_ownsBaseStream)
    {
      _wrappedStream.Close();
    }
  }

  /// <summary>
  /// Dispose stream
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (_wrappedStream != null)
    {
      if (_ownsBaseStream)
      {
        _wrappedStream.Dispose();
      }
      _wrappedStream = null;
    }
  }

  /// <summary>
  /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
  /// </summary>
  /// <returns>true if the stream supports reading; otherwise, false.</returns>
  public override bool CanRead
  {
    get { return _wrappedStream.CanRead; }
  }

  /// <summary>
  /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
  /// </summary>
  /// <returns>true if the stream supports seeking; otherwise.</returns>
  public override bool CanSeek
  {
    get { return _wrappedStream.CanSeek; }
  }

  /// <summary>
  /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
  /// </summary>
  /// <returns>true if the stream supports writing; otherwise, false.</returns>
  public override bool CanWrite
  {
    get { return _wrappedStream.CanWrite; }
  }

  /// <summary>
  /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
  /// </summary>
  public override void Flush()
  {
    _wrappedStream.Flush();
  }

  /// <summary>
  /// Gets the length in bytes of the stream.
  /// </summary>
  public override long Length
  {
    get { return _wrappedStream.Length; }
  }

  /// <summary>
  /// When overridden in a derived class, gets or sets the position within the current stream.
  /// </summary>
  public override long Position
  {
    get
    {
      return _wrappedStream.Position;
    }
    set
    {
      _wrappedStream.Position = value;
    }
  }

  /// <summary>
  /// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
  /// </summary>
  /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the bytes read from the current source.</param>
  /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
  /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
  /// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
  public override int Read(byte[] buffer, int offset, int count)
  {
    return _wrappedStream.Read(buffer, offset, count);
  }

  /// <summary>
  /// When overridden in a derived class, sets the position within the current stream.
  /// </summary>
  /// <param name="offset">A byte offset relative to the <paramref name="origin"/> parameter.</param>
  /// <param name="origin">A value of type <see cref="SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
  /// <returns>The new position within the current stream.</returns>
  public override long Seek(long offset, SeekOrigin origin)
  {
    return _wrappedStream.Seek(offset, origin);
  }

  /// <summary>
  /// When overridden in a derived class, sets the length of the current stream.
  /// </summary>
  /// <param name="value">The desired length of the current stream in bytes.</param>
  public override void SetLength(long value)
  {
    _wrappedStream.SetLength(value);
  }

  /// <summary>
  /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
  /// </summary>
  /// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="buffer"/> to the current stream.</param>
  /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin copying bytes to the current stream.</param>
  /// <param name="count">The number of bytes to be written to the current stream.</param>
  public override void Write(byte[] buffer, int offset, int count)
  {
    _wrappedStream.Write(buffer, offset, count);
  }

  #endregion

  #region ICharStream Members

  /// <summary>
  /// Reads a maximum of count characters from the current stream and writes the data to buffer, beginning at index.
  /// </summary>
  /// <param name="buffer">When this method returns, contains the specified character array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + count - 1) replaced by the characters read from the current source.</param>
  /// <param name="offset">The index of buffer at which to begin writing.</param>
  /// <param name="count">The maximum number of characters to read. </param>
  /// <returns>The number of characters read.</returns>
  public unsafe int ReadChars(char[] buffer, int offset, int count)
  {
    if (buffer == null)
    {
      throw new ArgumentNullException("buffer");
    }
    if (count < 0)
    {
      throw new ArgumentException("A number of characters must be a positive number.", "count");
    }
    if (count == 0)
    {
      return 0;
    }
    if (offset < 0 || offset > buffer.Length)
    {
      throw new ArgumentException("Invalid array offset.", "offset");
    }
    if (offset + count > buffer.Length)
    {
      throw new ArgumentException("Invalid offset/count combination.", "offset/count");
    }

    if (count * 2 > garbage.Length)
    {
      Array.Resize<byte>(ref garbage, count * 2);
    }

    int bytesRead = _wrappedStream.Read(garbage, 0, count * 2);

    int charsRead = bytesRead >> 1;

    fixed (char* destPtr = buffer)
    {
      fixed (byte* srcPtr = garbage)
      {
        MemoryCopy.CopyBlock(srcPtr, (byte*)(destPtr + offset), charsRead << 1);
      }
    }
    if ((bytesRead & 1) != 0)
    {
      _wrappedStream.Position -= 1;
    }

    return charsRead;
  }

  public unsafe string ReadText(int charCount)
  {
    if (charCount < 0)
    {
      throw new ArgumentException("A number of characters must be a positive number.", "charCount");
    }
    if (charCount == 0)
    {
      return string.Empty;
    }

    int requestedBytesCount = charCount << 1;
    long availableBytesCount = Length - Position;

    if (requestedBytesCount > availableBytesCount)
    {
      requestedBytesCount = (int)availableBytesCount & ~1;
    }

    if (requestedBytesCount == 0)
    {
      return string.Empty;
    }

    byte[] tempBytes = new byte[requestedBytesCount];
    int bytesRead = _wrappedStream.Read(tempBytes, 0, requestedBytesCount);

    int charsRead = bytesRead >> 1;

    string result = new String('\0', charsRead);

    fixed (char* destPtr = result)
    {
      fixed (byte* srcPtr = tempBytes)
      {
        MemoryCopy.CopyBlock(srcPtr, (byte*)destPtr, charsRead << 1);
      }
    }

    if ((bytesRead & 1) != 0)
    {
      _wrappedStream.Position -= 1;
    }

    return result;
  }

  #endregion
}

public sealed partial class LinearStreamReader : Stream
{
  private Stream _wrappedStream; // a stream passed into the constructor

  #region Private variables

  private long _streamPosition; // current position in the source stream

  // A pool of buffer
  private ReadBuffer[] _pool;
  private int _freeBufferNum;
  private int _filledBufferNum;

  // A task responsible for filling the buffers
  private AsyncTask _thread;

  // Last buffer, from which current character is read now
  private ReadBuffer _lastBuffer;
  private int _bufferOffset;
  #endregion

  #region Constructors

  /// <summary>
  /// Initializes a new instance.
  /// </summary>
  /// <param name="baseStream">A <see cref="Stream"/> instance that should be used to read data from.</param>
  /// <param name="bufferSize"> The size of buffers.</param>
  public LinearStreamReader(Stream baseStream, int bufferSize)
  {
    if (baseStream == null)
    {
      throw new ArgumentNullException("baseStream");
    }

    _wrappedStream = baseStream;

    _pool = new ReadBuffer[4];
    for (int i = 0; i < _pool.Length; ++i)
    {
      _pool[i] = new ReadBuffer(bufferSize);
    }

    this._thread = new AsyncTask(Fill);
    this._thread.Start();
  }

  #endregion

  #region System.IO.Stream overrided methods

  /// <summary>
  /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
  /// </summary>
  public override void Close()
  {
    _wrappedStream.Close();
    foreach (ReadBuffer pooled in _pool)
    {
      pooled.MarkEmpty();
    }
  }

  /// <summary>
  /// Dispose stream
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    Close();
    if (_wrappedStream != null)
    {
      _wrappedStream.Dispose();
      _wrappedStream = null;
    }
  }

  #region Unsupported Methods

  /// <summary>
  /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
  /// </summary>
  /// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="buffer"/> to the current stream.</param>
  /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin copying bytes to the current stream.</param>
  /// <param name="count">The number of bytes to be written to the current stream.</param>
  public override void Write(byte[] buffer, int offset, int count)
  {
    throw new NotSupportedException();
  }

  /// <summary>
  /// When overridden in a derived class, sets the length of the current stream.
  /// </summary>
  /// <param name="value">The desired length of the current stream in bytes.</param>
  public override void SetLength(long value)
  {
    throw new NotSupportedException();
  }

  /// <summary>
  /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
  /// </summary>
  public override void Flush()
  {
    throw new NotSupportedException();
  }

  #endregion

  /// <summary>
  /// When overridden in a derived class, gets or sets the position within the current stream.
  /// </summary>
  public override long Position
  {
    get
    {
      if (_lastBuffer == null)
      {
        return 0;
      }
      else
      {
        return _lastBuffer.Offset + _bufferOffset;
      }
    }
    set
    {
      Seek(value, SeekOrigin.Begin);
    }
  }

  /// <summary>
  /// When overridden in a derived class, sets the position within the current stream.
  /// </summary>
  /// <param name="offset">A byte offset relative to the <paramref name="origin"/> parameter.</param>
  /// <param name="origin">A value of type <see cref="SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
  /// <returns>The new position within the current stream.</returns>
  public override long Seek(long offset, SeekOrigin origin)
  {
    if (origin == SeekOrigin.Current)
    {
      offset = Position + offset;
    }
    else if (origin == SeekOrigin.End)
    {
      offset = Length + offset;
    }
    if (offset == Position)
    {
      return offset;
    }
    else
    {
      throw new System.NotSupportedException("Seeking is not supported in LinearStreamReader.");
    }
  }

  /// <summary>
  /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
  /// </summary>
  /// <returns>true if the stream supports reading; otherwise, false.</returns>
  public override bool CanRead
  {
    get { return true; }
  }

  /// <summary>
  /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
  /// </summary>
  /// <returns>true if the stream supports seeking; otherwise.</returns>
  public override bool CanSeek
  {
    get { return false; }
  }

  /// <summary>
  /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
  /// </summary>
  /// <returns>true if the stream supports writing; otherwise, false.</returns>
  public override bool CanWrite
  {
    get { return false; }
  }

  /// <summary>
  /// Gets the length in bytes of the stream.
  /// </summary>
  public override long Length
  {
    get { return _wrappedStream.Length; }
  }

  #endregion

  #region Private

  private ReadBuffer GetNextBuffer()
  {
    if (++_freeBufferNum == _pool.Length)
    {
      _freeBufferNum = 0;
    }
    ReadBuffer buff = _pool[_freeBufferNum];
    buff.WaitForEmpty();
    return buff;
  }

  private ReadBuffer GetFilledBuffer()
  {
    if (++_filledBufferNum == _pool.Length)
    {
      _filledBufferNum = 0;
    }
    ReadBuffer buff = _pool[_filledBufferNum];
    buff.WaitForFill();
    return buff;
  }

  /// <summary>
  /// The task responsible for filling buffers.
  /// </summary>
  private object Fill(AsyncTask state)
  {
    ReadBuffer buff;
    do
    {
      buff = GetNextBuffer();

      try
      {
        buff.Count = _wrappedStream.Read(buff.Data, 0, buff.Data.Length);
        buff.EndOfStream = _wrappedStream.Position == _wrappedStream.Length;
      }
      catch (Exception ex)
      {
        buff.Error = ex;
        buff.EndOfStream = true;
        buff.MarkFilled();
        return null;
      }

      buff.Offset = _streamPosition;
      buff.MarkFilled();

      _streamPosition += buff.Count;
    } while (!buff.EndOfStream);

    return null;
  }

  private enum BufferState { Zero = 0, One = 1, Two = 2 }

  private static unsafe void MemCopy(byte* src, byte* dest, int count)
  {
    int width = count >> 2;
    while (width > 0) // copy integer size
    {
      *((int*)dest) = *((int*)src);
      --width;
      src += 4;
      dest += 4;
    }
    width = count & 3;
    while (width > 0) // copy the rest
    {
      *dest = *src;
      --width;
      ++src;
      ++dest;
    }
  }

  private static unsafe void MemCopy64(byte* src, byte* dest, int count)
  {
    int width = count >> 3;
    while (width > 0) // copy long size
    {
      *((long*)dest) = *((long*)src);
      --width;
      src += 8;
      dest += 8;
    }
    width = count & 7;
    while (width > 0) // copy the rest
    {
      *dest = *src;
      --width;
      ++src;
      ++dest;
    }
  }

  #region Internal structures
  private sealed class ReadBuffer : IDisposable
  {
    public byte[] Data;
    public int Count;
    public long Offset;
    public bool EndOfStream;
    public System.Exception Error;

    private ManualResetEvent _finishedEvent;
    private ManualResetEvent _readyEvent;

    public ReadBuffer(int size)
    {
      this.Data = new byte[size];

      _finishedEvent = new ManualResetEvent(false);
      _readyEvent = new ManualResetEvent(true);
    }

    #region IDisposable Members

    public void Dispose()
    {
      Data = null;

      if (_finishedEvent != null)
      {
        _finishedEvent.Close();
        _finishedEvent = null;
      }
      if (_readyEvent != null)
      {
        _readyEvent.Close();
        _readyEvent = null;
      }
    }

    #endregion

    public void MarkFilled()
    {
      _readyEvent.Reset();
      _finishedEvent.Set();
    }

    public void MarkEmpty()
    {
      _finishedEvent.Reset();
      _readyEvent.Set();
    }

    public void WaitForFill()
    {
      _finishedEvent.WaitOne();
    }

    public void WaitForEmpty()
    {
      _readyEvent.WaitOne();
    }
  }
  #endregion

  #endregion
}
