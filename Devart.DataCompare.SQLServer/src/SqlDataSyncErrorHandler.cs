namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Represents a method to handle SqlDataSyncError exceptions that occur during a
	/// SqlDataSyncSession execution.
	/// </summary>
	public delegate void SqlDataSyncErrorHandler(SqlDataSyncSession session, SqlDataSyncError error);
}
