namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Represents the method to handle the <see cref="SqlDataCompareSession.TableCompareStarted"/> event.
	/// </summary>
	public delegate void TableCompareStartedDelegate(SqlDataCompareSession session, SqlTablePair pair);

	/// <summary>
	/// Represents the method to handle the <see cref="SqlDataCompareSession.TableCompareFinished"/> event.
	/// </summary>
	public delegate void TableCompareFinishedDelegate(SqlDataCompareSession session, SqlTablePair pair, TableCompareResult result);
}
