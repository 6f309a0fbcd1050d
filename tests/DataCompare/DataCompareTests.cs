/*
 * Tests the data-compare core with hand-built record producers. Produce turns flat key/value
 * arrays into a DataTable, serializes its rows through IntSerializer and runs the producer to
 * completion. The merge test feeds two such producers and IntComparer to a DataSynchronizer, then
 * reads back the cache streams and statistics the merge filled. The cache test writes one large
 * stream per configuration and checks that it reads back whole and from a seek position.
 */
using System;
using System.Data;
using System.IO;
using Devart.DataCompare;
using Devart.DbEntities;
using Xunit;

namespace Tests.DataCompare
{
  /// <summary>Writes an int column of the reader into its 4-byte slot.</summary>
  internal sealed class IntSerializer : ValueSerializer
  {
    /// <summary>
    /// Set by Open and read by Reset, so Open must come before any Reset.
    /// </summary>
    private IDataReader reader;
    public override int GetWidth() { return 0; }
    public override int GetStride() { return 0; }
    public override ColumnDescriptor CreateDescriptor() { return new ColumnDescriptor(4, false, false); }
    public override void Open(IDataReader dataReader) { reader = dataReader; }
    /// <summary>
    /// Copies the current row's int at this serializer's ordinal into the four bytes at
    /// buffer.rowEnd, the slot CreateDescriptor sizes.
    /// </summary>
    public override unsafe void Reset() { *(int*)buffer.rowEnd = reader.GetInt32(ordinal); }
  }

  /// <summary>Compares two int slots: 1 when the source is lower, 2 when it is higher.</summary>
  internal sealed class IntComparer : ValueComparer
  {
    public override unsafe CompareFlags CompareValues()
    {
      // Both slots are read as ints, so equal values fall through to CompareFlags.Default.
      int left = *(int*)sourcePointer, right = *(int*)targetPointer;
      return left < right ? CompareFlags.IgnoreCase : left > right ? CompareFlags.IgnoreWhitespace : CompareFlags.Default;
    }
    public override bool IsFixedSize() { return false; }
    internal override void FinalizeSource(bool value) { }
    internal override void FinalizeTarget(bool value) { }
  }

  public class DataCompareTests
  {
    /// <summary>
    /// One shared temp folder for the cache files of every test here.
    /// </summary>
    private static readonly string CacheDirectory = Path.Combine(Path.GetTempPath(), "azbackup-tests-cache");

    /// <summary>
    /// rows holds key/value pairs in turn, so its length must be even: {1, 10, 2, 20} gives rows
    /// (1,10) and (2,20), and an odd length throws on rows[i + 1].
    /// </summary>
    private static RecordProducer Produce(int[] rows, bool isSource, ProgressInfo progress)
    {
      DataTable table = new DataTable();
      table.Columns.Add("k", typeof(int));
      table.Columns.Add("v", typeof(int));
      for (int i = 0; i < rows.Length; i += 2)
        table.Rows.Add(rows[i], rows[i + 1]);
      // The side is taken from a ComparePair so that the name PairSide, which Devart.SchemaCompare.SQLServer also declares, is not needed.
      var side = new ComparePair(null).Source;
      // One offset per column; the table has two columns.
      side.CompareOffsets = new int[2];
      side.OrderByOffsets = new int[2];
      RecordSerializer serializer = new RecordSerializer(new ValueSerializer[] { new IntSerializer(), new IntSerializer() }, side, progress, isSource);
      RecordProducer producer = new RecordProducer();
      producer.Start(table.CreateDataReader(), serializer);
      // The rows fit in one buffer, so the producer publishes them and ends without blocking.
      producer.Run();
      return producer;
    }

    /// <summary>
    /// Any trailing bytes short of a full int are dropped, and BlockCopy keeps the machine's byte
    /// order, the little-endian layout the metadata bytes below assume.
    /// </summary>
    private static int[] ReadInts(IDataCache cache, CacheStreamKind kind)
    {
      using (Stream stream = cache.OpenStream(kind))
      {
        byte[] data = ReadAll(stream);
        int[] result = new int[data.Length / 4];
        Buffer.BlockCopy(data, 0, result, 0, result.Length * 4);
        return result;
      }
    }

