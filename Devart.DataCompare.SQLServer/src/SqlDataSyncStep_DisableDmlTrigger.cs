using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a disable DML trigger step.
    /// </summary>
    public sealed class SqlDataSyncStep_DisableDMLTrigger : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. It holds a table-level trigger as a
        /// DmlTrigger, where the DDL steps hold a database trigger.
        /// </summary>
        internal SqlDataSyncStep_DisableDMLTrigger()
        {
            // Disabling one table trigger counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.DisableDMLTrigger; } }

        /// <summary>
        /// Gets the table trigger entity.
        /// </summary>
        /// <value>
        /// The table trigger entity.
        /// </value>
        public DmlTrigger Trigger { get; internal set; }
    }
}
