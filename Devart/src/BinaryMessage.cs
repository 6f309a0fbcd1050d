/*
 * Builds and parses length-prefixed binary messages in one reusable, growable byte buffer that
 * serves both for writing and for reading. A writer calls BeginMessage, which lays down a 24-byte
 * header (signature, payload-length placeholder, source id, target id, UTC timestamp). It then
 * appends values with the Write methods and finally calls Send, which patches the payload length
 * into the header and writes the whole frame to a stream. A reader calls Receive, which fills the
 * buffer with one frame, checks the signature and sets SourceId, TargetId and Timestamp, after
 * which the Read methods pull values back in the order they were written. Values are copied
 * through pointer casts in machine byte order, so both ends must share that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

internal sealed class BinaryMessage
{
    /// <summary>
    /// Marks the start of every frame; Receive rejects any header whose first four bytes differ
    /// from it.
    /// </summary>
    private const Int32 SIGNATURE = 0x47534D4E;

    /// <summary>
    /// Cached on first use by ReadException and shared by all instances; it is looked up through
    /// reflection because the field is not public.
    /// </summary>
    private static FieldInfo remoteStackTraceField;

    /// <summary>
    /// Starts at 64 KiB and only grows, through EnsureSize; it holds the outgoing frame while
    /// writing and the incoming frame after Receive.
    /// </summary>
    private Byte[] buffer;

    /// <summary>
    /// Count of valid bytes in buffer: the write cursor while building, and the end of readable
    /// data after Receive.
    /// </summary>
    private Int32 size;

    /// <summary>
    /// Read cursor; Receive resets it to zero, and the header reads leave it at 24, the start of
    /// the payload.
    /// </summary>
    private Int32 position;

    private Int32 sourceId;

    private Int32 targetId;

    private DateTime timestamp;

    public BinaryMessage()
    {
        buffer = new Byte[0x10000];
    }

    public Int32 SourceId
    { get { return sourceId; } private set { sourceId = value; } }

    public Int32 TargetId
    { get { return targetId; } private set { targetId = value; } }

    public DateTime Timestamp
    { get { return timestamp; } private set { timestamp = value; } }

    public void BeginMessage(Int32 sourceId, Int32 targetId)
    {
        SourceId = sourceId;
        TargetId = targetId;
        Timestamp = DateTime.UtcNow;

        // Resetting size discards any unsent data; the header occupies bytes 0 to 23, and byte 4
        // holds the -1 placeholder until Send replaces it.
        size = 0;

        WriteInt32(SIGNATURE);
        WriteInt32(-1); // reserved for size
        WriteInt32(SourceId);
        WriteInt32(TargetId);
        WriteDateTime(Timestamp);
    }

    public unsafe void WriteByte(Byte value)
    {
        // Each Write method first grows the buffer, then pins it and stores the value at the write
        // cursor before advancing size by the value's width.
        EnsureSize(1);

        fixed (Byte* pV = this.buffer)
        {
            pV[size] = value;
            size++;
        }
    }

    public unsafe void WriteInt16(Int16 value)
    {
        EnsureSize(2);

        fixed (Byte* pV = this.buffer)
        {
            *((Int16*) (pV + size)) = value;
            size += 2;
        }
    }

    public unsafe void WriteInt32(Int32 value)
    {
        EnsureSize(4);

        fixed (Byte* pV = this.buffer)
        {
            *((Int32*) (pV + size)) = value;
            size += 4;
        }
    }

    public unsafe void WriteInt64(Int64 value)
    {
        EnsureSize(8);

        fixed (Byte* pV = this.buffer)
        {
            *((Int64*) (pV + size)) = value;
            size += 8;
        }
    }

    public unsafe void WriteSingle(Single value)
    {
        EnsureSize(4);

        fixed (Byte* pV = this.buffer)
        {
            *((Single*) (pV + size)) = value;
            size += 4;
        }
    }

    public unsafe void WriteDouble(Double value)
    {
        EnsureSize(8);

        fixed (Byte* pV = this.buffer)
        {
            *((Double*) (pV + size)) = value;
            size += 8;
        }
    }

    public unsafe void WriteGuid(Guid value)
    {
        EnsureSize(16);

        fixed (Byte* pV = this.buffer)
        {
            *((Guid*) (pV + size)) = value;
            size += 16;
        }
    }

    public void WriteDateTime(DateTime value)
    {
        // Local times are converted to UTC before their ticks are stored, which is why
        // ReadDateTime can return the value with DateTimeKind.Utc.
        EnsureSize(8);

        unsafe
        {
            fixed (Byte* pV = this.buffer)
            {
                *((Int64*) (pV + size)) = value.ToUniversalTime().Ticks;
                size += 8;
            }
        }
    }

    public unsafe void WriteTimeSpan(TimeSpan value)
    {
        EnsureSize(8);

        fixed (Byte* pV = this.buffer)
        {
            *((Int64*) (pV + size)) = value.Ticks;
            size += 8;
        }
    }

    public void WriteString(String value)
    {
        Int32 maxLen = Encoding.UTF8.GetByteCount(value);

        // The length prefix is a signed 16-bit value, so text whose UTF-8 form exceeds 32767 bytes
        // is cut from the end; each pass drops one character per excess byte and recounts, so
        // 32770 bytes drop the last three characters.
        while (maxLen > Int16.MaxValue)
        {
            value = value.Substring(0, value.Length - (maxLen - Int16.MaxValue));
            maxLen = Encoding.UTF8.GetByteCount(value);
        }

        EnsureSize(2 + maxLen);

        unsafe
        {
            fixed (Byte* pV = this.buffer)
            fixed (Char* pStr = value)
            {
                // The text is encoded two bytes past the cursor, leaving room for the length
                // prefix, which is then filled in with the actual byte count.
                Int32 len = Encoding.UTF8.GetBytes(pStr, value.Length, (Byte*) (pV + size + 2), maxLen);
                *((Int16*) (pV + size)) = (Int16) len;
                size += 2 + len;
            }
        }
    }

    public void WriteException(Exception e)
    {
        // The chain is collected outermost first and written innermost first, each entry preceded
        // by a 1 marker byte and holding message and stack trace, with a 0 byte ending the list;
        // ReadException depends on this order to rebuild the nesting.
        List<Exception> list = new List<Exception>();

        for (Exception temp = e; temp != null; temp = temp.InnerException)
            list.Add(temp);

        for (Int32 i = list.Count - 1; i >= 0; i--)
        {
            WriteByte(1);
            WriteString(list[i].Message ?? String.Empty);
            WriteString(list[i].StackTrace ?? String.Empty);
        }

        WriteByte(0);
    }

    private void EnsureSize(Int32 extraSize)
    {
        // Grows to the needed size rounded up to a multiple of 4096; for example, size 65530 plus
        // 8 extra bytes needs 65538, which rounds to 69632.
        if (buffer.Length < size + extraSize)
            Array.Resize(ref buffer, (size + extraSize + 4095) & ~4095);
    }


    public unsafe void Send(Stream stream)
    {
        // Send needs a frame built since the last Send, because it resets size to zero after
        // writing.
        if (size == 0)
            throw new InvalidOperationException("The message is empty.");

        // The stored length excludes the 24-byte header; Receive adds it back to 24 to learn the
        // frame size.
        fixed (Byte* pV = this.buffer)
            *((Int32*) (pV + 4)) = this.size - 24;

        stream.Write(buffer, 0, size);
        stream.Flush();

        size = 0;
    }

    public unsafe Byte ReadByte()
    {
        // Each Read method checks through CheckSize that the value lies within the received data,
        // then reads it at the cursor and advances position by its width.
        CheckSize(1);

        fixed (Byte* pV = this.buffer)
        {
            Byte result = pV[this.position];
            this.position++;
            return result;
        }
    }

    public unsafe Int16 ReadInt16()
    {
        CheckSize(2);

        fixed (Byte* pV = this.buffer)
        {
            Int16 result = *((Int16*) (pV + this.position));
            this.position += 2;
            return result;
        }
    }

    public unsafe Int32 ReadInt32()
    {
        CheckSize(4);

        fixed (Byte* pV = this.buffer)
        {
            Int32 result = *((Int32*) (pV + this.position));
            this.position += 4;
            return result;
        }
    }

    public unsafe Int64 ReadInt64()
    {
        CheckSize(8);

        fixed (Byte* pV = buffer)
        {
            Int64 result = *((Int64*) (pV + position));
            position += 8;
            return result;
        }
    }

    public unsafe Single ReadSingle()
    {
        CheckSize(4);

        fixed (Byte* pV = this.buffer)
        {
            Single result = *((Single*) (pV + this.position));
            this.position += 4;
            return result;
        }
    }

    public unsafe Double ReadDouble()
    {
        CheckSize(8);

        fixed (Byte* pV = this.buffer)
        {
            Double result = *((Double*) (pV + this.position));
            this.position += 8;
            return result;
        }
    }

    public unsafe DateTime ReadDateTime()
    {
        CheckSize(8);

        fixed (Byte* pV = buffer)
        {
            DateTime result = new DateTime(*((Int64*) (pV + position)), DateTimeKind.Utc);
            position += 8;
            return result;
        }
    }

    public unsafe TimeSpan ReadTimeSpan()
    {
        CheckSize(8);

        fixed (Byte* pV = buffer)
        {
            TimeSpan result = new TimeSpan(*((Int64*) (pV + position)));
            position += 8;
            return result;
        }
    }

    public unsafe Guid ReadGuid()
    {
        CheckSize(16);

        fixed (Byte* pV = buffer)
        {
            Guid result = *((Guid*) (pV + position));
            position += 16;
            return result;
        }
    }

    public String ReadString()
    {
        Int16 len = ReadInt16();

        // A zero length returns at once; otherwise the bytes are decoded as UTF-8 and the cursor
        // moves past them.
        if (len == 0)
            return String.Empty;

        CheckSize(len);

        String result = Encoding.UTF8.GetString(buffer, position, len);
        position += len;
        return result;
    }

    public Exception ReadException()
    {
        Exception result = null;

        // Each entry wraps the exception built so far as its inner exception, so the first entry
        // read, the innermost one written, ends up deepest; every rebuilt exception is of base
        // type Exception, and null comes back when the list is empty.
        while (ReadByte() != 0)
        {
            String message = ReadString();
            result = new Exception(message, result);

            String remoteStackTrace = ReadString();

            if (remoteStackTraceField == null)
                remoteStackTraceField = typeof (Exception).
                    GetField("_remoteStackTraceString", BindingFlags.NonPublic | BindingFlags.Instance);

            // The stored trace text is written into the private field by reflection, since
            // Exception has no public setter for its stack trace.
            remoteStackTraceField.SetValue(result, remoteStackTrace);
        }

        return result;
    }

    private void CheckSize(Int32 dataSize)
    {
        // Reads past size throw rather than returning stale bytes left in the larger buffer.
        if (position + dataSize > size)
            throw new InvalidOperationException("No enough bytes left to perform this read operation.");
    }

 
    public void Receive(Stream stream)
    {
        size = 0;
        position = 0;

        // The header is read first; setting size to 24 lets the header reads pass CheckSize before
        // the full length is known.
        Receive(stream, 0, 24);
        size = 24;

        if (ReadInt32() != SIGNATURE)
            throw new InvalidOperationException("A message stream desynchronization occured.");

        // Adds the payload length from the header; a stored 100 makes the frame 124 bytes.
        size += ReadInt32();

        SourceId = ReadInt32();
        TargetId = ReadInt32();
        Timestamp = ReadDateTime();

        if (size != 24)
        {
            // With size already set to the full frame length, EnsureSize(0) grows the buffer to
            // hold it before the payload is read at offset 24.
            EnsureSize(0);
            Receive(stream, 24, size - 24);
        }
    }

    private void Receive(Stream stream, Int32 offset, Int32 count)
    {
        Int32 read = 0;

        while (true)
        {
            Int32 left = count - read;
            // Stream.Read may return fewer bytes than asked, so the loop keeps reading until count
            // bytes have arrived; a read of zero before that means the stream ended mid-frame.
            Int32 bytes = stream.Read(buffer, offset + read, left);

            if (bytes == left)
                break;

            if (bytes <= 0)
                throw new EndOfStreamException("The stream ended before the message was fully received.");

            read += bytes;
        }
    }
}
