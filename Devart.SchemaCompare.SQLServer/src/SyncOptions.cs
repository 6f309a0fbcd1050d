/*
 * Declares the named synchronization options with their defaults. SchemaSynchronizer reads each
 * one through Get for a pair, and reads noWhitespace through IsDefined as well.
 */
using Devart.Compare;

internal sealed class SyncOptions : OptionsStorage
{
	internal readonly Option<bool> noTransaction;

	internal readonly Option<bool> includeHeader;

	internal readonly Option<bool> syncDatabase;

	internal readonly Option<bool> saveSyncScript;

	internal readonly Option<string> outputDirectory;

	internal readonly Option<string> outputFileName;

	internal readonly Option<string> outputEncoding;

	internal readonly Option<bool> zipOutput;

	internal readonly Option<bool> appendOutput;

	internal readonly Option<int> commandTimeout;

	internal readonly Option<bool> noWhitespace;

	internal readonly Option<bool> quoteNames;

	internal readonly Option<bool> fullKeywords;

	internal SyncOptions()
	{
		this.noTransaction = RegisterOption<bool>("NoTransaction", false);
		this.includeHeader = RegisterOption<bool>("IncludeHeader", true);
		// By default a run syncs the target database and saves no script.
		this.syncDatabase = RegisterOption<bool>("SyncDatabase", true);
		this.saveSyncScript = RegisterOption<bool>("SaveSyncScript", false);
		// With these empty defaults, saving a script fails validation until the directory and file
		// name are set, unless an output target supplies the directory.
		this.outputDirectory = RegisterOption<string>("OutputDirectory", string.Empty);
		this.outputFileName = RegisterOption<string>("OutputFileName", string.Empty);
		this.outputEncoding = RegisterOption<string>("OutputEncoding", "UTF-8");
		this.zipOutput = RegisterOption<bool>("ZipOutput", false);
		this.appendOutput = RegisterOption<bool>("AppendOutput", false);
		// Passed to SqlBatchWriter as its timeout.
		this.commandTimeout = RegisterOption<int>("CommandTimeout", 36000);
		this.noWhitespace = RegisterOption<bool>("NoWhitespace", false);
		// quoteNames and fullKeywords feed the IsTarget and IsNew flags in
		// SchemaSynchronizer.CreateOptions.
		this.quoteNames = RegisterOption<bool>("QuoteNames", false);
		this.fullKeywords = RegisterOption<bool>("FullKeywords", false);
	}
}
