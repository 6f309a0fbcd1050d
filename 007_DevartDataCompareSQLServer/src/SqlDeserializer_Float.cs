namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_Float : SqlValueDeserializer
    {
        internal override global::CacheInfo GetCacheInfo()
        {
            // Eight-byte fixed slot for a double.
            return new global::CacheInfo(8, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return 8L;
        }
        internal override unsafe object GetValue()
        {
            // Reads the 8 cached bytes as an IEEE double in the machine's byte order.
            return *(double*)Buffer.Pointer;
        }
        internal override unsafe double GetDouble()
        {
            return *(double*)Buffer.Pointer;
        }
    }
}
