/*
 * Reads time values as a TimeSpan whose tick count is the 8-byte long at the current buffer
 * position. The record width is 8 bytes, and GetValue and GetTimeSpan build the same TimeSpan.
 */
using global::System;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_Time : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(8, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(8);
        }
        internal override unsafe object GetValue()
        {
            return new TimeSpan(*(long*)((void*)context.current));
        }
        internal override unsafe TimeSpan GetTimeSpan()
        {
            return new TimeSpan(*(long*)((void*)context.current));
        }
    }
}
