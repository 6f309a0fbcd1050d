using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources;
using Devart.DbSources.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents an update rows step.
    /// </summary>
    public sealed class SqlDataSyncStep_UpdateRows : SqlDataSyncStep
    {
        /// <summary>
        /// The comparison result supplies both Table and RecordCount, so they throw if it is still
        /// null when read.
        /// </summary>
        internal TableCompareResult Result;
        /// <summary>
        /// The key index is set by the code that builds the plan and is not used in this file.
        /// </summary>
        internal Index KeyIndex;
        /// <summary>
        /// This priority is set by the code that builds the plan and is not read in this file.
        /// </summary>
        internal int ReInsertPriority;

        /// <summary>
        /// Like the other row steps, this constructor leaves Weight unset.
        /// </summary>
        internal SqlDataSyncStep_UpdateRows()
        {
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.UpdateRows; } }

        /// <summary>
        /// Gets the table entity.
        /// </summary>
        /// <value>
        /// The table entity.
        /// </value>
        public IDbTableEntity Table { get { return ((SqlTablePair)Result.GetPair()).Target; } }

        /// <summary>
        /// Gets the total count of records that will be updated in the specified table.
        /// </summary>
        /// <value>
        /// The total count of records that will be updated in the specified table.
        /// </value>
        public long RecordCount { get { return Result.differentRange.Count; } }
    }
}
