namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Identifies a step type in the synchronization plan.
	/// </summary>
	public enum SqlDataSyncStepType
	{
		/// <summary>
		/// Invoke user-defined code.
		/// </summary>
		CustomCode = 0,
		/// <summary>
		/// Gather information about extant schema objects on destination side.
		/// </summary>
		SetupSession = 1,
		/// <summary>
		/// Generate backup of destination database.
		/// </summary>
		BackupDatabase = 2,
		/// <summary>
		/// Generate deployment script of destination database.
		/// </summary>
		CopyDatabase = 3,
		/// <summary>
		/// Begin a database transaction.
		/// </summary>
		BeginTransaction = 4,
		/// <summary>
		/// End a database transaction.
		/// </summary>
		CommitTransaction = 5,
		/// <summary>
		/// Turn off all database triggers in current database.
		/// </summary>
		DisableDDLTrigger = 6,
		/// <summary>
		/// Turn on all database triggers in current database.
		/// </summary>
		EnableDDLTrigger = 7,
		/// <summary>
		/// Turn off all triggers on tables and views in current database.
		/// </summary>
		DisableDMLTrigger = 8,
		/// <summary>
		/// Turn on all triggers on tables and views in current database.
		/// </summary>
		EnableDMLTrigger = 9,
		/// <summary>
		/// Drop a foreign key.
		/// </summary>
		DropForeignKey = 10,
		/// <summary>
		/// Create a foreign key.
		/// </summary>
		CreateForeignKey = 11,
		/// <summary>
		/// Disable an index.
		/// </summary>
		DisableIndex = 12,
		/// <summary>
		/// Enable an index.
		/// </summary>
		EnableIndex = 13,
		/// <summary>
		/// Drop an index.
		/// </summary>
		DropIndex = 14,
		/// <summary>
		/// Create an index (or a primary key, or unique constraint, or computed column).
		/// </summary>
		CreateIndex = 15,
		/// <summary>
		/// Disable all table constraints of the table.
		/// </summary>
		DisableCheckConstraint = 16,
		/// <summary>
		/// Enable all table constraints of the table.
		/// </summary>
		EnableCheckConstraint = 17,
		/// <summary>
		/// Delete all rows in the table using TRUNCATE TABLE statement.
		/// </summary>
		TruncateTable = 18,
		/// <summary>
		/// Delete some rows using DELETE command.
		/// </summary>
		DeleteRows = 19,
		/// <summary>
		/// Update some rows using UPDATE command.
		/// </summary>
		UpdateRows = 20,
		/// <summary>
		/// Insert rows after deleting in the same table.
		/// </summary>
		ReInsertRows = 21,
		/// <summary>
		/// Insert some rows using INSERT command.
		/// </summary>
		InsertRows = 22,
		/// <summary>
		/// Change current table identity seed value.
		/// </summary>
		ReseedIdentity = 23,
		/// <summary>
		/// Restarting a sequence with a current value.
		/// </summary>
		RestartSequence = 24
	}
}
