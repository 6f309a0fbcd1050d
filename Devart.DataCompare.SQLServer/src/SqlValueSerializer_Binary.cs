/*
 * Copies one SQL Server binary column value from a data reader into a row buffer, either alone or
 * preceded by an Int32 checksum that the reader supplies in the column just before the value. In
 * each Serialize call, a nullable column holding DBNull marks the buffer slot at ordinal as null;
 * otherwise the bytes go to StoreBinaryData.
 */
using System;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlSerializer_VarBinary : SqlValueSerializer
	{
		public sealed override Int32 ObjectValueCount
		{
			get { return 1; }
		}
		
		public override Int32 ReaderColumnCount
		{
			get { return 1; }
		}
		
		public override ColumnDescriptor GetCacheInfo()
		{
			return new ColumnDescriptor(40, false, isNullable);
		}
		
		public unsafe sealed override void Serialize()
		{
			if (isNullable && dataReader.IsDBNull(byteOffset))
			{
				buffer.SetNull(ordinal);
				return;
			}
			StoreBinaryData(false, 0, buffer.rowEnd, 40, 0);
		}
	}
	
	internal sealed class SqlSerializer_VarBinary_Checksum : SqlValueSerializer
	{
		public sealed override Int32 ObjectValueCount
		{
			get { return 1; } // Value
		}
		
		public override Int32 ReaderColumnCount
		{
			get { return 2; }
		}
		
		public override ColumnDescriptor GetCacheInfo()
		{
			return new ColumnDescriptor(44, false, isNullable);
		}
		
		public unsafe sealed override void Serialize()
		{
			// The value is in the second reader column, because the checksum comes first, so
			// nullness is tested at byteOffset + 1.
			if (isNullable && dataReader.IsDBNull(byteOffset + 1))
			{
				buffer.SetNull(ordinal);
				return;
			}
			// checksum!
			*((Int32*)buffer.rowEnd) = dataReader.GetInt32(byteOffset);
			buffer.Count(4);
			
			// The value comes from reader column 1 and is placed four bytes past rowEnd, right
			// behind the checksum written above.
			StoreBinaryData(false, 1, buffer.rowEnd + 4, 40, 0);
		}
	}
}
