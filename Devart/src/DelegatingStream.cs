using System;
using System.IO;
#if NETFRAMEWORK
using System.Runtime.Remoting;
#endif

/// <summary>
/// Implements the underlying stream wrapper that does not close the underlying stream on call the
/// <c>Close</c> method.
/// </summary>
public sealed class DelegatingStream: Stream
{
  /// <summary>
  /// The underlying stream.
  /// </summary>
  private Stream BaseStream;

  /// <summary>
  /// Creates a new instance of the <see cref="DelegatingStream"/> class for the specified underlying stream.
  /// </summary>
  /// <param name="stream">The underlying stream.</param>
  public DelegatingStream(Stream stream)
  {
    // The stream is stored as given; every member below passes straight through to it.
    BaseStream = stream;
  }


  /// <summary>
  /// Gets a value indicating whether the current stream supports reading.
  /// </summary>
  public override bool CanRead
  {
    get { return BaseStream.CanRead; }
  }

  /// <summary>
  /// Gets a value indicating whether the current stream supports seeking.
  /// </summary>
  public override bool CanSeek
  {
    get { return BaseStream.CanSeek; }
  }

  /// <summary>
  /// Gets a value indicating whether the current stream supports writing.
  /// </summary>
  public override bool CanWrite
  {
    get { return BaseStream.CanWrite; }
  }

  /// <summary>
  /// Gets a value indicating whether the underlying stream  will timeout.
  /// </summary>
  public override bool CanTimeout
  {
    get { return BaseStream.CanTimeout; }
  }

  /// <summary>
  /// Gets the length in bytes of the stream.
  /// </summary>
  public override long Length
  {
    get { return BaseStream.Length; }
  }

  /// <summary>
  /// Gets or sets the current position within the stream.
  /// </summary>
  public override long Position
  {
    get { return BaseStream.Position; }
    set { BaseStream.Position = value; }
  }

  /// <summary>
  /// Sets the current position of this stream to the given value.
  /// </summary>
  /// <param name="offset">The point relative to <c>origin</c> from which to begin seeking.</param>
  /// <param name="origin">Specifies the beginning, the end, or the current position as a reference point for 
  /// <c>offset</c>.</param>
  public override long Seek(long offset, SeekOrigin origin)
  {
    return BaseStream.Seek(offset, origin);
  }

  /// <summary>
  /// Reads a sequence of bytes from the current stream and advances the position within the stream by 
  /// the number of bytes read.
  /// </summary>
  /// <param name="buffer">An array of bytes. This method copies connt bytes from the current stream to 
  /// buffer.</param>
  /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the 
  /// current stream.</param>
  /// <param name="count">The maximum number of bytes to read.</param>
  /// <returns>The total number of bytes written into the buffer.</returns>
  public override int Read(byte[] buffer, int offset, int count)
  {
    return BaseStream.Read(buffer, offset, count);
  }

  /// <summary>
  /// Reads a byte from the underlying stream and advances the position within the stream by one
  /// byte, or returns -1 if at the end of the stream.
  /// </summary>
  /// <returns>The unsigned byte cast to an <b>Int32</b>, or -1 if at the end of the stream.</returns>
  public override int ReadByte()
  {
    return BaseStream.ReadByte();
  }

