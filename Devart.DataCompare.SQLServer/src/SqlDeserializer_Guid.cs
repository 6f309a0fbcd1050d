/*
 * Reads uniqueidentifier values by copying the 16 bytes at the current buffer position as a
 * System.Guid. The same 16-byte width is reported to the cache descriptor and as the data length,
 * and GetValue boxes what GetGuid returns.
 */
namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_Guid : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(16, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(16);
        }
        internal override unsafe object GetValue()
        {
            return *(global::System.Guid*)context.current;
        }
        internal override unsafe global::System.Guid GetGuid()
        {
            return *(global::System.Guid*)context.current;
        }
    }
}
