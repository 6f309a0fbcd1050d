/*
 * Reads decimal and numeric values by reinterpreting the 20 bytes at the current buffer position
 * as a SqlDecimal. The cache descriptor and the data length both use that same 20-byte width.
 */
namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_Decimal : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(20, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(20);
        }
        internal override unsafe object GetValue()
        {
            // This returns the same value as GetSqlDecimal, boxed.
            return *(global::System.Data.SqlTypes.SqlDecimal*)context.current;
        }
        internal override unsafe global::System.Data.SqlTypes.SqlDecimal GetSqlDecimal()
        {
            return *(global::System.Data.SqlTypes.SqlDecimal*)context.current;
        }
    }
}
