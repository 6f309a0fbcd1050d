using System;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a commit transaction step.
    /// </summary>
    public sealed class SqlDataSyncStep_CommitTransaction : SqlDataSyncStep
    {
        /// <summary>
        /// A commit is weighted 10, ten times a begin. It is the only step with a weight between 1
        /// and 100.
        /// </summary>
        internal SqlDataSyncStep_CommitTransaction()
        {
            Weight = 10;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.CommitTransaction; } }
    }
}
