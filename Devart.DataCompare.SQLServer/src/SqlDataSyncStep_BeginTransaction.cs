using System;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a begin transaction step.
    /// </summary>
    public sealed class SqlDataSyncStep_BeginTransaction : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. TransactionIsolationLevel is nullable, so a step
        /// may carry no isolation level at all.
        /// </summary>
        internal SqlDataSyncStep_BeginTransaction()
        {
            // Beginning a transaction counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.BeginTransaction; } }

        /// <summary>
        /// Gets the transaction isolation level.
        /// </summary>
        /// <value>
        /// The transaction isolation level.
        /// </value>
        public SqlTransactionIsolationLevel? TransactionIsolationLevel { get; internal set; }
    }
}
