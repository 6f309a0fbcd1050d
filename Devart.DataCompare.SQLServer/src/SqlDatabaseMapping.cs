/*
 * Holds the database-level pair of a data source comparison. It allows only a single source/target
 * database pair, which is created through Map or replaced through ChangePair and never by
 * automatic matching. Removing a pair first empties its schema, table and sequence child mappings,
 * then lets the base class drop it.
 */
using System;
using Devart.DbSources.SQLServer;
using Devart.Parallel;
using Devart.Compare;

namespace Devart.DataCompare.SQLServer
{
	public sealed class SqlDatabaseMapping : SqlEntityMapping<SqlDatabasePair, SqlDatabase>
	{
		internal SqlDatabaseMapping(SqlDataCompareOptionsStorage optionsStorage, SqlDataSourcePair parent)
			: base(optionsStorage, parent)
		{
		}

		internal SqlDataSourcePair Root => (SqlDataSourcePair)parent;

		public override SqlDatabasePair Map(SqlDatabase source, SqlDatabase target)
		{
			// A second Map call while a pair exists throws, so callers must unmap the pair or use
			// ChangePair to replace the databases.
			if (Count > 0)
				throw new InvalidOperationException("Database mapping can contain only one pair for now.");

			return base.Map(source, target);
		}

		internal void ChangePair(SqlDatabasePair pair, SqlDatabase source, SqlDatabase target)
		{
			RestorePair(pair, source, target);
		}

		protected override void UnmapInternal(SqlDatabasePair pair)
		{
			pair.SchemaMapping.Clear();
			pair.TableMapping.Clear();
			pair.SequenceMapping.Clear();
			base.UnmapInternal(pair);
		}

		protected override SqlDatabasePair CreatePair(SqlDatabase source, SqlDatabase target)
		{
			return new SqlDatabasePair(this, source, target);
		}

		protected internal override void PerformMapping(IAsyncTask asyncTask)
		{
			// Always throws, since databases are never matched automatically.
			throw new InvalidOperationException("Database mapping can contain only one pair for now.");
		}

		/// <summary>
		/// Nothing is matched automatically, so mapping has no objects to count.
		/// </summary>
		protected override int EstimateObjectsCount()
		{
			return 0;
		}
	}
}
