using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a disable DDL trigger step.
    /// </summary>
    public sealed class SqlDataSyncStep_DisableDDLTrigger : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. It holds a database-level trigger as a
        /// DdlTrigger, where the DML steps hold a table trigger.
        /// </summary>
        internal SqlDataSyncStep_DisableDDLTrigger()
        {
            // Disabling one trigger counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.DisableDDLTrigger; } }

        /// <summary>
        /// Gets the database trigger entity.
        /// </summary>
        /// <value>
        /// The database trigger entity.
        /// </value>
        public DdlTrigger Trigger { get; internal set; }
    }
}
