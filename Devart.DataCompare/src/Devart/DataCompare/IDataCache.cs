/*
 * Declares a cache that hands out streams either by CacheStreamKind or by integer index.
 * OpenStreamWithId reports the index that GetStream and ReleaseStream later take.
 */
using System;
using System.IO;

namespace Devart.DataCompare
{
  #region interfaces

  internal interface IDataCache : IDisposable
  {
    Stream OpenStream(CacheStreamKind kind);
    Stream OpenStreamForWrite(CacheStreamKind kind);
    Stream CreateStream(CacheStreamKind kind);
    Stream OpenStreamWithId(out int index);
    Stream GetStream(int index);
    void ReleaseStream(int index);
    Stream OpenStreamWithOptions(int fieldCount, bool asUwriter, bool resetCursor);
  }

  #endregion
}
