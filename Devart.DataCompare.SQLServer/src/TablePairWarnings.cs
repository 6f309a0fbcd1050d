namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Warnings concerning to a SqlTablePair.
	/// </summary>
	/// <seealso cref="Devart.DataCompare.SQLServer.TablePairWarnings"/>
	public enum TablePairWarnings
	{
		/// <summary>
		/// No warnings.
		/// </summary>
		None = 0,
		/// <summary>
		/// Right table doesn't contain any column similar to a comparison key columns of the comparison key.
		/// </summary>
		NoColumnsToCompare = 1,
		/// <summary>
		/// The comparison key is invalid and cannot be used for comparison.
		/// </summary>
		NoComparisonKey = 2,
	}
}
