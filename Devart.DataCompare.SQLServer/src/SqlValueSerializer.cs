/*
 * Base for SQL Server column serializers that write one reader row's value into a record at a
 * pointer, with helpers shared by binary and character columns. A variable value gets one of three
 * layouts, chosen by its byte length: in the row with a short header, in an object slot with a
 * 12-byte header, or streamed in segments through ValuesDataStreamWriter with a DedicatedStream
 * header. FinalizeValue later moves object-slot values into the merge context's data stream and
 * sets DataIsCached. CopyValueReference shares a cached header between records, and DismissValue
 * releases a streamed value's cache position unless the header is a reference.
 */
using System;
using System.Text;
namespace Devart.DataCompare.SQLServer
{
	using System.Data;
	using System.Data.SqlClient;

	internal abstract class SqlValueSerializer : ValueSerializer
	{
		public const int VarColSize = 40;

		/// <summary>
		/// These header flag bits live in the first byte of a value header; because the in-row
		/// header is a short, bit 0 alone marks it.
		/// </summary>
		internal const int InrowData = 1;

		internal const int DedicatedStream = 2;

		internal const int DataIsCached = 4;

		internal const int IsReference = 16;

		/// <summary>
		/// Equals the 131072-byte (128 KiB) limit in StoreBinaryData and StoreCharData; values at
		/// or above it are streamed.
		/// </summary>
		internal const long SizeThreshold = 131072L;

		/// <summary>
		/// Set by Open; it stays null if the reader passed in is not a SqlDataReader.
		/// </summary>
		protected SqlDataReader dataReader;

		/// <summary>
		/// Writer of the values too large for the record and its object slots.
		/// </summary>
		internal SegmentListWriter ValuesDataStreamWriter = new SegmentListWriter();

		/// <summary>
		/// Number of object slots the column takes in the record's object array.
		/// </summary>
		public abstract int ObjectValueCount { get; }

		/// <summary>
		/// Number of reader columns the column reads.
		/// </summary>
		public abstract int ReaderColumnCount { get; }

		/// <summary>
		/// Describes the column's fixed space in the record for the descriptor returned by
		/// CreateDescriptor.
		/// </summary>
		public abstract ColumnDescriptor GetCacheInfo();

		/// <summary>
		/// Writes the current reader row's value into the record at buffer.rowEnd.
		/// </summary>
		public abstract void Serialize();

		public sealed override int GetWidth()
		{
			return ObjectValueCount;
		}

		public sealed override int GetStride()
		{
			return ReaderColumnCount;
		}

		public sealed override ColumnDescriptor CreateDescriptor()
		{
			return GetCacheInfo();
		}

		/// <summary>
		/// Reset serializes the current row, so the reader must already be positioned on it.
		/// </summary>
		public sealed override void Reset()
		{
			Serialize();
		}

		public sealed override void Open(IDataReader dataReader)
		{
			this.dataReader = (dataReader as SqlDataReader);
		}

