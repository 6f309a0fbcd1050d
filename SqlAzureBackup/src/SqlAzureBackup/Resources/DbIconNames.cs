/*
 * Resource keys for database icons, one for each database state, all prefixed with DbIcons.
 */
using Devart.AppCore.Contracts;
using System.Windows.Interop;

namespace Devart.SqlAzureBackup.Resources
{
    /// <summary>
    /// Being const, these strings are copied into the code that uses them at compile time.
    /// </summary>
    internal static class DbIconNames
    {
        public const string DatabaseOnline = "DbIcons.DatabaseOnline";
        public const string DatabaseOffline = "DbIcons.DatabaseOffline";
        public const string DatabaseRecoveryPending = "DbIcons.DatabaseRecoveryPending";
        public const string DatabaseInRecovery = "DbIcons.DatabaseInRecovery";
        public const string DatabaseRestoring = "DbIcons.DatabaseRestoring";
        public const string DatabaseSuspect = "DbIcons.DatabaseSuspect";
        public const string DatabaseEmergency = "DbIcons.DatabaseEmergency";
        public const string DatabaseSnapshot = "DbIcons.DatabaseSnapshot";
        public const string DatabaseCopying = "DbIcons.DatabaseCopying";
        public const string DatabaseVirtualBackup = "DbIcons.DatabaseVirtualBackup";
        /// <summary>
        /// Key for a state that none of the other constants names.
        /// </summary>
        public const string DatabaseUnknown = "DbIcons.DatabaseUnknown";
    }
}
