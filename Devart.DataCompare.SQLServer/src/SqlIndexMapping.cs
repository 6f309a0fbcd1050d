/*
 * Pairs the indexes of a source and a target table by their key columns, not by their index names.
 * PerformMapping, started through StartMapping or DoMapping, rebuilds the mapping greedily: each
 * source index takes the first still-unmapped target index that CanMapIndexes accepts. Progress is
 * reported so that its total equals the source plus target index count from EstimateObjectsCount.
 * Only relational indexes whose key columns all carry a sort order can be paired.
 */
using System;
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using Devart.Parallel;

namespace Devart.DataCompare.SQLServer
{
	public sealed class SqlIndexMapping : SqlEntityMapping<SqlIndexPair, SqlIndex>
	{
		internal SqlIndexMapping(SqlDataCompareOptionsStorage optionsStorage, SqlTablePair parent)
			: base(optionsStorage, parent)
		{
		}

		public SqlTablePair Parent
		{
			get
			{
				return (SqlTablePair)parent;
			}
			internal set
			{
				parent = value;
			}
		}

		public IAsyncTask StartMapping()
		{
			return StartMappingInternal();
		}

		public void DoMapping()
		{
			DoMappingInternal();
		}

		protected override SqlIndexPair CreatePair(SqlIndex source, SqlIndex target)
		{
			return new SqlIndexPair(this, source, target);
		}

		protected internal override void PerformMapping(IAsyncTask asyncTask)
		{
			// Earlier pairs are discarded, so each run starts from an empty mapping.
			Clear();

			IMappingProgress progress = (IMappingProgress)asyncTask.Items[0];
			SqlTablePair tablePair = GetParent<SqlTablePair>();

			IList<IDbEntity> sourceIndexes = null;
			if (((IDbEntity)tablePair.Source).IsPartAvailable("Indexes"))
				sourceIndexes = tablePair.Source.Indexes;

			IList<IDbEntity> targetIndexes = null;
			if (((IDbEntity)tablePair.Target).IsPartAvailable("Indexes"))
				targetIndexes = tablePair.Target.Indexes;

			// When either side has no indexes, or they are not loaded, nothing can be paired; the
			// other side's count is reported at once so progress still reaches the estimate.
			if (sourceIndexes == null || sourceIndexes.Count == 0)
			{
				if (targetIndexes != null && targetIndexes.Count > 0)
					progress.OnProgress(targetIndexes.Count);
				return;
			}

			if (targetIndexes == null || targetIndexes.Count == 0)
			{
				if (sourceIndexes != null && sourceIndexes.Count > 0)
					progress.OnProgress(sourceIndexes.Count);
				return;
			}

			// mapping by name
			for (int i = 0; i < sourceIndexes.Count; i++)
			{
				if ((asyncTask.State == TaskState.Cancelled))
					return;
				// There is one tick per source index, one more per match below, and at the end one
				// per unmatched target: with 3 source indexes, 4 target indexes and 2 matches, the
				// total is 3 + 2 + (4 - 2) = 7.
				progress.OnProgress(1);

				SqlIndex sourceIndex = sourceIndexes[i] as SqlIndex;
				// Non-relational indexes are skipped; an index without any columns throws rather than
				// being skipped.
				if (sourceIndex == null || !IsIndexValidForMapping(sourceIndex))
					continue;

				for (int j = 0; j < targetIndexes.Count; j++)
				{
					if ((asyncTask.State == TaskState.Cancelled))
						return;

					SqlIndex targetIndex = targetIndexes[j] as SqlIndex;
					// Skipping targets that are already mapped keeps each target in at most one
					// pair.
					if (targetIndex == null || !IsIndexValidForMapping(targetIndex) || IsMapped(targetIndex) || !CanMapIndexes(sourceIndex, targetIndex))
						continue;

					Map(sourceIndex, targetIndex);
					progress.OnProgress(1);
					break;
				}
			}

			if (Count != targetIndexes.Count)
				progress.OnProgress(targetIndexes.Count - Count);
		}

		protected override int EstimateObjectsCount()
		{
			SqlTablePair tablePair = GetParent<SqlTablePair>();

			int count = 0;
			if (((IDbEntity)tablePair.Source).IsPartAvailable("Indexes"))
				count += tablePair.Source.Indexes.Count;

			if (((IDbEntity)tablePair.Target).IsPartAvailable("Indexes"))
				count += tablePair.Target.Indexes.Count;

			return count;
		}

