/*
 * A byte buffer holding whole fixed-size records, plus an optional array of object values,
 * signalled between a filling side and a reading side through two manual-reset events. The filler
 * waits for empty, writes records, then calls Publish with the end position and a last flag. The
 * reader waits for data, reads, then calls Clear. Configure must run first: it sets how many
 * records fit and resets both events to the empty state.
 */
using System;
using System.Threading;

namespace Devart.DataCompare
{
	internal sealed class RecordBuffer : IDisposable
	{
		public byte[] Bytes;

		private ManualResetEvent dataAvailable;

		private ManualResetEvent bufferEmpty;

		public object[] Values;

		public int Position;

		public int RecordCapacity;

		public bool IsLast;

		public RecordBuffer(int size)
		{
			this.Bytes = new byte[size];
			this.dataAvailable = new ManualResetEvent(false);
			this.bufferEmpty = new ManualResetEvent(true);
		}

		public void Configure(int recordSize, int valuesPerRecord)
		{
			// Integer division: a 65536-byte buffer with 100-byte records holds 655 records with
			// 36 bytes unused. A record larger than the buffer gives 0 and throws.
			this.RecordCapacity = this.Bytes.Length / recordSize;
			if (this.RecordCapacity == 0)
			{
				throw new ArgumentException("The record length is too large or data buffer is too small.", "recordSize");
			}
			// The object array holds valuesPerRecord slots per record and only ever grows; zero
			// values per record drops it.
			if (valuesPerRecord != 0)
			{
				int valueCount = this.RecordCapacity * valuesPerRecord;
				if (this.Values == null)
				{
					this.Values = new object[valueCount];
				}
				else if (this.Values.Length < valueCount)
				{
					Array.Resize<object>(ref this.Values, valueCount);
				}
			}
			else
			{
				this.Values = null;
			}
			this.IsLast = false;
			this.Position = 0;
			this.dataAvailable.Reset();
			this.bufferEmpty.Set();
		}

		public void Dispose()
		{
			this.Bytes = null;
			this.Values = null;
			this.Position = 0;
			if (this.dataAvailable != null)
			{
				this.dataAvailable.Close();
				this.dataAvailable = null;
			}
			if (this.bufferEmpty != null)
			{
				this.bufferEmpty.Close();
				this.bufferEmpty = null;
			}
		}

		public void Publish(int position, bool isLast)
		{
			this.Position = position;
			this.IsLast = isLast;
			this.bufferEmpty.Reset();
			this.dataAvailable.Set();
		}

		public void Clear()
		{
			this.dataAvailable.Reset();
			this.bufferEmpty.Set();
		}

		public void WaitForData()
		{
			this.dataAvailable.WaitOne();
		}

		public void WaitForEmpty()
		{
			this.bufferEmpty.WaitOne();
		}

		public unsafe void ZeroFill()
		{
			fixed (byte* ptr = this.Bytes)
			{
				int length = this.Bytes.Length;
				// Clears in 8-byte words in a 64-bit process and 4-byte words otherwise, then
				// clears the leftover bytes. Example: 13 bytes on 64-bit are one word plus 5
				// bytes.
				if (IntPtr.Size == 8)
				{
					int remaining = length >> 3;
					long* longPtr = (long*)ptr;
					while (remaining > 0)
					{
						*longPtr = 0L;
						remaining--;
						longPtr++;
					}
					remaining = (length & 7);
					byte* bytePtr = (byte*)longPtr;
					while (remaining > 0)
					{
						*bytePtr = 0;
						remaining--;
						bytePtr++;
					}
				}
				else
				{
					int remaining = length >> 2;
					int* intPtr = (int*)ptr;
					while (remaining > 0)
					{
						*intPtr = 0;
						remaining--;
						intPtr++;
					}
					remaining = (length & 3);
					byte* bytePtr = (byte*)intPtr;
					while (remaining > 0)
					{
						*bytePtr = 0;
						remaining--;
						bytePtr++;
					}
				}
			}
			// Also drops every object reference, so values from earlier records do not linger.
			if (this.Values != null)
			{
				for (int i = 0; i < this.Values.Length; i++)
				{
					this.Values[i] = null;
				}
			}
		}
	}
}
