using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents an enable DDL trigger step.
    /// </summary>
    public sealed class SqlDataSyncStep_EnableDDLTrigger : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. It holds the same DdlTrigger type as the
        /// matching disable step.
        /// </summary>
        internal SqlDataSyncStep_EnableDDLTrigger()
        {
            // Enabling one trigger counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.EnableDDLTrigger; } }

        /// <summary>
        /// Gets the database trigger entity.
        /// </summary>
        /// <value>
        /// The database trigger entity.
        /// </value>
        public DdlTrigger Trigger { get; internal set; }
    }
}
