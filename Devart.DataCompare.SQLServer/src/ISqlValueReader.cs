namespace Devart.DataCompare.SQLServer
{
	using System.Data.SqlTypes;


	using System.Data.SqlClient;

	using Devart.DbSources.SQLServer;
	using Devart.DbEntities.SQLServer;

	/// <summary>
	/// Represents an interface to provide a value of a table column in a generic format.
	/// </summary>
	public interface ISqlValueReader : IValueReader
	{
		/// <summary>
		/// Reads the checksum of a value of the specified field
		/// </summary>
		int GetChecksum(int fieldIndex);

		/// <summary>
		/// Returns the type of a table field.
		/// </summary>
		SqlDataTypeDescriptor GetDataType(int fieldIndex);

		/// <summary>
		/// Returns the type of a variant field.
		/// </summary>
		SqlDataTypeDescriptor GetVariantType(int fieldIndex);
	}
}
