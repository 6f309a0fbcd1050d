/*
 * Writes a SQL Server rowversion column into the record as 8 bytes, taking no object slot and one
 * reader column. A null in a nullable column is marked through buffer.SetNull instead.
 */
using System.Data.SqlClient;
namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlSerializer_RowVersion : SqlValueSerializer
	{
		public sealed override int ObjectValueCount
		{
			get
			{
				return 0;
			}
		}

		public override int ReaderColumnCount
		{
			get
			{
				return 1;
			}
		}

		public override ColumnDescriptor GetCacheInfo()
		{
			return new ColumnDescriptor(8, true, this.isNullable);
		}

		public sealed override unsafe void Serialize()
		{
			if (this.isNullable && this.dataReader.IsDBNull(this.byteOffset))
			{
				this.buffer.SetNull(this.ordinal);
				return;
			}
			byte[] value = this.dataReader.GetSqlBinary(this.byteOffset).Value;
			fixed (byte* ptr = value)
			{
				// Byte 7 of the reader value goes first and byte 0 last, filling the 8 bytes that
				// GetCacheInfo declares.
				byte* ptr2 = this.buffer.rowEnd;
				*ptr2 = ptr[7];
				*(ptr2 + 1) = ptr[6];
				*(ptr2 + 2) = ptr[5];
				*(ptr2 + 3) = ptr[4];
				*(ptr2 + 4) = ptr[3];
				*(ptr2 + 5) = ptr[2];
				*(ptr2 + 6) = ptr[1];
				*(ptr2 + 7) = *ptr;
			}
		}
	}
}
