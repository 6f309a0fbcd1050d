namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Warnings concerning to a SqlColumnPair.
	/// </summary>
	/// <seealso cref="ColumnPairWarnings"/>
	[System.Flags]
	public enum ColumnPairWarnings
	{
		/// <summary>
		/// No warnings.
		/// </summary>
		None = 0,
		/// <summary>
		/// Column left data type differs from the right one and is not <see cref="Devart.DbEntities.SQLServer.SqlDataType.Variant"/>.
		/// </summary>
		IncompatibleDataTypes = 1,
		/// <summary>
		/// There is a possibility that values of the source data type cannot be converted to the destination data type.
		/// </summary>
		DataConversionMayFail = 2,
		/// <summary>
		/// Values cannot be inserted into column.
		/// </summary>
		ReadOnly = 4,
		/// <summary>
		/// NULL values from column cannot be synchronized.
		/// </summary>
		NullsNotSynchronizable = 8,
		/// <summary>
		/// Character or binary data will be truncated during synchronization. Right column length is less than left one.
		/// </summary>
		LengthTruncation = 0x10,
		/// <summary>
		/// Date values from a date/time column will be truncated during synchronization. Fractional part of date/time will be lost.
		/// </summary>
		DateTruncation = 0x20,
		/// <summary>
		/// Integer value from an integer or numeric column will be truncated during synchronization. Fractional part of a number cannot be stored into an integer data type. Also truncation occurs where right integer column supports a narrow range of values.
		/// </summary>
		IntegerTruncation = 0x40,
		/// <summary>
		/// Fractional part of a number numeric column will be ignored during synchronization.
		/// </summary>
		FractionTruncation = 0x80,
		/// <summary>
		/// Numeric values can be synchronized, but the accuracy can be lost. For example, right floating point column supports a less precision.
		/// </summary>
		AccuracyLoss = 0x100,
		/// <summary>
		/// Left and right XML columns are bound to different XML schemas.
		/// </summary>
		XmlSchemaDifference = 0x200,
		/// <summary>
		/// XML column can contain a fragment, but contents of right XML column must be a document.
		/// </summary>
		XmlContentNotDocument = 0x400,
		/// <summary>
		/// Right CLR user-defined type column has a different assembly name.
		/// </summary>
		AssemblyTypeDifference = 0x800,
		/// <summary>
		/// Different sort order in left and right columns.
		/// </summary>
		SortOrderDifference = 0x1000,
		/// <summary>
		/// UTF-16 values of the left column can be saved in the right column, but some UTF-16 characters in right column will be changed to "?" because they are not supported by current encoding.
		/// </summary>
		CharacterLoss = 0x2000,
		/// <summary>
		/// Using of the large columns in Comparison Key can cause low performance of compare operetion.
		/// </summary>
		LargeKeyPerformance = 0x4000,
		/// <summary>
		/// Identity values cannot be inserted into the column of the view.
		/// </summary>
		ReadOnlyIdentityInView = 0x8000,
	}
}
