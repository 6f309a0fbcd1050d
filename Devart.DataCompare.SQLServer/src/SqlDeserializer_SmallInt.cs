/*
 * Reads smallint values as the 2-byte short at the current buffer position. GetValue boxes it as a
 * short and GetInt16 returns it directly, with a 2-byte width reported to the cache descriptor and
 * as the data length.
 */
namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_SmallInt : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(2, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(2);
        }
        internal override unsafe object GetValue()
        {
            return *(short*)context.current;
        }
        internal override unsafe short GetInt16()
        {
            return *(short*)context.current;
        }
    }
}
