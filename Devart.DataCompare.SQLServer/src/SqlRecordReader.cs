/*
 * Reads fixed-size records back from a data cache stream, one record at a time, into a buffer held
 * by a reading context. The base class checks the stream length against the record count and size.
 * It moves to a record either by seeking or by reading straight on, and it closes the streams it
 * opened. The one-side reader serves the values of one side and, for the Right stream, per-column
 * flags that say whether a value is present. The two-side reader stores key columns once and
 * non-key columns as source/target pairs, gives a value reader for each side, and for the Metadata
 * stream reads per-column difference flags. Values are valid only after Position or Advance has
 * loaded a record.
 */
using System;
using System.IO;

namespace Devart.DataCompare.SQLServer
{
	// General implementation of the IRecordReader
	internal abstract class SqlRecordReader: IRecordReader
	{
		/// <summary>
		/// -1 means no record has been loaded yet, which is possible only when records exist;
		/// otherwise this is the index of the record now in the context buffer.
		/// </summary>
		private long position;
		private long count;
		private Stream dataStream;
		private Stream sharedLobStream;

		protected readonly RecordReadingContext context;

		internal SqlRecordReader(long recordCount, IDataCache dataCache, bool sequentialReading,
			CacheStreamKind streamKind, RecordLayout cacheInfo)
		{
			if (dataCache == null)
				throw new ArgumentNullException("dataCache");
			if (cacheInfo == null)
				throw new ArgumentNullException("recordCacheInfo");

			// With zero records no stream is opened and position stays 0; Advance returns false.
			if (recordCount > 0)
			{
				dataStream = dataCache.OpenStreamWithOptions((int)streamKind, true, sequentialReading);
				// Example: a RecordSize of 40 with 3 records requires exactly 120 bytes in the
				// stream.
				// A read-ahead stream (sequential reading) is not asked for its length: that would read
				// the stream underneath on this thread while the read-ahead task reads it too.
				if (dataStream.CanSeek)
				{
					// A zero-length stream passes this first check but fails the next one, because
					// recordCount is above zero here.
					if (dataStream.Length > 0 && (dataStream.Length % cacheInfo.totalSize != 0))
						throw new InvalidOperationException("The size of data stream must be multiple of record size.");

					if (dataStream.Length != recordCount * cacheInfo.totalSize)
						throw new InvalidOperationException("The size of data stream does not coicide with record count multiplied by record size.");
				}

				// A second cache stream, of the Keys kind, is given to the context alongside the
				// data stream and is closed together with it in Dispose.
				sharedLobStream = dataCache.OpenStreamWithOptions((int)CacheStreamKind.Keys, false, false);
				context = new RecordReadingContext(dataCache, sharedLobStream, cacheInfo);
				// Puts the reader before the first record, so EnsureInitialized throws until the
				// first Position set or Advance call.
				this.position = -1;
			}
			else
			{
				// An empty reader opens no stream, but still has a context for its value reader.
				context = new RecordReadingContext(dataCache, null, cacheInfo);
			}
			this.count = recordCount;
		}
		
		// Throws InvalidOperationException if reader is not initialized
		protected internal void EnsureInitialized()
		{
			// Only the -1 state fails the check; an empty reader keeps position 0 and passes it.
			if (position == -1)
				throw new InvalidOperationException("Reader is not initialized. Call 'Read' method at least once.");
		}

    #region Implementation of IRecordReader

		public long Position
		{
			get { return position; }
			set 
			{
				// This range check also makes any set on an empty reader throw, since count is 0
				// there.
				if (value < 0 || value >= count)
					throw new ArgumentOutOfRangeException("Value can't be less than zero or greater than [count - 1].");

				// Setting the current position again does nothing, so the buffer is not read a
				// second time.
				if (position != value)
				{
          // Seek method is very slow on file streams, so move within stream only in a special case
          if (position == -1  ||  value < position  ||  value - position != 1)
            dataStream.Seek(value * context.CacheInfo.totalSize, SeekOrigin.Begin);
					// Loops until the whole buffer is filled, because Read may return fewer bytes
					// than asked for; if the stream runs out first, EndOfStreamException is
					// thrown. Example: with totalSize 40, a jump from record 2 to record 7 seeks
					// to byte 280 and then reads, while a step from 2 to 3 reads on without
					// seeking.
					for (int done = 0; done < context.Buffer.Length; )
					{
						int read = dataStream.Read(context.Buffer, done, context.Buffer.Length - done);
						if (read <= 0)
							throw new EndOfStreamException("The cached records end before record " + value + ".");
						done += read;
					}
					// The position is updated only after the buffer has been filled completely.
					position = value;
        }
			}
		}

