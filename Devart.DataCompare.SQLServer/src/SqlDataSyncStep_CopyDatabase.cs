using System;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a copy database step.
    /// </summary>
    public sealed class SqlDataSyncStep_CopyDatabase : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. The target name format is fixed by the code that
        /// builds the plan.
        /// </summary>
        internal SqlDataSyncStep_CopyDatabase()
        {
            // A copy is weighted the same as a backup, at 100. Each is one hundred times a trigger
            // or index toggle.
            Weight = 100;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.CopyDatabase; } }

        /// <summary>
        /// Gets the target database.
        /// </summary>
        /// <value>
        /// The target database.
        /// </value>
        public string DatabaseName { get; internal set; }

        /// <summary>
        /// Gets the target name format.
        /// </summary>
        /// <value>
        /// The target name format.
        /// </value>
        public string TargetNameFormat { get; internal set; }
    }
}
