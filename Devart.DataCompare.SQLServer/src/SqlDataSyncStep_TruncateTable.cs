using System;
using Devart.DbEntities;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a truncate table step.
    /// </summary>
    public sealed class SqlDataSyncStep_TruncateTable : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. The table is held as the general IDbTableEntity
        /// type.
        /// </summary>
        internal SqlDataSyncStep_TruncateTable()
        {
            // A truncate counts as one unit of weight whatever the row count, while delete steps
            // set no weight here.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.TruncateTable; } }

        /// <summary>
        /// The table entity.
        /// </summary>
        /// <value>
        /// The table entity.
        /// </value>
        public IDbTableEntity Table { get; internal set; }
    }
}