		/// <summary>
		/// Writes the binary value of reader column byteOffset + readerIndexLocalOffset at dst;
		/// bytesLeftInCacheColumn bounds the in-row layout, and objectValueLocalOffset picks the
		/// object slot after buffer.bytesWritten.
		/// </summary>
		protected unsafe void StoreBinaryData(bool forceReadValueInMemory, int readerIndexLocalOffset, byte* dst, int bytesLeftInCacheColumn, int objectValueLocalOffset)
		{
			long num;
			byte[] array = null;
			if (forceReadValueInMemory)
			{
				array = this.dataReader.GetSqlBinary(this.byteOffset + readerIndexLocalOffset).Value;
				this.buffer.Count(array.Length);
				num = (long)array.Length;
			}
			else
			{
				// GetBytes with a null buffer returns the field length without reading the data.
				num = this.dataReader.GetBytes(this.byteOffset + readerIndexLocalOffset, 0L, null, 0, 0);
			}
			// The in-row layout needs a 2-byte header plus the data, so with 40 bytes left, values
			// up to 38 bytes fit.
			if (num <= (long)(bytesLeftInCacheColumn - 2))
			{
				*(short*)((void*)dst) = (short)(1L | num << 1);
				dst += 2;
				byte[] array2;
				if (array != null)
				{
					array2 = array;
				}
				else
				{
					array2 = new byte[num];
					if (num != 0L)
					{
						this.dataReader.GetBytes(this.byteOffset + readerIndexLocalOffset, 0L, array2, 0, array2.Length);
					}
					this.buffer.Count(array2.Length);
				}
				if (num != 0L)
				{
					fixed (byte* ptr = array2)
					{
						byte* src = ptr;
						// Copies whole 4-byte words, then the 0 to 3 leftover bytes; 10 bytes make
						// two words and two bytes.
						int num2 = (int)num >> 2;
						while (--num2 >= 0)
						{
							*(int*)((void*)dst) = *(int*)((void*)src);
							src += 4;
							dst += 4;
						}
						num2 = ((int)num & 3);
						while (--num2 >= 0)
						{
							*dst = *src;
							src++;
							dst++;
						}
						return;
					}
				}
			}
			else
			{
				// In the out-of-row layout, length << 8 leaves the flag byte zero, and
				// FinalizeValue later replaces the -1 placeholder at offset 4 with a data stream
				// position.
				if (num < 131072L)
				{
					*(int*)((void*)dst) = (int)(num << 8);
					dst += 4;
					*(long*)((void*)dst) = -1L;
					byte[] value;
					if (array != null)
					{
						value = array;
					}
					else
					{
						value = new byte[num];
						this.dataReader.GetBytes(this.byteOffset + readerIndexLocalOffset, 0L, value, 0, value.Length);
						this.buffer.Count(value.Length);
					}
					this.buffer.values[this.buffer.bytesWritten + objectValueLocalOffset] = value;
					return;
				}
				*(long*)((void*)dst) = (long)(2L + (num << 8));
				dst += 8;
				*(int*)((void*)dst) = -1;
				SegmentListWriter valuesDataStreamWriter = this.ValuesDataStreamWriter;
				valuesDataStreamWriter.AdviseCapacity(num);
				// Advance covers the whole length up front, while Count is reported for each chunk
				// as it is read.
				this.buffer.Advance(num);
				long num3 = num;
				long num4 = 0L;
				// Each pass fills at most one segment buffer from the current offset; the final
				// CompleteWrite passes true once no bytes remain.
				while (num3 > 0L)
				{
					SegmentListWriter.SegmentWriter segmentWriter = valuesDataStreamWriter.GetSegmentWriter();
					int num5 = segmentWriter.Buffer.Length;
					if ((long)num5 > num3)
					{
						num5 = (int)num3;
					}
					try
					{
						long bytes = this.dataReader.GetBytes(this.byteOffset + readerIndexLocalOffset, num4, segmentWriter.Buffer, 0, num5);
						if (bytes != (long)num5)
						{
							throw new InvalidOperationException("A data reader returned invalid length for a streamed BLOB.");
						}
					}
					catch (Exception ex)
					{
						// Closes the open segment empty and tags the exception with the
						// IDataReader type before rethrowing.
						segmentWriter.CompleteWrite(0, true);
						ex.Data[typeof(object)] = typeof(IDataReader);
						throw;
					}
					this.buffer.Count(num5);
					num3 -= (long)num5;
					num4 += (long)num5;
					segmentWriter.CompleteWrite(num5, num3 == 0L);
				}
			}
		}