    private static byte[] ReadAll(Stream stream)
    {
      MemoryStream result = new MemoryStream();
      stream.CopyTo(result);
      return result.ToArray();
    }

    [Fact]
    public void MergeSplitsTwoSortedStreamsIntoSourceOnlyTargetOnlyDifferentAndEqualRows()
    {
      ProgressInfo progress = new ProgressInfo();
      // Sorted keys 1,2,4,5 against 2,3,4: keys 1 and 5 are source-only, 3 is target-only, 2
      // matches with equal values and 4 with values 40 and 41.
      RecordProducer left = Produce(new[] { 1, 10, 2, 20, 4, 40, 5, 50 }, true, progress);
      RecordProducer right = Produce(new[] { 2, 20, 3, 30, 4, 41 }, false, progress);
      PairStatistics statistics = new PairStatistics();
      RecordFlags all = RecordFlags.Key | RecordFlags.Nullable | RecordFlags.Indexed | RecordFlags.Compressed;
      using (IDataCache cache = new TempDataCache(CacheDirectory, false, true))
      {
        new DataSynchronizer(1, 1, 0, cache, left, right, new ValueComparer[] { new IntComparer(), new IntComparer() },
          new[] { SortOrder.Ascending }, null, null, all, all, statistics, progress).Merge();

        // Source-only rows 1 and 5 come back with their values from the Hash stream.
        Assert.Equal(new[] { 1, 10, 5, 50 }, ReadInts(cache, CacheStreamKind.Hash));
        Assert.Equal(new[] { 3, 30 }, ReadInts(cache, CacheStreamKind.Left));
        // The identical key 2 appears with the value of each side.
        Assert.Equal(new[] { 2, 20, 20 }, ReadInts(cache, CacheStreamKind.Data));
        // A different row holds the key, both values and a bitmap of changed value columns.
        using (Stream stream = cache.OpenStream(CacheStreamKind.Metadata))
          Assert.Equal(new byte[] { 4, 0, 0, 0, 40, 0, 0, 0, 41, 0, 0, 0, 1 }, ReadAll(stream));
      }
      // The counts follow the trace above: two source-only, one target-only, one different and one
      // identical row.
      Assert.Equal(2, statistics.sourceOnlyRowCount);
      Assert.Equal(1, statistics.targetOnlyRowCount);
      Assert.Equal(1, statistics.differentRowCount);
      Assert.Equal(1, statistics.identicalRowCount);
      left.Dispose();
      right.Dispose();
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(true, true)]
    public void RecordsWrittenToTheCacheReadBackWholeAndFromASeekPosition(bool compressed, bool cached)
    {
      byte[] records = new byte[200000];
      for (int i = 0; i < records.Length; i++)
        records[i] = (byte)(i % 251 ^ i / 997);
      IDataCache cache = new TempDataCache(CacheDirectory, compressed, cached);
      int index;
      using (Stream stream = cache.OpenStreamWithId(out index))
        stream.Write(records, 0, records.Length);

      // Read buffering is used for files only.
      using (Stream stream = cache.OpenStreamWithOptions(index, true, true))
        Assert.Equal(records, ReadAll(stream));
      using (Stream stream = cache.GetStream(index))
      {
        byte[] part = new byte[16];
        // 150000 and then -50000 from the current position lands on offset 100000.
        stream.Seek(150000, SeekOrigin.Begin);
        stream.Seek(-50000, SeekOrigin.Current);
        Assert.Equal(16, stream.Read(part, 0, part.Length));
        Assert.Equal(records[100000..100016], part);
        Assert.Equal(records.Length, stream.Length);
      }

      cache.ReleaseStream(index);
      // Once released, the index no longer opens a stream and gives null.
      Assert.Null(cache.OpenStreamWithOptions(index, false, false));
      cache.Dispose();
    }
  }
}
