/*
 * Reads int values as the 4 bytes at the current buffer position. A 4-byte fixed width and the
 * selector-assigned nullability go into the cache descriptor.
 */
namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_Int : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(4, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return 4L;
        }
        internal override unsafe object GetValue()
        {
            return *(int*)context.current;
        }
        internal override unsafe int GetInt32()
        {
            return *(int*)context.current;
        }
    }
}
