/*
 * A fixed-size char array passed between a filling side and a reading side through two
 * manual-reset events, starting empty. The filler waits for empty, writes Data, then Publish
 * records Count and whether the chunk is final. The reader waits for data, takes Count chars, then
 * Clear or Reset zeroes the count and signals empty again.
 */
using System;
using System.Threading;

namespace Devart.DataCompare
{
	internal sealed class CharBuffer : IDisposable
	{
		public char[] Data;

		public int Count;

		public bool IsLast;

		private ManualResetEvent dataAvailable;

		private ManualResetEvent bufferEmpty;

		public CharBuffer(int size)
		{
			this.Data = new char[size];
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
				// A zero timeout only samples the events, so idle means empty is signalled and
				// data is not.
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
