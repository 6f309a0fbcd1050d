/*
 * Decodes cached column values from a slot at context.current for code that reads through the
 * FieldValue API. The abstract base forwards FieldValue's type, length and raw-value calls to
 * three members that each subclass supplies. It also holds the shared decoding of variable-length
 * values: a header at the start of the value says whether the bytes sit in the slot itself, in the
 * shared row-data stream at a recorded offset, or in a dedicated stream fetched from the
 * multi-stream pool by index. The character and binary subclasses differ in where that header
 * starts (the checksum variants keep a 4-byte int first), while the fixed-size subclasses read a
 * long or a byte directly. Every getter reads context.current, so the context must point at the
 * current record before any call.
 */
using System;
using System.Data.SqlTypes;
using System.IO;

namespace Devart.DataCompare.SQLServer
{
  #region Base deserializer

  /// <summary>
  /// context supplies the slot pointer and both stream sources; IsNullable feeds only the column
  /// descriptors built by subclasses.
  /// </summary>
  unsafe internal abstract class SqlValueDeserializer : FieldValue
  {
    internal RecordReadingContext context;
    internal bool IsNullable;

    internal abstract ColumnDescriptor GetCacheInfo();

    /// <summary>
    /// Length of the value at context.current, in bytes.
    /// </summary>
    internal abstract long GetDataLength();

    internal abstract object GetValue();

    /// <summary>
    /// These sealed forwards route FieldValue's type, length and raw value to the abstract members,
    /// so a subclass implements only GetCacheInfo, GetDataLength and GetValue.
    /// </summary>
    internal sealed override ColumnDescriptor GetDataType()
    {
      return GetCacheInfo();
    }

    internal sealed override long GetOrdinal()
    {
      return GetDataLength();
    }

    internal sealed override object GetRawValue()
    {
      return GetValue();
    }

    #region Procserver functions

    /// <summary>
    /// Converts the boxed GetValue result with Convert.ChangeType, which throws for values with no
    /// decimal conversion such as byte arrays.
    /// </summary>
    internal virtual SqlDecimal GetSqlDecimal()
    {
      return (SqlDecimal)(decimal)Convert.ChangeType(GetValue(), TypeCode.Decimal);
    }

    internal virtual SqlMoney GetSqlMoney()
    {
      return (SqlMoney)(decimal)Convert.ChangeType(GetValue(), TypeCode.Decimal);
    }

    /// <summary>
    /// Only the character and binary types override this; the fixed-size types throw
    /// NotSupportedException.
    /// </summary>
    internal virtual Stream GetStream()
    {
      throw new NotSupportedException();
    }

    #endregion

    #region Byte & Stream functions

    /// <summary>
    /// Reads a value in one of three layouts chosen by header bits. If the low bit of the leading
    /// short is set, header &gt;&gt; 1 is the byte length and the bytes follow the header in the
    /// slot. Otherwise, when the second bit is clear, the leading int &gt;&gt; 8 is the length and
    /// the long at offset 4 is its position in the shared row-data stream. When the second bit is
    /// set, the leading long &gt;&gt; 8 is the length and the int at offset 8 selects a dedicated
    /// stream.
    /// </summary>
    protected byte[] DeserializeBytes(byte* pData)
    {
      short header = *(short*)pData;

      if ((header & 1) != 0)
      {
        // Example: header 21 has the low bit set, giving 21 >> 1 = 10 bytes.
        byte[] inMemoryBytes = new byte[header >> 1];

        fixed (byte* pBytes = inMemoryBytes)
          MemoryCopy.CopyBlock(pData + sizeof(short), pBytes, inMemoryBytes.Length);

        return inMemoryBytes;
      }

      if ((header & 2) == 0)
      {
        int rowLength = *(int*)pData >> 8;
        long streamOffset = *(long*)(pData + 4);
        byte[] storedBytes = new byte[rowLength];

        Stream storage = context.rowsDataPool;

        ReadFully(storage, streamOffset, storedBytes, 0, rowLength);

        return storedBytes;
      }

      long dataSize = *(long*)pData >> 8;
      // An array length must fit in an int, so a recorded size of int.MaxValue or more throws
      // before anything is allocated.
      if (dataSize >= int.MaxValue)
        throw new OutOfMemoryException(string.Format("No enough memory to read an array of {0} bytes.", dataSize));

      byte[] result = new byte[(int)dataSize];

      int streamSetIndex = *(int*)(pData + 8);

      // The stream fetched by index is disposed in finally, even when a read throws.
      Stream stream = context.multiStreamPool.GetStream(streamSetIndex);
      try
      {
        // A compressed stream may return fewer bytes than asked, so the reads are repeated.
        int done = 0;
        while (done < result.Length)
        {
          int read = stream.Read(result, done, result.Length - done);
          if (read <= 0)
            throw new EndOfStreamException("The cached value is shorter than its recorded length.");
          done += read;
        }
      }
      finally
      {
        if (stream != null)
          ((IDisposable)stream).Dispose();
      }

      return result;
    }

