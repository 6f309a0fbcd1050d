using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a drop foreign key step.
    /// </summary>
    public sealed class SqlDataSyncStep_DropForeignKey : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. The foreign key and the SafeDrop flag are set by
        /// the code that builds the plan.
        /// </summary>
        internal SqlDataSyncStep_DropForeignKey()
        {
            // Dropping one foreign key counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.DropForeignKey; } }

        /// <summary>
        /// Gets the foreign key entity.
        /// </summary>
        /// <value>
        /// The foreign key entity.
        /// </value>
        public SqlForeignKey ForeignKey { get; internal set; }

        /// <summary>
        /// This flag is internal, so it is not visible outside the assembly. The same flag appears
        /// on the drop index step.
        /// </summary>
        internal bool SafeDrop { get; set; }
    }
}
