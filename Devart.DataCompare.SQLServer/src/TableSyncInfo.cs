/*
 * Per-table synchronization counts: existing rows, null when unknown, and rows to delete, update
 * and insert.
 */
namespace Devart.DataCompare.SQLServer
{
	internal struct TableSyncInfo
	{
		public long? ExistentRows;

		public bool Truncate;
		public long RowsToDelete;
		public long RowsToUpdate;
		public long RowsToInsert;
		public bool PossibleReInserts;
	}
}
