/*
 * Writes one sql_variant value into a 32-byte cache slot and reads that slot's layout back.
 * Serialize reads the base type name from the first of six reader columns and lower-cases it. It
 * then writes a 2-byte type code, the precision, scale or length bytes that type needs, and the
 * value itself; text and binary values go through StoreCharData or StoreBinaryData.
 * GetValueDataOffset gives the offset of the value after those header bytes. GetDataTypeDesc
 * rebuilds a type descriptor from the code and header bytes, so the three methods share one layout
 * per type.
 */
using System;
using System.Data.SqlTypes;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Serializes a sql_variant from six reader columns: the base type name at +0, precision at +1,
	/// scale at +2, max length at +3, a string at +4 and the value at +5. Two object values are
	/// reserved per column.
	/// </summary>
	internal sealed class SqlSerializer_Variant : SqlValueSerializer
	{
	  /// <summary>
	  /// Each slot has this width whatever the base type. The character branch passes 24 after its
	  /// 8 header bytes and the binary branch passes 28 after its 4, and both add up to 32.
	  /// </summary>
	  const int CacheColSize = 32;
		
		public SqlSerializer_Variant()
		{
		}
		
		/// <summary>
		/// The character branch fills one of these with the string read from reader column +4.
		/// </summary>
		public sealed override Int32 ObjectValueCount
		{
			get { return 2; }
		}
		
		public override Int32 ReaderColumnCount
		{
			get { return 6; }
		}
		
		public override ColumnDescriptor GetCacheInfo()
		{
			return new ColumnDescriptor(CacheColSize, false, isNullable);
		}
		
		/// <summary>
		/// Every slot begins with a 2-byte type code, followed by type-specific header bytes and
		/// then the value. GetValueDataOffset and GetDataTypeDesc read this same layout back, so
		/// all three must change together.
		/// </summary>
		public unsafe sealed override void Serialize()
		{
			#region Value is null
			// byteOffset is the type-name column, the first of the column's six. A DBNull there
			// marks the whole slot null.
			if (isNullable && dataReader.IsDBNull(byteOffset))
			{
				buffer.SetNull(ordinal);
				return;
			}
			#endregion
			
			// pCache moves forward through the slot, starting at the row end, as each header field
			// and then the value are written.
			Byte* pCache = buffer.rowEnd;
			String typeName;
			int len;
			
			// Value is non-null...
			#region Serialize to outBuf
				#region Type
				SqlString getSqlVal = dataReader.GetSqlString(byteOffset);
				// Lower-casing lets the case labels match whatever casing the server reports.
				typeName = getSqlVal.Value.ToLowerInvariant();
				buffer.Count(typeName.Length << 1);
				 
				// Each case starts the slot with a type code that GetDataTypeDesc casts straight
				// back to SqlDataType. Each literal here must therefore equal the value of the
				// matching SqlDataType member.
				switch (typeName)
				{
					#region sql_variant compatible types
					// A bit is stored as the byte 1 or 0 right after the type code.
					case "bit": // bool
						*((Int16*)pCache) = 104;
						pCache += 2;
						Byte* pBit = pCache;
						if (dataReader.GetBoolean(byteOffset + 5))
							*pBit = 1;
						else
							*pBit = 0;
						buffer.Count(1);
						return;
					case "tinyint": // byte
						*((Int16*)pCache) = 48;
						pCache += 2;
						*pCache = dataReader.GetByte(byteOffset + 5);
						buffer.Count(2);
						return;
					case "smallint": // short
						*((Int16*)pCache) = 52;
						pCache += 2;
						*((Int16*)pCache) = dataReader.GetInt16(byteOffset + 5);
						buffer.Count(2);
						return;
					case "int": // int
						*((Int16*)pCache) = 56;
						pCache += 2;
						*((Int32*)pCache) = dataReader.GetInt32(byteOffset + 5);
						buffer.Count(4);
						return;
					case "bigint": // long
						*((Int16*)pCache) = 127;
						pCache += 2;
						*((Int64*)pCache) = dataReader.GetInt64(byteOffset + 5);
						buffer.Count(8);
						return;
					case "smallmoney": // SqlMoney
						*((Int16*)pCache) = 122;
						// The labels that start with "__" are shared tails reached only by goto,
						// after each entry has written its own type code.
						goto case "__money";
					case "money": // SqlMoney
						*((Int16*)pCache) = 60;
						goto case "__money";
					// Copies the second 8-byte word of the SqlMoney struct, right after the type
					// code, as the stored value.
					case "__money":
						pCache += 2;
						SqlMoney sqlMon = dataReader.GetSqlMoney(byteOffset + 5);
						*((Int64*)pCache) = *((Int64*)(&sqlMon) + 1);
						buffer.Count(8);
						return;
					case "decimal":
						*((Int16*)pCache) = 106;
						goto case "__decimal";
					case "numeric": // SqlDecimal
						*((Int16*)pCache) = 108;
						goto case "__decimal";
					// Layout: code at 0, the precision byte from reader column +1 at 2, the scale
					// byte from +2 at 3, and the SqlDecimal at 4. Offset 4 is what
					// GetValueDataOffset returns for Numeric and Decimal.
					case "__decimal":
						pCache += 2;
						*pCache = (Byte)dataReader.GetInt32(byteOffset + 1);
						pCache++;
						*pCache = (Byte)dataReader.GetInt32(byteOffset + 2);
						pCache++;
						*((SqlDecimal*)pCache) = dataReader.GetSqlDecimal(byteOffset + 5);
						buffer.Count(22);
						return;
					case "real": // single
						*((Int16*)pCache) = 59;
						pCache += 2;
						*((Single*)pCache) = dataReader.GetFloat(byteOffset + 5);
						buffer.Count(4);
						return;
					case "float": // double
						*((Int16*)pCache) = 62;
						pCache += 2;
						*((Double*)pCache) = dataReader.GetDouble(byteOffset + 5);
						buffer.Count(8);
						return;
					case "uniqueidentifier": // Guid
						*((Int16*)pCache) = 36;
						pCache += 2;
						*((Guid*)pCache) = dataReader.GetGuid(byteOffset + 5);
						buffer.Count(16);
						return;
					case "date": // DateTime
						*((Int16*)pCache) = 40;
						goto case "__datetime";
					// time writes its scale byte from reader column +2 at offset 2 and the ticks
					// at 3, the same layout as the shared date branch.
					case "time": // TimeSpan
						*((Int16*)pCache) = 41;
						pCache += 2;
						*pCache = (Byte)dataReader.GetInt32(byteOffset + 2);
						pCache++;
						*((Int64*)pCache) = dataReader.GetTimeSpan(byteOffset + 5).Ticks;
						buffer.Count(8);
						return;
					case "smalldatetime": // DateTime
						*((Int16*)pCache) = 58;
						goto case "__datetime";
					case "datetime": // DateTime
						*((Int16*)pCache) = 61;
						goto case "__datetime";
					case "datetime2": // DateTime
						*((Int16*)pCache) = 42;
						goto case "__datetime";
					// Shared by date, smalldatetime, datetime and datetime2: the scale byte sits
					// at 2 and the DateTime ticks at 3, so GetValueDataOffset returns 3 for all of
					// them.
					case "__datetime":
						pCache += 2;
						*pCache = (Byte)dataReader.GetInt32(byteOffset + 2);
						pCache++;
						*((Int64*)pCache) = dataReader.GetDateTime(byteOffset + 5).Ticks;
						buffer.Count(9);
						return;
					// The value starts at 3, after the code and the scale byte, which matches
					// GetValueDataOffset.
					case "datetimeoffset": // DateTimeOffset
						*((Int16*)pCache) = 43;
						pCache += 2;
						*pCache = (Byte)dataReader.GetInt32(byteOffset + 2);
						pCache++;
						// Copies raw struct memory: a 2-byte value from the start of the struct,
						// then 8 bytes that begin one pointer width further in.
						DateTimeOffset dtos = dataReader.GetDateTimeOffset(byteOffset + 5);
						Byte* ptrStr = (Byte*)&dtos;
						*((Int16*)pCache) = *((Int16*)(ptrStr + 0)); pCache += 2; ptrStr += IntPtr.Size;
						*((Int64*)pCache) = *((Int64*)(ptrStr + 0));
						buffer.Count(11);
						return;
					#endregion
					#region sql_variant incompatible types
					case "binary": // byte array
						*((Int16*)pCache) = 173;
						goto case "__binary";
					case "varbinary": // byte array
						*((Int16*)pCache) = 165;
						goto case "__binary";
					// Layout: code, then the 2-byte length from reader column +3 at offset 2, then
					// up to 28 bytes of data from reader column +5 at offset 4.
					case "__binary":
						pCache += 2;
						const int BinaryValueOffset = 2;
						len = dataReader.GetInt32(byteOffset + BinaryValueOffset + 1);
						buffer.Count(4);
						*((Int16*)pCache) = (Int16)len;
						pCache += 2;
						StoreBinaryData(true, BinaryValueOffset + 3, pCache, 28, 1);
						return;
					case "char": // string
						*((Int16*)pCache) = 175;
						goto case "__character";
					case "nchar": // string
						*((Int16*)pCache) = 239;
						goto case "__character";
					case "varchar": // string
						*((Int16*)pCache) = 167;
						goto case "__character";
					case "nvarchar": // string
						*((Int16*)pCache) = 231;
						goto case "__character";
					case "__character":
						pCache += 2;
						const int CharValueOffset = 3;
						// The length comes from reader column +3 and the string from reader column
						// +4.
						len = dataReader.GetInt32(byteOffset + CharValueOffset);
						buffer.Count(4);
						// The string goes into an object slot, which GetDataTypeDesc later reads
						// back as the collation. Its hash code fills bytes 2 to 5 and the length
						// fills bytes 6 and 7, so the data starts at 8 with room for 24 bytes.
						String val = dataReader.GetSqlString(byteOffset + CharValueOffset + 1).Value;
						((Object[])buffer.values)[buffer.bytesWritten] = val;
						buffer.Count(val.Length << 1);
						*((Int32*)pCache) = val.GetHashCode();
						pCache += 4;
						*((Int16*)pCache) = (Int16)len;
						pCache += 2;
						StoreCharData(true, CharValueOffset + 2, pCache, 24, 1);
						return;
					#endregion
					// Any base type name without a case ends serialization with
					// InvalidOperationException.
					default:
						throw new InvalidOperationException(String.Format("An unknown data type of '{0}' encountered. Serialization of sql_variant failed."));
				}
				#endregion
			#endregion
		}
		
		#region Cache value size/offet routines
		/// <summary>
		/// Returns the byte offset from the start of a cached sql_variant slot to its value data,
		/// per base type. It must agree with the layout Serialize writes, and any other type throws
		/// ArgumentException.
		/// </summary>
		internal unsafe static Int32 GetValueDataOffset(SqlDataType dataType)
		{
			// Each offset counts the header bytes Serialize writes before the value: 2 for the
			// type code alone, 3 with a scale byte, 4 with precision and scale or with a 2-byte
			// length, and 8 with a hash and a length.
			switch (dataType)
			{
				case SqlDataType.BigInt:
				case SqlDataType.Bit:
				case SqlDataType.Float:
				case SqlDataType.Integer:
				case SqlDataType.Money:
				case SqlDataType.Real:
				case SqlDataType.SmallInt:
				case SqlDataType.SmallMoney:
				case SqlDataType.TinyInt:
				case SqlDataType.UniqueIdentifier:
					return 2;
				case SqlDataType.Date:
				case SqlDataType.DateTime:
				case SqlDataType.Time:
				case SqlDataType.SmallDateTime:
				case SqlDataType.DateTime2:
				case SqlDataType.DateTimeOffset:
					return 3;
				case SqlDataType.Numeric:
				case SqlDataType.Decimal:
					// 2-byte code plus one precision byte and one scale byte gives 4.
					return 4;
				case SqlDataType.Binary:
				case SqlDataType.VarBinary:
					// 2-byte code plus a 2-byte length also gives 4.
					return 4;
				case SqlDataType.Char:
				case SqlDataType.NChar:
				case SqlDataType.VarChar:
				case SqlDataType.NVarChar:
					// 2-byte code plus 4-byte hash plus 2-byte length gives 8.
					return 8;
				default:
					throw new ArgumentException(String.Format("Invalid data type of '{0}' for sql_variant.", dataType), "dataType");
			}
		}

		/// <summary>
		/// Rebuilds a type descriptor from a cached slot header. pValue points to the 2-byte type
		/// code, and values[valueIndex] supplies the collation for character types. An unknown code
		/// throws.
		/// </summary>
		internal static unsafe void GetDataTypeDesc(byte* pValue, Object[] values, int valueIndex, ref SqlDataTypeDescriptor typeDesc)
		{
			// Starts from a fresh descriptor, so any field a case does not set keeps its default.
			typeDesc = new SqlDataTypeDescriptor();
			// The first two bytes of the slot are the type code that Serialize wrote.
			typeDesc.Type = (SqlDataType)(*((Int16*)pValue));
			switch (typeDesc.Type)
			{
				case SqlDataType.UniqueIdentifier:
					typeDesc.MaxBytes = 16;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 0;
					typeDesc.Scale = 0;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.Bit:
					typeDesc.MaxBytes = 1;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 1;
					typeDesc.Scale = 0;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.TinyInt:
					typeDesc.MaxBytes = 1;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 3;
					typeDesc.Scale = 0;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.SmallInt:
					typeDesc.MaxBytes = 2;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 5;
					typeDesc.Scale = 0;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.Integer:
					typeDesc.MaxBytes = 4;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 10;
					typeDesc.Scale = 0;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.BigInt:
					typeDesc.MaxBytes = 8;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 19;
					typeDesc.Scale = 0;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.SmallMoney:
					typeDesc.MaxBytes = 4;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 10;
					typeDesc.Scale = 4;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.Money:
					typeDesc.MaxBytes = 8;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 19;
					typeDesc.Scale = 4;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.Decimal:
				case SqlDataType.Numeric:
					typeDesc.MaxBytes = 20;
					typeDesc.MaxLength = 0;
					// Reads the precision and scale bytes that Serialize wrote at offsets 2 and 3.
					typeDesc.Precision = *((Byte*)(pValue + 2));
					typeDesc.Scale = *((Byte*)(pValue + 3));
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				// Real and Float get a fixed precision and a Scale of -1 instead of values read
				// from the slot.
				case SqlDataType.Real:
					typeDesc.MaxBytes = 4;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 38;
					typeDesc.Scale = -1;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.Float:
					typeDesc.MaxBytes = 8;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 308;
					typeDesc.Scale = -1;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.Time:
					typeDesc.MaxBytes = 8;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 0;
					// Serialize wrote the scale at offset 2, right after the type code.
					typeDesc.Scale = *((Byte*)(pValue + 2));
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				// Date and SmallDateTime report Scale 0 and do not read the scale byte that
				// Serialize wrote at offset 2.
				case SqlDataType.Date:
				case SqlDataType.SmallDateTime:
					typeDesc.MaxBytes = 8;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 0;
					typeDesc.Scale = 0;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.DateTime:
				case SqlDataType.DateTime2:
					typeDesc.MaxBytes = 8;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 0;
					typeDesc.Scale = *((Byte*)(pValue + 2));
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.DateTimeOffset:
					typeDesc.MaxBytes = 10;
					typeDesc.MaxLength = 0;
					typeDesc.Precision = 0;
					typeDesc.Scale = *((Byte*)(pValue + 2));
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.Char:
					// The length sits at offset 6, after the 2-byte code and the 4-byte hash of
					// the string.
					typeDesc.MaxLength = *((Int16*)(pValue + 6));
					// Char and VarChar keep their length in characters, so bytes are doubled: a
					// length of 10 gives MaxBytes 20.
					typeDesc.MaxBytes = typeDesc.MaxLength << 1;
					typeDesc.Precision = 0;
					typeDesc.Scale = 0;
					// This is the object slot that Serialize filled from reader column +4.
					typeDesc.Collation = (String)values[valueIndex];
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.NChar:
					typeDesc.MaxBytes = *((Int16*)(pValue + 6));
					// NChar and NVarChar keep their length in bytes, so characters are halved: 20
					// bytes give MaxLength 10.
					typeDesc.MaxLength = typeDesc.MaxBytes >> 1;
					typeDesc.Precision = 0;
					typeDesc.Scale = 0;
					typeDesc.Collation = (String)values[valueIndex];
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.NVarChar:
					typeDesc.MaxBytes = *((Int16*)(pValue + 6));
					typeDesc.MaxLength = typeDesc.MaxBytes >> 1;
					typeDesc.Precision = 0;
					typeDesc.Scale = 0;
					typeDesc.Collation = (String)values[valueIndex];
					typeDesc.IsFixed = false;
					break;
				case SqlDataType.Binary:
					// Binary keeps its length right after the type code, at offset 2, which
					// matches the binary branch of Serialize.
					typeDesc.MaxBytes = *((Int16*)(pValue + 2));
					// Binary lengths count bytes, so MaxLength equals MaxBytes.
					typeDesc.MaxLength = typeDesc.MaxBytes;
					typeDesc.Precision = 0;
					typeDesc.Scale = 0;
					typeDesc.Collation = null;
					typeDesc.IsFixed = true;
					break;
				case SqlDataType.VarChar:
					typeDesc.MaxLength = *((Int16*)(pValue + 6));
					typeDesc.MaxBytes = typeDesc.MaxLength << 1;
					typeDesc.Precision = 0;
					typeDesc.Scale = 0;
					typeDesc.Collation = (String)values[valueIndex];
					typeDesc.IsFixed = false;
					break;
				// Same layout as Binary; only IsFixed differs.
				case SqlDataType.VarBinary:
					typeDesc.MaxBytes = *((Int16*)(pValue + 2));
					typeDesc.MaxLength = typeDesc.MaxBytes;
					typeDesc.Precision = 0;
					typeDesc.Scale = 0;
					typeDesc.Collation = null;
					typeDesc.IsFixed = false;
					break;
				default:
					throw new InvalidOperationException(String.Format("Invalid data type of '{0}' for sql_variant.", typeDesc.Type));
			}
		}
		#endregion
	}
}
