/*
 * Picks the object that reads one SQL Server column's values back from a buffer, based on the
 * column's data type descriptor. Several SQL types share one reader: BigInt and TimeStamp, Money
 * and SmallMoney, Numeric and Decimal, and the four date types. Variable-length string and binary
 * key columns whose maximum size is at least 2147483647 bytes get checksum readers instead. The
 * descriptor's nullability is copied onto whatever reader is chosen. A type without a case raises
 * ArgumentException.
 */
using global::Devart.DbEntities;
using global::Devart.DbEntities.SQLServer;
using global::System;

namespace Devart.DataCompare.SQLServer
{
    internal static class SqlDeserializerSelector
    {
        /// <summary>
        /// typeDesc is only read here, even though it is passed by ref; column is used only for the
        /// Variant case.
        /// </summary>
        public static SqlValueDeserializer SelectDeserializer(bool isKey, ref SqlDataTypeDescriptor typeDesc, SqlColumn column)
        {
            // Starting from null lets any type without a case fall through to the exception below.
            SqlValueDeserializer deserializer = null;
            var dataType = typeDesc.Type;
            switch (dataType)
            {
                case SqlDataType.Bit:
                    {
                        deserializer = new SqlDeserializer_Bit();
                        break;
                    }
                case SqlDataType.TinyInt:
                    {
                        deserializer = new SqlDeserializer_TinyInt();
                        break;
                    }
                case SqlDataType.SmallInt:
                    {
                        deserializer = new SqlDeserializer_SmallInt();
                        break;
                    }
                case SqlDataType.Integer:
                    {
                        deserializer = new SqlDeserializer_Int();
                        break;
                    }
                case SqlDataType.BigInt:
                // TimeStamp is read with the same 8-byte integer reader as BigInt.
                case SqlDataType.TimeStamp:
                    {
                        deserializer = new SqlDeserializer_BigInt();
                        break;
                    }
                case SqlDataType.Real:
                    {
                        deserializer = new SqlDeserializer_Real();
                        break;
                    }
                case SqlDataType.Float:
                    {
                        deserializer = new SqlDeserializer_Float();
                        break;
                    }
                case SqlDataType.SmallMoney:
                case SqlDataType.Money:
                    {
                        deserializer = new SqlDeserializer_Money();
                        break;
                    }
                case SqlDataType.Numeric:
                case SqlDataType.Decimal:
                    {
                        deserializer = new SqlDeserializer_Decimal();
                        break;
                    }
                case SqlDataType.UniqueIdentifier:
                    {
                        deserializer = new SqlDeserializer_Guid();
                        break;
                    }
                case SqlDataType.Time:
                    {
                        deserializer = new SqlDeserializer_Time();
                        break;
                    }
                case SqlDataType.Date:
                case SqlDataType.SmallDateTime:
                case SqlDataType.DateTime:
                case SqlDataType.DateTime2:
                    {
                        deserializer = new SqlDeserializer_DateTime();
                        break;
                    }
                case SqlDataType.DateTimeOffset:
                    {
                        deserializer = new SqlDeserializer_DateTimeOffset();
                        break;
                    }
                case SqlDataType.Char:
                case SqlDataType.NChar:
                    {
                        // Fixed-width character types receive the column's MaxBytes as their
                        // width.
                        deserializer = new SqlDeserializer_Char(typeDesc.MaxBytes);
                        break;
                    }
                case SqlDataType.NVarChar:
                case SqlDataType.NText:
                case SqlDataType.VarChar:
                case SqlDataType.Text:
                    {
                        // Only key columns are affected, and only when MaxBytes reaches
                        // int.MaxValue. For example, an NVarChar key with MaxBytes 2147483647 gets
                        // the checksum reader, while the same column as a non-key gets
                        // SqlDeserializer_VarChar(40).
                        if (isKey && typeDesc.MaxBytes >= 2147483647L)
                        {
                            deserializer = new SqlDeserializer_VarChar_Checksum();
                            break;
                        }
                        deserializer = new SqlDeserializer_VarChar(40);
                        break;
                    }
                case SqlDataType.XML:
                    {
                        // XML reuses the varchar reader with a different argument and never
                        // switches to a checksum, even for a key column.
                        deserializer = new SqlDeserializer_VarChar(12);
                        break;
                    }
                case SqlDataType.Binary:
                    {
                        // Fixed binary receives the column's MaxBytes, which the binary reader
                        // grows by 2.
                        deserializer = new SqlDeserializer_Binary(typeDesc.MaxBytes);
                        break;
                    }
                case SqlDataType.VarBinary:
                case SqlDataType.Image:
                    {
                        // This uses the same key and size rule as the string types above.
                        if (isKey && typeDesc.MaxBytes >= 2147483647L)
                        {
                            deserializer = new SqlDeserializer_VarBinary_Checksum();
                            break;
                        }
                        deserializer = new SqlDeserializer_VarBinary();
                        break;
                    }
                case SqlDataType.Variant:
                    {
                        // The variant reader gets the SqlServerInfo found by walking up from the
                        // column through FindParent with "Server".
                        deserializer = new SqlDeserializer_Variant(ExtensionsForIDbEntity.FindParent<SqlServerInfo>((IDbEntity)column, "Server"));
                        break;
                    }
            }
            if (deserializer == null)
            {
                throw new ArgumentException(string.Format("The specified data type '{0}' is not a system type.", typeDesc.Type), "typeDesc.Type");
            }
            // Nullability is set after construction, so every returned reader carries the
            // descriptor's value; the fixed-width readers pass it into their ColumnDescriptor.
            deserializer.IsNullable = typeDesc.IsNullable;
            return deserializer;
        }
    }
}
