using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a disable index step.
    /// </summary>
    public sealed class SqlDataSyncStep_DisableIndex : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. It holds the index to disable and nothing else.
        /// </summary>
        internal SqlDataSyncStep_DisableIndex()
        {
            // Disabling one index counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.DisableIndex; } }

        /// <summary>
        /// The index entity.
        /// </summary>
        /// <value>
        /// The index entity.
        /// </value>
        public SqlIndex Index { get; internal set; }
    }
}
