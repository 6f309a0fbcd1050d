using System;
using System.Collections.Generic;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a setup session step.
    /// </summary>
    public sealed class SqlDataSyncStep_SetupSession : SqlDataSyncStep
    {
        /// <summary>
        /// Only the assembly can create this step. Every property has an internal setter, so
        /// callers can read the session settings but never change them.
        /// </summary>
        internal SqlDataSyncStep_SetupSession()
        {
            // Session setup is weighted like the other lightweight statements. A backup or copy
            // counts one hundred times as much.
            Weight = 1;
        }

        /// <summary>
        /// Gets the synchronization step type.
        /// </summary>
        /// <value>
        /// The synchronization step type.
        /// </value>
        public override SqlDataSyncStepType Type { get { return SqlDataSyncStepType.SetupSession; } }

        /// <summary>
        /// Gets the LCID value of the language that is used for SQL Server messages.
        /// </summary>
        /// <value>
        /// The LCID value of the language that is used for SQL Server messages.
        /// </value>
        public int LanguageLCID { get; internal set; }

        /// <summary>
        /// Gets the database name.
        /// </summary>
        /// <value>
        /// The database name.
        /// </value>
        public string DatabaseName { get; internal set; }

        /// <summary>
        /// Gets the date format.
        /// </summary>
        /// <value>
        /// The date format.
        /// </value>
        public string DateFormat { get; internal set; }

        /// <summary>
        /// Gets the session's on options.
        /// </summary>
        /// <value>
        /// The session's on options.
        /// </value>
        public IList<string> OnOptions { get; internal set; }

        /// <summary>
        /// Gets the session's off options.
        /// </summary>
        /// <value>
        /// The session's off options.
        /// </value>
        public IList<string> OffOptions { get; internal set; }
    }
}
