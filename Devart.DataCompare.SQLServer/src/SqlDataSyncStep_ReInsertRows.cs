/*
 * Holds an internal re-insert rows step whose target table comes from the compare result's table
 * pair.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources;
using Devart.DbSources.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDataSyncStep_ReInsertRows : SqlDataSyncStep
    {
        /// <summary>
        /// Table reads Result.GetPair(), so it throws if Result is still null.
        /// </summary>
        internal TableCompareResult Result;
        internal IndexSet Selection;
        internal Index KeyIndex;

        internal SqlDataSyncStep_ReInsertRows()
        {
        }

        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.ReInsertRows; } }

        public IDbTableEntity Table { get { return ((SqlTablePair)Result.GetPair()).Target; } }

        /// <summary>
        /// Unlike the insert, update and delete steps, the count comes from Selection rather than a
        /// range of Result, so Selection must be set before this is read.
        /// </summary>
        public long RecordCount { get { return Selection.Count; } }
    }
}
