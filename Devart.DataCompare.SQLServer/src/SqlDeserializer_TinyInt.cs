/*
 * Reads tinyint values as the single unsigned byte at the current buffer position. GetValue boxes
 * it as a byte and GetByte returns it directly, with a 1-byte width for the cache descriptor and
 * the data length.
 */
namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_TinyInt : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(1, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(1);
        }
        internal override unsafe object GetValue()
        {
            return *context.current;
        }
        internal override unsafe byte GetByte()
        {
            return *context.current;
        }
    }
}
