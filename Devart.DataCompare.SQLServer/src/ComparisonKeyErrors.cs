namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Errors concerning to a Comparison Key.
	/// </summary>
	/// <seealso cref="ComparisonKeyErrors"/>
	public enum ComparisonKeyErrors
	{
		/// <summary>
		/// No errors.
		/// </summary>
		None,
		/// <summary>
		/// An invalid model of a comparison key.
		/// </summary>
		InvalidModel,
		/// <summary>
		/// Different data types of the fields of the comparison key of the left and right table.
		/// </summary>
		IncompatibleDataTypes,
		/// <summary>
		/// The table cannot be compared with no errors because it has one or more filestream fields. Key and other fields of the table should not contain filestream columns.
		/// </summary>
		FilestreamsNotSortable,
		/// <summary>
		/// The table cannot be compared with no errors because it cannot be sorted. General reasons: table has one fields of xml datatype, table has one or more fields of the (n)varchar(max) type without full-text index, table has one or more user-defined datatypes of the CLR binary format, some fields of the comparison key are nullable, some other fields are non-nullable. Full reasons description list in http://msdn.microsoft.com/en-us/library/ms188778(v=SQL.100).aspx.
		/// </summary>
		XmlNotSortable,
		/// <summary>
		/// Different sort groups of the fields of the comparison key of the left and right table.
		/// </summary>
		DifferentSortGroups,
		/// <summary>
		/// One table has a large comparison key, but another one hasn't.
		/// </summary>
		OneLargeAnotherNot,
		/// <summary>
		/// Large fields of the left and right comparison keys have different encodings.
		/// </summary>
		LargeDifferentEncodings,
		/// <summary>
		/// Large fields of the left and right comparison keys have different code pages.
		/// </summary>
		LargeDifferentCharSets
	}
}