  /// <summary>
  /// Begins an asynchronous read operation.
  /// </summary>
  /// <param name="buffer">The buffer to read data into.</param>
  /// <param name="offset">The byte offset in buffer at which to begin writing data read from the stream.</param>
  /// <param name="count">The maximum number of bytes to read.</param>
  /// <param name="callback">An optional asynchronous callback, to be called when the read is complete.</param>
  /// <param name="state">A user-provided object that distinguishes this particular asynchronous read request 
  /// from other requests.</param>
  /// <returns>The <see cref="IAsyncResult"/> that represents the asynchronous read.</returns>
  public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, 
    object state)
  {
    return BaseStream.BeginRead(buffer, offset, count, callback, state);
  }

  /// <summary>
  /// Waits for the pending asynchronous read to complete.
  /// </summary>
  /// <param name="asyncResult">The <see cref="IAsyncResult"/> returned by the call to 
  /// <see cref="BeginRead(byte[], int, int, AsyncCallback, object)"/>.</param>
  /// <returns>The number of bytes read from the stream.</returns>
  public override int EndRead(IAsyncResult asyncResult)
  {
    return BaseStream.EndRead(asyncResult);
  }

  /// <summary>
  /// Writes a sequence of bytes to the current stream and advances the current position within this stream by the 
  /// number of bytes written.
  /// </summary>
  /// <param name="buffer">An array of bytes. This method copies count bytes from <c>buffer</c> to the current 
  /// stream.</param>
  /// <param name="offset">The zero-based byte offset in <c>buffer</c> at which to begin copying bytes to the 
  /// current stream.</param>
  /// <param name="count">The number of bytes to be written to the current stream.</param>
  public override void Write(byte[] buffer, int offset, int count)
  {
    BaseStream.Write(buffer, offset, count);
  }

  /// <summary>
  /// Writes a byte to the underlying stream and advances the position within the stream by one byte.
  /// </summary>
  /// <param name="value">The byte to write.</param>
  public override void WriteByte(byte value)
  {
    BaseStream.WriteByte(value);
  }

  /// <summary>
  /// Begins an asynchronous write operation.
  /// </summary>
  /// <param name="buffer">The buffer to write data into.</param>
  /// <param name="offset">The byte offset in buffer at which to begin writing data read from the stream.</param>
  /// <param name="count">The maximum number of bytes to write.</param>
  /// <param name="callback">An optional asynchronous callback, to be called when the write is complete.</param>
  /// <param name="state">A user-provided object that distinguishes this particular asynchronous write request 
  /// from other requests.</param>
  /// <returns>The <see cref="IAsyncResult"/> that represents the asynchronous write.</returns>
  public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, 
    object state)
  {
    return BaseStream.BeginWrite(buffer, offset, count, callback, state);
  }

  /// <summary>
  /// Waits for the pending asynchronous write to complete.
  /// </summary>
  /// <param name="asyncResult">The <see cref="IAsyncResult"/> returned by the call to 
  /// <see cref="BeginWrite(byte[], int, int, AsyncCallback, object)"/>.</param>
  public override void EndWrite(IAsyncResult asyncResult)
  {
    BaseStream.EndWrite(asyncResult);
  }

  /// <summary>
  /// Clears buffers for the underlying stream and causes any buffered data to be written to the underlying stream.
  /// </summary>
  public override void Flush()
  {
    BaseStream.Flush();
  }

  /// <summary>
  /// Gets or sets the read timeout for the underlying stream.
  /// </summary>
  public override int ReadTimeout
  {
    get { return BaseStream.ReadTimeout; }
    set { BaseStream.ReadTimeout = value; }
  }

  /// <summary>
  /// Gets or sets the write timeout.
  /// </summary>
  public override int WriteTimeout
  {
    get { return BaseStream.WriteTimeout; }
    set { BaseStream.WriteTimeout = value; }
  }

  /// <summary>
  /// Sets the length of the underlying stream.
  /// </summary>
  /// <param name="value">The desired length of the underlying stream in bytes.</param>
  public override void SetLength(long value)
  {
    BaseStream.SetLength(value);
  }

  /// <summary>
  /// Retrieves the current lifetime service object that governs the underlying stream's lifetime policy.
  /// </summary>
  /// <returns>An object of type <c>ILease</c> used to control the lifetime policy for this instance.</returns>
  public override object InitializeLifetimeService()
  {
    // Lifetime and proxy requests are sent to the wrapped stream, so remoting clients deal with
    // that stream's identity, not with this wrapper.
    return BaseStream.InitializeLifetimeService();
  }

  /// <summary>
  /// Creates an object that contains all the relevant information required to generate a proxy used to communicate 
  /// with a remote underlying stream.
  /// </summary>
  /// <param name="requestedType">The <c>System.Type</c> of the underlying stream that the new <c>System.Runtime.Remoting.ObjRef</c>
  /// will reference.</param>
  /// <returns>The proxy information of the underlying stream.</returns>
#if NETFRAMEWORK
  public override ObjRef CreateObjRef(Type requestedType)
  {
    return BaseStream.CreateObjRef(requestedType);
  }
#endif

  /// <summary>
  /// Flushes the underlying stream if it is writable and closes this wrapper, leaving the underlying stream open.
  /// </summary>
  public override void Close()
  {
    // Only a writable stream is flushed; Flush on a read-only stream could throw.
    switch (this.CanWrite)
    {
      case true:
        Flush();
        break;
    }

    // The base Stream.Close disposes only this wrapper. The wrapped stream stays open for its
    // owner to close.
    base.Close();
  }

  /// <summary>
  /// Releases the unmanaged resources used by the <see cref="DelegatingStream"/>.
  /// </summary>
  /// <param name="disposing"><b>True</b> to release both managed and unmanaged resources; false to release only 
  /// unmanaged resources.</param>
  protected override void Dispose(bool disposing)
  {
    // Nothing is released beyond the base behaviour; in particular the wrapped stream is not
    // disposed.
    base.Dispose(disposing);
  }
}