		public long Count
		{
			get { return count; }
		}
    
		public bool Advance()
		{
			// From position -1 the first call moves to record 0. On the last record the call
			// returns false and leaves the buffer unchanged.
			if (count == 0 || position == count - 1)
				return false;

			// Goes through the Position setter, which reads on without seeking for every step
			// except the first.
			Position += 1;
			return true;
		}

    #endregion // Implementation of IRecordReader

    #region Implementation of IDisposable

    public void Dispose()
    {
      Dispose(true);  
    }
    
    /// <summary>
    /// Streams are closed only when disposing is true, and both fields are set to null, so a
    /// repeated Dispose call does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if(disposing)
      {
        if(dataStream != null)
        {
          dataStream.Close();
          dataStream = null;
        }

        if(sharedLobStream != null)
        {
          sharedLobStream.Close();
          sharedLobStream = null;
        }
      }
    }

    #endregion // Implementation of IDisposable
  }

  // Implementation of the IOneSideRecordReader for SQLServer data sources.
  internal sealed class SqlOneSideRecordReader : SqlRecordReader, ISqlValueReader, IOneSideRecordReader, IProvideFastSqlValueReader
  {
    /// <summary>
    /// True only for the Right stream; in that case HasValue reads flag bits stored in the buffer
    /// starting at dataEnd.
    /// </summary>
    private bool canBeIncompatible;
    private SqlValueReader valueReader;
    /// <summary>
    /// For each column, the flag bit that HasValue tests; a negative entry means the column has no
    /// flag and always has a value.
    /// </summary>
    private int[] incompatibilityFlagBitIndexes;

    internal SqlOneSideRecordReader(long recordCount, IDataCache dataCache, bool sequentialReading, 
      CacheStreamKind streamKind, SqlValueDeserializer[] deserializers, 
      SqlDataTypeDescriptor[] typeDescriptors, int[] incompatibilityFlagBitIndexes)
			: base(recordCount, dataCache, sequentialReading, streamKind, GetCacheInfo(deserializers, streamKind == CacheStreamKind.Right))
    {
      this.canBeIncompatible = streamKind == CacheStreamKind.Right;
      this.incompatibilityFlagBitIndexes = incompatibilityFlagBitIndexes;
      // The value reader reads from the same context buffer that the base class fills, using the
      // layout's columns in order.
      this.valueReader = new SqlValueReader(this, context, deserializers, typeDescriptors, context.CacheInfo.columns);
    }

    public int FieldCount
    {
      get { return valueReader.FieldCount; }
    }

    #region Implementation of IValueReader

    public bool IsNull(int fieldIndex)
    {
      return valueReader.IsNull(fieldIndex);
    }

    public object GetValue(int fieldIndex)
    {
      return valueReader.GetValue(fieldIndex);
    }

    public long GetLength(int fieldIndex)
    {
      return valueReader.GetLength(fieldIndex);
    }

    public Stream GetStream(int fieldIndex)
    {
      return valueReader.GetStream(fieldIndex);
    }

    public int GetChecksum(int fieldIndex)
    {
      return valueReader.GetChecksum(fieldIndex);
    }

    public SqlDataTypeDescriptor GetDataType(int fieldIndex)
    {
      return valueReader.GetDataType(fieldIndex);
    }

    public SqlDataTypeDescriptor GetVariantType(int fieldIndex)
    {
      return valueReader.GetVariantType(fieldIndex);
    }

    #endregion // Implementation of IValueReader

    #region Implementation of IOneSideRecordReader

    public bool HasValue(int fieldIndex)
    {
      EnsureInitialized();
      CheckFieldIndex(fieldIndex);

      if (canBeIncompatible)
      {
        int flagBitIndex = incompatibilityFlagBitIndexes[fieldIndex];
        if (flagBitIndex < 0)
          return true;
        // Tests byte dataEnd + index / 8 at bit index % 8; for flag bit 11 that is the byte at
        // dataEnd + 1 tested with mask 8.
        return ((context.Buffer[context.CacheInfo.dataEnd + (flagBitIndex >> 3)] & (byte)(1 << (flagBitIndex & 0x7))) != 0);
      }
      // Streams other than Right carry no flags, so every value counts as present.
      return true;
    }

    #endregion

    #region Implementation of IProvideFastSqlValueReader

    public IFastSqlValueReader GetFastValueReader()
    {
      return valueReader;
    }

    #endregion // Implementation of IProvideFastSqlValueReader

    private void CheckFieldIndex(int fieldIndex)
    {
      if (fieldIndex < 0 || fieldIndex >= context.CacheInfo.columns.Length)
        throw new ArgumentOutOfRangeException("fieldIndex can't be less than zero or greater than [count - 1].");
    }

    private static RecordLayout GetCacheInfo(SqlValueDeserializer[] deserializers, bool canBeIncompatible)
    {
      if (deserializers == null)
        throw new ArgumentNullException("deserializers");

      // There is one cache column per deserializer, in the same order, so a field index equals its
      // layout column index.
      ColumnDescriptor[] cacheColumns = new ColumnDescriptor[deserializers.Length];
      for (int i = 0; i < deserializers.Length; i++)
        cacheColumns[i] = deserializers[i].GetCacheInfo();

      RecordLayout cacheInfo = new RecordLayout(cacheColumns);
      // The flag area is sized by the column count, matching the bits that HasValue tests.
      if (canBeIncompatible)
        cacheInfo = cacheInfo.WithPrefix(deserializers.Length);

      return cacheInfo;
    }
  }

  // Implementation of the ITwoSideRecordReader for SQLServer data sources.
  internal sealed class SqlTwoSideRecordReader : SqlRecordReader, ITwoSideRecordReader
  {
    private int keyColumnCount;
    private int columnCount;
    /// <summary>
    /// True only for the Metadata stream, where non-key columns carry difference flags.
    /// </summary>
    private bool canBeDifferent;

    private SqlValueReader sourceReader;
    private SqlValueReader targetReader;

    internal SqlTwoSideRecordReader(long recordCount, IDataCache dataCache, bool sequentialReading, 
      CacheStreamKind streamKind, int keyColumnCount, SqlValueDeserializer[] sourceDeserializers, SqlValueDeserializer[] targetDeserializers, 
      SqlDataTypeDescriptor[] sourceTypeDescriptors, SqlDataTypeDescriptor[] targetTypeDescriptors)
			: base(recordCount, dataCache, sequentialReading, streamKind, 
      GetCacheInfo(keyColumnCount, sourceDeserializers, targetDeserializers, streamKind == CacheStreamKind.Metadata))
    {
      this.keyColumnCount = keyColumnCount;
      // The field count comes from the source array, while the layout's column count comes from
      // the target array.
      this.columnCount = sourceDeserializers.Length;
      this.canBeDifferent = streamKind == CacheStreamKind.Metadata;
      // Overwrites the caller's source array. Key columns are stored once with the target's
      // layout, so the source side must read them with the target deserializers too. This must
      // happen before the value readers are built.
      ReplaceKeyDeserializers(keyColumnCount, sourceDeserializers, targetDeserializers);

      this.sourceReader = new SqlValueReader(this, context, sourceDeserializers, sourceTypeDescriptors, GetColumns(true));
      this.targetReader = new SqlValueReader(this, context, targetDeserializers, targetTypeDescriptors, GetColumns(false));
    }

    public IValueReader Source
    {
      get { return sourceReader; }
    }

    public IValueReader Target
    {
      get { return targetReader; }
    }

    public bool IsColumnDifferent(int fieldIndex)
    {
      EnsureInitialized();
      CheckFieldIndex(fieldIndex);

      // Key columns never count as different, and no column does outside the Metadata stream.
      // Example: with 2 keys, field 12 tests difference bit 10, which is the byte at dataEnd + 1
      // with mask 4.
      if (canBeDifferent && fieldIndex >= keyColumnCount)
      {
        fieldIndex -= keyColumnCount;
        return ((context.Buffer[context.CacheInfo.dataEnd + (fieldIndex >> 3)] & (byte)(1 << (fieldIndex & 0x7))) != 0);
      }
      return false;
    }

    private void CheckFieldIndex(int fieldIndex)
    {
      if (fieldIndex < 0 || fieldIndex >= this.columnCount)
        throw new ArgumentOutOfRangeException("fieldIndex can't be less than zero or greater than [count - 1].");
    }

    private static void ReplaceKeyDeserializers(int keyColumnCount, SqlValueDeserializer[] sourceDeserializers, SqlValueDeserializer[] targetDeserializers)
    {
      for (int i = 0; i < keyColumnCount; i++)
        sourceDeserializers[i] = targetDeserializers[i];
    }
    
    private static RecordLayout GetCacheInfo(int keyColumnCount, SqlValueDeserializer[] sourceDeserializers,
      SqlValueDeserializer[] targetDeserializers, bool canBeDifferent)
    {
      if (sourceDeserializers == null)
        throw new ArgumentNullException("sourceDeserializers");

      if (targetDeserializers == null)
        throw new ArgumentNullException("targetDeserializers");

      int keyAndTargetColumnCount = targetDeserializers.Length;
      int nonKeyColumnCount = keyAndTargetColumnCount - keyColumnCount;
      // Keys are stored once and each non-key column twice. Example: 2 keys and 5 target columns
      // give 2 + 3 * 2 = 8 cache columns, ordered k0, k1, s2, t2, s3, t3, s4, t4.
      ColumnDescriptor[] cacheColumns = new ColumnDescriptor[keyColumnCount + nonKeyColumnCount * 2];

      for (int i = 0; i < keyColumnCount; i++)
        cacheColumns[i] = targetDeserializers[i].GetCacheInfo();

      int sourceIndex = keyColumnCount;
      int cacheIndex = keyColumnCount;
      for (; sourceIndex < keyAndTargetColumnCount; )
      {
        cacheColumns[cacheIndex] = sourceDeserializers[sourceIndex].GetCacheInfo();
        cacheIndex++;
        cacheColumns[cacheIndex] = targetDeserializers[sourceIndex].GetCacheInfo();
        cacheIndex++;
        sourceIndex++;
      }

      RecordLayout cacheInfo = new RecordLayout(cacheColumns);
      // With only key columns there are no flags; IsColumnDifferent then never reads flag bytes,
      // because every valid field index is a key.
      if (canBeDifferent && nonKeyColumnCount > 0)
        cacheInfo = cacheInfo.WithPrefix(nonKeyColumnCount);
        
      return cacheInfo;
    }

    /// <summary>
    /// Picks this side's columns out of the interleaved layout: the shared keys first, then every
    /// second column, starting at the first non-key slot for the source or the slot after it for
    /// the target. With 2 keys and 5 columns, the source gets 0, 1, 2, 4, 6 and the target gets 0,
    /// 1, 3, 5, 7.
    /// </summary>
    private ColumnDescriptor[] GetColumns(bool source)
    {
      ColumnDescriptor[] columnInfos = new ColumnDescriptor[this.columnCount];

      for (int i = 0; i < keyColumnCount; i++)
        columnInfos[i] = context.CacheInfo.columns[i];

      int sourceOffset = keyColumnCount;
      if (!source)
        sourceOffset++;

      for (int i = keyColumnCount; i < this.columnCount; i++)
      {
        columnInfos[i] = context.CacheInfo.columns[sourceOffset];
        sourceOffset += 2;
      }

      return columnInfos;
    }
  }
}