    /// <summary>
    /// Uses the same three layouts as DeserializeBytes but yields UTF-16 text; the in-slot length
    /// counts bytes, so header 21 gives 10 bytes and 5 characters.
    /// </summary>
    protected string DeserializeChars(byte* pData)
    {
      short header = *(short*)pData;
      if ((header & 1) != 0)
      {
        int length = header >> 1;
        return new string((char*)(pData + sizeof(short)), 0, length >> 1);
      }
      else
      {
        string result;

        if ((header & 2) == 0)
        {
          int rowLength = *(int*)pData >> 8;
          long streamOffset = *(long*)(pData + 4);
          Stream storage = context.rowsDataPool;

          // The lock keeps setting Position and reading together, because other readers of the
          // same cache share this stream.
          lock (storage)
          {
            storage.Position = streamOffset;
            result = ReadStringFromStream(storage, rowLength);
          }
        }
        else
        {
          long dataSize = *(long*)pData >> 8;
          if (dataSize >= int.MaxValue)
            throw new OutOfMemoryException(string.Format("No enough memory to read a text of {0} bytes.", dataSize));

          int streamSetIndex = *(int*)(pData + 8);
          Stream stream = context.multiStreamPool.GetStream(streamSetIndex);
          try
          {
            result = ReadStringFromStream(stream, (int)dataSize);
          }
          finally
          {
            if (stream != null)
              ((IDisposable)stream).Dispose();
          }
        }

        return result;
      }
    }