		/// <summary>
		/// Uses the same three layouts as StoreBinaryData, but lengths are UTF-16 byte counts (two
		/// per char), and the in-row branch also keeps the string in the object slot.
		/// </summary>
		protected unsafe void StoreCharData(bool forceReadValueInMemory, int readerIndexLocalOffset, byte* dst, int bytesLeftInCacheColumn, int objectValueLocalOffset)
		{
			long num;
			string text = null;
			if (forceReadValueInMemory)
			{
				text = this.dataReader.GetSqlString(this.byteOffset + readerIndexLocalOffset).Value;
				this.buffer.Count(text.Length << 1);
				num = (long)text.Length;
			}
			else
			{
				num = this.dataReader.GetChars(this.byteOffset + readerIndexLocalOffset, 0L, null, 0, 0);
			}
			// For example, 19 chars give 38 bytes, which fit in the row when 40 bytes are left,
			// with header 1 | 76 = 77.
			long num2 = num << 1;
			if (num2 <= (long)(bytesLeftInCacheColumn - 2))
			{
				*(short*)((void*)dst) = (short)(1L | num2 << 1);
				dst += 2;
				if (text != null)
				{
					if (num != 0L)
					{
						fixed (char* text2 = text)
						{
							byte* ptr = (byte*)text2;
							int num3 = (int)num2 >> 2;
							while (--num3 >= 0)
							{
								*(int*)((void*)dst) = *(int*)((void*)ptr);
								ptr += 4;
								dst += 4;
							}
							num3 = ((int)num2 & 3);
							while (--num3 >= 0)
							{
								*dst = *ptr;
								ptr++;
								dst++;
							}
						}
					}
				}
				else
				{
					char[] array = new char[num];
					if (num != 0L)
					{
						this.dataReader.GetChars(this.byteOffset + readerIndexLocalOffset, 0L, array, 0, array.Length);
						this.buffer.Count(array.Length << 1);
						fixed (char* ptr2 = array)
						{
							byte* ptr = (byte*)ptr2;
							int num3 = (int)num2 >> 2;
							while (--num3 >= 0)
							{
								*(int*)((void*)dst) = *(int*)((void*)ptr);
								ptr += 4;
								dst += 4;
							}
							num3 = ((int)num2 & 3);
							while (--num3 >= 0)
							{
								*dst = *ptr;
								ptr++;
								dst++;
							}
						}
					}
					text = new string(array);
				}
				this.buffer.values[this.buffer.bytesWritten + objectValueLocalOffset] = text;
				return;
			}
			// A value goes to the object slot when it is under 131072 bytes, that is, under 65536
			// chars.
			if (num2 < 131072L)
			{
				*(int*)((void*)dst) = (int)(num2 << 8);
				dst += 4;
				*(long*)((void*)dst) = -1L;
				if (text == null)
				{
					char[] array2 = new char[num];
					this.dataReader.GetChars(this.byteOffset + readerIndexLocalOffset, 0L, array2, 0, array2.Length);
					this.buffer.Count(array2.Length << 1);
					text = new string(array2);
				}
				this.buffer.values[this.buffer.bytesWritten + objectValueLocalOffset] = text;
				return;
			}
			*(long*)((void*)dst) = (long)(2L + (num2 << 8));
			dst += 8;
			*(int*)((void*)dst) = -1;
			SegmentListWriter valuesDataStreamWriter = this.ValuesDataStreamWriter;
			valuesDataStreamWriter.AdviseCapacity(num2);
			this.buffer.Advance(num2);
			long num4 = num;
			long num5 = 0L;
			char[] array3 = null;
			while (num4 > 0L)
			{
				SegmentListWriter.SegmentWriter segmentWriter = valuesDataStreamWriter.GetSegmentWriter();
				if (array3 == null)
				{
					// The char buffer is half the segment's byte length, so one chunk's UTF-16
					// bytes fill at most one segment; it is allocated once, from the first
					// segment.
					array3 = new char[segmentWriter.Buffer.Length >> 1];
				}
				int num3 = array3.Length;
				if ((long)num3 > num4)
				{
					num3 = (int)num4;
				}
				try
				{
					long chars = this.dataReader.GetChars(this.byteOffset + readerIndexLocalOffset, num5, array3, 0, num3);
					if (chars != (long)num3)
					{
						throw new InvalidOperationException("A data reader returned invalid length for a streamed CLOB.");
					}
					fixed (char* ptr3 = array3)
					{
						fixed (byte* ptr4 = segmentWriter.Buffer)
						{
							// Picks the 64-bit copy routine when pointers are 8 bytes.
							if (IntPtr.Size > 4)
							{
								MemoryCopy.CopyBlock64Bit((byte*)ptr3, ptr4, num3 << 1);
							}
							else
							{
								MemoryCopy.CopyBlock((byte*)ptr3, ptr4, num3 << 1);
							}
						}
					}
				}
				catch (Exception ex)
				{
					segmentWriter.CompleteWrite(0, true);
					ex.Data[typeof(object)] = typeof(IDataReader);
					throw;
				}
				this.buffer.Count(num3 << 1);
				num4 -= (long)num3;
				num5 += (long)num3;
				segmentWriter.CompleteWrite(num3 << 1, num4 == 0L);
			}
		}

