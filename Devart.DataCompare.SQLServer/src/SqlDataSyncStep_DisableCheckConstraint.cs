using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a disable check constraint step.
    /// </summary>
    public sealed class SqlDataSyncStep_DisableCheckConstraint : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. It holds the check constraint to disable and
        /// nothing else.
        /// </summary>
        internal SqlDataSyncStep_DisableCheckConstraint()
        {
            // Disabling one check constraint counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.DisableCheckConstraint; } }

        /// <summary>
        /// Gets the check constraint entity.
        /// </summary>
        /// <value>
        /// The check constraint entity.
        /// </value>
        public CheckConstraintEntity Constraint { get; internal set; }
    }
}
