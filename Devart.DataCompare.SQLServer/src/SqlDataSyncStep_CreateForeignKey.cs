using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a create foreign key step.
    /// </summary>
    public sealed class SqlDataSyncStep_CreateForeignKey : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. WithCheck defaults to false unless the code that
        /// builds the plan sets it.
        /// </summary>
        internal SqlDataSyncStep_CreateForeignKey()
        {
            // Creating one foreign key counts as one unit of weight, the same as dropping one.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.CreateForeignKey; } }

        /// <summary>
        /// Gets the foreign key entity.
        /// </summary>
        /// <value>
        /// The foreign key entity.
        /// </value>
        public SqlForeignKey ForeignKey { get; internal set; }

        /// <summary>
        /// Gets the value indicating whether the foreign key should be checked.
        /// </summary>
        /// <value>
        /// The value indicating whether the foreign key should be checked.
        /// </value>
        public bool WithCheck { get; internal set; }
    }
}
