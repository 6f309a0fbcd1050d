/*
 * Reads money and smallmoney values, both stored as a single 8-byte integer, and returns them as
 * SqlMoney. The record width is 8 bytes for the cache descriptor and the data length.
 */
using global::System.Data.SqlTypes;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_Money : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(8, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(8);
        }
        internal override object GetValue()
        {
            return this.GetSqlMoney();
        }
        internal override unsafe global::System.Data.SqlTypes.SqlMoney GetSqlMoney()
        {
            // Starting from a zero SqlMoney, the stored long overwrites the 8 bytes at offset 8
            // inside the struct. This relies on the struct's memory layout rather than on a
            // constructor.
            global::System.Data.SqlTypes.SqlMoney result = new global::System.Data.SqlTypes.SqlMoney(0L);
            *(long*)((byte*)&result + 8) = *(long*)context.current;
            return result;
        }
    }
}
