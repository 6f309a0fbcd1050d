/*
 * Per-merge state handed to each value comparer through Bind: the current column, raw pointers to
 * both record buffers, their object-value arrays, both producers and the cache. The merger updates
 * CurrentColumn before each comparer call. The Keys stream is created on first access and closed
 * by Dispose, and the scratch arrays grow as needed and are reused.
 */
using System;
using System.IO;

namespace Devart.DataCompare
{
	internal sealed class MergeContext : IDisposable
	{
		internal int CurrentColumn;

		internal unsafe byte* LeftRecord;

		internal unsafe byte* RightRecord;

		internal object[] LeftValues;

		internal object[] RightValues;

		internal volatile bool Cancelled;

		internal RecordProducer LeftSource;

		internal RecordProducer RightSource;

		internal IDataCache DataCache;

		private Stream dataStream;

		internal byte[] ByteScratch;

		internal char[] CharScratch;

		internal Stream DataStream
		{
			get
			{
				if (this.dataStream == null)
				{
					this.dataStream = this.DataCache.CreateStream(CacheStreamKind.Keys);
				}
				return this.dataStream;
			}
		}

		/// <summary>
		/// Returns the shared buffer grown to at least size; it may be longer than asked, and
		/// earlier contents are not cleared.
		/// </summary>
		internal byte[] GetBytes(int size)
		{
			if (this.ByteScratch == null)
			{
				this.ByteScratch = new byte[size];
			}
			else if (this.ByteScratch.Length < size)
			{
				Array.Resize<byte>(ref this.ByteScratch, size);
			}
			return this.ByteScratch;
		}

		internal char[] GetChars(int size)
		{
			if (this.CharScratch == null)
			{
				this.CharScratch = new char[size];
			}
			else if (this.CharScratch.Length < size)
			{
				Array.Resize<char>(ref this.CharScratch, size);
			}
			return this.CharScratch;
		}

		public void Dispose()
		{
			if (this.dataStream != null)
			{
				this.dataStream.Dispose();
				this.dataStream = null;
			}
		}
	}
}
