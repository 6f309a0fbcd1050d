using System;
using System.Data.SqlTypes;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// <para>Represents a reseed identity step.</para>
    /// </summary>
    public sealed class SqlDataSyncStep_ReseedIdentity : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. Value is a nullable SqlDecimal, so a reseed may
        /// carry no explicit value.
        /// </summary>
        internal SqlDataSyncStep_ReseedIdentity()
        {
            // Reseeding one table's identity counts as one unit of weight.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.ReseedIdentity; } }

        /// <summary>
        /// The table entity.
        /// </summary>
        /// <value>
        /// The table entity.
        /// </value>
        public SqlTable Table { get; internal set; }

        /// <summary>
        /// Gets the new value for the identity.
        /// </summary>
        /// <value>
        /// The new value for the identity.
        /// </value>
        public SqlDecimal? Value { get; internal set; }

        /// <summary>
        /// This flag is internal, so it is not visible outside the assembly.
        /// </summary>
        internal bool SafeAzureSupport { get; set; }
    }
}
