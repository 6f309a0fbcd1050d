/*
 * Rebuilds a DateTimeOffset from a 10-byte record by copying its parts directly into the struct's
 * memory. GetValue boxes what GetDateTimeOffset returns.
 */
namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDeserializer_DateTimeOffset : SqlValueDeserializer
    {
        internal override ColumnDescriptor GetCacheInfo()
        {
            return new ColumnDescriptor(10, true, IsNullable);
        }
        internal override long GetDataLength()
        {
            return (long)(10);
        }
        internal override object GetValue()
        {
            return this.GetDateTimeOffset();
        }
        internal override unsafe global::System.DateTimeOffset GetDateTimeOffset()
        {
            global::System.DateTimeOffset dateTimeOffset = default(global::System.DateTimeOffset);
            // The 2-byte value from the record start goes to offset 0 of the struct. The write
            // pointer then moves by IntPtr.Size (8 on a 64-bit process) before the 8-byte value
            // from record offset 2 is stored. This relies on the struct's in-memory field
            // placement.
            byte* ptr = (byte*)((void*)(&dateTimeOffset));
            byte* ptr2 = context.current;
            *(short*)ptr = *(short*)ptr2;
            ptr += global::System.IntPtr.Size;
            ptr2 = ptr2 + 2;
            *(long*)ptr = *(long*)ptr2;
            return dateTimeOffset;
        }
    }
}
