namespace Devart.DataCompare.SQLServer
{
	using System;
	using System.Collections.Generic;

	using Devart.DbSources.SQLServer;
	using Devart.DbEntities.SQLServer;

	using Devart.DbEntities;

	using Devart.Parallel;

	/// <summary>
	/// Represents a data source of a SQL Server database.
	/// </summary>
	/// <summary>
	/// Kind of a data source; a project stores it by name.
	/// </summary>
	public enum SqlDataSourceType
	{
		LiveDB,
	}

	public interface ISqlDataSource : ISqlDbSource
	{
		SqlDataSourceType SourceType { get; }

		/// <summary>
		/// Reads data tables for specified database.
		/// </summary>
		/// <param name="targetDatabase">
		/// Target database to read and associate tables on. Cannot be null.
		/// </param>
		/// <param name="schemaName">
		/// A schema name of specified table.
		/// </param>
		/// <param name="tableName">
		/// A name of table to read.
		/// </param>
		/// <returns>
		/// A table with specified schema name and table name.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// targetDatabase is null.
		/// </exception>
		new SqlTable ReadTable(SqlDatabase targetDatabase, string schemaName, string tableName);

		/// <summary>
		/// Reads data tables for specified database.
		/// </summary>
		/// <param name="targetDatabase">
		/// Target database to read and associate tables on. Cannot be null.
		/// </param>
		/// <param name="schemaName">
		/// A schema name of specified view.
		/// </param>
		/// <param name="viewName">
		/// A name of view to read.
		/// </param>
		/// <returns>
		/// A view with specified schema name and view name.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// targetDatabase is null.
		/// </exception>
		new ViewEntity ReadView(SqlDatabase targetDatabase, string schemaName, string viewName);

		/// <summary>
		/// Returns the list of database schemas.
		/// </summary>
		/// <param name="targetDatabase">
		/// Target database to read and associate tables on. Cannot be null.
		/// </param>
		/// <returns>
		/// Returns the list of database schemas.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// targetDatabase is null.
		/// </exception>
		new IList<DatabaseSchema> ReadSchemas(SqlDatabase targetDatabase);

		/// <summary>
		/// Begins an asynchronous operation to retrieve database entities.
		/// </summary>
		/// <param name="targetDatabase">
		/// Target database to read and associate tables on. Cannot be null.
		/// </param>
		/// <returns>
		/// A <see cref="Devart.Parallel.IAsyncTask"/> instance that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// targetDatabase is null.
		/// </exception>
		IAsyncTask StartReadSchemas(SqlDatabase targetDatabase);

		/// <summary>
		/// Reads specified database tables and views.
		/// </summary>
		/// <param name="targetDatabase">
		/// Target database to read and associate tables on. Cannot be null.
		/// </param>
		/// <param name="entityTypes">
		/// A set of entities that should be loaded into entities model.
		/// </param>
		/// <returns>
		/// A list of tables and views.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// targetDatabase is null.
		/// </exception>
		IList<IDbTableEntity> ReadTableEntities(SqlDatabase targetDatabase, TableEntities entityTypes);

		/// <summary>
		/// Begins an asynchronous operation to read database tables and views.
		/// </summary>
		/// <param name="targetDatabase">
		/// Target database to read and associate tables on. Cannot be null.
		/// </param>
		/// <param name="entityTypes">
		/// A set of entities that should be loaded into entities model.
		/// </param>
		/// <returns>
		/// A <see cref="Devart.Parallel.IAsyncTask"/> instance that represents the asynchronous operation.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// targetDatabase is null.
		/// </exception>
		IAsyncTask StartReadTableEntities(SqlDatabase targetDatabase, TableEntities entityTypes);
	}
}
