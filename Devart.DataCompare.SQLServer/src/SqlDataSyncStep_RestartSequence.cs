using System;
using Devart.DbEntities.SQLServer;
using System.Data.SqlTypes;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// <para>Represents a restart sequence step.</para>
    /// </summary>
    public sealed class SqlDataSyncStep_RestartSequence : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. Unlike the reseed step, Value here is not
        /// nullable, so a restart always has a value.
        /// </summary>
        internal SqlDataSyncStep_RestartSequence()
        {
            // Restarting one sequence counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.RestartSequence; } }

        /// <summary>
        /// The sequence entity.
        /// </summary>
        /// <value>
        /// The sequence entity.
        /// </value>
        public Sequence Sequence { get; internal set; }

        /// <summary>
        /// Gets the new value for the sequence.
        /// </summary>
        /// <value>
        /// The new value for the sequence.
        /// </value>
        public SqlDecimal Value { get; internal set; }
    }
}
