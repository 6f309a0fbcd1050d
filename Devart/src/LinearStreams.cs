using System;
using System.IO;

public sealed partial class LinearStreamReader
{
  /// <summary>
  /// Reads a sequence of bytes from the buffers filled by the background task and advances the position.
  /// </summary>
  /// <param name="buffer">An array of bytes that receives the data.</param>
  /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin storing the data.</param>
  /// <param name="count">The maximum number of bytes to be read.</param>
  /// <returns>The number of bytes read; zero at the end of the stream.</returns>
  public override unsafe int Read(byte[] buffer, int offset, int count)
  {
    int read = 0;
    while (count > 0)
    {
      if (_lastBuffer == null || _bufferOffset == _lastBuffer.Count)
      {
        if (_lastBuffer != null)
        {
          if (_lastBuffer.EndOfStream)
            break;
          _lastBuffer.MarkEmpty();
        }
        _lastBuffer = GetFilledBuffer();
        _bufferOffset = 0;
        if (_lastBuffer.Error != null)
          throw new IOException(_lastBuffer.Error.Message, _lastBuffer.Error);
        continue;
      }

      int n = Math.Min(count, _lastBuffer.Count - _bufferOffset);
      fixed (byte* src = &_lastBuffer.Data[_bufferOffset], dest = &buffer[offset])
      {
        if (IntPtr.Size == 8)
          MemCopy64(src, dest, n);
        else
          MemCopy(src, dest, n);
      }
      _bufferOffset += n;
      offset += n;
      count -= n;
      read += n;
    }
    return read;
  }
}

public sealed partial class LinearStreamWriter
{
  /// <summary>
  /// Copies the data into the current buffer and hands each filled buffer to the background task.
  /// </summary>
  /// <param name="buffer">An array of bytes to write.</param>
  /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin copying.</param>
  /// <param name="count">The number of bytes to write.</param>
  public override unsafe void Write(byte[] buffer, int offset, int count)
  {
    while (count > 0)
    {
      // A failed background write stops consuming buffers, so the producer must not wait for them.
      if (error != null)
        throw error;

      if (currentBuffer == null)
      {
        currentBuffer = AcquireAvailableBuffer();
        currentBuffer.byteCount = 0;
      }

      int n = Math.Min(count, currentBuffer.buffer.Length - currentBuffer.byteCount);
      fixed (byte* from = &buffer[offset], to = &currentBuffer.buffer[currentBuffer.byteCount])
      {
        if (IntPtr.Size == 8)
          CopyMemoryLong(from, to, n);
        else
          CopyMemory(from, to, n);
      }
      currentBuffer.byteCount += n;
      offset += n;
      count -= n;
      position += n;

      if (currentBuffer.byteCount == currentBuffer.buffer.Length)
      {
        currentBuffer.MarkReady();
        currentBuffer = null;
      }
    }
  }
}
