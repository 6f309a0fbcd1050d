using System;
using System.Text;
using System.Data.SqlClient;
namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Reads two reader columns: the value length at readerIndex and the XML bytes at readerIndex +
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

		public override ColumnSerializerCacheInfo GetCacheInfo()
		{
			return new ColumnSerializerCacheInfo(12, false, this.valueMayBeDBNull);
		}

		public sealed override unsafe void Serialize()
		{
			if (this.valueMayBeDBNull && this.dataReader.IsDBNull(this.readerIndex))
			{
				this.record.WriteNullValue(this.offset);
				return;
			}
			// The length column sets the buffer size, so the bytes column must return exactly that
			// many bytes.
			int num = Convert.ToInt32(this.dataReader.GetValue(this.readerIndex));
			byte* valuePtr = this.record.GetValuePtr(this.offset);
			*(int*)valuePtr = num << 8;
			valuePtr += 4;
			*(long*)valuePtr = -1L;
			byte[] value = new byte[num];
			this.dataReader.GetBytes(this.readerIndex + 1, 0L, value, 0, num);
			this.record.AdviseMemoryUsage(num);
			this.record.ObjectValues[this.record.ObjectValueIndex] = value;
		}
	}
}
