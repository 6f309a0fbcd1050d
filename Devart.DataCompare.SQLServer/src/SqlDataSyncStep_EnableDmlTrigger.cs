using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents an enable DML trigger step.
    /// </summary>
    public sealed class SqlDataSyncStep_EnableDMLTrigger : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. It holds the same DmlTrigger type as the
        /// matching disable step.
        /// </summary>
        internal SqlDataSyncStep_EnableDMLTrigger()
        {
            // Enabling one table trigger counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.EnableDMLTrigger; } }

        /// <summary>
        /// Gets the table trigger entity.
        /// </summary>
        /// <value>
        /// The table trigger entity.
        /// </value>
        public DmlTrigger Trigger { get; internal set; }
    }
}
