/*
 * Internal contract a SQL Server data source adds for synchronization: preparing a database for
 * either side, building select commands with a timeout, and counting rows of tables and views
 * singly or as a batch.
 */
namespace Devart.DataCompare.SQLServer
{
	using System.Data.SqlTypes;
	using System.Collections;
	using System.Collections.Generic;

	using System.Data.SqlClient;
	using Devart.Compare;

	using Devart.DbSources.SQLServer;
	using Devart.DbEntities.SQLServer;

	using Devart.DbEntities;


	using Devart.Parallel;

	internal interface ISqlDataSourceInternal : ISqlDataSource, ISqlDbSourceInternal
	{
		void SyncPrepare(SqlDatabase targetDatabase, bool isSourceSide);

		/// <summary>
		/// Asynchronous counterpart of SyncPrepare, returning an IAsyncTask.
		/// </summary>
		IAsyncTask StartSyncPrepare(SqlDatabase targetDatabase, bool isSourceSide);

		TableSourceBase CreateSelectCommand(int commandTimeout);

		Dictionary<IDbTableEntity, long> ReadRowCount(IList<IDbTableEntity> pairs, bool forceRead);

		long ReadRowCount(IDbTableEntity table);
	}
}