		/// <summary>
		/// Decodes the length from any of the three headers: the in-row short shifted right one,
		/// the DedicatedStream long shifted right 8, otherwise the int shifted right 8; header 21
		/// gives 10.
		/// </summary>
		internal static unsafe long GetDataLength(byte* pValue)
		{
			int num = (int)(*(short*)pValue);
			if ((num & 1) != 0)
			{
				return (long)num >> 1;
			}
			if ((num & 2) != 0)
			{
				return *(long*)pValue >> 8;
			}
			return (long)(*(int*)pValue >> 8);
		}

		/// <summary>
		/// In-row values need nothing; cached ones are dismissed when storeData is false; streamed
		/// ones go through SqlSerializerStream; object-slot values are appended to
		/// context.DataStream only when storeData is true.
		/// </summary>
		internal unsafe static void FinalizeValue(byte* pValue, object[] values, int valueIndex, SegmentListWriter streamedValues, MergeContext context, bool storeData)
		{
			byte b = *pValue;
			if ((b & InrowData) != 0)
			{
				return;
			}
			if ((b & DataIsCached) != 0)
			{
				if (!storeData)
				{
					SqlValueSerializer.DismissValue(pValue, context.DataCache);
				}
				return;
			}
			if ((b & DedicatedStream) != 0)
			{
				using (SqlSerializerStream sqlSerializerStream = new SqlSerializerStream(pValue, values, valueIndex, streamedValues, context, storeData))
				{
					sqlSerializerStream.Close();
				}
				return;
			}
			if (!storeData)
			{
				return;
			}
			// Records the stream position over the -1 placeholder before writing, so it marks the
			// value's first byte, then sets DataIsCached.
			System.IO.Stream valueLookupStream = context.DataStream;
			*(long*)(pValue + 4) = valueLookupStream.Position;
			*pValue = (byte)(b | DataIsCached);
			byte[] array = values[valueIndex] as byte[];
			int num;
			// A string slot is written as its UTF-16 bytes through a buffer from context.GetBytes,
			// and only num bytes of that buffer are written.
			if (array == null)
			{
				string s = (string)values[valueIndex];
				num = s.Length << 1;
				array = context.GetBytes(num);
				fixed (byte* dst = array)
				{
					fixed (char* src = s)
					{
						if (IntPtr.Size > 4)
						{
							MemoryCopy.CopyBlock64Bit((byte*)src, dst, num);
						}
						else
						{
							MemoryCopy.CopyBlock((byte*)src, dst, num);
						}
					}
				}
			}
			else
			{
				num = array.Length;
			}
			valueLookupStream.Write(array, 0, num);
		}

		/// <summary>
		/// Only cached, non-in-row headers are shared. The target first releases its own cached
		/// stream, then receives the 12-byte header with IsReference set, so dismissing the target
		/// later leaves the source's stream alone.
		/// </summary>
		internal unsafe static void CopyValueReference(byte* pSourceValue, byte* pTargetValue, IDataCache cache)
		{
			byte b = *pSourceValue;
			if ((b & InrowData) != 0)
			{
				return;
			}
			if ((b & DataIsCached) == 0)
			{
				return;
			}
			SqlValueSerializer.DismissValue(pTargetValue, cache);
			int* src = (int*)pSourceValue;
			int* dst = (int*)pTargetValue;
			*dst++ = *src++;
			*dst++ = *src++;
			*dst = *src;
			*pTargetValue |= IsReference;
		}

		/// <summary>
		/// Releases the cache stream only for an owned, streamed and cached header, reading its
		/// position from offset 8, then clears DataIsCached.
		/// </summary>
		private unsafe static void DismissValue(byte* pValue, IDataCache cache)
		{
			byte b = *pValue;
			if ((b & InrowData) != 0)
			{
				return;
			}
			if ((b & IsReference) != 0)
			{
				return;
			}
			if ((b & DedicatedStream) == 0)
			{
				return;
			}
			if ((b & DataIsCached) == 0)
			{
				return;
			}
			int position = *(int*)(pValue + 8);
			cache.ReleaseStream(position);
			b ^= DataIsCached;
			*pValue = b;
		}
	}
}
