using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a drop index step.
    /// </summary>
    public sealed class SqlDataSyncStep_DropIndex : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. It carries an internal SafeDrop flag, like the
        /// drop foreign key step.
        /// </summary>
        internal SqlDataSyncStep_DropIndex()
        {
            // Dropping one index counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.DropIndex; } }

        /// <summary>
        /// The index entity.
        /// </summary>
        /// <value>
        /// The index entity.
        /// </value>
        public SqlIndex Index { get; internal set; }

        /// <summary>
        /// This flag is internal, so it is not visible outside the assembly.
        /// </summary>
        internal bool SafeDrop { get; set; }
    }
}
