using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents an enable check constraint step.
    /// </summary>
    public sealed class SqlDataSyncStep_EnableCheckConstraint : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. WithCheck defaults to false unless the code that
        /// builds the plan sets it.
        /// </summary>
        internal SqlDataSyncStep_EnableCheckConstraint()
        {
            // Enabling one check constraint counts as one unit of weight, whether or not WithCheck
            // is set.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.EnableCheckConstraint; } }

        /// <summary>
        /// Gets the check constraint entity.
        /// </summary>
        /// <value>
        /// The check constraint entity.
        /// </value>
        public CheckConstraintEntity Constraint { get; internal set; }

        /// <summary>
        /// Gets the value indicating whether the check constraint should be checked.
        /// </summary>
        /// <value>
        /// The value indicating whether the check constraint should be checked.
        /// </value>
        public bool WithCheck { get; internal set; }
    }
}
