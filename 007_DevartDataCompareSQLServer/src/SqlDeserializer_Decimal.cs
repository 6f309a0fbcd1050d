namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_Decimal : SqlValueDeserializer
    {
        /// <summary>
        /// The 20-byte slot is the size of a SqlDecimal struct.
        /// </summary>
        internal override global::CacheInfo GetCacheInfo()
        {
            return new global::CacheInfo(20, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(20);
        }
        internal override unsafe object GetValue()
        {
            // Copies 20 raw bytes straight into a SqlDecimal, so the cache must hold the struct's
            // exact in-memory image.
            return *(global::System.Data.SqlTypes.SqlDecimal*)Buffer.Pointer;
        }
        internal override unsafe global::System.Data.SqlTypes.SqlDecimal GetSqlDecimal()
        {
            return *(global::System.Data.SqlTypes.SqlDecimal*)Buffer.Pointer;
        }
    }
}
