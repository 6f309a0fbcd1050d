using System;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a custom code step.
    /// </summary>
    public sealed class SqlDataSyncStep_CustomCode : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. Its Code property also has an internal setter,
        /// so the SQL text is fixed once the step is built.
        /// </summary>
        internal SqlDataSyncStep_CustomCode()
        {
            // This is the lowest weight here. Backups and copies use 100 and commits use 10.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.CustomCode; } }

        /// <summary>
        /// Gets the SQL code.
        /// </summary>
        /// <value>
        /// The SQL code.
        /// </value>
        public string Code { get; internal set; }
    }
}
