/*
 * Stores an XML value out of row. The record gets a 4-byte header holding the byte length shifted
 * left by 8, with no flag bits, then an 8-byte -1 placeholder. The bytes themselves go into the
 * column's single object slot. These 12 bytes match the size given in GetCacheInfo.
 */
using System;
using System.Text;
using System.Data.SqlClient;
namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Reads two reader columns: the value length at byteOffset and the XML bytes at byteOffset +
	/// 1.
	/// </summary>
	internal sealed class SqlSerializer_XML : SqlValueSerializer
	{
		public sealed override int ObjectValueCount
		{
			get
			{
				return 1;
			}
		}

		public override int ReaderColumnCount
		{
			get
			{
				return 2;
			}
		}

		public override ColumnDescriptor GetCacheInfo()
		{
			return new ColumnDescriptor(12, false, this.isNullable);
		}

		public sealed override unsafe void Serialize()
		{
			if (this.isNullable && this.dataReader.IsDBNull(this.byteOffset))
			{
				this.buffer.SetNull(this.ordinal);
				return;
			}
			// The length comes from the first reader column; for example, 300 gives the header
			// 76800.
			int num = Convert.ToInt32(this.dataReader.GetValue(this.byteOffset));
			byte* valuePtr = this.buffer.rowEnd;
			*(int*)valuePtr = num << 8;
			valuePtr += 4;
			*(long*)valuePtr = -1L;
			byte[] value = new byte[num];
			this.dataReader.GetBytes(this.byteOffset + 1, 0L, value, 0, num);
			this.buffer.Count(num);
			this.buffer.values[this.buffer.bytesWritten] = value;
		}
	}
}
