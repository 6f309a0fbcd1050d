using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a create index step.
    /// </summary>
    public sealed class SqlDataSyncStep_CreateIndex : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. SortInTempDB defaults to false unless the code
        /// that builds the plan sets it.
        /// </summary>
        internal SqlDataSyncStep_CreateIndex()
        {
            // Creating an index counts as one unit of weight, no matter how large the table is.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.CreateIndex; } }

        /// <summary>
        /// The index entity.
        /// </summary>
        /// <value>
        /// The index entity.
        /// </value>
        public SqlIndex Index { get; internal set; }

        /// <summary>
        /// Gets the value indicating whether the index is sorted in the TempDB database.
        /// </summary>
        /// <value>
        /// The value indicating whether the index is sorted in the TempDB database.
        /// </value>
        public bool SortInTempDB { get; internal set; }
    }
}
