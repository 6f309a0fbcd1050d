/*
 * A fixed-size byte array handed between a writer and a reader using two manual-reset events; it
 * starts in the empty state. The writer waits for empty, fills Data, then calls Publish with the
 * byte count and a last-chunk flag. The reader waits for data, uses Count bytes, then calls Clear
 * or Reset to signal empty again.
 */
using System;
using System.Threading;

namespace Devart.DataCompare
{
	internal sealed class ByteBuffer : IDisposable
	{
		public byte[] Data;

		public int Count;

		public bool IsLast;

		private ManualResetEvent dataAvailable;

		private ManualResetEvent bufferEmpty;

		public ByteBuffer(int size)
		{
			this.Data = new byte[size];
			this.dataAvailable = new ManualResetEvent(false);
			this.bufferEmpty = new ManualResetEvent(true);
		}

		public void Dispose()
		{
			this.Data = null;
			this.Count = 0;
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

		public bool IsIdle
		{
			get
			{
				// WaitOne(0) samples each event without blocking.
				return this.bufferEmpty.WaitOne(0) && !this.dataAvailable.WaitOne(0);
			}
		}

		public void Clear()
		{
			this.Count = 0;
			this.IsLast = false;
			this.dataAvailable.Reset();
			this.bufferEmpty.Set();
		}

		public void Publish(int count, bool isLast)
		{
			this.Count = count;
			this.IsLast = isLast;
			this.bufferEmpty.Reset();
			this.dataAvailable.Set();
		}

		public void Reset()
		{
			this.Clear();
		}

		public void WaitForData()
		{
			this.dataAvailable.WaitOne();
		}

		public void WaitForEmpty()
		{
			this.bufferEmpty.WaitOne();
		}
	}
}
