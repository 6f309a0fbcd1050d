using System.IO;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// State shared by a record reader and its value deserializers: the current record, the
  /// pointer to the value being read, and the cache streams that hold values stored outside the
  /// record.
  /// </summary>
  internal sealed unsafe class RecordReadingContext
  {
    internal readonly RecordLayout CacheInfo;
    internal readonly byte[] Buffer;
    internal byte* current;
    internal readonly Stream rowsDataPool;
    internal readonly IDataCache multiStreamPool;

    internal RecordReadingContext(IDataCache dataCache, Stream sharedLobStream, RecordLayout cacheInfo)
    {
      this.multiStreamPool = dataCache;
      this.rowsDataPool = sharedLobStream;
      this.CacheInfo = cacheInfo;
      this.Buffer = new byte[cacheInfo.totalSize];
    }

    internal void SetDeserializers(SqlValueDeserializer[] deserializers)
    {
      for (int i = 0; i < deserializers.Length; i++)
        deserializers[i].context = this;
    }
  }
}
