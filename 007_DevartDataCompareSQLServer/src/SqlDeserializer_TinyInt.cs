namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_TinyInt : SqlValueDeserializer
    {
        internal override global::CacheInfo GetCacheInfo()
        {
            // One-byte fixed slot for a tinyint.
            return new global::CacheInfo(1, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(1);
        }
        internal override unsafe object GetValue()
        {
            // Single unsigned byte, giving the range 0 to 255 for tinyint.
            return *Buffer.Pointer;
        }
        internal override unsafe byte GetByte()
        {
            return *Buffer.Pointer;
        }
    }
}