    /// <summary>
    /// Fills a preallocated string of lengthInBytes / 2 characters in chunks of at most 0x2000
    /// bytes; 20000 bytes are read as 8192, 8192 and 3616, and each chunk moves the char pointer by
    /// half its size. Zero bytes give an empty string with no read.
    /// </summary>
    private unsafe string ReadStringFromStream(Stream stream, int lengthInBytes)
    {
      string result = new string('\0', lengthInBytes >> 1);
      byte[] buffer = new byte[(0x2000 > lengthInBytes) ? lengthInBytes : 0x2000];

      fixed (char* pResult = result)
      {
        fixed (byte* pBuffer = buffer)
        {
          char* pCurrent = pResult;

          for (int remaining = lengthInBytes; remaining > 0; )
          {
            int toRead = buffer.Length;
            if (toRead > remaining)
              toRead = remaining;

            // A compressed or buffered stream may return fewer bytes than asked.
            for (int done = 0; done < toRead; )
            {
              int read = stream.Read(buffer, done, toRead - done);
              if (read <= 0)
                throw new EndOfStreamException("The cached text is shorter than its recorded length.");
              done += read;
            }
            MemoryCopy.CopyBlock(pBuffer, (byte*)pCurrent, toRead);

            remaining -= toRead;
            pCurrent += (toRead >> 1);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Copies the bytes into a read-only MemoryStream, so the stream no longer depends on the slot
    /// memory.
    /// </summary>
    protected unsafe Stream CreateInMemoryStream(byte* pData, int length)
    {
      byte[] bytes = new byte[length];
      fixed (byte* pBytes = bytes)
        MemoryCopy.CopyBlock(pData, pBytes, length);

      MemoryStream result = new MemoryStream(bytes, false);
      return result;
    }

    /// <summary>
    /// Opens a value as a stream without loading all of it: in-slot bytes are copied, shared row
    /// data becomes a SegmentStream over the recorded offset and length, and a dedicated value
    /// returns the pool's stream. Unlike DeserializeBytes, nothing here disposes the returned
    /// stream; that is left to the caller.
    /// </summary>
    protected Stream CreateByteStream(byte* pData)
    {
      short header = *(short*)pData;

      if ((header & 1) != 0)
      {
        int length = header >> 1;
        return CreateInMemoryStream(pData + sizeof(short), length);
      }
      if ((header & 2) == 0)
      {
        int rowLength = *(int*)pData >> 8;
        long streamOffset = *(long*)(pData + 4);

        return new SegmentStream(context.rowsDataPool, streamOffset, rowLength, false);
      }
      else
      {
        int streamSetIndex = *(int*)(pData + 8);
        return context.multiStreamPool.GetStream(streamSetIndex);
      }
    }

    #endregion

    #region IFastSqlValueReader Members

    /// <summary>
    /// Offset of the length header within the slot; the checksum variants override it with
    /// sizeof(int).
    /// </summary>
    protected virtual int GetStringDataOffset()
    {
      return 0;
    }

    /// <summary>
    /// Reports where the value lives, tested on the header's first byte: 0 in the slot, 1 in the
    /// shared row-data stream, 2 in a dedicated stream.
    /// </summary>
    internal unsafe int GetResidence()
    {
      byte* pData = context.current + GetStringDataOffset();

      if ((*pData & SqlValueSerializer.InrowData) != 0)
        return 0;
      if ((*pData & SqlValueSerializer.DedicatedStream) == 0)
        return 1;
      else
        return 2;
    }

    /// <summary>
    /// Copies count characters starting at character position. In-slot text starts right after the
    /// 2-byte header, and shared row data is read at its offset plus position * 2, so position 3
    /// starts 6 bytes in. A value in a dedicated stream copies nothing and returns 0.
    /// </summary>
    internal unsafe int GetChars(int position, char[] charBuffer, int offset, int count)
    {
      byte* pData = context.current + GetStringDataOffset();

      if ((*pData & SqlValueSerializer.InrowData) != 0)
      {
        fixed (char* pDestination = charBuffer)
          MemoryCopy.CopyBlock((byte*)((short*)(pData + sizeof(short)) + position), (byte*)(pDestination + offset), count * sizeof(char));

        return count;
      }

      if ((*pData & SqlValueSerializer.DedicatedStream) == 0)
      {
        // A value in the shared row-data stream is read as its UTF-16 bytes.
        long streamOffset = *(long*)(pData + 4);
        byte[] bytes = new byte[count * sizeof(char)];
        ReadFully(context.rowsDataPool, streamOffset + position * sizeof(char), bytes, 0, bytes.Length);
        fixed (byte* pSource = bytes)
        fixed (char* pDestination = charBuffer)
          MemoryCopy.CopyBlock(pSource, (byte*)(pDestination + offset), bytes.Length);
        return count;
      }

      return 0;
    }

    /// <summary>
    /// Reads count bytes at position of the shared row-data stream, under its lock because the
    /// readers of one cache share it.
    /// </summary>
    private static void ReadFully(Stream storage, long position, byte[] buffer, int offset, int count)
    {
      // Loops because Stream.Read may return fewer bytes than asked; a zero return before count is
      // reached means the stored data is cut short.
      lock (storage)
      {
        storage.Position = position;
        while (count > 0)
        {
          int read = storage.Read(buffer, offset, count);
          if (read <= 0)
            throw new EndOfStreamException("The cached value is shorter than its recorded length.");
          offset += read;
          count -= read;
        }
      }
    }

    /// <summary>
    /// Byte counterpart of GetChars: position counts bytes, and a value in a dedicated stream
    /// returns 0 without copying.
    /// </summary>
    internal unsafe int GetBytes(int position, byte[] byteBuffer, int offset, int count)
    {
      byte* pData = context.current + GetStringDataOffset();

      if ((*pData & SqlValueSerializer.InrowData) != 0)
      {
        fixed (byte* pDestination = byteBuffer)
          MemoryCopy.CopyBlock(pData + sizeof(short) + position, pDestination + offset, count);

        return count;
      }

      if ((*pData & SqlValueSerializer.DedicatedStream) == 0)
      {
        long streamOffset = *(long*)(pData + 4);
        ReadFully(context.rowsDataPool, streamOffset + position, byteBuffer, offset, count);
        return count;
      }

      return 0;
    }
    #endregion
  }
  #endregion

  #region Byte & Stream base class

  /// <summary>
  /// Shared base for variable-length types: the descriptor uses the constructor's size and passes
  /// false for the flag that the fixed-size types set to true.
  /// </summary>
  unsafe internal abstract class SqlDeserializer_String : SqlValueDeserializer
  {
    private int dataSize;

    protected SqlDeserializer_String(int dataSize)
    {
      this.dataSize = dataSize;
    }

    #region SqlValueDeserializer Members

    internal override ColumnDescriptor GetCacheInfo()
    {
      return new ColumnDescriptor(dataSize, false, IsNullable);
    }

    #endregion
  }
  #endregion

  #region Deserializers for character types

  unsafe internal sealed class SqlDeserializer_Char : SqlDeserializer_String
  {
    /// <summary>
    /// The descriptor size is the byte count plus 2, so 20 bytes give 22.
    /// </summary>
    internal SqlDeserializer_Char(long bytesCount)
      : base((int)(2 + bytesCount))
    {
    }

    #region OldValueDeserializer members

    internal override long GetDataLength()
    {
      return SqlValueSerializer.GetDataLength(context.current + 0);
    }

    internal override object GetValue()
    {
      byte* pData = context.current + 0;
      return DeserializeChars(pData);
    }
    #endregion

    #region Procserver functions

    internal override Stream GetStream()
    {
      // Both character types wrap the byte stream in a CharStreamAdapter, while the binary types
      // return it as is.
      return new CharStreamAdapter(CreateByteStream(context.current), true);
    }
    #endregion
  }

  /// <summary>
  /// The slot begins with a 4-byte checksum that GetCheckSum returns; the length header and value
  /// follow at offset 4, which GetStringDataOffset reports to the positional getters.
  /// </summary>
  unsafe internal sealed class SqlDeserializer_VarBinary_Checksum : SqlDeserializer_String
  {
    internal SqlDeserializer_VarBinary_Checksum()
      : base(44)
    {
    }

    internal unsafe int GetCheckSum()
    {
      return *(int*)(context.current + 0);
    }

    #region OldValueDeserializer members

    internal override long GetDataLength()
    {
      return SqlValueSerializer.GetDataLength(context.current + 4);
    }

    internal override object GetValue()
    {
      byte* pData = context.current + 4;
      return DeserializeBytes(pData);
    }

    #endregion

    #region Procserver functions

    internal override Stream GetStream()
    {
      return CreateByteStream(context.current + 4);
    }

    protected override int GetStringDataOffset()
    {
      return sizeof(int);
    }
    #endregion
  }

  unsafe internal sealed class SqlDeserializer_VarChar : SqlDeserializer_String
  {
    internal SqlDeserializer_VarChar(int cacheColumnSize)
      : base(cacheColumnSize)
    {
    }

    #region OldValueDeserializer members

    internal override long GetDataLength()
    {
      return SqlValueSerializer.GetDataLength(context.current + 0);
    }

    internal override object GetValue()
    {
      byte* pData = context.current + 0;
      return DeserializeChars(pData);
    }

    #endregion

    #region Procserver functions

    internal override Stream GetStream()
    {
      return new CharStreamAdapter(CreateByteStream(context.current), true);
    }
    #endregion
  }

  /// <summary>
  /// Character counterpart of the checksum binary type, with the checksum int first and the text
  /// header at offset 4.
  /// </summary>
  unsafe internal sealed class SqlDeserializer_VarChar_Checksum : SqlDeserializer_String
  {
    internal SqlDeserializer_VarChar_Checksum()
      : base(44)
    {
    }

    internal unsafe int GetCheckSum()
    {
      return *(int*)(context.current + 0);
    }

    #region OldValueDeserializer members

    internal override long GetDataLength()
    {
      return SqlValueSerializer.GetDataLength(context.current + 4);
    }

    internal override object GetValue()
    {
      byte* pData = context.current + 4;
      return DeserializeChars(pData);
    }

    #endregion

    #region Procserver functions

    internal override Stream GetStream()
    {
      return new CharStreamAdapter(CreateByteStream(context.current + 4), true);
    }

    protected override int GetStringDataOffset()
    {
      return sizeof(int);
    }
    #endregion
  }

  unsafe internal sealed class SqlDeserializer_VarBinary : SqlDeserializer_String
  {
    internal SqlDeserializer_VarBinary()
      : base(40)
    {
    }

    #region OldValueDeserializer members

    internal override long GetDataLength()
    {
      return SqlValueSerializer.GetDataLength(context.current + 0);
    }

    internal override object GetValue()
    {
      byte* pData = context.current + 0;
      return DeserializeBytes(pData);
    }
    #endregion

    #region Procserver functions

    internal override Stream GetStream()
    {
      return CreateByteStream(context.current);
    }
    #endregion
  }
  #endregion

  #region Deserializers for bigint type

  /// <summary>
  /// Holds a raw 8-byte long.
  /// </summary>
  unsafe internal sealed class SqlDeserializer_BigInt : SqlValueDeserializer
  {
    #region OldValueDeserializer members

    internal override ColumnDescriptor GetCacheInfo()
    {
      return new ColumnDescriptor(8, true, IsNullable);
    }

    /// <summary>
    /// Fixed-size types have no header, so the length is constant and the value is read straight
    /// from context.current.
    /// </summary>
    internal override long GetDataLength()
    {
      return sizeof(long);
    }

    internal override object GetValue()
    {
      return *(long*)context.current;
    }

    #endregion

    #region Procserver functions

    internal override long GetInt64()
    {
      return *(long*)context.current;
    }
    #endregion
  }

  unsafe internal sealed class SqlDeserializer_Bit : SqlValueDeserializer
  {
    #region OldValueDeserializer members

    internal override ColumnDescriptor GetCacheInfo()
    {
      return new ColumnDescriptor(1, true, IsNullable);
    }

    internal override long GetDataLength()
    {
      return 1;
    }

    /// <summary>
    /// Boxes the stored byte as a byte, not a bool.
    /// </summary>
    internal override object GetValue()
    {
      return *context.current;
    }

    #endregion

    #region Procserver functions

    internal override byte GetByte()
    {
      return *context.current;
    }
    #endregion
  }
  #endregion

  #region Deserializers for date-time types

  unsafe internal sealed class SqlDeserializer_DateTime : SqlValueDeserializer
  {
    #region OldValueDeserializer members

    internal override ColumnDescriptor GetCacheInfo()
    {
      return new ColumnDescriptor(8, true, IsNullable);
    }

    internal override long GetDataLength()
    {
      return sizeof(long);
    }

    /// <summary>
    /// The stored long is taken as DateTime ticks, so the result's Kind is Unspecified.
    /// </summary>
    internal override object GetValue()
    {
      return new DateTime(*(long*)context.current);
    }

    #endregion

    #region Procserver functions

    internal override DateTime GetDateTime()
    {
      return new DateTime(*(long*)context.current);
    }

    #endregion
  }
  #endregion
}
