namespace Devart.DataCompare.SQLServer
{
	using System;
	using System.Data.SqlTypes;
	using System.Runtime.InteropServices;
	using System.IO;



	/// <summary>
	/// Represents an interface to fast get a value of a table column in a generic format.
	/// </summary>
	internal interface IFastSqlValueReader : ISqlValueReader
	{
		#region Scalar

		/// <summary>
		/// Callers should check for null before calling a typed getter on the same field.
		/// </summary>
		bool Fast_IsNull(int fieldIndex);

		byte Fast_GetBit(int fieldIndex);
		byte Fast_GetTinyInt(int fieldIndex);
		short Fast_GetSmallInt(int fieldIndex);
		int Fast_GetInt(int fieldIndex);
		long Fast_GetBigInt(int fieldIndex);

		float Fast_GetReal(int fieldIndex);
		double Fast_GetFloat(int fieldIndex);
		SqlDecimal Fast_GetDecimal(int fieldIndex);
		SqlMoney Fast_GetMoney(int fieldIndex);

		Guid Fast_GetGuid(int fieldIndex);
		int Fast_GetChecksum(int fieldIndex);
		long Fast_GetLength(int fieldIndex);
		Stream Fast_GetStream(int fieldIndex);
		TimeSpan Fast_GetTimeSpan(int fieldIndex);
		DateTime Fast_GetDateTime(int fieldIndex);
		DateTimeOffset Fast_GetDateTimeOffset(int fieldIndex);
		SqlDataTypeDescriptor Fast_GetVariantType(int fieldIndex);
		int Fast_GetResidence(int fieldIndex);
		#endregion Scalar
		#region Chars

		/// <summary>
		/// Copies up to count characters from position into charBuffer at offset and returns how
		/// many were copied.
		/// </summary>
		int Fast_GetChars(int fieldIndex, int position, char[] charBuffer, int offset, int count);

		#endregion Chars

		#region Bytes

		/// <summary>
		/// Byte counterpart of Fast_GetChars with the same position, offset and count rules.
		/// </summary>
		int Fast_GetBytes(int fieldIndex, int position, byte[] byteBuffer, int offset, int count);

		#endregion Bytes
	}

	/// <summary>
	/// Interface for IFastSqlValueReader object provider.
	/// </summary>
	/// <remarks>
	/// PERFORMANCE: Do not use in external code. Use IValueReader interface and ITableRecord.GetValueReader() method.
	/// </remarks>
	internal interface IProvideFastSqlValueReader
	{
		/// <summary>
		/// Gives internal code direct typed access without going through IValueReader.
		/// </summary>
		IFastSqlValueReader GetFastValueReader();
	}
}
