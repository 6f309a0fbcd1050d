using System;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a backup database step.
    /// </summary>
    public sealed class SqlDataSyncStep_BackupDatabase : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step, so the database, directory and name format are
        /// fixed by the code that builds the plan.
        /// </summary>
        internal SqlDataSyncStep_BackupDatabase()
        {
            // A backup carries weight 100, the largest fixed weight here. One backup counts as
            // much as a hundred single-weight steps.
            Weight = 100;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.BackupDatabase; } }

        /// <summary>
        /// Gets the target database.
        /// </summary>
        /// <value>
        /// The target database.
        /// </value>
        public string DatabaseName { get; internal set; }

        /// <summary>
        /// Gets the backup directory.
        /// </summary>
        /// <value>
        /// The backup directory.
        /// </value>
        public string Directory { get; internal set; }

        /// <summary>
        /// Gets the backup name format.
        /// </summary>
        /// <value>
        /// The backup name format.
        /// </value>
        public string NameFormat { get; internal set; }
    }
}
