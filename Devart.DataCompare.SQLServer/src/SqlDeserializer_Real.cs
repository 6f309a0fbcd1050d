/*
 * Reads SQL real values as the 4-byte float at the current buffer position. GetValue boxes it and
 * GetSingle returns it unboxed, with 4 bytes used for both the cache descriptor and the data
 * length.
 */
namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_Real : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(4, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(4);
        }
        internal override unsafe object GetValue()
        {
            return *(float*)context.current;
        }
        internal override unsafe float GetSingle()
        {
            return *(float*)context.current;
        }
    }
}
