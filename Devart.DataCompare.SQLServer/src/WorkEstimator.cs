/*
 * Estimates the work units a data compare needs on each side of a ComparePair. Estimate first
 * walks the columns and fills each side's per-column offset arrays, DataSize and AllSharedSize.
 * ComputeTotalWork then adds an index overhead, sorting work from GetSortWork, copying work of
 * rows times DataSize, and fixed preparation and finalization amounts. The totals go to the left
 * and right progress counters, and the sort part goes to each side's ExecuteReaderWork.
 */
using System;
using System.Collections.Generic;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    internal static class WorkEstimator
    {
        internal const int TableSidePreparationWork = 100;
        internal const int TableSideFinalizationWork = 10;
        internal const int DefaultImaginaryWork = 1000000000;

        internal static void Estimate(ComparePair compPair)
        {
            // Both sides get arrays of this length, so KeyIndexColumns and each side's query columns
            // must hold at least this many entries. The key columns come first in the queries.
            var colCount = compPair.ColumnsTotalCount;

            // Arrays are reallocated and sizes reset on every call, so running Estimate again does
            // not add to an earlier result.
            compPair.Source.OrderByOffsets = new int[colCount];
            compPair.Source.CompareOffsets = new int[colCount];
            compPair.Source.AllSharedSize = 0;
            compPair.Source.DataSize = 0;
            compPair.Target.OrderByOffsets = new int[colCount];
            compPair.Target.CompareOffsets = new int[colCount];
            compPair.Target.AllSharedSize = 0;
            compPair.Target.DataSize = 0;

            for (int i = 0; i < colCount; i++)
            {
                SqlColumnPair colPair = (SqlColumnPair)compPair.KeyIndexColumns[i];

                // source table side...
                PairSide table = compPair.Source;
                ColumnSortSpec key = table.Query.Columns[i];
                // The share of the key range that is read, as a fixed-point fraction of 1024; the
                // whole range is read, which gives 1024.
                int orderWidth = 1024;
                // Ordered keys use their maximum byte width; others fall back to a per-type
                // average, which is 0 for fixed-size types.
                int avgBytes = key.Order != SortOrder.NotApplicable ? key.MaxLength.GetValueOrDefault() : GetAvgBytes(colPair.ResultSourceType);
                // Shifting by TableSideFinalizationWork, which is 10, divides by 1024, so at the
                // full 1024 range cmpWidth equals avgBytes: 50 × 1024 = 51200, and 51200 >> 10 =
                // 50.
                int cmpWidth = avgBytes * orderWidth >> TableSideFinalizationWork;

                table.OrderByOffsets[i] = orderWidth;
                table.DataSize += cmpWidth;

                // Ordered key columns add their width to AllSharedSize. Every other column records
                // it in CompareOffsets, which stays 0 for key columns.
                if (key.Order != SortOrder.NotApplicable)
                {
                    table.AllSharedSize += cmpWidth;
                }
                else
                {
                    table.CompareOffsets[i] = cmpWidth;
                }

                // target table side...
                table = compPair.Target;
                key = table.Query.Columns[i];
                orderWidth = 1024;
                avgBytes = key.Order != SortOrder.NotApplicable ? key.MaxLength.GetValueOrDefault() : GetAvgBytes(colPair.ResultTargetType);
                cmpWidth = avgBytes * orderWidth >> TableSideFinalizationWork;

                table.OrderByOffsets[i] = orderWidth;
                table.DataSize += cmpWidth;

                if (key.Order != SortOrder.NotApplicable)
                {
                    table.AllSharedSize += cmpWidth;
                }
                else
                {
                    table.CompareOffsets[i] = cmpWidth;
                }
            }

            // Each total also seeds the matching Added counter, with Left for the source side and
            // Right for the target.
            compPair.Progress.LeftTotal = compPair.Progress.LeftAdded = ComputeTotalWork(compPair, true);
            compPair.Progress.RightTotal = compPair.Progress.RightAdded = ComputeTotalWork(compPair, false);
        }

        /// <summary>
        /// Returns sort, copy and fixed overhead for one side, and stores the sort part in
        /// ExecuteReaderWork.
        /// </summary>
        private static long ComputeTotalWork(ComparePair compPair, bool isSourceSide)
        {
            PairSide table = isSourceSide ? compPair.Source : compPair.Target;
            long sortWork = 0, copyWork;
            int offset = 0;

            // A query whose parent is an Index gets no sort work, and a non-clustered index adds
            // 20 to both sizes. A table query gets sort work only when its row count is positive.
            if (table.Query.Parent is Index)
            {
                if (!((Index)table.Query.Parent).IsClustered)
                    offset = 20;
            }
            else
            {
                if (table.RowCount > 0)
                    sortWork = GetSortWork(compPair, isSourceSide);
            }

            // The offset is added after the column loop, so it counts once per row in copyWork.
            table.AllSharedSize += offset;
            table.DataSize += offset;

            // For 1000 rows and DataSize 60, copyWork is 60000, and the side total is sortWork +
            // 60000 + 100 + 10.
            if (table.RowCount > 0)
                copyWork = table.RowCount * table.DataSize;
            else
                copyWork = 0;

            table.ExecuteReaderWork = sortWork;

            return sortWork + copyWork + TableSidePreparationWork + TableSideFinalizationWork;
        }

        /// <summary>
        /// Gets work required to sort specified column pair part.
        /// </summary>
        /// <param name="compPair">The comparison pair.</param>
        /// <param name="isSourceSide">true to estimate source side work, false - target side.</param>
        private static long GetSortWork(ComparePair compPair, bool isSourceSide)
        {
            PairSide table = isSourceSide ? compPair.Source : compPair.Target;
            long rowCount = table.RowCount;

            // No sorting for an empty or unknown table.
            if (rowCount <= 0)
                return 0;

            List<ColumnSortSpec> keys = table.Query.Columns;
            int compareSize = 0;
            // Only the first ColumnsIndexCount columns are counted here, while Estimate covers
            // ColumnsTotalCount. The widths are worked out as in Estimate.
            int count = compPair.ColumnsIndexCount;

            for (int i = 0; i < count; i++)
            {
                SqlColumnPair colPair = (SqlColumnPair)compPair.KeyIndexColumns[i];
                ColumnSortSpec colKey = keys[i];

                int keyWidth = 1024; // interval multiplier: the whole key range
                int avgBytes = colKey.Order != SortOrder.NotApplicable ? colKey.MaxLength.GetValueOrDefault() : GetAvgBytes(isSourceSide ?
                    colPair.ResultSourceType : colPair.ResultTargetType);
                int cmpSize = avgBytes * keyWidth >> TableSideFinalizationWork;

                compareSize += cmpSize;
            }

            long work = compareSize * rowCount;
            // Gives an n·log10(n)/15 estimate with the logarithm truncated to a whole number. For
            // example, compareSize 8 and 1,000,000 rows give n = 8,000,000, log10 rounds down to
            // 6, and 48,000,000 / 15 = 3,200,000.
            work = work * (long)Math.Log10(work) / 15;

            return work;
        }

        /// <summary>
        /// Gives the average bytes per value by type. Fixed-size types give 0, and variable-size
        /// types give half of MaxBytes, or 100 (the value of TableSidePreparationWork) for MAX
        /// types whose MaxBytes reaches int.MaxValue. Sql_variant gives 30, and a type with
        /// MaxBytes 200 gives 100. Any other type throws ArgumentException, which ends Estimate.
        /// </summary>
        private static int GetAvgBytes(SqlDataTypeDescriptor typeDesc)
        {
            SqlDataType dataType = typeDesc.Type;

            switch (dataType)
            {
                case SqlDataType.UniqueIdentifier:
                case SqlDataType.Date:
                case SqlDataType.Time:
                case SqlDataType.DateTime2:
                case SqlDataType.DateTimeOffset:
                case SqlDataType.TinyInt:
                case SqlDataType.SmallInt:
                case SqlDataType.Integer:
                case SqlDataType.SmallDateTime:
                case SqlDataType.Real:
                case SqlDataType.Money:
                case SqlDataType.DateTime:
                case SqlDataType.Float:
                case SqlDataType.Bit:
                case SqlDataType.Decimal:
                case SqlDataType.Numeric:
                case SqlDataType.SmallMoney:
                case SqlDataType.BigInt:
                case SqlDataType.Binary:
                case SqlDataType.Char:
                case SqlDataType.TimeStamp:
                case SqlDataType.NChar:
                    return 0;

                case SqlDataType.Image:
                case SqlDataType.Text:
                case SqlDataType.NText:
                case SqlDataType.VarBinary:
                case SqlDataType.VarChar:
                case SqlDataType.NVarChar:
                case SqlDataType.XML:
                    if (typeDesc.MaxBytes >= int.MaxValue)
                        return TableSidePreparationWork;
                    else
                        return (int)(typeDesc.MaxBytes >> 1);

                case SqlDataType.Variant:
                    return 30;

                default:
                    throw new ArgumentException(String.Format("Unknown data type of '{0}'.", typeDesc.Type), "typeDesc");
            }
        }
    }
}
