/*
 * Reads SQL float values as the 8-byte double at the current buffer position. GetValue returns it
 * boxed and GetDouble unboxed, and both the cache descriptor and the data length use 8 bytes.
 */
namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_Float : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(8, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return 8L;
        }
        internal override unsafe object GetValue()
        {
            return *(double*)context.current;
        }
        internal override unsafe double GetDouble()
        {
            return *(double*)context.current;
        }
    }
}
