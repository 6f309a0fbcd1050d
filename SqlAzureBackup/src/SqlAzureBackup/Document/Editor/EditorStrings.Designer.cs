namespace Devart.SqlAzureBackup.Document.Editor {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class EditorStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal EditorStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Devart.SqlAzureBackup.Document.Editor.EditorStrings", typeof(EditorStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        
        public static string Aborting {
            get {
                return ResourceManager.GetString("Aborting", resourceCulture);
            }
        }
        
        public static string AccessKeyShared {
            get {
                return ResourceManager.GetString("AccessKeyShared", resourceCulture);
            }
        }
        
        public static string AccessKeyStorage {
            get {
                return ResourceManager.GetString("AccessKeyStorage", resourceCulture);
            }
        }
        
        public static string Action_Abort {
            get {
                return ResourceManager.GetString("Action_Abort", resourceCulture);
            }
        }
        
        public static string Action_Backup {
            get {
                return ResourceManager.GetString("Action_Backup", resourceCulture);
            }
        }
        
        public static string Action_BackupAgain {
            get {
                return ResourceManager.GetString("Action_BackupAgain", resourceCulture);
            }
        }
        
        public static string Action_NewSession {
            get {
                return ResourceManager.GetString("Action_NewSession", resourceCulture);
            }
        }
        
        public static string AllSupportedFormats {
            get {
                return ResourceManager.GetString("AllSupportedFormats", resourceCulture);
            }
        }
        
        public static string Authentication_SQL {
            get {
                return ResourceManager.GetString("Authentication_SQL", resourceCulture);
            }
        }
        
        public static string Authentication_Windows {
            get {
                return ResourceManager.GetString("Authentication_Windows", resourceCulture);
            }
        }
        
        public static string AzureDatabase {
            get {
                return ResourceManager.GetString("AzureDatabase", resourceCulture);
            }
        }
        
        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string CloseHint {
            get {
                return ResourceManager.GetString("CloseHint", resourceCulture);
            }
        }
        
        public static string ColumnsText {
            get {
                return ResourceManager.GetString("ColumnsText", resourceCulture);
            }
        }
        
        public static string Compare {
            get {
                return ResourceManager.GetString("Compare", resourceCulture);
            }
        }
        
        public static string ComparisonWizardTitle {
            get {
                return ResourceManager.GetString("ComparisonWizardTitle", resourceCulture);
            }
        }
        
        public static string Copy {
            get {
                return ResourceManager.GetString("Copy", resourceCulture);
            }
        }
        
        public static string Custom {
            get {
                return ResourceManager.GetString("Custom", resourceCulture);
            }
        }
        
        public static string Database {
            get {
                return ResourceManager.GetString("Database", resourceCulture);
            }
        }
        
        public static string DatabaseCopyingHint {
            get {
                return ResourceManager.GetString("DatabaseCopyingHint", resourceCulture);
            }
        }
        
        public static string DatabaseEmergencyHint {
            get {
                return ResourceManager.GetString("DatabaseEmergencyHint", resourceCulture);
            }
        }
        
        public static string DatabaseInRecoveryHint {
            get {
                return ResourceManager.GetString("DatabaseInRecoveryHint", resourceCulture);
            }
        }
        
        public static string DatabaseOfflineHint {
            get {
                return ResourceManager.GetString("DatabaseOfflineHint", resourceCulture);
            }
        }
        
        public static string DatabaseRecoveryPendingHint {
            get {
                return ResourceManager.GetString("DatabaseRecoveryPendingHint", resourceCulture);
            }
        }
        
        public static string DatabaseRestoringHint {
            get {
                return ResourceManager.GetString("DatabaseRestoringHint", resourceCulture);
            }
        }
        
        public static string DatabaseSnapshotHint {
            get {
                return ResourceManager.GetString("DatabaseSnapshotHint", resourceCulture);
            }
        }
        
        public static string DatabaseSuspectHint {
            get {
                return ResourceManager.GetString("DatabaseSuspectHint", resourceCulture);
            }
        }
        
        public static string DatabaseUnknownHint {
            get {
                return ResourceManager.GetString("DatabaseUnknownHint", resourceCulture);
            }
        }
        
        public static string DatabaseVirtualBackupHint {
            get {
                return ResourceManager.GetString("DatabaseVirtualBackupHint", resourceCulture);
            }
        }
        
        public static string DataCompareProject {
            get {
                return ResourceManager.GetString("DataCompareProject", resourceCulture);
            }
        }
        
        public static string DataSourcesPage {
            get {
                return ResourceManager.GetString("DataSourcesPage", resourceCulture);
            }
        }
        
        public static string DataSourcesPageDesc {
            get {
                return ResourceManager.GetString("DataSourcesPageDesc", resourceCulture);
            }
        }
        
        public static string DevartDataCompareProject {
            get {
                return ResourceManager.GetString("DevartDataCompareProject", resourceCulture);
            }
        }
        
        public static string EditColumnMappingHint {
            get {
                return ResourceManager.GetString("EditColumnMappingHint", resourceCulture);
            }
        }
        
        public static string EmptyAccessKey {
            get {
                return ResourceManager.GetString("EmptyAccessKey", resourceCulture);
            }
        }
        
        public static string EmptyBacpacName {
            get {
                return ResourceManager.GetString("EmptyBacpacName", resourceCulture);
            }
        }
        
        public static string EmptyOutputFilePathWarning {
            get {
                return ResourceManager.GetString("EmptyOutputFilePathWarning", resourceCulture);
            }
        }
        
        public static string EmptyServiceName {
            get {
                return ResourceManager.GetString("EmptyServiceName", resourceCulture);
            }
        }
        
        public static string EmptyStorageContainer {
            get {
                return ResourceManager.GetString("EmptyStorageContainer", resourceCulture);
            }
        }
        
        public static string EmptyStorageName {
            get {
                return ResourceManager.GetString("EmptyStorageName", resourceCulture);
            }
        }
        
        public static string EncodingLabel {
            get {
                return ResourceManager.GetString("EncodingLabel", resourceCulture);
            }
        }
        
        public static string EnterValidDatabseName {
            get {
                return ResourceManager.GetString("EnterValidDatabseName", resourceCulture);
            }
        }
        
        public static string EnterValidHostName {
            get {
                return ResourceManager.GetString("EnterValidHostName", resourceCulture);
            }
        }
        
        public static string EnterValidOutputFolder {
            get {
                return ResourceManager.GetString("EnterValidOutputFolder", resourceCulture);
            }
        }
        
        public static string EnterValidServerName {
            get {
                return ResourceManager.GetString("EnterValidServerName", resourceCulture);
            }
        }
        
        public static string EnterValidUserName {
            get {
                return ResourceManager.GetString("EnterValidUserName", resourceCulture);
            }
        }
        
        public static string ErrorsInColumnPairs {
            get {
                return ResourceManager.GetString("ErrorsInColumnPairs", resourceCulture);
            }
        }
        
        public static string FailedInitProject {
            get {
                return ResourceManager.GetString("FailedInitProject", resourceCulture);
            }
        }
        
        public static string FailedOpenFile {
            get {
                return ResourceManager.GetString("FailedOpenFile", resourceCulture);
            }
        }
        
        public static string FailedReadAdditionalMetadata {
            get {
                return ResourceManager.GetString("FailedReadAdditionalMetadata", resourceCulture);
            }
        }
        
        public static string FailedReadObjects {
            get {
                return ResourceManager.GetString("FailedReadObjects", resourceCulture);
            }
        }
        
        public static string FailedReadSchemas {
            get {
                return ResourceManager.GetString("FailedReadSchemas", resourceCulture);
            }
        }
        
        public static string FailedRunTool {
            get {
                return ResourceManager.GetString("FailedRunTool", resourceCulture);
            }
        }
        
        public static string FilePathLabel {
            get {
                return ResourceManager.GetString("FilePathLabel", resourceCulture);
            }
        }
        
        public static string IncludeCommentHeader {
            get {
                return ResourceManager.GetString("IncludeCommentHeader", resourceCulture);
            }
        }
        
        public static string InvalidBackupDirectoryWarning {
            get {
                return ResourceManager.GetString("InvalidBackupDirectoryWarning", resourceCulture);
            }
        }
        
        public static string InvalidBackupFileNameWarning {
            get {
                return ResourceManager.GetString("InvalidBackupFileNameWarning", resourceCulture);
            }
        }
        
        public static string InvalidCacheDirectoryWarning {
            get {
                return ResourceManager.GetString("InvalidCacheDirectoryWarning", resourceCulture);
            }
        }
        
        public static string InvalidColumnFilterExpression {
            get {
                return ResourceManager.GetString("InvalidColumnFilterExpression", resourceCulture);
            }
        }
        
        public static string InvalidComparisonThreadsCountWarning {
            get {
                return ResourceManager.GetString("InvalidComparisonThreadsCountWarning", resourceCulture);
            }
        }
        
        public static string InvalidOutputFilePathWarning {
            get {
                return ResourceManager.GetString("InvalidOutputFilePathWarning", resourceCulture);
            }
        }
        
        public static string InvalidSharedDirectoryWarning {
            get {
                return ResourceManager.GetString("InvalidSharedDirectoryWarning", resourceCulture);
            }
        }
        
        public static string InvalidSizeThresholdWarning {
            get {
                return ResourceManager.GetString("InvalidSizeThresholdWarning", resourceCulture);
            }
        }
        
        public static string Issue {
            get {
                return ResourceManager.GetString("Issue", resourceCulture);
            }
        }
        
        public static string MappedSchemasFormat {
            get {
                return ResourceManager.GetString("MappedSchemasFormat", resourceCulture);
            }
        }
        
        public static string MultipleActionsDisplayedFormat {
            get {
                return ResourceManager.GetString("MultipleActionsDisplayedFormat", resourceCulture);
            }
        }
        
        public static string MultipleRowsFormat {
            get {
                return ResourceManager.GetString("MultipleRowsFormat", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string NoIncompatibleRowsPossible {
            get {
                return ResourceManager.GetString("NoIncompatibleRowsPossible", resourceCulture);
            }
        }
        
        public static string NoSqlExtensionWarning {
            get {
                return ResourceManager.GetString("NoSqlExtensionWarning", resourceCulture);
            }
        }
        
        public static string NotAvailable {
            get {
                return ResourceManager.GetString("NotAvailable", resourceCulture);
            }
        }
        
        public static string ObjectMappingPage {
            get {
                return ResourceManager.GetString("ObjectMappingPage", resourceCulture);
            }
        }
        
        public static string ObjectMappingPageDesc {
            get {
                return ResourceManager.GetString("ObjectMappingPageDesc", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OptionsPage {
            get {
                return ResourceManager.GetString("OptionsPage", resourceCulture);
            }
        }
        
        public static string OptionsPageDesc {
            get {
                return ResourceManager.GetString("OptionsPageDesc", resourceCulture);
            }
        }
        
        public static string RebuildScript {
            get {
                return ResourceManager.GetString("RebuildScript", resourceCulture);
            }
        }
        
        public static string RecentServers {
            get {
                return ResourceManager.GetString("RecentServers", resourceCulture);
            }
        }
        
        public static string RedGateDataCompareProject {
            get {
                return ResourceManager.GetString("RedGateDataCompareProject", resourceCulture);
            }
        }
        
        public static string RefreshDatabasesFailed {
            get {
                return ResourceManager.GetString("RefreshDatabasesFailed", resourceCulture);
            }
        }
        
        public static string RefreshHint {
            get {
                return ResourceManager.GetString("RefreshHint", resourceCulture);
            }
        }
        
        public static string RefreshingDatabases {
            get {
                return ResourceManager.GetString("RefreshingDatabases", resourceCulture);
            }
        }
        
        public static string RefreshingServers {
            get {
                return ResourceManager.GetString("RefreshingServers", resourceCulture);
            }
        }
        
        public static string RemoveRecentProjectQuestion {
            get {
                return ResourceManager.GetString("RemoveRecentProjectQuestion", resourceCulture);
            }
        }
        
        public static string ReportProblem {
            get {
                return ResourceManager.GetString("ReportProblem", resourceCulture);
            }
        }
        
        public static string RowsDisplayDisabled {
            get {
                return ResourceManager.GetString("RowsDisplayDisabled", resourceCulture);
            }
        }
        
        public static string SavePassword {
            get {
                return ResourceManager.GetString("SavePassword", resourceCulture);
            }
        }
        
        public static string SaveSyncScript {
            get {
                return ResourceManager.GetString("SaveSyncScript", resourceCulture);
            }
        }
        
        public static string SchemaMappingPage {
            get {
                return ResourceManager.GetString("SchemaMappingPage", resourceCulture);
            }
        }
        
        public static string SchemaMappingPageDesc {
            get {
                return ResourceManager.GetString("SchemaMappingPageDesc", resourceCulture);
            }
        }
        
        public static string ScriptBuildCanceled {
            get {
                return ResourceManager.GetString("ScriptBuildCanceled", resourceCulture);
            }
        }
        
        public static string ScriptBuildError {
            get {
                return ResourceManager.GetString("ScriptBuildError", resourceCulture);
            }
        }
        
        public static string SelectOutputMethodWarning {
            get {
                return ResourceManager.GetString("SelectOutputMethodWarning", resourceCulture);
            }
        }
        
        public static string SelectWhatToBackupWarning {
            get {
                return ResourceManager.GetString("SelectWhatToBackupWarning", resourceCulture);
            }
        }
        
        public static string SingleActionDisplayedFormat {
            get {
                return ResourceManager.GetString("SingleActionDisplayedFormat", resourceCulture);
            }
        }
        
        public static string SingleRowFormat {
            get {
                return ResourceManager.GetString("SingleRowFormat", resourceCulture);
            }
        }
        
        public static string Source {
            get {
                return ResourceManager.GetString("Source", resourceCulture);
            }
        }
        
        public static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        public static string Swap {
            get {
                return ResourceManager.GetString("Swap", resourceCulture);
            }
        }
        
        public static string SynchronizeAgain {
            get {
                return ResourceManager.GetString("SynchronizeAgain", resourceCulture);
            }
        }
        
        public static string SynchronizeNow {
            get {
                return ResourceManager.GetString("SynchronizeNow", resourceCulture);
            }
        }
        
        public static string SyncOptionsPageDesc {
            get {
                return ResourceManager.GetString("SyncOptionsPageDesc", resourceCulture);
            }
        }
        
        public static string SyncOptionsPageTitle {
            get {
                return ResourceManager.GetString("SyncOptionsPageTitle", resourceCulture);
            }
        }
        
        public static string SyncOutputPageDesc {
            get {
                return ResourceManager.GetString("SyncOutputPageDesc", resourceCulture);
            }
        }
        
        public static string SyncOutputPageTitle {
            get {
                return ResourceManager.GetString("SyncOutputPageTitle", resourceCulture);
            }
        }
        
        public static string SyncPreviewPageDesc {
            get {
                return ResourceManager.GetString("SyncPreviewPageDesc", resourceCulture);
            }
        }
        
        public static string SyncPreviewPageTitle {
            get {
                return ResourceManager.GetString("SyncPreviewPageTitle", resourceCulture);
            }
        }
        
        public static string SyncProgressPageDescription {
            get {
                return ResourceManager.GetString("SyncProgressPageDescription", resourceCulture);
            }
        }
        
        public static string SyncProgressPageTitle {
            get {
                return ResourceManager.GetString("SyncProgressPageTitle", resourceCulture);
            }
        }
        
        public static string SyncResultPageDesc {
            get {
                return ResourceManager.GetString("SyncResultPageDesc", resourceCulture);
            }
        }
        
        public static string SyncResultPageTitle {
            get {
                return ResourceManager.GetString("SyncResultPageTitle", resourceCulture);
            }
        }
        
        public static string SyncTargetDatabase {
            get {
                return ResourceManager.GetString("SyncTargetDatabase", resourceCulture);
            }
        }
        
        public static string TabActionPlan {
            get {
                return ResourceManager.GetString("TabActionPlan", resourceCulture);
            }
        }
        
        public static string TabScript {
            get {
                return ResourceManager.GetString("TabScript", resourceCulture);
            }
        }
        
        public static string Target {
            get {
                return ResourceManager.GetString("Target", resourceCulture);
            }
        }
        
        public static string ThisDBModify {
            get {
                return ResourceManager.GetString("ThisDBModify", resourceCulture);
            }
        }
        
        public static string TimeElapsed {
            get {
                return ResourceManager.GetString("TimeElapsed", resourceCulture);
            }
        }
        
        public static string TotalActionsFormat {
            get {
                return ResourceManager.GetString("TotalActionsFormat", resourceCulture);
            }
        }
        
        public static string TrialExpired {
            get {
                return ResourceManager.GetString("TrialExpired", resourceCulture);
            }
        }
        
        public static string TryReadAgain {
            get {
                return ResourceManager.GetString("TryReadAgain", resourceCulture);
            }
        }
        
        public static string TulaSoftDataCompareProject {
            get {
                return ResourceManager.GetString("TulaSoftDataCompareProject", resourceCulture);
            }
        }
        
        public static string UnmappedSchemasFormat {
            get {
                return ResourceManager.GetString("UnmappedSchemasFormat", resourceCulture);
            }
        }
        
        public static string Validate {
            get {
                return ResourceManager.GetString("Validate", resourceCulture);
            }
        }
        
        public static string ViewErrorDetails {
            get {
                return ResourceManager.GetString("ViewErrorDetails", resourceCulture);
            }
        }
        
        public static string VisibleServers {
            get {
                return ResourceManager.GetString("VisibleServers", resourceCulture);
            }
        }
        
        public static string WarningsInColumnPairs {
            get {
                return ResourceManager.GetString("WarningsInColumnPairs", resourceCulture);
            }
        }
    }
}