		private bool IsIndexValidForMapping(SqlIndex index)
		{
			// Only relational indexes order rows by their columns; xml, spatial and full-text
			// indexes are not mapped.
			if (!(index is Index))
				return false;

			// An index with no columns at all is treated as an error rather than ignored.
			if (index.Columns.Count == 0)
				throw new InvalidOperationException("The index must have columns.");

			return true;
		}

		private bool CanMapIndexes(SqlIndex sourceIndex, SqlIndex targetIndex)
		{
			// Key columns are those not marked as included; any key column without a sort order
			// makes the pair unmappable.
			int sourceColumnsCount;
			if (!CountIndexColumnsAndVerify(sourceIndex, out sourceColumnsCount))
				return false;
			if (sourceColumnsCount == 0)
				throw new InvalidOperationException("The source index does not comprise key columns.");

			int targetColumnsCount;
			if (!CountIndexColumnsAndVerify(targetIndex, out targetColumnsCount))
				return false;
			if (targetColumnsCount == 0)
				throw new InvalidOperationException("The target index does not comprise key columns.");

			if (sourceColumnsCount != targetColumnsCount)
				return false;

			bool descOption = false;
			// o1 and o2 step through the full column lists while i counts key columns, so included
			// columns mixed in among the key columns are skipped on each side independently.
			for (int i = 0, o1 = 0, o2 = 0; i < sourceColumnsCount; i++)
			{
				IndexColumn sourceColumn = (IndexColumn)sourceIndex.Columns[o1];
				while (sourceColumn.IsIncluded || sourceColumn.SortOrder == SortOrder.NotApplicable)
					sourceColumn = (IndexColumn)sourceIndex.Columns[++o1];

				IndexColumn targetColumn = (IndexColumn)targetIndex.Columns[o2];
				while (targetColumn.IsIncluded || targetColumn.SortOrder == SortOrder.NotApplicable)
					targetColumn = (IndexColumn)targetIndex.Columns[++o2];

				string sourceColumnName = sourceColumn.Column.Name;
				string targetColumnName = targetColumn.Column.Name;

				if (!string.Equals(sourceColumnName, targetColumnName, StringComparison.Ordinal))
					return false;

				// True when both columns sort the same way. The first column fixes whether the two
				// indexes sort alike or opposite, and every later column must agree: source (A
				// ASC, B DESC) against target (A DESC, B ASC) still maps, but (A ASC, B ASC)
				// against (A ASC, B DESC) does not.
				bool isDesc = sourceColumn.SortOrder == targetColumn.SortOrder;
				if (i == 0)
				{
					descOption = isDesc;
				}
				else
				{
					if (descOption != isDesc)
						return false;
				}

				SqlDataType sourceColumnType = sourceColumn.Column.DataType;
				SqlDataType targetColumnType = targetColumn.Column.DataType;

				// Timestamp columns are compared as binary, so a timestamp key column can pair
				// with a column in binary's type group.
				if (sourceColumnType == SqlDataType.TimeStamp)
					sourceColumnType = SqlDataType.Binary;
				if (targetColumnType == SqlDataType.TimeStamp)
					targetColumnType = SqlDataType.Binary;

				SqlDataTypeGroup sourceTypeGroup = SqlDataTypeConversion.GetDataTypeGroup(sourceColumnType);
				SqlDataTypeGroup targetTypeGroup = SqlDataTypeConversion.GetDataTypeGroup(targetColumnType);

				if (sourceTypeGroup != targetTypeGroup)
					return false;

				// Within a type group, text and ntext pair only with the same type on the other
				// side.
				if (sourceColumnType == SqlDataType.Text && targetColumnType != SqlDataType.Text ||
					targetColumnType == SqlDataType.Text && sourceColumnType != SqlDataType.Text)
				{
					return false;
				}

				if (sourceColumnType == SqlDataType.NText && targetColumnType != SqlDataType.NText ||
					targetColumnType == SqlDataType.NText && sourceColumnType != SqlDataType.NText)
				{
					return false;
				}

				o1++;
				o2++;
			}
			return true;
		}

		internal static bool CountIndexColumnsAndVerify(SqlIndex index, out int columnsCount)
		{
			// Returns false as soon as a key column has no sort order; otherwise columnsCount
			// holds the number of non-included columns, which can be zero.
			columnsCount = 0;

			for (int i = 0; i < index.Columns.Count; i++)
			{
				IndexColumn column = (IndexColumn)index.Columns[i];
				if (!column.IsIncluded)
				{
					if (column.SortOrder == SortOrder.NotApplicable)
						return false;

					columnsCount++;
				}
			}
			return true;
		}
	}
}
