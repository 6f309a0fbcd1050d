/*
 * Turns a list of data synchronization steps into a SQL Server script, handing every fragment of
 * text to a SqlScriptConsumer that groups it into statements and batches. GenerateScript copies
 * the steps and walks them in order through DoStep. Schema and session steps (triggers, keys,
 * indexes, constraints, backups, session setup) get fixed DDL text, while insert, update,
 * re-insert and delete steps stream row data. Row values are printed by per-column ValuePrinter
 * delegates chosen once per column in GetPrintInfo, fed from a fast value reader and using scratch
 * buffers held on the instance. Large values may be deferred and appended in later batches, or
 * written to side files that the script loads through OPENROWSET; only one run may use an instance
 * at a time, and Cancel stops it between rows or steps.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.Streams;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Per-run state (steps, settings, consumer) exists only between GenerateScript and OnComplete.
  /// The scratch buffers and the static NumberGroupStack are reused by every call, so an instance
  /// serves one run at a time.
  /// </summary>
  internal sealed class SqlScriptGenerator
  {
    /// <summary>
    /// File-name extensions for values written to side files, for text, binary and xml content in
    /// that order; PrintValue_CharString and PrintValue_BinaryString pick among them.
    /// </summary>
    private const string LargeTextExtension = ".txt";
    private const string LargeBinExtension = ".bin";
    private const string LargeXmlExtension = ".xml";
    /// <summary>
    /// Options of the current run, read by nearly every generator and printer; OnComplete leaves
    /// this field in place after the run ends.
    /// </summary>
    private SqlScriptGeneratorSettings settings;
    /// <summary>
    /// Working copy of the plan. UpdateRows steps may insert re-insert steps into it while
    /// GenerateScript is iterating. A non-null value also marks the generator as busy.
    /// </summary>
    private List<SqlDataSyncStep> syncSteps;
    /// <summary>
    /// Receives all output. It is set for the length of a run and cleared by OnComplete, which lets
    /// the busy check pass again.
    /// </summary>
    private SqlScriptConsumer scriptConsumer;
    /// <summary>
    /// Set by Cancel, possibly from another thread, hence volatile. Every long loop polls it and
    /// returns early, and OnComplete resets it so the next run starts clean.
    /// </summary>
    private volatile bool isCanceled;
    /// <summary>
    /// Culture-independent number format with no group separator and '.' as the decimal point, so
    /// numeric literals read the same whatever the machine's locale.
    /// </summary>
    private static readonly NumberFormatInfo SqlServerNumberFormatInfo;
    /// <summary>
    /// Upper-case hex digits indexed by a 4-bit value; used for binary literals and GUID text.
    /// </summary>
    private static readonly char[] HexDigits;
    private static readonly string[] HexDigitStrings;
    /// <summary>
    /// Text of 0 through 999, built once. The integer printers write numbers as three-digit groups
    /// looked up here instead of formatting each value.
    /// </summary>
    private static string[] PrintedNumbers;
    /// <summary>
    /// The same 0 through 999 texts padded to three digits (7 becomes "007"). They are used for
    /// every group after the leading one so inner zeros survive: 1005 prints as "1" + "005".
    /// </summary>
    private static string[] PrintedNumbersLeadZeros;
    /// <summary>
    /// Static scratch for PrintLargeInteger, holding three-digit groups least significant first.
    /// Sixteen slots exceed the seven groups a 64-bit value needs. Being static, it is shared by
    /// all instances.
    /// </summary>
    private static int[] NumberGroupStack;
    /// <summary>
    /// 8192-byte scratch for reading binary streams in PrintLargeBytes.
    /// </summary>
    private byte[] byteBuffer = new byte[8192];
    /// <summary>
    /// 4096-char scratch shared by several printers: date and time text, decimal digits (digits
    /// below index 128, output from 128 up), money fractions, hex output in PrintByteChunk and
    /// stream reads in PrintLargeChars. Only one of them uses it at a time.
    /// </summary>
    private char[] charBuffer = new char[4096];
    /// <summary>
    /// Whole-value buffer for binary values read into memory. It grows with Array.Resize to the
    /// largest value seen and never shrinks, and CopyStreamToFile also borrows it for its reads.
    /// </summary>
    private byte[] largeByteBuffer = new byte[524288];
    /// <summary>
    /// Whole-value buffer for character values read into memory, grown on demand like
    /// largeByteBuffer.
    /// </summary>
    private char[] largeCharBuffer = new char[262144];
    /// <summary>
    /// Template whose characters PrintValue_GUID overwrites in place through a fixed pointer; the
    /// dashes stay, only the X positions change.
    /// </summary>
    private string guidTemplate = "XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX";
    /// <summary>
    /// Builds the INSERT ... VALUES header once per GenerateInserts call and is cleared before each
    /// reuse.
    /// </summary>
    private StringBuilder queryChunk = new StringBuilder(8192);
    /// <summary>
    /// Optional callback told about step failures and consumer errors. It receives a null consumer
    /// when the failure comes from generation rather than from the consumer.
    /// </summary>
    public SqlScriptConsumeErrorHandler ErrorHandler;
    /// <summary>
    /// Four 32-bit words of a decimal magnitude, least significant first. MpDiv10 divides them in
    /// place while PrintValue_Decimal extracts digits.
    /// </summary>
    private uint[] m_rgulU = new uint[4];

    /// <summary>
    /// Builds the lookup tables once per process. PrintedNumbers must be filled before
    /// PrintedNumbersLeadZeros, which pads its entries.
    /// </summary>
    static SqlScriptGenerator()
    {
      NumberGroupStack = new int[16];
      HexDigits = new char[16] {
        '0',
        '1',
        '2',
        '3',
        '4',
        '5',
        '6',
        '7',
        '8',
        '9',
        'A',
        'B',
        'C',
        'D',
        'E',
        'F'
      };
      HexDigitStrings = new string[16] {
        "0",
        "1",
        "2",
        "3",
        "4",
        "5",
        "6",
        "7",
        "8",
        "9",
        "A",
        "B",
        "C",
        "D",
        "E",
        "F"
      };
      SqlServerNumberFormatInfo = new NumberFormatInfo();
      SqlServerNumberFormatInfo.NumberGroupSeparator = "";
      SqlServerNumberFormatInfo.NumberDecimalSeparator = ".";
      SqlServerNumberFormatInfo.NumberDecimalDigits = 99;
      PrintedNumbers = new string[1000];
      PrintedNumbersLeadZeros = new string[1000];
      for (int index = 0; index < PrintedNumbers.Length; ++index)
      {
        // Formatted with the SQL number format so the digits never depend on the current culture.
        PrintedNumbers[index] = index.ToString((IFormatProvider) SqlServerNumberFormatInfo);
        PrintedNumbersLeadZeros[index] = PrintedNumbers[index].PadLeft(3, '0');
      }
    }

    internal SqlScriptGenerator()
    {
    }

    /// <summary>
    /// Runs a whole plan. It returns false when a step threw, and true otherwise, including when
    /// the loop stopped after a cancel. A null steps or consumer argument throws
    /// ArgumentNullException, and an empty list returns true without touching the consumer. A call
    /// made while another run is active throws InvalidOperationException.
    /// </summary>
    public bool GenerateScript(IList<SqlDataSyncStep> steps, SqlScriptGeneratorSettings settings, SqlScriptConsumer consumer)
    {
      if (steps == null)
        throw new ArgumentNullException("steps");
      if (consumer == null)
        throw new ArgumentNullException("consumer");
      if (steps.Count == 0)
        return true;
      // The busy check and the field assignments happen under one lock, so two concurrent calls
      // cannot both pass the check. The lock is not held during generation, so Cancel can run at
      // any time.
      lock (this)
      {
        if (this.syncSteps != null || this.scriptConsumer != null)
          throw new InvalidOperationException("The script generator is busy. Simultaneous processing is not allowed.");
        // Copied so the caller's list stays untouched when re-insert steps are added during the
        // run.
        this.syncSteps = new List<SqlDataSyncStep>((IEnumerable<SqlDataSyncStep>) steps);
        this.settings = settings;
        this.scriptConsumer = consumer;
        // Routes consumer-side errors through ScriptConsumer_Error, which forwards them and
        // cancels unless the consumer says it can continue; OnComplete detaches the handler again.
        this.scriptConsumer.ErrorHandler = new SqlScriptConsumeErrorHandler(this.ScriptConsumer_Error);
      }
      try
      {
        // The consumer sees the full plan before any step starts, and again whenever the plan
        // grows.
        this.scriptConsumer.SetPlan(this.syncSteps);
        // Count is read on each pass because DoStep can insert steps into syncSteps; a cancel
        // stops the loop before the next step.
        for (int index = 0; index < this.syncSteps.Count && !this.isCanceled; ++index)
        {
          SqlDataSyncStep step = this.syncSteps[index];
          try
          {
            this.DoStep(step);
          }
          catch (Exception ex)
          {
            // A failing step is reported with canContinue false, the consumer is cancelled and the
            // method returns false; the finally block still resets the state.
            if (this.ErrorHandler != null)
              this.ErrorHandler((SqlScriptConsumer) null, ex, step, false);
            this.Cancel();
            return false;
          }
        }
      }
      finally
      {
        // Runs on every exit path, exceptions included, so the generator is never left marked
        // busy.
        this.OnComplete();
      }
      return true;
    }

    /// <summary>
    /// Can be called from any thread. The consumer reference is read once into a local, so a
    /// concurrent OnComplete that clears the field cannot leave it null between the check and the
    /// call. The flag is then set so generator loops stop at their next check.
    /// </summary>
    public void Cancel()
    {
      SqlScriptConsumer scriptConsumer = this.scriptConsumer;
      if (scriptConsumer != null)
        scriptConsumer.Cancel();
      this.isCanceled = true;
    }

    /// <summary>
    /// Clears per-run state under the same lock the busy check uses, so a new run can start only
    /// after this finishes. It expects scriptConsumer to be set, which GenerateScript ensures
    /// before entering its try block.
    /// </summary>
    private void OnComplete()
    {
      lock (this)
      {
        this.syncSteps = (List<SqlDataSyncStep>) null;
        this.scriptConsumer.ErrorHandler = (SqlScriptConsumeErrorHandler) null;
        this.scriptConsumer = (SqlScriptConsumer) null;
        this.isCanceled = false;
      }
    }

    /// <summary>
    /// Writes one step between StartStep and FinishStep. Schema and session steps each open their
    /// own batch, write their statements, report the step's Weight as progress and close the batch.
    /// The row steps (deletes, updates, re-inserts, inserts) manage batches and progress
    /// themselves. An unknown step type throws InvalidOperationException.
    /// </summary>
    private void DoStep(SqlDataSyncStep step)
    {
      if (step == null)
        throw new ArgumentNullException("step");
      this.scriptConsumer.StartStep(step);
      switch (step.Type)
      {
        // Custom code is emitted verbatim as a single statement in its own batch.
        case SqlDataSyncStepType.CustomCode:
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(((SqlDataSyncStep_CustomCode) step).Code);
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.SetupSession:
          // Session setup emits, in order and in one batch: the language chosen by LCID, the SET
          // ... ON and SET ... OFF option lists, SET DATEFORMAT and, except on Azure, USE of the
          // target database.
          SqlDataSyncStep_SetupSession stepsetup = (SqlDataSyncStep_SetupSession) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          string str1;
          // SQL Server 2005 and later read sys.syslanguages with TOP(1); older servers use
          // master.dbo.syslanguages and the TOP 1 form. If no language has that LCID, @lang stays
          // NULL, SET LANGUAGE is skipped and the session keeps its language.
          if (SqlServerVersions.IsSql2005OrLater(this.settings.ServerInfo.Version))
            str1 = string.Format("DECLARE @lang sysname\r\nSELECT TOP(1) @lang = Alias FROM sys.syslanguages WHERE lcid = {0}\r\nIF @lang IS NOT NULL SET LANGUAGE @lang", (object) stepsetup.LanguageLCID);
          else
            str1 = string.Format("DECLARE @lang sysname\r\nSELECT TOP 1 @lang = Alias FROM master.dbo.syslanguages WHERE lcid = {0}\r\nIF @lang IS NOT NULL SET LANGUAGE @lang", (object) stepsetup.LanguageLCID);
          this.scriptConsumer.Out(str1);
          this.scriptConsumer.EndStatement();
          // Options are joined into one SET statement, so OnOptions of ANSI_NULLS and
          // QUOTED_IDENTIFIER gives "SET ANSI_NULLS, QUOTED_IDENTIFIER ON". A null or empty list
          // writes no statement.
          if (stepsetup.OnOptions != null && stepsetup.OnOptions.Count > 0)
          {
            this.scriptConsumer.BeginStatement();
            StringBuilder stringBuilder = new StringBuilder("SET ");
            for (int index = 0; index < stepsetup.OnOptions.Count; ++index)
            {
              if (index > 0)
                stringBuilder.Append(", ");
              stringBuilder.Append(stepsetup.OnOptions[index]);
            }
            stringBuilder.Append(" ON");
            this.scriptConsumer.Out(stringBuilder.ToString());
            this.scriptConsumer.EndStatement();
          }
          if (stepsetup.OffOptions != null && stepsetup.OffOptions.Count > 0)
          {
            this.scriptConsumer.BeginStatement();
            StringBuilder stringBuilder = new StringBuilder("SET ");
            for (int index = 0; index < stepsetup.OffOptions.Count; ++index)
            {
              if (index > 0)
                stringBuilder.Append(", ");
              stringBuilder.Append(stepsetup.OffOptions[index]);
            }
            stringBuilder.Append(" OFF");
            this.scriptConsumer.Out(stringBuilder.ToString());
            this.scriptConsumer.EndStatement();
          }
          this.scriptConsumer.BeginStatement();
          // DateFormat is appended exactly as given, without quotes.
          this.scriptConsumer.Out("SET DATEFORMAT " + stepsetup.DateFormat);
          this.scriptConsumer.EndStatement();
          if (this.settings.ServerInfo.Edition != SqlServerEditions.Azure)
          {
            this.scriptConsumer.BeginStatement();
            this.scriptConsumer.Out("USE " + this.QualifyName(stepsetup.DatabaseName));
            this.scriptConsumer.EndStatement();
          }
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.BackupDatabase:
          SqlDataSyncStep_BackupDatabase stepbackup = (SqlDataSyncStep_BackupDatabase) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          // Backup and copy steps take all their text from their generators, as one statement in
          // their own batch.
          this.scriptConsumer.Out(this.GenerateDDL_BackupDatabase(stepbackup.DatabaseName, stepbackup.Directory, stepbackup.NameFormat));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.CopyDatabase:
          SqlDataSyncStep_CopyDatabase stepcopy = (SqlDataSyncStep_CopyDatabase) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_CopyDatabase(stepcopy.DatabaseName, stepcopy.TargetNameFormat));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.BeginTransaction:
          SqlDataSyncStep_BeginTransaction beginTransactionStep = (SqlDataSyncStep_BeginTransaction) step;
          this.scriptConsumer.BeginBatch();
          // The isolation-level statement is written only when a level is set; otherwise the
          // transaction runs at the session's current level. A value outside the five handled ones
          // throws after the batch has been opened.
          if (beginTransactionStep.TransactionIsolationLevel.HasValue)
          {
            string str2;
            switch (beginTransactionStep.TransactionIsolationLevel.Value)
            {
              case SqlTransactionIsolationLevel.ReadUncommitted:
                str2 = "READ UNCOMMITTED";
                break;
              case SqlTransactionIsolationLevel.ReadCommitted:
                str2 = "READ COMMITTED";
                break;
              case SqlTransactionIsolationLevel.RepeatableRead:
                str2 = "REPEATABLE READ";
                break;
              case SqlTransactionIsolationLevel.Snapshot:
                str2 = "SNAPSHOT";
                break;
              case SqlTransactionIsolationLevel.Serializable:
                str2 = "SERIALIZABLE";
                break;
              default:
                throw new InvalidOperationException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "Invalid transaction isolation level of '{0}'.", new object[1]
                {
                  (object) beginTransactionStep.TransactionIsolationLevel.Value.ToString()
                }));
            }
            this.scriptConsumer.BeginStatement();
            this.scriptConsumer.Out("SET TRANSACTION ISOLATION LEVEL " + str2);
            this.scriptConsumer.EndStatement();
          }
          this.scriptConsumer.BeginStatement();
          // FullKeywords selects the long keyword forms, here BEGIN TRANSACTION and COMMIT
          // TRANSACTION instead of BEGIN TRAN and COMMIT, and in DELETE and INSERT statements
          // elsewhere.
          this.scriptConsumer.Out(!this.settings.FullKeywords ? "BEGIN TRAN" : "BEGIN TRANSACTION");
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.CommitTransaction:
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(!this.settings.FullKeywords ? "COMMIT" : "COMMIT TRANSACTION");
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.DisableDDLTrigger:
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_DisableDDLTrigger(((SqlDataSyncStep_DisableDDLTrigger) step).Trigger));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.EnableDDLTrigger:
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_EnableDDLTrigger(((SqlDataSyncStep_EnableDDLTrigger) step).Trigger));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.DisableDMLTrigger:
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_DisableDMLTrigger(((SqlDataSyncStep_DisableDMLTrigger) step).Trigger, this.settings.ServerInfo.Version));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.EnableDMLTrigger:
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_EnableDMLTrigger(((SqlDataSyncStep_EnableDMLTrigger) step).Trigger, this.settings.ServerInfo.Version));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.DropForeignKey:
          // A safe drop does not name the constraint directly. It looks up a system-named foreign
          // key whose name starts with this key's name minus its last eight characters and that
          // links the same two tables by schema and name, then drops it through dynamic SQL if one
          // is found. A name shorter than eight characters makes Substring throw.
          SqlDataSyncStep_DropForeignKey stepfkd = (SqlDataSyncStep_DropForeignKey) step;
          SqlForeignKey fk = stepfkd.ForeignKey;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          if (stepfkd.SafeDrop)
          {
            // The generated lookup relies on sys.foreign_keys and OBJECT_SCHEMA_NAME, so it is
            // refused for SQL Server 2000.
            if (SqlServerVersions.IsSql2000(this.settings.ServerInfo.Version))
              throw new NotImplementedException("Safe foreign key dropping is not implemented for SQL Server 2000.");
            SqlTable fkTable = (SqlTable) fk.Parent;
            SqlTable referencedTable = fk.Table;
            this.scriptConsumer.Out("DECLARE @constraintName sysname;\r\nSELECT TOP(1) @constraintName = name\r\nFROM sys.foreign_keys WITH(NOLOCK)\r\nWHERE is_system_named <> 0").Out(Environment.NewLine);
            this.scriptConsumer.Out("  AND name LIKE N'").Out(fk.Name.Substring(0, fk.Name.Length - 8)).Out("%'").Out(Environment.NewLine);
            this.scriptConsumer.Out("  AND OBJECT_NAME(parent_object_id) = N'").Out(SqlScriptGenerator.DoubleSingleQuotes(fkTable.Name)).Out("'").Out(Environment.NewLine);
            this.scriptConsumer.Out("  AND OBJECT_SCHEMA_NAME(parent_object_id) = N'").Out(SqlScriptGenerator.DoubleSingleQuotes(fkTable.GetSchemaName())).Out("'").Out(Environment.NewLine);
            this.scriptConsumer.Out("  AND OBJECT_NAME(referenced_object_id) = N'").Out(SqlScriptGenerator.DoubleSingleQuotes(referencedTable.Name)).Out("'").Out(Environment.NewLine);
            this.scriptConsumer.Out("  AND OBJECT_SCHEMA_NAME(referenced_object_id) = N'").Out(SqlScriptGenerator.DoubleSingleQuotes(referencedTable.GetSchemaName())).Out("';").Out(Environment.NewLine);
            this.scriptConsumer.Out("IF @constraintName IS NOT NULL BEGIN\r\n  DECLARE @statement nvarchar(256);\r\n  SET @statement = N'ALTER TABLE ");
            // The table name sits inside the N'...' literal assigned to @statement, so its quotes
            // are doubled.
            this.scriptConsumer.Out(SqlScriptGenerator.DoubleSingleQuotes(this.QualifyName((IDbEntity) fkTable)));
            this.scriptConsumer.Out(" DROP CONSTRAINT ' + @constraintName;\r\n  EXEC sp_executesql @statement;\r\nEND;");
          }
          else
            this.scriptConsumer.Out(this.GenerateDDL_DropForeignKey(fk));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.CreateForeignKey:
          SqlDataSyncStep_CreateForeignKey stepfkc = (SqlDataSyncStep_CreateForeignKey) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_CreateForeignKey(stepfkc.ForeignKey, this.settings.ServerInfo, stepfkc.WithCheck));
          this.scriptConsumer.EndStatement();
          // After the key is created, its extended properties are re-added, except on Azure or
          // when the part is unsupported or not loaded. variableDeclared is shared across the
          // loop, so @var_value is declared at most once in this batch.
          if (this.settings.ServerInfo.Edition != SqlServerEditions.Azure && ((DbEntity) stepfkc.ForeignKey).IsPartSupportedAndAvailable("ExtendedProperties"))
          {
            IDbEntityCollection extendedProperties = ((ISupportExtendedProperties) stepfkc.ForeignKey).ExtendedProperties;
            bool variableDeclared = false;
            foreach (SqlExtendedProperty extensionProp in (IEnumerable<IDbEntity>) extendedProperties)
            {
              this.scriptConsumer.BeginStatement();
              this.scriptConsumer.Out(this.GenerateDDL_AddExtendedProperty(extensionProp, this.settings.ServerInfo.Version, false, ref variableDeclared));
              this.scriptConsumer.EndStatement();
            }
          }
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.DisableIndex:
          SqlDataSyncStep_DisableIndex stepidi = (SqlDataSyncStep_DisableIndex) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_DisableIndex(stepidi.Index, this.settings.ServerInfo.Version));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.EnableIndex:
          SqlDataSyncStep_EnableIndex stepiei = (SqlDataSyncStep_EnableIndex) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          // An index is re-enabled by rebuilding it; SortInTempDB is honoured except on Azure.
          this.scriptConsumer.Out(this.GenerateDDL_RebuildIndex(stepiei.Index, this.settings.ServerInfo.Version, this.settings.ServerInfo.Edition, stepiei.SortInTempDB));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.DropIndex:
          SqlDataSyncStep_DropIndex stepidd = (SqlDataSyncStep_DropIndex) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          // A safe index drop mirrors the safe foreign key drop but searches sys.indexes by the
          // primary-key or unique-constraint flag. Other index kinds throw, since only those two
          // are constraints that ALTER TABLE ... DROP CONSTRAINT can remove.
          if (stepidd.SafeDrop)
          {
            if (SqlServerVersions.IsSql2000(this.settings.ServerInfo.Version))
              throw new NotImplementedException("Safe index dropping is not implemented for SQL Server 2000.");
            Index tableIndex = (Index) stepidd.Index;
            SqlTable table = (SqlTable) tableIndex.Parent;
            this.scriptConsumer.Out("DECLARE @constraintName sysname;\r\nSELECT TOP(1) @constraintName = name\r\nFROM sys.indexes WITH(NOLOCK)\r\nWHERE ");
            if (tableIndex.IsPrimaryKey)
              this.scriptConsumer.Out("is_primary_key <> 0").Out(Environment.NewLine);
            else if (tableIndex.IsUniqueKey)
              this.scriptConsumer.Out("is_unique_constraint <> 0").Out(Environment.NewLine);
            else
              throw new InvalidOperationException("The index must be either primary or unique key for safe dropping.");
            // As in the foreign key case, the last eight characters are cut from the name to form
            // a LIKE prefix, and names shorter than that throw.
            this.scriptConsumer.Out("  AND name LIKE N'").Out(tableIndex.Name.Substring(0, tableIndex.Name.Length - 8)).Out("%'").Out(Environment.NewLine);
            this.scriptConsumer.Out("  AND OBJECT_NAME(object_id) = N'").Out(SqlScriptGenerator.DoubleSingleQuotes(table.Name)).Out("'").Out(Environment.NewLine);
            this.scriptConsumer.Out("  AND OBJECT_SCHEMA_NAME(object_id) = N'").Out(SqlScriptGenerator.DoubleSingleQuotes(table.GetSchemaName())).Out("';").Out(Environment.NewLine);
            this.scriptConsumer.Out("IF @constraintName IS NOT NULL BEGIN\r\n  DECLARE @statement nvarchar(256);\r\n  SET @statement = N'ALTER TABLE ");
            this.scriptConsumer.Out(SqlScriptGenerator.DoubleSingleQuotes(this.QualifyName((IDbEntity) table)));
            this.scriptConsumer.Out(" DROP CONSTRAINT ' + @constraintName;\r\n  EXEC sp_executesql @statement;\r\nEND;");
          }
          else
            this.scriptConsumer.Out(this.GenerateDDL_DropIndex(stepidd.Index, this.settings.ServerInfo.Version));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.CreateIndex:
          SqlDataSyncStep_CreateIndex stepidc = (SqlDataSyncStep_CreateIndex) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_CreateIndex(stepidc.Index, this.settings.ServerInfo.Version, this.settings.ServerInfo.Edition, stepidc.SortInTempDB));
          this.scriptConsumer.EndStatement();
          if (this.settings.ServerInfo.Edition != SqlServerEditions.Azure && ((DbEntity) stepidc.Index).IsPartSupportedAndAvailable("ExtendedProperties"))
          {
            IDbEntityCollection extendedProperties = ((ISupportExtendedProperties) stepidc.Index).ExtendedProperties;
            bool variableDeclared = false;
            // For an XML index on SQL Server 2005, a property is added only when
            // fn_listextendedproperty finds none yet; on other versions and for other index kinds
            // it is added unconditionally.
            bool checkExistent = ((DbEntity) stepidc.Index).EntityType == "XmlIndex" && SqlServerVersions.IsSql2005(this.settings.ServerInfo.Version);
            foreach (SqlExtendedProperty extensionProp in (IEnumerable<IDbEntity>) extendedProperties)
            {
              this.scriptConsumer.BeginStatement();
              this.scriptConsumer.Out(this.GenerateDDL_AddExtendedProperty(extensionProp, this.settings.ServerInfo.Version, checkExistent, ref variableDeclared));
              this.scriptConsumer.EndStatement();
            }
          }
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.DisableCheckConstraint:
          SqlDataSyncStep_DisableCheckConstraint stepdck = (SqlDataSyncStep_DisableCheckConstraint) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_DisableConstraint(stepdck.Constraint));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.EnableCheckConstraint:
          SqlDataSyncStep_EnableCheckConstraint stepeck = (SqlDataSyncStep_EnableCheckConstraint) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(this.GenerateDDL_EnableConstraint(stepeck.Constraint, stepeck.WithCheck));
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.TruncateTable:
          // Tables are emptied with TRUNCATE TABLE unless DeleteInsteadTruncate is set, while
          // views always get DELETE. Either way the statement runs only if OBJECT_ID finds the
          // object, so a missing object is skipped instead of failing.
          SqlDataSyncStep_TruncateTable stepttt = (SqlDataSyncStep_TruncateTable) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          StringBuilder stringBuilder1 = new StringBuilder();
          if (stepttt.Table is SqlTable)
          {
            SqlTable sqlTable = (SqlTable) stepttt.Table;
            string str3 = this.QualifyName(sqlTable.GetSchemaName());
            string str4 = this.QualifyName(sqlTable.Name);
            // Schema and name are each quoted and joined with a dot; the result is reused inside
            // OBJECT_ID('...') and as the statement target.
            string str5 = str3 + '.' + str4;
            stringBuilder1.Append("IF OBJECT_ID('").Append(str5).Append("') IS NOT NULL ");
            if (this.settings.DeleteInsteadTruncate)
              stringBuilder1.Append(this.settings.FullKeywords ? "DELETE FROM " : "DELETE ").Append(str5);
            else
              stringBuilder1.Append("TRUNCATE TABLE ").Append(str3).Append('.').Append(str4);
          }
          else
          {
            ViewEntity sqlView = (ViewEntity) stepttt.Table;
            string str3 = this.QualifyName(sqlView.GetSchemaName());
            string str4 = this.QualifyName(sqlView.Name);
            string str5 = str3 + '.' + str4;
            stringBuilder1.Append("IF OBJECT_ID('").Append(str5).Append("') IS NOT NULL ");
            stringBuilder1.Append(this.settings.FullKeywords ? "DELETE FROM " : "DELETE ").Append(str5);
          }
          this.scriptConsumer.Out(stringBuilder1.ToString());
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.DeleteRows:
          this.GenerateDeletes((SqlDataSyncStep_DeleteRows) step);
          break;
        case SqlDataSyncStepType.UpdateRows:
          SqlDataSyncStep_UpdateRows stepURows = (SqlDataSyncStep_UpdateRows) step;
          // GenerateUpdates writes the UPDATE and DELETE text and returns a re-insert step for the
          // rows it deleted because their identity value changed, or null when there are none.
          SqlDataSyncStep_ReInsertRows stepReinsertRows = this.GenerateUpdates(stepURows);
          if (stepReinsertRows != null)
          {
            // The re-insert step takes over the compare result and key index, runs at
            // ReInsertPriority and weighs as many units as the rows it will insert.
            stepReinsertRows.Result = stepURows.Result;
            stepReinsertRows.KeyIndex = stepURows.KeyIndex;
            stepReinsertRows.Priority = stepURows.ReInsertPriority;
            stepReinsertRows.Weight = stepReinsertRows.Selection.Count;
            int index = 0;
            // It goes before the first step whose Priority is not lower: with priorities 1, 2, 5,
            // 5, 9 and a new priority of 5 it lands at position 2, ahead of both existing 5s. The
            // plan is then sent to the consumer again.
            while (index < this.syncSteps.Count && stepReinsertRows.Priority > this.syncSteps[index].Priority)
              ++index;
            this.syncSteps.Insert(index, (SqlDataSyncStep) stepReinsertRows);
            this.scriptConsumer.SetPlan(this.syncSteps);
            break;
          }
          break;
        case SqlDataSyncStepType.ReInsertRows:
          this.GenerateReInserts((SqlDataSyncStep_ReInsertRows) step);
          break;
        case SqlDataSyncStepType.InsertRows:
          this.GenerateInserts((SqlDataSyncStep_InsertRows) step);
          break;
        case SqlDataSyncStepType.ReseedIdentity:
          // Builds DBCC CHECKIDENT('schema.table', RESEED) and adds ", value" only when Value is
          // set.
          SqlDataSyncStep_ReseedIdentity stepIdentity = (SqlDataSyncStep_ReseedIdentity) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          StringBuilder reseedStmt = new StringBuilder("DBCC CHECKIDENT (");
          string qualifiedName1 = this.QualifyName(((SchemaObject) stepIdentity.Table).GetSchemaName());
          string qualifiedTableName = this.QualifyName(((DbEntity) stepIdentity.Table).Name);
          // The quoted name sits inside a string literal, so its single quotes are doubled.
          reseedStmt.Append('\'').Append(SqlScriptGenerator.DoubleSingleQuotes(qualifiedName1)).Append('.').Append(SqlScriptGenerator.DoubleSingleQuotes(qualifiedTableName)).Append('\'');
          reseedStmt.Append(", RESEED");
          if (stepIdentity.Value.HasValue)
            reseedStmt.Append(", ").Append(stepIdentity.Value.Value.ToString());
          reseedStmt.Append(')');
          // With SafeAzureSupport, the statement runs through sp_executesql under a test that the
          // server's edition name does not contain Azure, so nothing runs on Azure.
          // WrapToExecuteSql doubles the quotes again for the outer N'...' literal.
          if (stepIdentity.SafeAzureSupport)
          {
            this.scriptConsumer.Out("IF (CAST(SERVERPROPERTY('Edition') AS nvarchar(128)) NOT LIKE '%Azure%')\r\n  ");
            this.scriptConsumer.Out(SqlScriptGenerator.WrapToExecuteSql(reseedStmt.ToString()));
          }
          else
            this.scriptConsumer.Out(reseedStmt.ToString());
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        case SqlDataSyncStepType.RestartSequence:
          SqlDataSyncStep_RestartSequence stepRestartSequence = (SqlDataSyncStep_RestartSequence) step;
          this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          // Produces ALTER SEQUENCE schema.name RESTART WITH value, with both name parts quoted.
          StringBuilder stringBuilder2 = new StringBuilder("ALTER SEQUENCE ");
          string str6 = this.QualifyName(((SchemaObject) stepRestartSequence.Sequence).GetSchemaName());
          string str7 = this.QualifyName(((DbEntity) stepRestartSequence.Sequence).Name);
          stringBuilder2.Append(str6).Append('.').Append(str7);
          stringBuilder2.Append(" RESTART WITH ").Append(stepRestartSequence.Value.ToString());
          this.scriptConsumer.Out(stringBuilder2.ToString());
          this.scriptConsumer.EndStatement();
          this.scriptConsumer.OnStepGenProgress(step.Weight);
          this.scriptConsumer.EndBatch();
          break;
        default:
          throw new InvalidOperationException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "Unknown synchronization step of type '{0}' backed by class '{1}'.", new object[2]
          {
            (object) step.Type.ToString(),
            (object) step.GetType().FullName
          }));
      }
      // Reached only when the step's branch finished without throwing; on an exception
      // GenerateScript reports it and cancels instead.
      this.scriptConsumer.FinishStep();
    }

    /// <summary>
    /// Handler installed on the consumer. It passes the error on to ErrorHandler, then cancels the
    /// whole run when the consumer reports that it cannot continue.
    /// </summary>
    private void ScriptConsumer_Error(SqlScriptConsumer consumer, Exception error, SqlDataSyncStep step, bool canContinue)
    {
      if (this.ErrorHandler != null)
        this.ErrorHandler(consumer, error, step, canContinue);
      if (canContinue)
        return;
      this.Cancel();
    }

    /// <summary>
    /// Quotes a bare identifier through SqlIdentifier.Quote. Table, column, index, schema and
    /// similar names in the script pass through here or through the entity overload.
    /// </summary>
    private string QualifyName(string name)
    {
      if (this.settings.QuoteNames)
        return SqlIdentifier.Quote(name);
      return SqlIdentifier.Quote(name);
    }

    /// <summary>
    /// Quotes an entity's name and, when the entity supports the SchemaRef part, prefixes its
    /// quoted schema with a dot; entities without that part come out as the quoted name alone.
    /// </summary>
    private string QualifyName(IDbEntity entity)
    {
      string name = this.QualifyName(entity.Name);
      if (entity.IsPartSupported("SchemaRef"))
      {
        SchemaObject sqlObject = (SchemaObject) entity;
        name = this.QualifyName(sqlObject.GetSchemaName()) + "." + name;
      }
      return name;
    }

    /// <summary>
    /// Produces a BACKUP DATABASE batch whose file path is computed on the server. The %token%
    /// markers in the name format (dbname, date, time, year, month, day, hour, minute, second,
    /// dbts, case-insensitive) become T-SQL expressions, and the text between them becomes N'...'
    /// literals, all joined with +. A .bak extension is added unless the format already ends with
    /// one.
    /// </summary>
    private string GenerateDDL_BackupDatabase(string databaseName, string directory, string nameFormat)
    {
      StringBuilder sql = new StringBuilder();
      // With a directory, the script declares it with a trailing backslash and creates it through
      // xp_create_subdir when that procedure exists; without one, @filepath is just the formatted
      // name.
      if (!string.IsNullOrEmpty(directory))
      {
        sql.Append("DECLARE @directory NVARCHAR(4000)").AppendLine();
        sql.Append("SET @directory = N'").Append(SqlScriptGenerator.DoubleSingleQuotes(directory));
        if (!directory.EndsWith("\\"))
          sql.Append("\\");
        sql.Append("'").AppendLine();
        sql.Append("IF OBJECT_ID('xp_create_subdir') IS NOT NULL EXEC xp_create_subdir @directory").AppendLine();
        sql.AppendLine();
      }
      sql.Append("DECLARE @filepath NVARCHAR(4000)").AppendLine();
      sql.Append("SET @filepath = ");
      if (!string.IsNullOrEmpty(directory))
        sql.Append("@directory + ");
      int index = 0;
      int searchIndex = 0;
      // Token scan traced for "%dbname%_%date%" and database Sales: the first pair of percent
      // signs yields N'Sales' + , the "_" between tokens becomes N'_' + , the date token adds its
      // CONVERT expression + , and since the format lacks .bak the expression ends with N'.bak'.
      while (true)
      {
        int num1 = nameFormat.IndexOf('%', searchIndex);
        if (num1 < 0)
          break;
        int num2 = nameFormat.IndexOf('%', num1 + 1);
        if (num2 < 0)
          break;
        string lower = nameFormat.Substring(num1 + 1, num2 - num1 - 1).ToLowerInvariant();
        string str = (string) null;
        switch (lower)
        {
          case "dbname":
            str = "N'" + SqlScriptGenerator.DoubleSingleQuotes(databaseName) + "'";
            break;
          case "date":
            str = "CONVERT(NCHAR(10),GETDATE(),20)";
            break;
          case "time":
            str = "REPLACE(CONVERT(NCHAR(5),GETDATE(),108),':','-')";
            break;
          case "year":
            str = "CAST(YEAR(GETDATE()) AS NVARCHAR(4))";
            break;
          case "month":
            str = "RIGHT(N'0'+CAST(MONTH(GETDATE()) AS NVARCHAR(2)),2)";
            break;
          case "day":
            str = "RIGHT(N'0'+CAST(DAY(GETDATE()) AS NVARCHAR(2)),2)";
            break;
          case "hour":
            str = "RIGHT(N'0'+CAST(DATEPART(hour,GETDATE()) AS NVARCHAR(2)),2)";
            break;
          case "minute":
            str = "RIGHT(N'0'+CAST(DATEPART(minute,GETDATE()) AS NVARCHAR(2)),2)";
            break;
          case "second":
            str = "RIGHT(N'0'+CAST(DATEPART(second,GETDATE()) AS NVARCHAR(2)),2)";
            break;
          case "dbts":
            str = "CONVERT(NVARCHAR(16),@@DBTS,2)";
            break;
        }
        // An unknown token stays literal text, and the scan resumes at its closing percent sign,
        // which may open the next token. In "100%%dbname%" the empty name between the first two
        // signs is skipped, and the second sign then starts %dbname%, leaving "100%" as a literal.
        if (str != null)
        {
          if (index != num1)
            sql.Append("N'").Append(SqlScriptGenerator.DoubleSingleQuotes(nameFormat.Substring(index, num1 - index))).Append("' + ");
          sql.Append(str).Append(" + ");
          index = num2 + 1;
          searchIndex = index;
        }
        else
          searchIndex = num2;
      }
      // Text after the last recognised token is added as one more literal, with its quotes
      // doubled.
      if (index != nameFormat.Length)
        sql.Append("N'").Append(SqlScriptGenerator.DoubleSingleQuotes(nameFormat.Substring(index))).Append("' + ");
      // When the format ends in .bak the last literal already carries it, so the dangling " + " is
      // trimmed instead of appending the extension.
      if (!nameFormat.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
      {
        sql.Append("N'.bak'").AppendLine();
      }
      else
      {
        sql.Length -= " + ".Length;
        sql.AppendLine();
      }
      string qualifiedName = this.QualifyName(databaseName);
      // INIT overwrites existing backup sets in that file, and STATS = 1 reports progress at every
      // percent.
      sql.Append("BACKUP DATABASE ").Append(qualifiedName).Append(" TO DISK = @filepath WITH INIT, STATS = 1");
      return sql.ToString();
    }

    /// <summary>
    /// Builds CREATE DATABASE ... AS COPY OF ..., expanding the new name on the client at
    /// generation time from local time. It uses the same %token% markers as backups except dbts,
    /// and unknown tokens stay as text. A trailing .bak in the format is cut from the result, so
    /// "%dbname%_copy.bak" for Sales gives the quoted name Sales_copy.
    /// </summary>
    private string GenerateDDL_CopyDatabase(string databaseName, string targetNameFormat)
    {
      string str = string.Empty;
      int index = 0;
      int searchIndex = 0;
      while (true)
      {
        int num1 = targetNameFormat.IndexOf('%', searchIndex);
        if (num1 < 0)
          break;
        int num2 = targetNameFormat.IndexOf('%', num1 + 1);
        if (num2 < 0)
          break;
        string lower = targetNameFormat.Substring(num1 + 1, num2 - num1 - 1).ToLowerInvariant();
        string s = (string) null;
        switch (lower)
        {
          case "dbname":
            s = databaseName;
            break;
          case "date":
            s = SqlDateTimeFormatter.DateToString(DateTime.Now);
            break;
          case "time":
            s = SqlDateTimeFormatter.TimeToString(DateTime.Now.TimeOfDay, TimeRoundingDegree.Minute);
            break;
          case "year":
            // Numeric parts are zero-padded, so March becomes "03" and the year always has at
            // least four digits.
            s = DateTime.Now.Year.ToString().PadLeft(4, '0');
            break;
          case "month":
            s = DateTime.Now.Month.ToString().PadLeft(2, '0');
            break;
          case "day":
            s = DateTime.Now.Day.ToString().PadLeft(2, '0');
            break;
          case "hour":
            s = DateTime.Now.Hour.ToString().PadLeft(2, '0');
            break;
          case "minute":
            s = DateTime.Now.Minute.ToString().PadLeft(2, '0');
            break;
          case "second":
            s = DateTime.Now.Second.ToString().PadLeft(2, '0');
            break;
        }
        if (s != null)
        {
          if (index != num1)
            str += targetNameFormat.Substring(index, num1 - index);
          str += s;
          index = num2 + 1;
          searchIndex = index;
        }
        else
          searchIndex = num2;
      }
      if (index != targetNameFormat.Length)
        str += targetNameFormat.Substring(index);
      if (targetNameFormat.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
        str = str.Substring(0, str.Length - 4);
      StringBuilder sql = new StringBuilder();
      sql.Append("CREATE DATABASE ").Append(this.QualifyName(str)).Append(" AS COPY OF ").Append(this.QualifyName(databaseName));
      return sql.ToString();
    }

    /// <summary>
    /// The trigger's parent must be a table or a view. SQL Server 2000 gets ALTER TABLE
    /// schema.table DISABLE TRIGGER name and refuses triggers on views; later versions get DISABLE
    /// TRIGGER name ON schema.table. A null trigger or version throws ArgumentNullException.
    /// </summary>
    private string GenerateDDL_DisableDMLTrigger(DmlTrigger trigger, Version serverVersion)
    {
      if (trigger == null)
        throw new ArgumentNullException("trigger");
      if (serverVersion == (Version) null)
        throw new ArgumentNullException("serverVersion");
      SqlTable sqlTable1 = ((DbEntity) trigger).Parent as SqlTable;
      ViewEntity sqlView = ((DbEntity) trigger).Parent as ViewEntity;
      string name1 = sqlTable1 != null ? sqlTable1.Name : sqlView.Name;
      string name2 = sqlTable1 != null ? ((SchemaObject) sqlTable1).GetSchemaName() : ((SchemaObject) sqlView).GetSchemaName();
      string qualifiedName1 = this.QualifyName(name1);
      string qualifiedName2 = this.QualifyName(name2);
      string qualifiedName3 = this.QualifyName(((DbEntity) trigger).Name);
      StringBuilder stringBuilder = new StringBuilder();
      if (SqlServerVersions.IsSql2000(serverVersion))
      {
        if (sqlView != null)
          throw new InvalidOperationException("A DML trigger on view cannot be disabled under SQL Server 2000.");
        stringBuilder.Append("ALTER TABLE ").Append(qualifiedName2).Append('.').Append(qualifiedName1);
        stringBuilder.Append(" DISABLE TRIGGER ").Append(qualifiedName3);
      }
      else
      {
        stringBuilder.Append("DISABLE TRIGGER ").Append(qualifiedName3);
        stringBuilder.Append(" ON ").Append(qualifiedName2).Append('.').Append(qualifiedName1);
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Mirror of the disable form using ENABLE, with the same version split and the same refusal
    /// for view triggers on SQL Server 2000.
    /// </summary>
    private string GenerateDDL_EnableDMLTrigger(DmlTrigger trigger, Version serverVersion)
    {
      if (trigger == null)
        throw new ArgumentNullException("trigger");
      if (serverVersion == (Version) null)
        throw new ArgumentNullException("serverVersion");
      SqlTable sqlTable1 = ((DbEntity) trigger).Parent as SqlTable;
      ViewEntity sqlView = ((DbEntity) trigger).Parent as ViewEntity;
      string name1 = sqlTable1 != null ? sqlTable1.Name : sqlView.Name;
      string name2 = sqlTable1 != null ? ((SchemaObject) sqlTable1).GetSchemaName() : ((SchemaObject) sqlView).GetSchemaName();
      string qualifiedName1 = this.QualifyName(name1);
      string qualifiedName2 = this.QualifyName(name2);
      string qualifiedName3 = this.QualifyName(((DbEntity) trigger).Name);
      StringBuilder stringBuilder = new StringBuilder();
      if (SqlServerVersions.IsSql2000(serverVersion))
      {
        if (sqlView != null)
          throw new InvalidOperationException("A DML trigger on view cannot be disabled under SQL Server 2000.");
        stringBuilder.Append("ALTER TABLE ").Append(qualifiedName2).Append('.').Append(qualifiedName1);
        stringBuilder.Append(" ENABLE TRIGGER ").Append(qualifiedName3);
      }
      else
      {
        stringBuilder.Append("ENABLE TRIGGER ").Append(qualifiedName3);
        stringBuilder.Append(" ON ").Append(qualifiedName2).Append('.').Append(qualifiedName1);
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// A DDL trigger's scope follows its parent: a server-level parent gives ON ALL SERVER, and any
    /// other parent gives ON DATABASE.
    /// </summary>
    private string GenerateDDL_DisableDDLTrigger(DdlTrigger trigger)
    {
      if (trigger == null)
        throw new ArgumentNullException("trigger");
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("DISABLE TRIGGER ").Append(this.QualifyName(((DbEntity) trigger).Name));
      if (((DbEntity) trigger).Parent is SqlServerInfo)
        stringBuilder.Append(" ON ALL SERVER");
      else
        stringBuilder.Append(" ON DATABASE");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Same scope rule as the disable form, using ENABLE.
    /// </summary>
    private string GenerateDDL_EnableDDLTrigger(DdlTrigger trigger)
    {
      if (trigger == null)
        throw new ArgumentNullException("trigger");
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("ENABLE TRIGGER ").Append(this.QualifyName(((DbEntity) trigger).Name));
      if (((DbEntity) trigger).Parent is SqlServerInfo)
        stringBuilder.Append(" ON ALL SERVER");
      else
        stringBuilder.Append(" ON DATABASE");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Writes ALTER TABLE schema.table, then NOCHECK CONSTRAINT name on an indented second line.
    /// The constraint's parent is cast to SqlTable, so it must be a table.
    /// </summary>
    private string GenerateDDL_DisableConstraint(CheckConstraintEntity constraint)
    {
      if (constraint == null)
        throw new ArgumentNullException("constraint");
      SqlTable parent = (SqlTable) ((DbEntity) constraint).Parent;
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("ALTER TABLE ").Append(this.QualifyName(((SchemaObject) parent).GetSchemaName())).Append('.').Append(this.QualifyName(((DbEntity) parent).Name));
      stringBuilder.AppendLine();
      stringBuilder.Append("  NOCHECK CONSTRAINT ").Append(this.QualifyName(((DbEntity) constraint).Name));
      return stringBuilder.ToString();
    }

    /// <summary>
    /// checkExistentData picks WITH CHECK, which validates existing rows when the constraint is
    /// re-enabled, or WITH NOCHECK, which does not; either is followed by CHECK CONSTRAINT and the
    /// name.
    /// </summary>
    private string GenerateDDL_EnableConstraint(CheckConstraintEntity constraint, bool checkExistentData)
    {
      if (constraint == null)
        throw new ArgumentNullException("constraint");
      SqlTable parent = (SqlTable) ((DbEntity) constraint).Parent;
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("ALTER TABLE ").Append(this.QualifyName(((SchemaObject) parent).GetSchemaName())).Append('.').Append(this.QualifyName(((DbEntity) parent).Name));
      stringBuilder.AppendLine();
      stringBuilder.Append("  WITH ");
      if (checkExistentData)
        stringBuilder.Append("CHECK ");
      else
        stringBuilder.Append("NOCHECK ");
      stringBuilder.Append("CHECK CONSTRAINT ").Append(this.QualifyName(((DbEntity) constraint).Name));
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Drops the key by its stored name from its parent table, with the DROP clause on an indented
    /// second line.
    /// </summary>
    private string GenerateDDL_DropForeignKey(SqlForeignKey fk)
    {
      if (fk == null)
        throw new ArgumentNullException("fk");
      SqlTable sqlTable = (SqlTable) ((DbEntity) fk).Parent;
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("ALTER TABLE ").Append(this.QualifyName(((SchemaObject) sqlTable).GetSchemaName())).Append('.').Append(this.QualifyName(((DbEntity) sqlTable).Name));
      stringBuilder.AppendLine();
      stringBuilder.Append("  DROP CONSTRAINT ").Append(this.QualifyName(((DbEntity) fk).Name));
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Emits ALTER TABLE on the child table, WITH CHECK or NOCHECK ADD, an optional constraint
    /// name, FOREIGN KEY over the child columns and REFERENCES over the parent columns, then
    /// optional ON DELETE, ON UPDATE and NOT FOR REPLICATION lines. Both column lists walk
    /// fk.Columns in the same order, so the n-th child column pairs with the n-th referenced one.
    /// </summary>
    private string GenerateDDL_CreateForeignKey(SqlForeignKey fk, SqlServerVersionInfo serverInfo, bool checkExistentData)
    {
      if (fk == null)
        throw new ArgumentNullException("fk");
      SqlTable sqlTable1 = (SqlTable) ((DbEntity) fk).Parent;
      SqlTable sqlTable2 = fk.Table;
      IDbEntityCollection columns = fk.Columns;
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("ALTER TABLE ").Append(this.QualifyName(((SchemaObject) sqlTable1).GetSchemaName())).Append('.').Append(this.QualifyName(((DbEntity) sqlTable1).Name));
      stringBuilder.AppendLine();
      stringBuilder.Append("  WITH ");
      if (checkExistentData)
        stringBuilder.Append("CHECK ");
      else
        stringBuilder.Append("NOCHECK ");
      stringBuilder.Append("ADD ");
      // System-named keys are added without a name so that the server generates one.
      if (!fk.IsSystemNamed)
        stringBuilder.Append("CONSTRAINT ").Append(this.QualifyName(((DbEntity) fk).Name));
      stringBuilder.Append(" FOREIGN KEY (");
      for (int index = 0; index < ((ICollection<IDbEntity>) columns).Count; ++index)
      {
        ForeignKeyColumn columnReference = (ForeignKeyColumn) ((IList<IDbEntity>) columns)[index];
        if (index > 0)
          stringBuilder.Append(", ");
        stringBuilder.Append(this.QualifyName(((DbEntity) columnReference.ParentColumn()).Name));
      }
      stringBuilder.Append(")");
      stringBuilder.AppendLine();
      stringBuilder.Append("  REFERENCES ").Append(this.QualifyName(((SchemaObject) sqlTable2).GetSchemaName())).Append('.').Append(this.QualifyName(((DbEntity) sqlTable2).Name));
      stringBuilder.Append(" (");
      for (int index = 0; index < ((ICollection<IDbEntity>) columns).Count; ++index)
      {
        ForeignKeyColumn columnReference = (ForeignKeyColumn) ((IList<IDbEntity>) columns)[index];
        if (index > 0)
          stringBuilder.Append(", ");
        stringBuilder.Append(this.QualifyName(((DbEntity) columnReference.ReferencedColumn()).Name));
      }
      stringBuilder.Append(")");
      // Referential actions are read from ReplicationMode values: Snapshot writes CASCADE,
      // Transactional writes SET NULL, Merge writes SET DEFAULT and None writes no clause; any
      // other value throws.
      if (fk.DeleteAction != ReplicationMode.None)
      {
        stringBuilder.AppendLine();
        stringBuilder.Append("  ON DELETE ");
        switch (fk.DeleteAction)
        {
          case ReplicationMode.Snapshot:
            stringBuilder.Append("CASCADE");
            break;
          case ReplicationMode.Transactional:
            stringBuilder.Append("SET NULL");
            break;
          case ReplicationMode.Merge:
            stringBuilder.Append("SET DEFAULT");
            break;
          default:
            throw new InvalidOperationException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "Invalid referential action of {0} on delete.", new object[1]
            {
              (object) fk.DeleteAction
            }));
        }
      }
      if (fk.UpdateAction != ReplicationMode.None)
      {
        stringBuilder.AppendLine();
        stringBuilder.Append("  ON UPDATE ");
        switch (fk.UpdateAction)
        {
          case ReplicationMode.Snapshot:
            stringBuilder.Append("CASCADE");
            break;
          case ReplicationMode.Transactional:
            stringBuilder.Append("SET NULL");
            break;
          case ReplicationMode.Merge:
            stringBuilder.Append("SET DEFAULT");
            break;
          default:
            throw new InvalidOperationException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "Invalid referential action of {0} on update.", new object[1]
            {
              (object) fk.UpdateAction
            }));
        }
      }
      // NOT FOR REPLICATION is left out on Azure even when the key has it set.
      if (serverInfo.Edition != SqlServerEditions.Azure && fk.IsNotForReplication)
      {
        stringBuilder.AppendLine();
        stringBuilder.Append("  NOT FOR REPLICATION");
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// ALTER INDEX name ON schema.object DISABLE, for an index on a table or a view. SQL Server
    /// 2000 has no ALTER INDEX, so that version throws.
    /// </summary>
    private string GenerateDDL_DisableIndex(SqlIndex index, Version serverVersion)
    {
      if (index == null)
        throw new ArgumentNullException("index");
      if (SqlServerVersions.IsSql2000(serverVersion))
        throw new InvalidOperationException("Index disabling is not supported in SQL Server 2000.");
      IDbTableEntity parent = (IDbTableEntity) ((DbEntity) index).Parent;
      SqlTable sqlTable1 = parent as SqlTable;
      ViewEntity sqlView = parent as ViewEntity;
      string name1 = sqlTable1 != null ? sqlTable1.Name : sqlView.Name;
      string schema = sqlTable1 != null ? ((SchemaObject) sqlTable1).GetSchemaName() : ((SchemaObject) sqlView).GetSchemaName();
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("ALTER INDEX ");
      stringBuilder.Append(this.QualifyName(((DbEntity) index).Name));
      stringBuilder.Append(" ON ");
      stringBuilder.Append(this.QualifyName(schema)).Append('.').Append(this.QualifyName(name1));
      stringBuilder.Append(" DISABLE");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Re-enables an index as ALTER INDEX ... REBUILD, adding WITH (SORT_IN_TEMPDB = ON) when
    /// asked, except on Azure.
    /// </summary>
    private string GenerateDDL_RebuildIndex(SqlIndex index, Version serverVersion, SqlServerEditions serverEdition, bool sortInTempDB)
    {
      if (index == null)
        throw new ArgumentNullException("index");
      if (SqlServerVersions.IsSql2000(serverVersion))
        throw new InvalidOperationException("Index rebuilding is not supported in SQL Server 2000.");
      IDbTableEntity parent = (IDbTableEntity) ((DbEntity) index).Parent;
      SqlTable sqlTable1 = parent as SqlTable;
      ViewEntity sqlView = parent as ViewEntity;
      string name1 = sqlTable1 != null ? sqlTable1.Name : sqlView.Name;
      string schema = sqlTable1 != null ? ((SchemaObject) sqlTable1).GetSchemaName() : ((SchemaObject) sqlView).GetSchemaName();
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("ALTER INDEX ");
      stringBuilder.Append(this.QualifyName(((DbEntity) index).Name));
      stringBuilder.Append(" ON ");
      stringBuilder.Append(this.QualifyName(schema)).Append('.').Append(this.QualifyName(name1));
      stringBuilder.Append(" REBUILD");
      if (serverEdition != SqlServerEditions.Azure && sortInTempDB)
        stringBuilder.Append(" WITH (SORT_IN_TEMPDB = ON)");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Primary and unique keys are dropped as constraints under the key's own name (KeyReference),
    /// not the index name. Other indexes use DROP INDEX name ON schema.table on 2005 and later, or
    /// the older DROP INDEX schema.table.name form.
    /// </summary>
    private string GenerateDDL_DropIndex(SqlIndex index, Version serverVersion)
    {
      if (index == null)
        throw new ArgumentNullException("index");
      IDbTableEntity parent = (IDbTableEntity) ((DbEntity) index).Parent;
      SqlTable sqlTable1 = parent as SqlTable;
      ViewEntity sqlView = parent as ViewEntity;
      string name1 = sqlTable1 != null ? sqlTable1.Name : sqlView.Name;
      string schema = sqlTable1 != null ? ((SchemaObject) sqlTable1).GetSchemaName() : ((SchemaObject) sqlView).GetSchemaName();
      StringBuilder stringBuilder = new StringBuilder();
      Index sqlIndex = index as Index;
      if (sqlIndex != null && (sqlIndex.IsPrimaryKey || sqlIndex.IsUniqueKey))
      {
        stringBuilder.Append("ALTER TABLE ");
        stringBuilder.Append(this.QualifyName(schema)).Append('.').Append(this.QualifyName(name1));
        stringBuilder.Append(" DROP CONSTRAINT ");
        stringBuilder.Append(this.QualifyName(((DbEntity) sqlIndex.KeyReference).Name));
      }
      else
      {
        stringBuilder.Append("DROP INDEX ");
        if (SqlServerVersions.IsSql2005OrLater(serverVersion))
        {
          stringBuilder.Append(this.QualifyName(((DbEntity) index).Name));
          stringBuilder.Append(" ON ");
          stringBuilder.Append(this.QualifyName(schema)).Append('.').Append(this.QualifyName(name1));
        }
        else
          stringBuilder.Append(this.QualifyName(schema)).Append('.').Append(this.QualifyName(name1)).Append('.').Append(this.QualifyName(((DbEntity) index).Name));
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Emits the whole index definition in a fixed clause order: the header (ALTER TABLE ... ADD
    /// for primary and unique keys, CREATE ... INDEX otherwise), key columns, INCLUDE, filter, XML
    /// or spatial USING, WITH options and storage ON. Index kinds are told apart by casting to
    /// Index, XmlIndexEntity and SpatialIndex.
    /// </summary>
    private string GenerateDDL_CreateIndex(SqlIndex index, Version serverVersion, SqlServerEditions serverEdition, bool sortInTempDB)
    {
      if (index == null)
        throw new ArgumentNullException("index");
      IDbTableEntity parent = (IDbTableEntity) ((DbEntity) index).Parent;
      SqlTable sqlTable1 = parent as SqlTable;
      ViewEntity sqlView = parent as ViewEntity;
      string name1 = sqlTable1 != null ? sqlTable1.Name : sqlView.Name;
      string schema = sqlTable1 != null ? ((SchemaObject) sqlTable1).GetSchemaName() : ((SchemaObject) sqlView).GetSchemaName();
      StringBuilder stringBuilder = new StringBuilder();
      Index sqlIndex = index as Index;
      XmlIndexEntity sqlXmlIndex = index as XmlIndexEntity;
      SpatialIndex spatialIndex = index as SpatialIndex;
      if (sqlIndex != null && (sqlIndex.IsPrimaryKey || sqlIndex.IsUniqueKey))
      {
        UniqueKey sqlKey = sqlIndex.KeyReference;
        stringBuilder.Append("ALTER TABLE ");
        stringBuilder.Append(this.QualifyName(schema)).Append('.').Append(this.QualifyName(name1));
        stringBuilder.Append(" ADD");
        // System-named keys leave out CONSTRAINT and a name so that the server picks the name.
        if (!sqlKey.IsSystemNamed)
          stringBuilder.Append(" CONSTRAINT ").Append(this.QualifyName(((DbEntity) sqlKey).Name));
        if (sqlIndex.IsPrimaryKey)
          stringBuilder.Append(" PRIMARY KEY");
        else
          stringBuilder.Append(" UNIQUE");
        // Key constraints always state CLUSTERED or NONCLUSTERED explicitly.
        if (sqlIndex.IsClustered)
          stringBuilder.Append(" CLUSTERED");
        else
          stringBuilder.Append(" NONCLUSTERED");
      }
      else
      {
        stringBuilder.Append("CREATE");
        if (sqlIndex != null)
        {
          if (sqlIndex.IsUnique)
            stringBuilder.Append(" UNIQUE");
          if (sqlIndex.IsClustered)
            stringBuilder.Append(" CLUSTERED");
          else
            stringBuilder.Append(" NONCLUSTERED");
        }
        else if (sqlXmlIndex != null)
        {
          if (sqlXmlIndex.IsPrimary)
            stringBuilder.Append(" PRIMARY");
          stringBuilder.Append(" XML");
        }
        stringBuilder.Append(" INDEX ").Append(this.QualifyName(((DbEntity) index).Name));
        stringBuilder.Append(" ON ");
        stringBuilder.Append(this.QualifyName(schema)).Append('.').Append(this.QualifyName(name1));
      }
      stringBuilder.AppendLine();
      stringBuilder.Append("  (");
      int num1 = 0;
      int num2 = 0;
      // Key columns go into the parenthesised list, with ASC or DESC when a sort order is set.
      // Included columns are only counted here (num2) and are written in the INCLUDE clause below.
      for (int index1 = 0; index1 < ((ICollection<IDbEntity>) index.Columns).Count; ++index1)
      {
        IndexColumn sqlIndexedColumn = (IndexColumn) ((IList<IDbEntity>) index.Columns)[index1];
        if (sqlIndexedColumn.IsIncluded)
        {
          ++num2;
        }
        else
        {
          if (num1 > 0)
            stringBuilder.Append(", ");
          stringBuilder.Append(this.QualifyName(((DbEntity) sqlIndexedColumn.Column).Name));
          if (sqlIndexedColumn.SortOrder == SortOrder.Ascending)
            stringBuilder.Append(" ASC");
          else if (sqlIndexedColumn.SortOrder == SortOrder.Descending)
            stringBuilder.Append(" DESC");
          ++num1;
        }
      }
      stringBuilder.Append(')');
      if (num2 > 0)
      {
        stringBuilder.AppendLine();
        stringBuilder.Append("  INCLUDE (");
        int num3 = 0;
        // Stops once every counted included column has been written: with columns A, B (included)
        // and C the output is (A, C) INCLUDE (B), and the scan ends at B.
        for (int index1 = 0; index1 < ((ICollection<IDbEntity>) index.Columns).Count && num2 > 0; ++index1)
        {
          IndexColumn sqlIndexedColumn = (IndexColumn) ((IList<IDbEntity>) index.Columns)[index1];
          if (sqlIndexedColumn.IsIncluded)
          {
            if (num3 > 0)
              stringBuilder.Append(", ");
            stringBuilder.Append(this.QualifyName(((DbEntity) sqlIndexedColumn.Column).Name));
            ++num3;
            --num2;
          }
        }
        stringBuilder.Append(')');
      }
      // A filtered index's predicate is appended verbatim after WHERE.
      if (sqlIndex != null && sqlIndex.HasFilter)
      {
        stringBuilder.AppendLine();
        stringBuilder.Append("  WHERE ");
        stringBuilder.Append(sqlIndex.Filter);
      }
      // Secondary XML indexes name their primary XML index and a kind read from SourceKind: Script
      // writes VALUE, Metadata writes PATH and Archive writes PROPERTY; any other value writes
      // nothing after FOR.
      if (sqlXmlIndex != null && sqlXmlIndex.IsSecondary)
      {
        stringBuilder.AppendLine();
        stringBuilder.Append("  USING XML INDEX ");
        stringBuilder.Append(this.QualifyName(((DbEntity) sqlXmlIndex.PrimaryIndex).Name));
        stringBuilder.Append(" FOR ");
        switch (sqlXmlIndex.Type)
        {
          case SourceKind.Script:
            stringBuilder.Append("VALUE");
            break;
          case SourceKind.Metadata:
            stringBuilder.Append("PATH");
            break;
          case SourceKind.Archive:
            stringBuilder.Append("PROPERTY");
            break;
        }
      }
      // Spatial indexes name their tessellation scheme right after the column list.
      if (spatialIndex != null)
        stringBuilder.Append(" USING ").Append(spatialIndex.TesselationScheme());
      List<string> withOptions = new List<string>();
      // SQL Server 2000 takes the old WITH syntax: bare option names without = ON, and no
      // parentheses around the list.
      bool useShortFormWith = SqlServerVersions.IsSql2000(serverVersion);
      if (sqlIndex != null)
      {
        // FILLFACTOR is written only when positive, and never on Azure.
        if (serverEdition != SqlServerEditions.Azure && sqlIndex.FillFactor > 0)
          withOptions.Add("FILLFACTOR = " + (object) sqlIndex.FillFactor);
        // On SQL Server 2000 a primary or unique key constraint gets only FILLFACTOR here;
        // PAD_INDEX, IGNORE_DUP_KEY and STATISTICS_NORECOMPUTE apply in every other case.
        if (!useShortFormWith || !sqlIndex.IsPrimaryKey && !sqlIndex.IsUniqueKey)
        {
          if (serverEdition != SqlServerEditions.Azure && sqlIndex.IsPadded)
            withOptions.Add(useShortFormWith ? "PAD_INDEX" : "PAD_INDEX = ON");
          if (sqlIndex.IgnoreDupKey)
            withOptions.Add(useShortFormWith ? "IGNORE_DUP_KEY" : "IGNORE_DUP_KEY = ON");
          if (sqlIndex.StatisticsNoRecompute)
            withOptions.Add(useShortFormWith ? "STATISTICS_NORECOMPUTE" : "STATISTICS_NORECOMPUTE = ON");
        }
      }
      else if (sqlXmlIndex != null)
      {
        if (sqlXmlIndex.FillFactor > 0)
          withOptions.Add("FILLFACTOR = " + (object) sqlXmlIndex.FillFactor);
        if (sqlXmlIndex.IsPadded)
          withOptions.Add("PAD_INDEX = ON");
      }
      else if (spatialIndex != null)
      {
        // When SpatialType() returns EncryptionMode.Enabled, a BOUNDING_BOX of four
        // culture-independent numbers (xmin, ymin, xmax, ymax) is added.
        if (spatialIndex.SpatialType() == EncryptionMode.Enabled)
        {
          StringBuilder stringBuilder1 = new StringBuilder("BOUNDING_BOX = (");
          stringBuilder1.Append(spatialIndex.BBoxXMin().ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo)).Append(',');
          stringBuilder1.Append(spatialIndex.BBoxYMin().ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo)).Append(',');
          stringBuilder1.Append(spatialIndex.BBoxXMax().ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo)).Append(',');
          stringBuilder1.Append(spatialIndex.BBoxYMax().ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo)).Append(')');
          withOptions.Add(stringBuilder1.ToString());
        }
        // GRIDS is written only for schemes other than the two auto-grid ones, and only when some
        // density differs from DefinitionFlags.SchemaBound; all four densities are then written in
        // order through GetGridDensityLabel.
        if (spatialIndex.TesselationScheme() != SpatialGridNames.GeometryAutoGrid && spatialIndex.TesselationScheme() != SpatialGridNames.GeographyAutoGrid && (spatialIndex.Density1() != DefinitionFlags.SchemaBound || spatialIndex.Density2() != DefinitionFlags.SchemaBound || (spatialIndex.Density3() != DefinitionFlags.SchemaBound || spatialIndex.Density4() != DefinitionFlags.SchemaBound)))
        {
          StringBuilder stringBuilder1 = new StringBuilder("GRIDS = (");
          stringBuilder1.Append(SqlTypeMap.GetGridDensityLabel(spatialIndex.Density1())).Append(',');
          stringBuilder1.Append(SqlTypeMap.GetGridDensityLabel(spatialIndex.Density2())).Append(',');
          stringBuilder1.Append(SqlTypeMap.GetGridDensityLabel(spatialIndex.Density3())).Append(',');
          stringBuilder1.Append(SqlTypeMap.GetGridDensityLabel(spatialIndex.Density4())).Append(')');
          withOptions.Add(stringBuilder1.ToString());
        }
        // CELLS_PER_OBJECT is written only when it differs from 16.
        if (spatialIndex.CellsPerObject() != 16)
          withOptions.Add("CELLS_PER_OBJECT = " + (object) spatialIndex.CellsPerObject());
        if (serverEdition != SqlServerEditions.Azure && spatialIndex.FillFactor() > 0)
          withOptions.Add("FILLFACTOR = " + (object) spatialIndex.FillFactor());
        if (serverEdition != SqlServerEditions.Azure && spatialIndex.IsPadded())
          withOptions.Add("PAD_INDEX = ON");
        if (spatialIndex.StatisticsNoRecompute())
          withOptions.Add("STATISTICS_NORECOMPUTE = ON");
      }
      if (serverEdition != SqlServerEditions.Azure && sortInTempDB)
        withOptions.Add(useShortFormWith ? "SORT_IN_TEMPDB" : "SORT_IN_TEMPDB = ON");
      // The lock and compression options use the 2005-style syntax, so they are skipped for SQL
      // Server 2000 and for Azure.
      if (!useShortFormWith && serverEdition != SqlServerEditions.Azure)
      {
        if (sqlIndex != null && !sqlIndex.AllowRowLocks || sqlXmlIndex != null && !sqlXmlIndex.AllowRowLocks || spatialIndex != null && !spatialIndex.AllowRowLocks())
          withOptions.Add("ALLOW_ROW_LOCKS = OFF");
        if (sqlIndex != null && !sqlIndex.AllowPageLocks || sqlXmlIndex != null && !sqlXmlIndex.AllowPageLocks || spatialIndex != null && !spatialIndex.AllowPageLocks())
          withOptions.Add("ALLOW_PAGE_LOCKS = OFF");
        IDbEntityCollection dbEntityCollection = (IDbEntityCollection) null;
        // Partitions are read for regular indexes on 2008 or later and for spatial indexes when
        // the major version is at least 12, each only if the Partitions part is supported and
        // loaded.
        if (sqlIndex != null && SqlServerVersions.IsSql2008OrLater(serverVersion))
        {
          if (((DbEntity) sqlIndex).IsPartSupportedAndAvailable("Partitions"))
            dbEntityCollection = sqlIndex.Partitions;
        }
        else if (spatialIndex != null && serverVersion.Major >= 12 && ((DbEntity) spatialIndex).IsPartSupportedAndAvailable("Partitions"))
          dbEntityCollection = spatialIndex.Partitions();
        if (dbEntityCollection != null && ((ICollection<IDbEntity>) dbEntityCollection).Count > 0)
        {
          // Partition ordinals are grouped by GetDataCompression(): SourceRole.Primary maps to
          // NONE, Secondary to ROW and Tertiary to PAGE; any other value throws.
          List<int> intList1 = new List<int>(((ICollection<IDbEntity>) dbEntityCollection).Count);
          List<int> intList2 = new List<int>(((ICollection<IDbEntity>) dbEntityCollection).Count);
          List<int> intList3 = new List<int>(((ICollection<IDbEntity>) dbEntityCollection).Count);
          for (int index1 = 0; index1 < ((ICollection<IDbEntity>) dbEntityCollection).Count; ++index1)
          {
            TablePartition sqlPartition = (TablePartition) ((IList<IDbEntity>) dbEntityCollection)[index1];
            if (sqlPartition.GetDataCompression() == SourceRole.Primary)
              intList1.Add(sqlPartition.GetOrdinal());
            else if (sqlPartition.GetDataCompression() == SourceRole.Secondary)
              intList2.Add(sqlPartition.GetOrdinal());
            else if (sqlPartition.GetDataCompression() == SourceRole.Tertiary)
              intList3.Add(sqlPartition.GetOrdinal());
            else
              throw new InvalidOperationException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "Invalid data compression of '{0}'", new object[1]
              {
                (object) sqlPartition.GetDataCompression()
              }));
          }
          // A setting shared by all partitions gives a single DATA_COMPRESSION option. Mixed
          // settings list ordinals per group: partitions 1 and 2 under Primary and 3 under
          // Tertiary give DATA_COMPRESSION = NONE ON PARTITIONS (1,2) and DATA_COMPRESSION = PAGE
          // ON PARTITIONS (3).
          if (intList1.Count > 0 && intList2.Count == 0 && intList3.Count == 0)
            withOptions.Add("DATA_COMPRESSION = NONE");
          else if (intList2.Count > 0 && intList1.Count == 0 && intList3.Count == 0)
            withOptions.Add("DATA_COMPRESSION = ROW");
          else if (intList3.Count > 0 && intList1.Count == 0 && intList2.Count == 0)
          {
            withOptions.Add("DATA_COMPRESSION = PAGE");
          }
          else
          {
            if (intList1.Count > 0)
            {
              StringBuilder stringBuilder1 = new StringBuilder();
              stringBuilder1.Append("DATA_COMPRESSION = NONE ON PARTITIONS (");
              stringBuilder1.Append(intList1[0]);
              for (int index1 = 1; index1 < intList1.Count; ++index1)
                stringBuilder1.Append(',').Append(intList1[index1]);
              stringBuilder1.Append(')');
              withOptions.Add(stringBuilder1.ToString());
            }
            if (intList2.Count > 0)
            {
              StringBuilder stringBuilder1 = new StringBuilder();
              stringBuilder1.Append("DATA_COMPRESSION = ROW ON PARTITIONS (");
              stringBuilder1.Append(intList2[0]);
              for (int index1 = 1; index1 < intList2.Count; ++index1)
                stringBuilder1.Append(',').Append(intList2[index1]);
              stringBuilder1.Append(')');
              withOptions.Add(stringBuilder1.ToString());
            }
            if (intList3.Count > 0)
            {
              StringBuilder stringBuilder1 = new StringBuilder();
              stringBuilder1.Append("DATA_COMPRESSION = PAGE ON PARTITIONS (");
              stringBuilder1.Append(intList3[0]);
              for (int index1 = 1; index1 < intList3.Count; ++index1)
                stringBuilder1.Append(',').Append(intList3[index1]);
              stringBuilder1.Append(')');
              withOptions.Add(stringBuilder1.ToString());
            }
          }
        }
      }
      // Options are joined with ", ": WITH (FILLFACTOR = 80, PAD_INDEX = ON) normally, and WITH
      // FILLFACTOR = 80, PAD_INDEX on SQL Server 2000.
      if (withOptions.Count > 0)
      {
        stringBuilder.AppendLine();
        stringBuilder.Append("  WITH ");
        if (!useShortFormWith)
          stringBuilder.Append('(');
        for (int index1 = 0; index1 < withOptions.Count; ++index1)
        {
          if (index1 > 0)
            stringBuilder.Append(", ");
          stringBuilder.Append(withOptions[index1]);
        }
        if (!useShortFormWith)
          stringBuilder.Append(')');
      }
      // Storage placement is left out on Azure.
      if (serverEdition != SqlServerEditions.Azure)
      {
        SqlContainedObject sqlDataSpace1 = (SqlContainedObject) null;
        if (sqlIndex != null)
        {
          // The data space may be unknown (not loaded) or its lookup may fail. In that case the ON
          // clause is left out and the index goes to the default storage.
          try
          {
            sqlDataSpace1 = sqlIndex.FileGroup;
          }
          catch (PartNotAvailableException)
          {
          }
          catch (DbEntityNotFoundException)
          {
          }
        }
        else if (spatialIndex != null)
        {
          try
          {
            sqlDataSpace1 = spatialIndex.FileGroup();
          }
          catch (PartNotAvailableException)
          {
          }
          catch (DbEntityNotFoundException)
          {
          }
        }
        // A partition scheme is written as ON scheme (columns), with the partitioning columns
        // ordered by SortOrderIndex and columns whose SortOrderIndex is 0 or less skipped. Two
        // columns with the same SortOrderIndex make SortedList.Add throw.
        PartitionScheme sqlPartitionScheme = sqlDataSpace1 as PartitionScheme;
        FileGroup sqlFilegroup = sqlDataSpace1 as FileGroup;
        if (sqlPartitionScheme != null)
        {
          stringBuilder.AppendLine();
          stringBuilder.Append("  ON ").Append(this.QualifyName(((DbEntity) sqlPartitionScheme).Name));
          SortedList<int, SqlColumn> sortedList = new SortedList<int, SqlColumn>();
          for (int index1 = 0; index1 < ((ICollection<IDbEntity>) index.Columns).Count; ++index1)
          {
            IndexColumn sqlIndexedColumn = (IndexColumn) ((IList<IDbEntity>) index.Columns)[index1];
            if (sqlIndexedColumn.SortOrderIndex > 0)
              sortedList.Add(sqlIndexedColumn.SortOrderIndex, sqlIndexedColumn.Column);
          }
          stringBuilder.Append(" (");
          for (int index1 = 0; index1 < sortedList.Count; ++index1)
          {
            if (index1 > 0)
              stringBuilder.Append(", ");
            stringBuilder.Append(this.QualifyName(((DbEntity) sortedList.Values[index1]).Name));
          }
          stringBuilder.Append(')');
        }
        else if (sqlFilegroup != null && !sqlFilegroup.GetIsDefault())
        {
          // A filegroup is named only when it is not the default one, which needs no ON clause.
          stringBuilder.AppendLine();
          stringBuilder.Append("  ON ").Append(this.QualifyName(((DbEntity) sqlFilegroup).Name));
        }
      }
      return stringBuilder.ToString();
    }

    private string GenerateDDL_AddExtendedProperty(SqlExtendedProperty prop, Version serverVersion, bool checkExistent, ref bool variableDeclared)
    {
      if (prop == null)
        throw new ArgumentNullException("prop");
      if (serverVersion == (Version) null)
        throw new ArgumentNullException("serverVersion");
      StringBuilder stringBuilder = new StringBuilder();
      string name = ((DbEntity) prop).Name;
      ParameterSpec variantKey = prop.Value;
      // A null or DBNull value is passed as NULL and needs no variable.
      bool flag1 = variantKey.Value == null || variantKey.Value == DBNull.Value;
      bool flag2 = false;
      // int values print as plain literals whose type is already int. Other types need the CAST
      // variable, except varchar and nvarchar text that fills the declared Size exactly, Size
      // being in bytes with two per nvarchar character: 'abc' with Size 3 as varchar, or Size 6 as
      // nvarchar, is printed directly.
      if (!flag1 && variantKey.DataType != SqlDataType.Integer)
      {
        flag2 = true;
        if (variantKey.DataType == SqlDataType.VarChar)
        {
          if (((string) variantKey.Value).Length == variantKey.Size)
            flag2 = false;
        }
        else if (variantKey.DataType == SqlDataType.NVarChar && ((string) variantKey.Value).Length * 2 == variantKey.Size)
          flag2 = false;
        // When a directly printed string's collation, carried in Name, equals the database
        // collation, Name is cleared so PrintVariantValue writes no COLLATE clause.
        if (!flag2 && (variantKey.DataType == SqlDataType.Char || variantKey.DataType == SqlDataType.NChar || (variantKey.DataType == SqlDataType.VarChar || variantKey.DataType == SqlDataType.NVarChar)))
        {
          SqlDatabase database = ExtensionsForIDbEntity.FindParent<SqlDatabase>((IDbEntity) prop, "Database");
          if (database.CollationName == variantKey.Name)
          {
            flag2 = false;
            variantKey.Name = (string) null;
          }
        }
      }
      if (flag2)
      {
        if (!variableDeclared)
        {
          stringBuilder.Append("DECLARE @var_value sql_variant");
          variableDeclared = true;
        }
        // Declaring and assigning in one statement needs 2008 or later, and a DECLARE written
        // just above. Older servers, and later properties of the batch, get a separate SET.
        if (serverVersion >= SqlServerVersions.Sql2008Start && stringBuilder.Length > 0)
          stringBuilder.Append(" = ");
        else
          stringBuilder.AppendLine().Append("SET @var_value = ");
        stringBuilder.Append("CAST(");
        stringBuilder.Append(SqlScriptGenerator.PrintVariantValue(variantKey));
        stringBuilder.Append(" AS ");
        stringBuilder.Append(SqlScriptGenerator.PrintVariantDataType(variantKey));
        stringBuilder.Append(")");
        stringBuilder.AppendLine();
      }
      // The level pairs say where the property hangs: none for a database, otherwise the schema
      // (or user before 2005), the table, and the index or constraint.
      List<KeyValuePair<string, string>> levelsForProperty = SqlScriptGenerator.GetLevelsForExtendedProperty(((DbEntity) prop).Parent, serverVersion);
      int num = levelsForProperty == null ? 0 : levelsForProperty.Count;
      // With checkExistent, fn_listextendedproperty is queried with all three level slots, unused
      // ones as NULL, NULL, and the add runs only if @@ROWCOUNT shows that no property of that
      // name exists.
      if (checkExistent)
      {
        stringBuilder.Append("SELECT 1 FROM fn_listextendedproperty(N'").Append(SqlScriptGenerator.DoubleSingleQuotes(name)).Append('\'');
        for (int index = 0; index < 3; ++index)
        {
          if (index < num)
            stringBuilder.Append(", '").Append(levelsForProperty[index].Key).Append("', N'").Append(SqlScriptGenerator.DoubleSingleQuotes(levelsForProperty[index].Value)).Append("'");
          else
            stringBuilder.Append(", NULL, NULL");
        }
        stringBuilder.Append(')').AppendLine().Append("IF @@ROWCOUNT = 0 ");
      }
      // For a property MS_Description on an index of a table on 2005 or later this gives EXEC
      // sp_addextendedproperty N'MS_Description', value, then 'SCHEMA', 'TABLE' and 'INDEX' each
      // followed by its quoted name, with the level list on its own indented line.
      stringBuilder.Append("EXEC sp_addextendedproperty N'").Append(SqlScriptGenerator.DoubleSingleQuotes(name)).Append("', ");
      if (flag1)
        stringBuilder.Append("NULL");
      else if (flag2)
        stringBuilder.Append("@var_value");
      else
        stringBuilder.Append(SqlScriptGenerator.PrintVariantValue(variantKey));
      if (num > 0)
      {
        stringBuilder.Append(',');
        stringBuilder.AppendLine();
        stringBuilder.Append("  ");
        for (int index = 0; index < levelsForProperty.Count; ++index)
        {
          if (index > 0)
            stringBuilder.Append(", ");
          stringBuilder.Append('\'').Append(levelsForProperty[index].Key).Append("', ");
          stringBuilder.Append(this.QualifyName(levelsForProperty[index].Value));
        }
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Doubles each single quote so the text can sit inside a T-SQL string literal: O'Brien becomes
    /// O''Brien. Strings without quotes are returned unchanged, with no new string allocated.
    /// </summary>
    private static string DoubleSingleQuotes(string str)
    {
      if (str.IndexOf('\'') < 0)
        return str;
      return str.Replace("'", "''");
    }

    /// <summary>
    /// Wraps a statement as EXEC sp_executesql N'...' with its quotes doubled, so SELECT 'a'
    /// becomes EXEC sp_executesql N'SELECT ''a'''.
    /// </summary>
    internal static string WrapToExecuteSql(string statement)
    {
      return "EXEC sp_executesql N'" + SqlScriptGenerator.DoubleSingleQuotes(statement) + "'";
    }

    /// <summary>
    /// Returns up to three level-type and name pairs for sp_addextendedproperty and
    /// fn_listextendedproperty, or null for a database-level property. Before SQL Server 2005 the
    /// first level is USER instead of SCHEMA. Entity types other than those listed throw
    /// NotImplementedException.
    /// </summary>
    private static List<KeyValuePair<string, string>> GetLevelsForExtendedProperty(IDbEntity targetEntity, Version serverVersion)
    {
      if (targetEntity == null)
        throw new ArgumentNullException("targetEntity");
      if (serverVersion == (Version) null)
        throw new ArgumentNullException("serverVersion");
      switch (targetEntity.EntityType)
      {
        case "Database":
          return (List<KeyValuePair<string, string>>) null;
        case "Index":
        case "XmlIndex":
        case "SpatialIndex":
        case "ColumnStoreIndex":
          IDbEntity dbEntity = targetEntity;
          SqlTable sqlTable = (SqlTable) dbEntity.Parent;
          List<KeyValuePair<string, string>> keyValuePairList1 = new List<KeyValuePair<string, string>>(3);
          if (serverVersion >= SqlServerVersions.Sql2005Start)
            keyValuePairList1.Add(new KeyValuePair<string, string>("SCHEMA", ((SchemaObject) sqlTable).GetSchemaName()));
          else
            keyValuePairList1.Add(new KeyValuePair<string, string>("USER", ((SchemaObject) sqlTable).GetSchemaName()));
          keyValuePairList1.Add(new KeyValuePair<string, string>("TABLE", sqlTable.Name));
          keyValuePairList1.Add(new KeyValuePair<string, string>("INDEX", dbEntity.Name));
          return keyValuePairList1;
        case "ForeignKey":
        case "CheckConstraint":
          SqlForeignKey sqlConstraint = (SqlForeignKey) targetEntity;
          SqlTable parent = (SqlTable) ((DbEntity) sqlConstraint).Parent;
          List<KeyValuePair<string, string>> keyValuePairList2 = new List<KeyValuePair<string, string>>(3);
          if (serverVersion >= SqlServerVersions.Sql2005Start)
            keyValuePairList2.Add(new KeyValuePair<string, string>("SCHEMA", ((SchemaObject) parent).GetSchemaName()));
          else
            keyValuePairList2.Add(new KeyValuePair<string, string>("USER", ((SchemaObject) parent).GetSchemaName()));
          keyValuePairList2.Add(new KeyValuePair<string, string>("TABLE", ((DbEntity) parent).Name));
          keyValuePairList2.Add(new KeyValuePair<string, string>("CONSTRAINT", ((DbEntity) sqlConstraint).Name));
          return keyValuePairList2;
        default:
          throw new NotImplementedException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "This method is not implemented for entities type of '{0}'.", new object[1]
          {
            (object) targetEntity.EntityType
          }));
      }
    }

    /// <summary>
    /// Writes one property value as a T-SQL literal of its own type. Numbers use the
    /// culture-independent format, bit prints as 0 or 1, dates and times are quoted via
    /// SqlDateTimeFormatter, strings are quoted with doubled quotes and an optional COLLATE taken
    /// from Name, and binary prints as 0x hex. Unhandled types throw InvalidOperationException.
    /// </summary>
    private static string PrintVariantValue(ParameterSpec value)
    {
      switch (value.DataType)
      {
        case SqlDataType.Bit:
          if (!(bool) value.Value)
            return "0";
          return "1";
        case SqlDataType.TinyInt:
          return ((byte) value.Value).ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo);
        case SqlDataType.SmallInt:
          return ((short) value.Value).ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo);
        case SqlDataType.Integer:
          return ((int) value.Value).ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo);
        case SqlDataType.BigInt:
          return ((long) value.Value).ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo);
        case SqlDataType.Decimal:
        case SqlDataType.Numeric:
          return ((SqlDecimal) value.Value).ToString();
        case SqlDataType.Real:
          return ((float) value.Value).ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo);
        case SqlDataType.Float:
          return ((double) value.Value).ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo);
        case SqlDataType.Money:
        case SqlDataType.SmallMoney:
          return ((SqlMoney) value.Value).ToDecimal().ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo);
        case SqlDataType.Time:
          return "'" + ((TimeSpan) value.Value).ToString() + "'";
        case SqlDataType.Date:
          return "'" + SqlDateTimeFormatter.DateToString((DateTime) value.Value) + "'";
        case SqlDataType.SmallDateTime:
        case SqlDataType.DateTime2:
        case SqlDataType.DateTime:
          // Rounding for these date-time types is derived from the data type and its Scale.
          return "'" + SqlDateTimeFormatter.DateTimeToString((DateTime) value.Value, SqlDateTimeFormatter.TimeRoundingFromDataType(value.DataType, value.Scale)) + "'";
        case SqlDataType.DateTimeOffset:
          return "'" + SqlDateTimeFormatter.DateTimeOffsetToString((DateTimeOffset) value.Value, SqlDateTimeFormatter.TimeRoundingFromDataType(value.DataType, value.Scale)) + "'";
        case SqlDataType.UniqueIdentifier:
          return "'" + ((Guid) value.Value).ToString("D") + "'";
        case SqlDataType.VarChar:
        case SqlDataType.Char:
          return "'" + SqlScriptGenerator.DoubleSingleQuotes((string) value.Value) + (string.IsNullOrEmpty(value.Name) ? "'" : "' COLLATE " + value.Name);
        case SqlDataType.NVarChar:
        case SqlDataType.NChar:
          return "N'" + SqlScriptGenerator.DoubleSingleQuotes((string) value.Value) + (string.IsNullOrEmpty(value.Name) ? "'" : "' COLLATE " + value.Name);
        case SqlDataType.VarBinary:
        case SqlDataType.Binary:
          return SqlScriptGenerator.PrintBytes((byte[]) value.Value);
        default:
          throw new InvalidOperationException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "Invalid data type of '{0}' for sql_variant value.", new object[1]
          {
            (object) value.DataType
          }));
      }
    }

    /// <summary>
    /// Writes the CAST target type that matches PrintVariantValue. Size is in bytes, so nchar and
    /// nvarchar halve it (Size 20 gives nvarchar(10)), while char, varchar and the binary types use
    /// it as is.
    /// </summary>
    private static string PrintVariantDataType(ParameterSpec value)
    {
      switch (value.DataType)
      {
        case SqlDataType.Bit:
          return "bit";
        case SqlDataType.TinyInt:
          return "tinyint";
        case SqlDataType.SmallInt:
          return "smallint";
        case SqlDataType.Integer:
          return "int";
        case SqlDataType.BigInt:
          return "bigint";
        case SqlDataType.Decimal:
          return "decimal(" + (object) value.Precision + "," + (object) value.Scale + ")";
        case SqlDataType.Numeric:
          return "numeric(" + (object) value.Precision + "," + (object) value.Scale + ")";
        case SqlDataType.Real:
          return "real";
        case SqlDataType.Float:
          return "float";
        case SqlDataType.SmallMoney:
          return "smallmoney";
        case SqlDataType.Money:
          return "money";
        case SqlDataType.Time:
          return "time(" + (object) value.Scale + ")";
        case SqlDataType.Date:
          return "date";
        case SqlDataType.SmallDateTime:
          return "smalldatetime";
        case SqlDataType.DateTime:
          return "datetime";
        case SqlDataType.DateTime2:
          return "datetime2(" + (object) value.Scale + ")";
        case SqlDataType.DateTimeOffset:
          return "datetimeoffset(" + (object) value.Scale + ")";
        case SqlDataType.UniqueIdentifier:
          return "uniqueidentifier";
        case SqlDataType.VarChar:
          return "varchar(" + (object) value.Size + ")";
        case SqlDataType.VarBinary:
          return "varbinary(" + (object) value.Size + ")";
        case SqlDataType.Char:
          return "char(" + (object) value.Size + ")";
        case SqlDataType.NChar:
          return "nchar(" + (object) (value.Size >> 1) + ")";
        case SqlDataType.NVarChar:
          return "nvarchar(" + (object) (value.Size >> 1) + ")";
        case SqlDataType.Binary:
          return "binary(" + (object) value.Size + ")";
        default:
          throw new InvalidOperationException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "Invalid data type of '{0}' for sql_variant value.", new object[1]
          {
            (object) value.DataType
          }));
      }
    }

    /// <summary>
    /// Upper-case hex literal with two digits per byte: bytes 0x1F and 0xA0 give "0x1FA0", and an
    /// empty array gives "0x". The builder is sized for the full result up front.
    /// </summary>
    private static string PrintBytes(byte[] array)
    {
      StringBuilder stringBuilder = new StringBuilder(2 + array.Length * 2);
      stringBuilder.Append("0x");
      for (int index = 0; index < array.Length; ++index)
      {
        int num = (int) array[index];
        stringBuilder.Append(SqlScriptGenerator.HexDigits[num >> 4 & 15]);
        stringBuilder.Append(SqlScriptGenerator.HexDigits[num & 15]);
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Inserts rows that exist only in the source. The reader flag tells whether the selection
    /// covers every row (Count equals Capacity); one reader serves both as row cursor and as value
    /// reader.
    /// </summary>
    private void GenerateInserts(SqlDataSyncStep_InsertRows step)
    {
      IDbTableEntity table = step.Table;
      SqlTablePair tablePair = (SqlTablePair) step.Result.GetPair();
      IndexSet selection = step.Result.sourceOnlyRange;
      using (IOneSideRecordReader oneSideRecordReader = (IOneSideRecordReader) step.Result.CreateRecordReaderWithOptions(RecordReaderKind.SourceOnly, selection.Count == selection.Capacity))
        this.GenerateInserts(step.Result, table, tablePair, selection, (IRecordReader) oneSideRecordReader, (ISqlValueReader) oneSideRecordReader, step.KeyIndex);
    }

    /// <summary>
    /// Re-inserts rows that GenerateUpdates deleted because their identity changed. They come from
    /// the Different reader without the all-rows flag, and their values are read from its Source
    /// side.
    /// </summary>
    private void GenerateReInserts(SqlDataSyncStep_ReInsertRows step)
    {
      IDbTableEntity table = step.Table;
      SqlTablePair tablePair = (SqlTablePair) step.Result.GetPair();
      IndexSet selection = step.Selection;
      using (ITwoSideRecordReader twoSideRecordReader = (ITwoSideRecordReader) step.Result.CreateRecordReaderWithOptions(RecordReaderKind.Different, false))
      {
        ISqlValueReader valueReader = (ISqlValueReader) twoSideRecordReader.Source;
        this.GenerateInserts(step.Result, table, tablePair, selection, (IRecordReader) twoSideRecordReader, valueReader, step.KeyIndex);
      }
    }

    /// <summary>
    /// Writes INSERT statements for the selected rows. It first decides which columns to write and
    /// whether the column list may be omitted, then builds one print info per written column and
    /// streams the rows, printing each value through its column's delegate. A synced identity
    /// column wraps the inserts in SET IDENTITY_INSERT ON and OFF batches. Values too large for one
    /// statement are deferred and appended after their row in their own batches.
    /// </summary>
    private void GenerateInserts(TableCompareResult compareResult, IDbTableEntity targetTable, SqlTablePair tablePair, IndexSet selectedRows, IRecordReader recordReader, ISqlValueReader valueReader, SqlIndex keyIndex)
    {
      bool allColumnsVisible = false;
      bool flag1 = false;
      bool declaredOneVarchar = false;
      SqlColumnMapping columnMapping = tablePair.ColumnMapping;
      List<SqlColumnPair> sqlColumnPairList = new List<SqlColumnPair>(columnMapping.Count);
      List<SqlColumnPair> sqlColumnPairList1 = new List<SqlColumnPair>(columnMapping.Count);
      List<SqlColumn> sqlColumnList = new List<SqlColumn>(columnMapping.Count);
      SqlDataCompareOptionsStorage compareOptionsStorage = columnMapping.OptionsStorage;
      IDbEntityCollection dbEntityCollection = (IDbEntityCollection) ((IDbEntity) targetTable).GetPart("Columns");
      // Columns with incompatible types or excluded from comparison are dropped entirely. Compared
      // columns define the reader positions; of those, only the columns also marked for sync are
      // written.
      for (int index = 0; index < columnMapping.Count; ++index)
      {
        SqlColumnPair sqlColumnPair = columnMapping[index];
        if ((sqlColumnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) == ColumnPairWarnings.None && compareOptionsStorage.Compare.GetLocalOrDefault((Devart.Compare.IPair) sqlColumnPair))
        {
          sqlColumnPairList.Add(sqlColumnPair);
          if (compareOptionsStorage.Sync.GetLocalOrDefault((Devart.Compare.IPair) sqlColumnPair))
          {
            sqlColumnPairList1.Add(sqlColumnPair);
            sqlColumnList.Add(sqlColumnPair.Target);
            // A synced identity column needs IDENTITY_INSERT, and since SQL Server then requires
            // an explicit column list, it also rules out omitting the list.
            if (sqlColumnPair.Target.IsIdentity)
              flag1 = true;
            if (sqlColumnPair.Target.IsColumnSet)
              declaredOneVarchar = true;
          }
        }
      }
      // The column list can be omitted only if every table column that is not written is a
      // rowguid, identity or timestamp column, or a sparse column while a column set is written
      // and no written sparse column has been seen yet. Any other unwritten column forces the
      // list.
      if (this.settings.OmitColumnList && !flag1)
      {
        allColumnsVisible = true;
        int num = 0;
        int num1 = 0;
        for (int index = 0; index < ((ICollection<IDbEntity>) dbEntityCollection).Count; ++index)
        {
          SqlColumn sqlColumn = (SqlColumn) ((IList<IDbEntity>) dbEntityCollection)[index];
          if (sqlColumnList.Contains(sqlColumn))
          {
            if (sqlColumn.IsSparse)
              ++num1;
          }
          else
          {
            if (sqlColumn.IsRowGuid || sqlColumn.IsIdentity || sqlColumn.DataType == SqlDataType.TimeStamp)
              continue;
            if (sqlColumn.IsSparse)
            {
              if (declaredOneVarchar && num1 == 0)
              {
                ++num;
                continue;
              }
            }
            allColumnsVisible = false;
            break;
          }
        }
        if (allColumnsVisible)
        {
          // Writing both a column set and a sparse column forces the column list as well.
          if (declaredOneVarchar && num1 > 0)
            allColumnsVisible = false;
        }
      }
      string qualified = this.GetTableQualifiedName(targetTable);
      List<SqlScriptGenerator.ValuePrintInfo> valuePrintInfoList = new List<SqlScriptGenerator.ValuePrintInfo>(columnMapping.Count);
      // Without a column list the values must follow table column order: written columns appear in
      // that order and timestamp columns print DEFAULT, while the other unwritten columns allowed
      // above add nothing.
      if (allColumnsVisible)
      {
        for (int index = 0; index < ((ICollection<IDbEntity>) dbEntityCollection).Count; ++index)
        {
          SqlColumn target = (SqlColumn) ((IList<IDbEntity>) dbEntityCollection)[index];
          int num = sqlColumnList.IndexOf(target);
          if (num >= 0)
          {
            SqlColumnPair sqlColumnPair = sqlColumnPairList1[num];
            // The reader index is the pair's position among compared columns, not among written
            // ones: a column that is third in comparison but first in sync reads slot 2.
            int readerIndex = sqlColumnPairList.IndexOf(sqlColumnPair);
            SqlScriptGenerator.ValuePrintInfo printInfo = this.GetPrintInfo(sqlColumnPair.Source, sqlColumnPair.Target, sqlColumnPair.ResultSourceType, sqlColumnPair.ResultTargetType, readerIndex, false, false);
            valuePrintInfoList.Add(printInfo);
          }
          else if (target.DataType == SqlDataType.TimeStamp)
          {
            SqlScriptGenerator.ValuePrintInfo valuePrintInfo = new SqlScriptGenerator.ValuePrintInfo();
            valuePrintInfo.TargetColumn = target;
            valuePrintInfo.ReaderIndex = -1;
            valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_DEFAULT);
            valuePrintInfoList.Add(valuePrintInfo);
          }
        }
      }
      else
      {
        for (int index = 0; index < sqlColumnPairList1.Count; ++index)
        {
          SqlColumnPair sqlColumnPair = sqlColumnPairList1[index];
          int readerIndex = sqlColumnPairList.IndexOf(sqlColumnPair);
          SqlScriptGenerator.ValuePrintInfo printInfo = this.GetPrintInfo(sqlColumnPair.Source, sqlColumnPair.Target, sqlColumnPair.ResultSourceType, sqlColumnPair.ResultTargetType, readerIndex, false, false);
          valuePrintInfoList.Add(printInfo);
        }
      }
      // A cancel during setup leaves the script untouched.
      if (this.isCanceled)
        return;
      bool returnValue = false;
      // num4 is the statement size at which a multi-row statement is closed, and num2 counts the
      // rows in the current statement, capped at 150.
      int num4 = 8000;
      // IDENTITY_INSERT ON gets its own batch before any row, matched by an OFF batch after the
      // last one.
      if (flag1)
      {
        this.scriptConsumer.BeginBatch();
        this.scriptConsumer.BeginStatement();
        this.scriptConsumer.Out("SET IDENTITY_INSERT ").Out(qualified).Out(" ON");
        this.scriptConsumer.EndStatement();
        this.scriptConsumer.EndBatch();
        if (this.isCanceled)
          return;
      }
      // flag2 tracks whether a batch is open, str caches the INSERT header, and num3 counts the
      // rows handled, which is the progress value passed to the consumer.
      bool flag2 = false;
      int num2 = 0;
      string str = (string) null;
      long num3 = 0;
      SqlScriptGenerator.ValuePrintContext context = new SqlScriptGenerator.ValuePrintContext();
      context.Consumer = this.scriptConsumer;
      context.Reader = ((IProvideFastSqlValueReader) valueReader).GetFastValueReader();
      context.Settings = this.settings;
      context.QualifiedTableName = qualified;
      using (IEnumerator<long> enumerator = selectedRows.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          long rowIndex = enumerator.Current;
          recordReader.Position = rowIndex;
          if (this.isCanceled)
            return;
          ++num3;
          // Closes a full statement before another row is added, and the batch too once it reaches
          // PacketSize. While returnValue is false neither happens, because each row closes its
          // own statement below.
          if (num2 > 0 && (this.scriptConsumer.CurrentStatementSize >= num4 || num2 >= 150))
          {
            this.scriptConsumer.EndStatement();
            num2 = 0;
            if (this.scriptConsumer.CurrentBatchSize >= this.settings.PacketSize)
            {
              this.scriptConsumer.OnStepGenProgress(num3);
              this.scriptConsumer.EndBatch();
              flag2 = false;
              if (this.isCanceled)
                return;
            }
          }
          // A new statement starts with the cached header, opening a batch first when none is
          // open.
          if (num2 == 0)
          {
            if (!flag2)
            {
              this.scriptConsumer.BeginBatch();
              flag2 = true;
            }
            this.scriptConsumer.BeginStatement();
            // The header reads INSERT INTO, or INSERT without FullKeywords, then the table, then
            // either a parenthesised column list or a single space, then VALUES; NoWhitespace
            // drops the spaces around the list.
            if (str == null)
            {
              this.queryChunk.Length = 0;
              this.queryChunk.Append(this.settings.FullKeywords ? "INSERT INTO " : "INSERT ").Append(qualified);
              if (allColumnsVisible)
              {
                this.queryChunk.Append(" ");
              }
              else
              {
                this.queryChunk.Append(this.settings.NoWhitespace ? "(" : " (");
                for (int index = 0; index < valuePrintInfoList.Count; ++index)
                {
                  SqlScriptGenerator.ValuePrintInfo valuePrintInfo = valuePrintInfoList[index];
                  if (index > 0)
                    this.queryChunk.Append(this.settings.NoWhitespace ? "," : ", ");
                  this.queryChunk.Append(valuePrintInfo.QualifiedColumnName);
                }
                this.queryChunk.Append(this.settings.NoWhitespace ? ")" : ") ");
              }
              this.queryChunk.Append("VALUES");
              str = this.queryChunk.ToString();
            }
            this.scriptConsumer.Out(str);
            if (!this.settings.NoWhitespace)
            {
              // Headers longer than 160 put the first value tuple on a new indented line; shorter
              // ones keep it on the same line.
              if (this.scriptConsumer.CurrentStatementSize > 160 || returnValue)
                this.scriptConsumer.Out("\r\n  ");
              else
                this.scriptConsumer.Out(" ");
            }
          }
          else
            this.scriptConsumer.Out(this.settings.NoWhitespace ? "," : ",\r\n  ");
          // Each printer writes one value through the shared context, so any value it defers lands
          // in context.ChunkUpload.
          this.scriptConsumer.Out("(");
          for (int index1 = 0; index1 < valuePrintInfoList.Count; ++index1)
          {
            if (index1 > 0)
              this.scriptConsumer.Out(this.settings.NoWhitespace ? "," : ", ");
            SqlScriptGenerator.ValuePrintInfo info = valuePrintInfoList[index1];
            info.Print(ref info, context);
          }
          this.scriptConsumer.Out(")");
          ++num2;
          // With returnValue false every row is a separate statement, and the batch is closed
          // whenever it reaches PacketSize, reporting the rows handled so far.
          if (!returnValue)
          {
            this.scriptConsumer.EndStatement();
            num2 = 0;
            if (this.scriptConsumer.CurrentBatchSize >= this.settings.PacketSize)
            {
              this.scriptConsumer.OnStepGenProgress(num3);
              this.scriptConsumer.EndBatch();
              flag2 = false;
            }
          }
          if (this.isCanceled)
            return;
          // Deferred large values are written after the row is complete. The open statement and
          // batch are closed first so the INSERT runs before the appends that target its row; the
          // WHERE print infos are built once from the key; and each value is then appended in its
          // own batch.
          if (context.ChunkUpload.Count > 0)
          {
            if (this.scriptConsumer.CurrentStatementSize > 0)
            {
              this.scriptConsumer.EndStatement();
              num2 = 0;
            }
            if (this.scriptConsumer.CurrentBatchSize > 0)
            {
              this.scriptConsumer.OnStepGenProgress(num3);
              this.scriptConsumer.EndBatch();
              flag2 = false;
            }
            if (context.WherePrintInfoList == null)
              context.WherePrintInfoList = this.GetPrintInfoListForWhereClause(tablePair, keyIndex);
            for (int index = 0; index < context.ChunkUpload.Count; ++index)
            {
              SqlScriptGenerator.ValuePrintInfo info = context.ChunkUpload[index];
              this.UploadLargeDataByChunks(ref info, context);
              if (this.isCanceled)
                return;
            }
            context.ChunkUpload.Clear();
          }
        }
      }
      // After the last row, whatever statement and batch remain open are closed and the final row
      // count is reported.
      if (num2 > 0)
      {
        this.scriptConsumer.EndStatement();
        num2 = 0;
      }
      if (flag2)
      {
        this.scriptConsumer.OnStepGenProgress(num3);
        this.scriptConsumer.EndBatch();
        flag2 = false;
      }
      if (this.isCanceled)
        return;
      // Written only when the row loop ran to its end without a cancel.
      if (flag1)
      {
        this.scriptConsumer.BeginBatch();
        this.scriptConsumer.BeginStatement();
        this.scriptConsumer.Out("SET IDENTITY_INSERT ").Out(qualified).Out(" OFF");
        this.scriptConsumer.EndStatement();
        this.scriptConsumer.EndBatch();
      }
    }

    /// <summary>
    /// Deletes rows found only in the target, reading their key values from the TargetOnly reader;
    /// the all-rows flag is passed as for inserts.
    /// </summary>
    private void GenerateDeletes(SqlDataSyncStep_DeleteRows step)
    {
      IDbTableEntity table = step.Table;
      SqlTablePair tablePair = (SqlTablePair) step.Result.GetPair();
      IndexSet targetOnly = step.Result.targetOnlyRange;
      SqlIndex keyIndex = step.KeyIndex;
      using (IOneSideRecordReader oneSideRecordReader = (IOneSideRecordReader) step.Result.CreateRecordReaderWithOptions(RecordReaderKind.TargetOnly, targetOnly.Count == targetOnly.Capacity))
        this.GenerateDeletes(step.Result, table, tablePair, targetOnly, (IRecordReader) oneSideRecordReader, (ISqlValueReader) oneSideRecordReader, keyIndex);
    }

    /// <summary>
    /// Each selected row becomes DELETE, or DELETE FROM with FullKeywords, on the table WHERE the
    /// key condition, one statement per row. A batch is opened when none is open, closed once it
    /// reaches PacketSize with the rows handled so far, and any partly filled batch is closed after
    /// the loop.
    /// </summary>
    private void GenerateDeletes(TableCompareResult compareResult, IDbTableEntity targetTable, SqlTablePair tablePair, IndexSet selectedRows, IRecordReader recordReader, ISqlValueReader valueReader, SqlIndex keyIndex)
    {
      // Built before the loop, so a key index with uncompared columns throws before anything is
      // written.
      SqlScriptGenerator.ValuePrintInfo[] infoListForWhereClause = this.GetPrintInfoListForWhereClause(tablePair, keyIndex);
      string qualified = this.GetTableQualifiedName(targetTable);
      string str1 = (this.settings.FullKeywords ? "DELETE FROM " : "DELETE ") + qualified + " WHERE ";
      SqlScriptGenerator.ValuePrintContext context = new SqlScriptGenerator.ValuePrintContext();
      context.Consumer = this.scriptConsumer;
      context.Reader = ((IProvideFastSqlValueReader) valueReader).GetFastValueReader();
      context.Settings = this.settings;
      context.QualifiedTableName = qualified;
      long num = 0;
      using (IEnumerator<long> enumerator = selectedRows.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          long rowIndex = enumerator.Current;
          recordReader.Position = rowIndex;
          if (this.isCanceled)
            return;
          ++num;
          if (this.scriptConsumer.CurrentBatchSize == 0)
            this.scriptConsumer.BeginBatch();
          this.scriptConsumer.BeginStatement();
          this.scriptConsumer.Out(str1);
          this.PrintWhereCondition(infoListForWhereClause, context);
          this.scriptConsumer.EndStatement();
          if (this.scriptConsumer.CurrentBatchSize >= this.settings.PacketSize)
          {
            this.scriptConsumer.OnStepGenProgress(num);
            this.scriptConsumer.EndBatch();
          }
          if (this.isCanceled)
            return;
        }
      }
      if (this.scriptConsumer.CurrentBatchSize <= 0)
        return;
      this.scriptConsumer.OnStepGenProgress(num);
      this.scriptConsumer.EndBatch();
    }

    /// <summary>
    /// Updates rows that exist on both sides but differ, read through the Different reader; returns
    /// the re-insert step produced, if any.
    /// </summary>
    private SqlDataSyncStep_ReInsertRows GenerateUpdates(SqlDataSyncStep_UpdateRows step)
    {
      IDbTableEntity table = step.Table;
      SqlTablePair tablePair = (SqlTablePair) step.Result.GetPair();
      IndexSet keys = step.Result.differentRange;
      using (ITwoSideRecordReader twoSideRecordReader = (ITwoSideRecordReader) ((TableCompareResult) step.Result).CreateRecordReaderWithOptions(RecordReaderKind.Different, keys.Count == keys.Capacity))
      {
        SqlIndex keyIndex = step.KeyIndex;
        return this.GenerateUpdates(step.Result, table, tablePair, keys, twoSideRecordReader, keyIndex);
      }
    }

    /// <summary>
    /// For each differing row, writes UPDATE table SET col=value, ... WHERE key for only the synced
    /// columns that differ, or nothing when none differ. When the synced identity column differs,
    /// the row is deleted instead and recorded in the returned step's selection, since SQL Server
    /// does not allow updating an identity column. Large values are deferred and appended as in
    /// inserts. Returns null when no row was deleted, or on cancel.
    /// </summary>
    private SqlDataSyncStep_ReInsertRows GenerateUpdates(TableCompareResult compareResult, IDbTableEntity targetTable, SqlTablePair tablePair, IndexSet selectedRows, ITwoSideRecordReader recordReader, SqlIndex keyIndex)
    {
      List<SqlScriptGenerator.ValuePrintInfo> valuePrintInfoList = new List<SqlScriptGenerator.ValuePrintInfo>(tablePair.ColumnMapping.Count);
      SqlColumnMapping columnMapping = tablePair.ColumnMapping;
      SqlDataCompareOptionsStorage compareOptionsStorage = columnMapping.OptionsStorage;
      List<SqlColumnPair> sqlColumnPairList1 = new List<SqlColumnPair>(columnMapping.Count);
      List<SqlColumnPair> sqlColumnPairList2 = new List<SqlColumnPair>(columnMapping.Count);
      // Position of the synced identity column among the print infos, or -1; with several identity
      // columns, the last one wins.
      int num1 = -1;
      for (int index = 0; index < columnMapping.Count; ++index)
      {
        SqlColumnPair sqlColumnPair = columnMapping[index];
        if ((sqlColumnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) == ColumnPairWarnings.None && compareOptionsStorage.Compare.GetLocalOrDefault((Devart.Compare.IPair) sqlColumnPair))
        {
          sqlColumnPairList1.Add(sqlColumnPair);
          if (compareOptionsStorage.Sync.GetLocalOrDefault((Devart.Compare.IPair) sqlColumnPair))
            sqlColumnPairList2.Add(sqlColumnPair);
        }
      }
      for (int index = 0; index < sqlColumnPairList2.Count; ++index)
      {
        SqlColumnPair sqlColumnPair = sqlColumnPairList2[index];
        int readerIndex = sqlColumnPairList1.IndexOf(sqlColumnPair);
        SqlScriptGenerator.ValuePrintInfo printInfo = this.GetPrintInfo(sqlColumnPair.Source, sqlColumnPair.Target, sqlColumnPair.ResultSourceType, sqlColumnPair.ResultTargetType, readerIndex, false, false);
        valuePrintInfoList.Add(printInfo);
        if (printInfo.TargetColumn.IsIdentity)
          num1 = index;
      }
      SqlScriptGenerator.ValuePrintInfo[] valuePrintInfos = this.GetPrintInfoListForWhereClause(tablePair, keyIndex);
      string str1 = this.GetTableQualifiedName(targetTable);
      string str2 = "UPDATE " + str1 + " SET ";
      string str3 = (this.settings.FullKeywords ? "DELETE FROM " : "DELETE ") + str1 + " WHERE ";
      SqlScriptGenerator.ValuePrintContext context = new SqlScriptGenerator.ValuePrintContext();
      context.Consumer = this.scriptConsumer;
      context.Reader = ((IProvideFastSqlValueReader) recordReader.Source).GetFastValueReader();
      context.Settings = this.settings;
      context.QualifiedTableName = str1;
      context.WherePrintInfoList = valuePrintInfos;
      long num2 = 0;
      SqlDataSyncStep_ReInsertRows recordsInsertRow = (SqlDataSyncStep_ReInsertRows) null;
      using (IEnumerator<long> enumerator = selectedRows.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          long rowIndex = enumerator.Current;
          ((IRecordReader) recordReader).Position = rowIndex;
          if (this.isCanceled)
            return (SqlDataSyncStep_ReInsertRows) null;
          ++num2;
          // When the identity value differs, the row gets DELETE ... WHERE key and its index is
          // set in the re-insert selection, so the later re-insert step inserts it again with the
          // source values.
          bool flag = false;
          if (num1 >= 0)
            flag = recordReader.IsColumnDifferent(valuePrintInfoList[num1].ReaderIndex);
          if (flag)
          {
            if (recordsInsertRow == null)
            {
              recordsInsertRow = new SqlDataSyncStep_ReInsertRows();
              // The selection has the same capacity as the differing-rows set, so row indexes
              // carry over directly.
              recordsInsertRow.Selection = new IndexSet(selectedRows.Capacity, false);
            }
            recordsInsertRow.Selection.SetIndex(rowIndex, true);
            if (this.scriptConsumer.CurrentBatchSize == 0)
              this.scriptConsumer.BeginBatch();
            if (this.scriptConsumer.CurrentStatementSize == 0)
              this.scriptConsumer.BeginStatement();
            this.scriptConsumer.Out(str3);
            this.PrintWhereCondition(valuePrintInfos, context);
          }
          else
          {
            // num3 counts the assignments written: the first one opens a batch and statement when
            // needed and writes the UPDATE header, and later ones are separated by commas.
            int num3 = 0;
            for (int index = 0; index < valuePrintInfoList.Count; ++index)
            {
              SqlScriptGenerator.ValuePrintInfo info = valuePrintInfoList[index];
              if (recordReader.IsColumnDifferent(info.ReaderIndex))
              {
                if (num3 == 0)
                {
                  if (this.scriptConsumer.CurrentBatchSize == 0)
                    this.scriptConsumer.BeginBatch();
                  if (this.scriptConsumer.CurrentStatementSize == 0)
                    this.scriptConsumer.BeginStatement();
                  this.scriptConsumer.Out(str2);
                }
                else
                  this.scriptConsumer.Out(", ");
                this.scriptConsumer.Out(info.QualifiedColumnName).Out("=");
                info.Print(ref info, context);
                ++num3;
              }
            }
            if (num3 > 0)
            {
              this.scriptConsumer.Out(" WHERE ");
              this.PrintWhereCondition(valuePrintInfos, context);
              // Once WHERE is printed, deferred values are uploaded; the statement and batch are
              // closed first so the UPDATE runs before the appends.
              if (context.ChunkUpload.Count > 0)
              {
                if (this.scriptConsumer.CurrentStatementSize > 0)
                  this.scriptConsumer.EndStatement();
                if (this.scriptConsumer.CurrentBatchSize > 0)
                {
                  this.scriptConsumer.OnStepGenProgress(num2);
                  this.scriptConsumer.EndBatch();
                }
                if (this.isCanceled)
                  return (SqlDataSyncStep_ReInsertRows) null;
                for (int index = 0; index < context.ChunkUpload.Count; ++index)
                {
                  SqlScriptGenerator.ValuePrintInfo info = context.ChunkUpload[index];
                  this.UploadLargeDataByChunks(ref info, context);
                  if (this.isCanceled)
                    return (SqlDataSyncStep_ReInsertRows) null;
                }
                context.ChunkUpload.Clear();
              }
            }
          }
          // Each row ends its statement here, and the batch is closed once it reaches PacketSize.
          if (this.scriptConsumer.CurrentStatementSize > 0)
            this.scriptConsumer.EndStatement();
          if (this.scriptConsumer.CurrentBatchSize >= this.settings.PacketSize)
          {
            this.scriptConsumer.OnStepGenProgress(num2);
            this.scriptConsumer.EndBatch();
          }
          if (this.isCanceled)
            return (SqlDataSyncStep_ReInsertRows) null;
        }
      }
      if (this.scriptConsumer.CurrentBatchSize > 0)
      {
        this.scriptConsumer.OnStepGenProgress(num2);
        this.scriptConsumer.EndBatch();
      }
      return recordsInsertRow;
    }

    /// <summary>
    /// Writes col=value for each key column joined by AND, in parentheses only when there is more
    /// than one column: (Id=5 AND Code=N'x') versus Id=5. ColumnCondition is the quoted column name
    /// or, for large key columns, a BINARY_CHECKSUM expression.
    /// </summary>
    private void PrintWhereCondition(SqlScriptGenerator.ValuePrintInfo[] infoList, SqlScriptGenerator.ValuePrintContext context)
    {
      if (infoList.Length > 1)
        this.scriptConsumer.Out("(");
      for (int index = 0; index < infoList.Length; ++index)
      {
        if (index > 0)
          this.scriptConsumer.Out(" AND ");
        SqlScriptGenerator.ValuePrintInfo info = infoList[index];
        this.scriptConsumer.Out(info.ColumnCondition).Out("=");
        info.Print(ref info, context);
      }
      if (infoList.Length <= 1)
        return;
      this.scriptConsumer.Out(")");
    }

    /// <summary>
    /// Appends one deferred large value to an already written row in its own batch, finding the row
    /// through the WHERE print infos in the context. Text, ntext and image use a text pointer and
    /// UPDATETEXT with insert offset NULL and delete length 0, which appends; other types use
    /// .WRITE with NULL offset and length, which also appends. The value is read again at the
    /// reader's current row, so this must run before the reader moves on.
    /// </summary>
    private void UploadLargeDataByChunks(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      context.Consumer.BeginBatch();
      if (info.IsDeprecatedLobType)
      {
        context.Consumer.BeginStatement();
        context.Consumer.Out("DECLARE @ptrval binary(16)");
        context.Consumer.EndStatement();
        context.Consumer.BeginStatement();
        context.Consumer.Out("SELECT @ptrval = TEXTPTR(").Out(info.QualifiedColumnName).Out(") FROM ").Out(context.QualifiedTableName).Out(" WHERE ");
        this.PrintWhereCondition(context.WherePrintInfoList, context);
        context.Consumer.EndStatement();
        context.Consumer.BeginStatement();
        context.Consumer.Out("UPDATETEXT ").Out(context.QualifiedTableName).Out(".").Out(info.QualifiedColumnName).Out(" @ptrval NULL 0");
        context.Consumer.Out(this.settings.NoWhitespace ? " " : "\r\n");
        this.PrintLargeValue(ref info, context);
        context.Consumer.EndStatement();
      }
      else
      {
        context.Consumer.BeginStatement();
        context.Consumer.Out("UPDATE ").Out(context.QualifiedTableName).Out(" SET ").Out(info.QualifiedColumnName).Out(".WRITE(");
        if (!this.settings.NoWhitespace)
          context.Consumer.Out("\r\n");
        this.PrintLargeValue(ref info, context);
        if (!this.settings.NoWhitespace)
          context.Consumer.Out("\r\n");
        context.Consumer.Out(", NULL, NULL) WHERE ");
        this.PrintWhereCondition(context.WherePrintInfoList, context);
        context.Consumer.EndStatement();
      }
      context.Consumer.EndBatch();
    }

    /// <summary>
    /// Schema and name, each quoted and joined with a dot. Only tables and views are accepted;
    /// anything else throws ArgumentException.
    /// </summary>
    private string GetTableQualifiedName(IDbTableEntity targetTable)
    {
      SqlTable sqlTable = targetTable as SqlTable;
      ViewEntity sqlView = targetTable as ViewEntity;
      string qualifiedName1;
      if (sqlTable != null)
        qualifiedName1 = this.QualifyName(((SchemaObject) sqlTable).GetSchemaName()) + "." + this.QualifyName(((DbEntity) sqlTable).Name);
      else if (sqlView != null)
        qualifiedName1 = this.QualifyName(((SchemaObject) sqlView).GetSchemaName()) + "." + this.QualifyName(((DbEntity) sqlView).Name);
      else
        throw new ArgumentException("Only SqlTable and ViewEntity are supported.", "targetTable");
      return qualifiedName1;
    }

    /// <summary>
    /// Chooses the columns that identify a row in WHERE clauses. With a key index, all its
    /// non-included columns must be compared columns, matched in mapping order, or it throws;
    /// without one, the compared columns flagged IsKey are used. Each chosen column gets a print
    /// info over its target column at its reader position.
    /// </summary>
    private SqlScriptGenerator.ValuePrintInfo[] GetPrintInfoListForWhereClause(SqlTablePair tablePair, SqlIndex keyIndex)
    {
      List<SqlColumn> sqlColumnList = (List<SqlColumn>) null;
      List<KeyValuePair<SqlColumnPair, int>> keyValuePairList = new List<KeyValuePair<SqlColumnPair, int>>();
      if (keyIndex != null)
      {
        sqlColumnList = new List<SqlColumn>();
        IDbEntityCollection indexedColumns = keyIndex.Columns;
        for (int index = 0; index < ((ICollection<IDbEntity>) indexedColumns).Count; ++index)
        {
          IndexColumn sqlIndexedColumn = (IndexColumn) ((IList<IDbEntity>) indexedColumns)[index];
          if (!sqlIndexedColumn.IsIncluded)
          {
            SqlColumn column = sqlIndexedColumn.Column;
            sqlColumnList.Add(column);
          }
        }
      }
      SqlDataCompareOptionsStorage optionsStorage = tablePair.Owner.OptionsStorage;
      // num1 is the reader position; it advances for every compared column, whether chosen or not.
      int num1 = 0;
      for (int index = 0; index < tablePair.ColumnMapping.Count; ++index)
      {
        SqlColumnPair sqlColumnPair = tablePair.ColumnMapping[index];
        if ((sqlColumnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) == ColumnPairWarnings.None && optionsStorage.Compare.GetLocalOrDefault((Devart.Compare.IPair) sqlColumnPair))
        {
          if (sqlColumnList != null)
          {
            int num2 = sqlColumnList.IndexOf(sqlColumnPair.Target);
            if (num2 >= 0)
            {
              keyValuePairList.Add(new KeyValuePair<SqlColumnPair, int>(sqlColumnPair, num1));
              // Matched columns are removed, so any left at the end are exactly the index columns
              // that were not compared.
              sqlColumnList.RemoveAt(num2);
            }
          }
          else if (optionsStorage.IsKey.GetLocalOrDefault((Devart.Compare.IPair) sqlColumnPair))
            keyValuePairList.Add(new KeyValuePair<SqlColumnPair, int>(sqlColumnPair, num1));
          ++num1;
        }
      }
      if (sqlColumnList != null && sqlColumnList.Count != 0)
        throw new InvalidOperationException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "The index {0} cannot be used to delete rows from {1}, because some columns were not included into comparison.", new object[2]
        {
          (object) this.QualifyName(((DbEntity) keyIndex).Name),
          (object) this.GetTableQualifiedName(tablePair.Target)
        }));
      SqlScriptGenerator.ValuePrintInfo[] infoArray = new SqlScriptGenerator.ValuePrintInfo[keyValuePairList.Count];
      for (int index = 0; index < infoArray.Length; ++index)
      {
        KeyValuePair<SqlColumnPair, int> keyValuePair = keyValuePairList[index];
        SqlColumnPair key = keyValuePair.Key;
        int readerIndex = keyValuePairList[index].Value;
        // Source and target are both the target column and type, and the info is marked as a
        // condition value, so GetPrintInfo switches large key columns to checksum printing when
        // IsKey is set.
        infoArray[index] = this.GetPrintInfo(key.Target, key.Target, key.ResultTargetType, key.ResultTargetType, readerIndex, true, optionsStorage.IsKey.GetLocalOrDefault((Devart.Compare.IPair) key));
      }
      return infoArray;
    }

    /// <summary>
    /// Decides once per column how its values are printed: the printer delegate from the source
    /// type, the scale cap and time rounding from the target type, and extras such as CAST
    /// wrappers, collation, checksum conditions, wrapping and chunked appending. Null values print
    /// as the NULL text set here.
    /// </summary>
    private SqlScriptGenerator.ValuePrintInfo GetPrintInfo(SqlColumn sourceColumn, SqlColumn targetColumn, SqlDataTypeDescriptor sourceType, SqlDataTypeDescriptor targetType, int readerIndex, bool valueForCondition, bool isComparisonKey)
    {
      SqlScriptGenerator.ValuePrintInfo valuePrintInfo = new SqlScriptGenerator.ValuePrintInfo();
      valuePrintInfo.SourceColumn = sourceColumn;
      valuePrintInfo.TargetColumn = targetColumn;
      valuePrintInfo.SourceType = sourceType;
      valuePrintInfo.TargetType = targetType;
      valuePrintInfo.ReaderIndex = readerIndex;
      valuePrintInfo.NULL = "NULL";
      valuePrintInfo.MaxScale = int.MaxValue;
      valuePrintInfo.TimeRounding = TimeRoundingDegree.None;
      valuePrintInfo.QualifiedColumnName = this.QualifyName(((DbEntity) targetColumn).Name);
      valuePrintInfo.ColumnCondition = valuePrintInfo.QualifiedColumnName;
      valuePrintInfo.IsCondition = valueForCondition;
      valuePrintInfo.IsComparisonKey = isComparisonKey;
      valuePrintInfo.CanAppendData = false;
      switch (sourceType.Type)
      {
        case SqlDataType.Bit:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_Bit);
          break;
        case SqlDataType.TinyInt:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_TinyInt);
          break;
        case SqlDataType.SmallInt:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_SmallInt);
          break;
        case SqlDataType.Integer:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_Int);
          break;
        case SqlDataType.BigInt:
        case SqlDataType.TimeStamp:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_BigInt);
          break;
        case SqlDataType.Decimal:
        case SqlDataType.Numeric:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_Decimal);
          // A non-negative target scale caps the printed fraction digits; otherwise MaxScale stays
          // at int.MaxValue, which means no cap.
          if (targetType.Scale >= 0)
            valuePrintInfo.MaxScale = targetType.Scale;
          break;
        case SqlDataType.Real:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_Real);
          if (targetType.Scale >= 0)
            valuePrintInfo.MaxScale = targetType.Scale;
          break;
        case SqlDataType.Float:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_Float);
          if (targetType.Scale >= 0)
            valuePrintInfo.MaxScale = targetType.Scale;
          break;
        case SqlDataType.Money:
        case SqlDataType.SmallMoney:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_Money);
          if (targetType.Scale >= 0)
            valuePrintInfo.MaxScale = targetType.Scale;
          break;
        case SqlDataType.Time:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_TimeSpan);
          valuePrintInfo.TimeRounding = SqlDateTimeFormatter.TimeRoundingFromDataType(targetType.Type, targetType.Scale);
          break;
        case SqlDataType.Date:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_Date);
          break;
        case SqlDataType.SmallDateTime:
        case SqlDataType.DateTime2:
        case SqlDataType.DateTime:
          // A date-time copied into a time column prints only its time of day.
          valuePrintInfo.Print = targetType.Type == SqlDataType.Time ? new SqlScriptGenerator.ValuePrinter(this.PrintValue_Time_of_DateTime) : new SqlScriptGenerator.ValuePrinter(this.PrintValue_DateTime);
          valuePrintInfo.TimeRounding = SqlDateTimeFormatter.TimeRoundingFromDataType(targetType.Type, targetType.Scale);
          break;
        case SqlDataType.DateTimeOffset:
          valuePrintInfo.Print = targetType.Type == SqlDataType.Time ? new SqlScriptGenerator.ValuePrinter(this.PrintValue_Time_of_DateTimeOffset) : new SqlScriptGenerator.ValuePrinter(this.PrintValue_DateTimeOffset);
          valuePrintInfo.TimeRounding = SqlDateTimeFormatter.TimeRoundingFromDataType(targetType.Type, targetType.Scale);
          break;
        case SqlDataType.UniqueIdentifier:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_GUID);
          break;
        case SqlDataType.Variant:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_Variant);
          break;
        case SqlDataType.Image:
        case SqlDataType.VarBinary:
        case SqlDataType.Binary:
          valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_BinaryString);
          // Appending in pieces is possible only for max-length targets (MaxLength of at least
          // int.MaxValue) that are neither FILESTREAM nor CLR columns.
          valuePrintInfo.CanAppendData = !targetColumn.IsFileStream && targetColumn.DataType != SqlDataType.CLR && targetColumn.MaxLength >= (long) int.MaxValue;
          valuePrintInfo.IsDeprecatedLobType = sourceType.Type == SqlDataType.Image;
          break;
        case SqlDataType.Text:
        case SqlDataType.NText:
        case SqlDataType.Char:
        case SqlDataType.VarChar:
        case SqlDataType.NChar:
        case SqlDataType.NVarChar:
        case SqlDataType.XML:
        case SqlDataType.SysName:
          // Text copied into a uniqueidentifier column is parsed and printed again as a GUID.
          valuePrintInfo.Print = targetType.Type != SqlDataType.UniqueIdentifier ? new SqlScriptGenerator.ValuePrinter(this.PrintValue_CharString) : new SqlScriptGenerator.ValuePrinter(this.PrintValue_StringToGUID);
          valuePrintInfo.CanAppendData = targetColumn.DataType != SqlDataType.XML && targetColumn.DataType != SqlDataType.CLR && targetColumn.MaxLength >= (long) int.MaxValue;
          valuePrintInfo.IsDeprecatedLobType = sourceType.Type == SqlDataType.Text || sourceType.Type == SqlDataType.NText;
          break;
      }
      // When the target is sql_variant but the source is not, the value is wrapped as CAST(value
      // AS sourcetype) so the variant keeps the source type; the variable-length, xml and
      // timestamp types listed are not cast. String sources also force ANSI or Unicode literals to
      // match their own type.
      if (targetType.Type == SqlDataType.Variant && sourceType.Type != SqlDataType.Variant)
      {
        if (sourceType.Type != SqlDataType.VarChar && sourceType.Type != SqlDataType.NVarChar && (sourceType.Type != SqlDataType.Text && sourceType.Type != SqlDataType.NText) && (sourceType.Type != SqlDataType.VarBinary && sourceType.Type != SqlDataType.Image && (sourceType.Type != SqlDataType.XML && sourceType.Type != SqlDataType.TimeStamp)))
        {
          valuePrintInfo.Prefix = "CAST(";
          valuePrintInfo.Suffix = " AS " + SqlScriptGenerator.PrintDataType(sourceType) + ")";
        }
        if (sourceType.Type == SqlDataType.Char || sourceType.Type == SqlDataType.VarChar || sourceType.Type == SqlDataType.Text)
          valuePrintInfo.ForceANSI = true;
        else if (sourceType.Type == SqlDataType.NChar || sourceType.Type == SqlDataType.NVarChar || sourceType.Type == SqlDataType.NText)
          valuePrintInfo.ForceUnicode = true;
        // A source collation that differs from the database's is kept by a COLLATE suffix.
        if (!string.IsNullOrEmpty(sourceType.Collation))
        {
          SqlDatabase database = ExtensionsForIDbEntity.FindParent<SqlDatabase>((IDbEntity) targetColumn, "Database");
          if (database.CollationName != sourceType.Collation)
            valuePrintInfo.Suffix = (valuePrintInfo.Suffix ?? string.Empty) + " COLLATE " + sourceType.Collation;
        }
      }
      // Key columns in a WHERE clause whose source can hold int.MaxValue bytes or more are
      // compared as BINARY_CHECKSUM(column) against a checksum from the reader, without any cast.
      if (valueForCondition && isComparisonKey && sourceType.MaxBytes >= (long) int.MaxValue)
      {
        valuePrintInfo.Prefix = (string) null;
        valuePrintInfo.Suffix = (string) null;
        valuePrintInfo.Print = new SqlScriptGenerator.ValuePrinter(this.PrintValue_Checksum);
        valuePrintInfo.ColumnCondition = "BINARY_CHECKSUM(" + valuePrintInfo.QualifiedColumnName + ")";
      }
      // XML targets never wrap long strings; other columns follow the StringWrap setting.
      valuePrintInfo.StringWrap = targetType.Type == SqlDataType.XML ? false : this.settings.StringWrap;
      // Chunked appends are turned off by NoChunkUpdates, and on Azure for text, ntext and image.
      if (valuePrintInfo.CanAppendData)
        valuePrintInfo.CanAppendData = !this.settings.NoChunkUpdates && (this.settings.ServerInfo.Edition != SqlServerEditions.Azure || !valuePrintInfo.IsDeprecatedLobType);
      // Real and float targets get an E0 suffix on numbers so the literal is read as float.
      if (targetType.Type == SqlDataType.Float || targetType.Type == SqlDataType.Real)
        valuePrintInfo.TargetIsApproxNumber = true;
      return valuePrintInfo;
    }

    /// <summary>
    /// T-SQL type name for a descriptor, used in CAST suffixes. Variable-length types print (max)
    /// when MaxBytes reaches int.MaxValue and their MaxLength otherwise, and timestamp prints as
    /// rowversion. Unknown types throw.
    /// </summary>
    internal static string PrintDataType(SqlDataTypeDescriptor type)
    {
      switch (type.Type)
      {
        case SqlDataType.Bit:
          return "bit";
        case SqlDataType.TinyInt:
          return "tinyint";
        case SqlDataType.SmallInt:
          return "smallint";
        case SqlDataType.Integer:
          return "int";
        case SqlDataType.BigInt:
          return "bigint";
        case SqlDataType.Decimal:
          return "decimal(" + (object) type.Precision + "," + (object) type.Scale + ")";
        case SqlDataType.Numeric:
          return "numeric(" + (object) type.Precision + "," + (object) type.Scale + ")";
        case SqlDataType.Real:
          return "real";
        case SqlDataType.Float:
          return "float";
        case SqlDataType.SmallMoney:
          return "smallmoney";
        case SqlDataType.Money:
          return "money";
        case SqlDataType.Time:
          return "time(" + (object) type.Scale + ")";
        case SqlDataType.Date:
          return "date";
        case SqlDataType.SmallDateTime:
          return "smalldatetime";
        case SqlDataType.DateTime:
          return "datetime";
        case SqlDataType.DateTime2:
          return "datetime2(" + (object) type.Scale + ")";
        case SqlDataType.DateTimeOffset:
          return "datetimeoffset(" + (object) type.Scale + ")";
        case SqlDataType.UniqueIdentifier:
          return "uniqueidentifier";
        case SqlDataType.Char:
          return "char(" + (object) type.MaxLength + ")";
        case SqlDataType.VarChar:
          if (type.MaxBytes >= (long) int.MaxValue)
            return "varchar(max)";
          return "varchar(" + (object) type.MaxLength + ")";
        case SqlDataType.Text:
          return "text";
        case SqlDataType.NText:
          return "ntext";
        case SqlDataType.Binary:
          return "binary(" + (object) type.MaxLength + ")";
        case SqlDataType.VarBinary:
          if (type.MaxBytes >= (long) int.MaxValue)
            return "varbinary(max)";
          return "varbinary(" + (object) type.MaxLength + ")";
        case SqlDataType.Image:
          return "image";
        case SqlDataType.TimeStamp:
          return "rowversion";
        case SqlDataType.Variant:
          return "sql_variant";
        case SqlDataType.NChar:
          return "nchar(" + (object) type.MaxLength + ")";
        case SqlDataType.NVarChar:
          if (type.MaxBytes >= (long) int.MaxValue)
            return "nvarchar(max)";
          return "nvarchar(" + (object) type.MaxLength + ")";
        case SqlDataType.SysName:
          return "sysname";
        case SqlDataType.XML:
          return "xml";
        default:
          throw new InvalidOperationException(string.Format((IFormatProvider) CultureInfo.InvariantCulture, "Unexpected data type of '{0}'.", new object[1]
          {
            (object) type.Type
          }));
      }
    }

    /// <summary>
    /// Writes the DEFAULT keyword; used for timestamp columns when the column list is omitted,
    /// which have no reader index.
    /// </summary>
    private void PrintValue_DEFAULT(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      context.Consumer.Out("DEFAULT");
    }

    /// <summary>
    /// Bit values are 0 or 1 and print straight from PrintedNumbers.
    /// </summary>
    private void PrintValue_Bit(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        byte index = context.Reader.Fast_GetBit(info.ReaderIndex);
        context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[(int) index]);
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    private void PrintValue_TinyInt(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        byte index = context.Reader.Fast_GetTinyInt(info.ReaderIndex);
        context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[(int) index]);
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// A negative value prints a minus and then its magnitude; -32768 is handled because the value
    /// is widened to int first. Above 999 two groups are written, so 12345 gives "12" + "345".
    /// </summary>
    private void PrintValue_SmallInt(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        int index = (int) context.Reader.Fast_GetSmallInt(info.ReaderIndex);
        if (index < 0)
        {
          index = -index;
          context.Consumer.Out("-");
        }
        if (index < 1000)
        {
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[index]);
        }
        else
        {
          int index1 = index / 1000;
          int index2 = index % 1000;
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[index1]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index2]);
        }
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// int.MinValue is written as fixed text because negating it overflows. Magnitudes below a
    /// billion split into up to three groups, so 1234567 gives "1" + "234" + "567"; larger ones go
    /// to PrintLargeInteger, apart from int.MaxValue, which is also fixed text.
    /// </summary>
    private void PrintValue_Int(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        int num1 = context.Reader.Fast_GetInt(info.ReaderIndex);
        if (num1 < 0)
        {
          if (num1 == int.MinValue)
          {
            context.Consumer.Out("-2147483648");
            if (info.Suffix == null)
              return;
            context.Consumer.Out(info.Suffix);
            return;
          }
          num1 = -num1;
          context.Consumer.Out("-");
        }
        if (num1 < 1000)
        {
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[num1]);
        }
        else if (num1 < 1000000)
        {
          int index1 = num1 / 1000;
          int index2 = num1 % 1000;
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[index1]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index2]);
        }
        else if (num1 < 1000000000)
        {
          int index1 = num1 / 1000000;
          int num2 = num1 % 1000000;
          int index2 = num2 / 1000;
          int index3 = num2 % 1000;
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[index1]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index2]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index3]);
        }
        else
        {
          if (num1 == int.MaxValue)
          {
            context.Consumer.Out("2147483647");
            if (info.Suffix == null)
              return;
            context.Consumer.Out(info.Suffix);
            return;
          }
          this.PrintLargeInteger(context.Consumer, num1);
        }
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Same grouping as for int, for 64-bit values and timestamps. long.MinValue and long.MaxValue
    /// are fixed text, and magnitudes of a billion or more go to PrintLargeInteger.
    /// </summary>
    private void PrintValue_BigInt(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        long num1 = context.Reader.Fast_GetBigInt(info.ReaderIndex);
        if (num1 < 0L)
        {
          if (num1 == long.MinValue)
          {
            context.Consumer.Out("-9223372036854775808");
            if (info.Suffix == null)
              return;
            context.Consumer.Out(info.Suffix);
            return;
          }
          num1 = -num1;
          context.Consumer.Out("-");
        }
        if (num1 < 1000L)
        {
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[num1]);
        }
        else if (num1 < 1000000L)
        {
          int index1 = (int) num1 / 1000;
          int index2 = (int) num1 % 1000;
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[index1]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index2]);
        }
        else if (num1 < 1000000000L)
        {
          int index1 = (int) num1 / 1000000;
          int num2 = (int) num1 % 1000000;
          int index2 = num2 / 1000;
          int index3 = num2 % 1000;
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[index1]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index2]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index3]);
        }
        else
        {
          if (num1 == long.MaxValue)
          {
            context.Consumer.Out("9223372036854775807");
            if (info.Suffix == null)
              return;
            context.Consumer.Out(info.Suffix);
            return;
          }
          this.PrintLargeInteger(context.Consumer, num1);
        }
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Prints a 64-bit value by splitting it into three-digit groups, least significant first, in
    /// NumberGroupStack, then writing the top group unpadded and the rest padded. 9876543210 stores
    /// 210, 543, 876 and 9 and prints "9" "876" "543" "210". Callers pass non-negative values other
    /// than long.MinValue, whose negation would overflow.
    /// </summary>
    private void PrintLargeInteger(SqlScriptConsumer consumer, long value)
    {
      if (value == 0L)
      {
        consumer.Out("0");
      }
      else
      {
        if (value < 0L)
        {
          value = -value;
          consumer.Out("-");
        }
        int index1 = 0;
        while (value != 0L)
        {
          int num = (int) (value % 1000L);
          SqlScriptGenerator.NumberGroupStack[index1] = num;
          ++index1;
          value /= 1000L;
        }
        --index1;
        consumer.Out(SqlScriptGenerator.PrintedNumbers[SqlScriptGenerator.NumberGroupStack[index1]]);
        do
        {
          --index1;
          if (index1 >= 0)
            consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[SqlScriptGenerator.NumberGroupStack[index1]]);
          else
            break;
        }
        while (index1 >= 0);
      }
    }

    /// <summary>
    /// True when an e or E appears anywhere after the first character; the first character is not
    /// checked.
    /// </summary>
    private static bool IsExponentSpecified(string number)
    {
      for (int index = number.Length - 1; index > 0; --index)
      {
        char ch = number[index];
        if (ch == 'e' || ch == 'E')
          return true;
      }
      return false;
    }

    /// <summary>
    /// Formats the float with the culture-independent format. When a scale cap is set and the text
    /// has a decimal point and no exponent, the fraction is cut, not rounded, to MaxScale digits:
    /// 3.14159 with MaxScale 2 prints 3.14, and with 0 prints 3.
    /// </summary>
    private void PrintValue_Real(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        string s = context.Reader.Fast_GetReal(info.ReaderIndex).ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo);
        if (info.MaxScale != int.MaxValue)
        {
          int num = s.IndexOf('.');
          if (num > 0 && !SqlScriptGenerator.IsExponentSpecified(s))
          {
            if (info.MaxScale == 0)
            {
              s = s.Substring(0, num);
            }
            else
            {
              int length = s.Length - num - 1;
              if (length > info.MaxScale)
                s = s.Substring(0, num + 1 + info.MaxScale);
            }
          }
        }
        context.Consumer.Out(s);
        // E0 is appended for real or float targets unless the text already has an exponent, so
        // 3.14 becomes 3.14E0.
        if (info.TargetIsApproxNumber && !SqlScriptGenerator.IsExponentSpecified(s))
          context.Consumer.Out("E0");
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Same steps as the real printer, for double values.
    /// </summary>
    private void PrintValue_Float(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        string s = context.Reader.Fast_GetFloat(info.ReaderIndex).ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo);
        if (info.MaxScale != int.MaxValue)
        {
          int num = s.IndexOf('.');
          if (num > 0 && !SqlScriptGenerator.IsExponentSpecified(s))
          {
            if (info.MaxScale == 0)
            {
              s = s.Substring(0, num);
            }
            else
            {
              int length = s.Length - num - 1;
              if (length > info.MaxScale)
                s = s.Substring(0, num + 1 + info.MaxScale);
            }
          }
        }
        context.Consumer.Out(s);
        if (info.TargetIsApproxNumber && !SqlScriptGenerator.IsExponentSpecified(s))
          context.Consumer.Out("E0");
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Prints a SqlDecimal exactly. It reads the status, word count, scale and four 32-bit words at
    /// fixed byte offsets of the struct, extracts decimal digits by repeated division by ten, and
    /// writes them with a decimal point and without trailing fraction zeros. With scale 3 and
    /// unscaled 12340, the digits come out 0,4,3,2,1, one trailing zero is counted, and the output
    /// is 12.34; 12.000 prints as 12.
    /// </summary>
    private unsafe void PrintValue_Decimal(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        SqlDecimal sqlDecimal = context.Reader.Fast_GetDecimal(info.ReaderIndex);
        byte* bytes = (byte*) &sqlDecimal;
        int status = bytes[0];
        int length = bytes[1];
        int scale = bytes[3];
        this.m_rgulU[0] = *(uint*) (bytes + 4);
        this.m_rgulU[1] = *(uint*) (bytes + 8);
        this.m_rgulU[2] = *(uint*) (bytes + 12);
        this.m_rgulU[3] = *(uint*) (bytes + 16);
        int trailingZeros = 0;
        bool countZeros = scale > 0;
        int digitCount = 0;
        // Digits are extracted least significant first into charBuffer from index 0 until the
        // magnitude reaches zero, with length shrinking as high words empty. Trailing zeros are
        // counted only until the first non-zero digit.
        while (length > 1 || this.m_rgulU[0] != 0U)
        {
          uint digit;
          SqlScriptGenerator.MpDiv10(this.m_rgulU, ref length, out digit);
          if (countZeros)
          {
            if (digit == 0U)
              ++trailingZeros;
            else
              countZeros = false;
          }
          this.charBuffer[digitCount++] = (char) (48U + digit);
        }
        // Pads with zeros until there is at least one digit before the point: unscaled 5 at scale
        // 2 becomes digits 5,0,0 and prints 0.05. Zero at scale 2 prints 0.
        while (digitCount <= scale)
        {
          if (countZeros)
            ++trailingZeros;
          this.charBuffer[digitCount++] = '0';
        }
        // Trailing zeros can be dropped only from the fraction, never from the integer part.
        if (trailingZeros > scale)
          trailingZeros = scale;
        int outLength = 0;
        // Status bit value 2 marks a negative number and adds the minus sign.
        if ((status & 2) != 0)
          this.charBuffer[128 + outLength++] = '-';
        // Digits are copied from the most significant down into charBuffer from index 128,
        // inserting the point when the remaining digit count equals the scale.
        while (digitCount > trailingZeros)
        {
          if (digitCount-- == scale)
            this.charBuffer[128 + outLength++] = '.';
          this.charBuffer[128 + outLength++] = this.charBuffer[digitCount];
        }
        // E0 makes the literal a float when the target is approximate.
        if (info.TargetIsApproxNumber)
        {
          this.charBuffer[128 + outLength++] = 'E';
          this.charBuffer[128 + outLength++] = '0';
        }
        context.Consumer.Out(this.charBuffer, 128, outLength);
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Divides a multi-word number (least significant word first, ciulU words in use) by 10 in
    /// place, from the top word down, carrying each remainder into the next word as the high half
    /// of a 64-bit dividend. The final remainder is the next decimal digit. Leading zero words are
    /// then dropped, keeping at least one: a single word of 123 becomes 12 with remainder 3.
    /// </summary>
    private static void MpDiv10(uint[] rgulU, ref int ciulU, out uint iulR)
    {
      uint num1 = 0;
      int index = ciulU;
      while (index > 0)
      {
        --index;
        ulong num2 = ((ulong) num1 << 32) + (ulong) rgulU[index];
        rgulU[index] = (uint) (num2 / 10UL);
        num1 = (uint) (num2 - (ulong) rgulU[index] * 10UL);
      }
      iulR = num1;
      while (ciulU > 1 && rgulU[ciulU - 1] == 0U)
        --ciulU;
    }

    /// <summary>
    /// Reads the money as a 64-bit count of ten-thousandths at byte offset 8 of the struct, prints
    /// the integer part with the same grouping as bigint, then four fraction digits. 1234567 prints
    /// 123.4567 and -1 prints -0.0001; long.MinValue and long.MaxValue are fixed text.
    /// </summary>
    private unsafe void PrintValue_Money(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        SqlMoney money = context.Reader.Fast_GetMoney(info.ReaderIndex);
        long num1 = *(long*) ((byte*) &money + 8);
        if (num1 < 0L)
        {
          if (num1 == long.MinValue)
          {
            context.Consumer.Out("-922337203685477.5808");
            if (info.TargetIsApproxNumber)
              context.Consumer.Out("E0");
            if (info.Suffix == null)
              return;
            context.Consumer.Out(info.Suffix);
            return;
          }
          num1 = -num1;
          context.Consumer.Out("-");
        }
        long num2 = num1 / 10000L;
        int num3 = (int) (num1 % 10000L);
        if (num2 < 1000L)
        {
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[num2]);
        }
        else if (num2 < 1000000L)
        {
          int index1 = (int) num2 / 1000;
          int index2 = (int) num2 % 1000;
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[index1]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index2]);
        }
        else if (num2 < 1000000000L)
        {
          int index1 = (int) num2 / 1000000;
          int num4 = (int) num2 % 1000000;
          int index2 = num4 / 1000;
          int index3 = num4 % 1000;
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbers[index1]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index2]);
          context.Consumer.Out(SqlScriptGenerator.PrintedNumbersLeadZeros[index3]);
        }
        else
        {
          if (num1 == long.MaxValue)
          {
            context.Consumer.Out("922337203685477.5807");
            if (info.TargetIsApproxNumber)
              context.Consumer.Out("E0");
            if (info.Suffix == null)
              return;
            context.Consumer.Out(info.Suffix);
            return;
          }
          this.PrintLargeInteger(context.Consumer, num2);
        }
        // The fraction is written only when MaxScale is above 0, and then always as four digits,
        // zeros included, so 5 ten-thousandths gives .0005. With MaxScale 0 the fraction is
        // dropped and no E0 is written.
        if (info.MaxScale > 0)
        {
          this.charBuffer[0] = '.';
          int num4 = 1000;
          for (int index = 0; index < 4; ++index)
          {
            int num5 = num3 / num4;
            this.charBuffer[1 + index] = (char) (48 + num5);
            num3 -= num5 * num4;
            num4 /= 10;
          }
          context.Consumer.Out(this.charBuffer, 0, 5);
          if (info.TargetIsApproxNumber)
            context.Consumer.Out("E0");
        }
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Time values are written in quotes, formatted by SqlDateTimeFormatter into charBuffer and
    /// rounded as TimeRounding says for the target type.
    /// </summary>
    private void PrintValue_TimeSpan(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        context.Consumer.Out("'");
        int pos = 0;
        SqlDateTimeFormatter.TimeToString(context.Reader.Fast_GetTimeSpan(info.ReaderIndex), info.TimeRounding, this.charBuffer, ref pos);
        context.Consumer.Out(this.charBuffer, 0, pos);
        context.Consumer.Out("'");
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Prints only the time-of-day part of a date-time, quoted and rounded for a time target.
    /// </summary>
    private void PrintValue_Time_of_DateTime(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        context.Consumer.Out("'");
        int pos = 0;
        SqlDateTimeFormatter.TimeToString(context.Reader.Fast_GetDateTime(info.ReaderIndex).TimeOfDay, info.TimeRounding, this.charBuffer, ref pos);
        context.Consumer.Out(this.charBuffer, 0, pos);
        context.Consumer.Out("'");
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// A datetimeoffset copied into a time column prints the time of day of its UTC value, not its
    /// local time.
    /// </summary>
    private void PrintValue_Time_of_DateTimeOffset(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        context.Consumer.Out("'");
        int pos = 0;
        SqlDateTimeFormatter.TimeToString(context.Reader.Fast_GetDateTimeOffset(info.ReaderIndex).UtcDateTime.TimeOfDay, info.TimeRounding, this.charBuffer, ref pos);
        context.Consumer.Out(this.charBuffer, 0, pos);
        context.Consumer.Out("'");
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Quoted date-time text, rounded as the target type's TimeRounding allows.
    /// </summary>
    private void PrintValue_DateTime(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        context.Consumer.Out("'");
        int pos = 0;
        SqlDateTimeFormatter.DateTimeToString(context.Reader.Fast_GetDateTime(info.ReaderIndex), info.TimeRounding, this.charBuffer, ref pos);
        context.Consumer.Out(this.charBuffer, 0, pos);
        context.Consumer.Out("'");
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Quoted datetimeoffset text including its offset, rounded as the target type's TimeRounding
    /// allows.
    /// </summary>
    private void PrintValue_DateTimeOffset(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        context.Consumer.Out("'");
        int pos = 0;
        SqlDateTimeFormatter.DateTimeOffsetToString(context.Reader.Fast_GetDateTimeOffset(info.ReaderIndex), info.TimeRounding, this.charBuffer, ref pos);
        context.Consumer.Out(this.charBuffer, 0, pos);
        context.Consumer.Out("'");
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Quoted date text without a time part.
    /// </summary>
    private void PrintValue_Date(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        context.Consumer.Out("'");
        int pos = 0;
        SqlDateTimeFormatter.DateToString(context.Reader.Fast_GetDateTime(info.ReaderIndex), this.charBuffer, ref pos);
        context.Consumer.Out(this.charBuffer, 0, pos);
        context.Consumer.Out("'");
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Fills guidTemplate in place by reading the Guid's 16 bytes from memory. The first three
    /// groups take their bytes in reverse order (3..0, 5..4, 7..6) and the last two in order, which
    /// on little-endian hardware yields the same text as ToString("D"), but in upper case.
    /// </summary>
    private unsafe void PrintValue_GUID(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        Guid guid = context.Reader.Fast_GetGuid(info.ReaderIndex);
        context.Consumer.Out("'");
        fixed (char* chars = this.guidTemplate)
        {
          byte* bytes = (byte*) &guid;
          chars[6] = SqlScriptGenerator.HexDigits[bytes[0] >> 4 & 15];
          chars[7] = SqlScriptGenerator.HexDigits[bytes[0] & 15];
          chars[4] = SqlScriptGenerator.HexDigits[bytes[1] >> 4 & 15];
          chars[5] = SqlScriptGenerator.HexDigits[bytes[1] & 15];
          chars[2] = SqlScriptGenerator.HexDigits[bytes[2] >> 4 & 15];
          chars[3] = SqlScriptGenerator.HexDigits[bytes[2] & 15];
          chars[0] = SqlScriptGenerator.HexDigits[bytes[3] >> 4 & 15];
          chars[1] = SqlScriptGenerator.HexDigits[bytes[3] & 15];
          chars[11] = SqlScriptGenerator.HexDigits[bytes[4] >> 4 & 15];
          chars[12] = SqlScriptGenerator.HexDigits[bytes[4] & 15];
          chars[9] = SqlScriptGenerator.HexDigits[bytes[5] >> 4 & 15];
          chars[10] = SqlScriptGenerator.HexDigits[bytes[5] & 15];
          chars[16] = SqlScriptGenerator.HexDigits[bytes[6] >> 4 & 15];
          chars[17] = SqlScriptGenerator.HexDigits[bytes[6] & 15];
          chars[14] = SqlScriptGenerator.HexDigits[bytes[7] >> 4 & 15];
          chars[15] = SqlScriptGenerator.HexDigits[bytes[7] & 15];
          chars[19] = SqlScriptGenerator.HexDigits[bytes[8] >> 4 & 15];
          chars[20] = SqlScriptGenerator.HexDigits[bytes[8] & 15];
          chars[21] = SqlScriptGenerator.HexDigits[bytes[9] >> 4 & 15];
          chars[22] = SqlScriptGenerator.HexDigits[bytes[9] & 15];
          chars[24] = SqlScriptGenerator.HexDigits[bytes[10] >> 4 & 15];
          chars[25] = SqlScriptGenerator.HexDigits[bytes[10] & 15];
          chars[26] = SqlScriptGenerator.HexDigits[bytes[11] >> 4 & 15];
          chars[27] = SqlScriptGenerator.HexDigits[bytes[11] & 15];
          chars[28] = SqlScriptGenerator.HexDigits[bytes[12] >> 4 & 15];
          chars[29] = SqlScriptGenerator.HexDigits[bytes[12] & 15];
          chars[30] = SqlScriptGenerator.HexDigits[bytes[13] >> 4 & 15];
          chars[31] = SqlScriptGenerator.HexDigits[bytes[13] & 15];
          chars[32] = SqlScriptGenerator.HexDigits[bytes[14] >> 4 & 15];
          chars[33] = SqlScriptGenerator.HexDigits[bytes[14] & 15];
          chars[34] = SqlScriptGenerator.HexDigits[bytes[15] >> 4 & 15];
          chars[35] = SqlScriptGenerator.HexDigits[bytes[15] & 15];
        }
        // The filled template is written out; the next GUID overwrites it.
        context.Consumer.Out(this.guidTemplate);
        context.Consumer.Out("'");
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Parses a string value as a GUID and prints its hyphenated form; text that is not a valid
    /// GUID makes the Guid constructor throw.
    /// </summary>
    private void PrintValue_StringToGUID(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        string str = (string) context.Reader.GetValue(info.ReaderIndex);
        Guid guid = new Guid(str);
        context.Consumer.Out("'").Out(guid.ToString("D")).Out("'");
      }
    }

    /// <summary>
    /// A sql_variant source is printed as the type it holds in this row: a print info is built for
    /// that type on every call and its printer invoked, so rows of one column may print as
    /// different types.
    /// </summary>
    private void PrintValue_Variant(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        SqlDataTypeDescriptor variantType = context.Reader.Fast_GetVariantType(info.ReaderIndex);
        SqlScriptGenerator.ValuePrintInfo printInfo = this.GetPrintInfo(info.SourceColumn, info.TargetColumn, variantType, info.TargetType, info.ReaderIndex, info.IsCondition, info.IsComparisonKey);
        printInfo.Print(ref printInfo, context);
      }
    }

    /// <summary>
    /// Prints the reader's checksum of the key value, to match the BINARY_CHECKSUM(column)
    /// condition.
    /// </summary>
    private void PrintValue_Checksum(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        if (info.Prefix != null)
          context.Consumer.Out(info.Prefix);
        context.Consumer.Out(context.Reader.Fast_GetChecksum(info.ReaderIndex).ToString((IFormatProvider) SqlScriptGenerator.SqlServerNumberFormatInfo));
        if (info.Suffix == null)
          return;
        context.Consumer.Out(info.Suffix);
      }
    }

    /// <summary>
    /// Chooses one of five outputs by residence and length: a side file read back through
    /// OPENROWSET ... SINGLE_BLOB when residence is not 0 and the value reaches LobThreshold; 0x
    /// for an empty value; 0x with the value deferred to ChunkUpload when appending is allowed and
    /// the value is large; one in-memory read for any residence other than 2; otherwise streaming
    /// through PrintLargeBytes.
    /// </summary>
    private void PrintValue_BinaryString(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        int residence = context.Reader.Fast_GetResidence(info.ReaderIndex);
        // For a sql_variant target, the source type's MaxLength stands in for the row's actual
        // length.
        long num = info.TargetType.Type == SqlDataType.Variant ? info.SourceType.MaxLength : context.Reader.Fast_GetLength(info.ReaderIndex);
        if (residence != 0 && this.settings.LobThreshold != long.MaxValue && num >= this.settings.LobThreshold)
        {
          string @extension = SqlScriptGenerator.NextLobFileName(ref info, context, LargeBinExtension);
          string intermediateDirectory = this.settings.IntermediateDirectory;
          // The file is written under IntermediateDirectory while the script names it under
          // IntDirReference, and the two paths may differ. With DoNotCreateLobFiles only the
          // reference is written.
          string str = Path.Combine(this.settings.IntDirReference, @extension);
          if (!this.settings.DoNotCreateLobFiles)
          {
            using (Stream stream = context.Reader.Fast_GetStream(info.ReaderIndex))
              this.CopyStreamToFile(stream, false, intermediateDirectory, @extension);
          }
          if (this.isCanceled)
            return;
          // The result reads (SELECT * FROM OPENROWSET(BULK N'path', SINGLE_BLOB) AS column),
          // where the path is a name such as Orders_Photo_00000.bin under IntDirReference.
          context.Consumer.Out("(SELECT * FROM OPENROWSET(BULK N'").Out(str).Out("', SINGLE_BLOB) AS ").Out(info.QualifiedColumnName).Out(")");
        }
        else if (num == 0L)
        {
          if (info.Prefix != null)
            context.Consumer.Out(info.Prefix);
          context.Consumer.Out("0x");
          if (info.Suffix == null)
            return;
          context.Consumer.Out(info.Suffix);
        }
        else if (info.CanAppendData && num >= (long) ((context.Settings.MaxPacketSize - context.Settings.PacketSize) / 2))
        {
          // The deferral threshold is half the gap between MaxPacketSize and PacketSize, since
          // each byte prints as two hex digits: with 65536 and 32768 it is 16384 bytes.
          context.Consumer.Out("0x");
          context.ChunkUpload.Add(info);
        }
        else if (residence != 2)
        {
          // The length is cast to int, so this path expects a value that fits in an int; the
          // buffer grows to hold it.
          int count = (int) num;
          if (this.largeByteBuffer.Length < count)
            Array.Resize<byte>(ref this.largeByteBuffer, count);
          context.Reader.Fast_GetBytes(info.ReaderIndex, 0, this.largeByteBuffer, 0, count);
          long state1 = 0;
          if (info.Prefix != null)
            context.Consumer.Out(info.Prefix);
          this.PrintByteChunk(context.Consumer, this.largeByteBuffer, count, info.StringWrap, ref state1);
          if (info.Suffix == null)
            return;
          context.Consumer.Out(info.Suffix);
        }
        else
        {
          using (Stream stream = context.Reader.Fast_GetStream(info.ReaderIndex))
            this.PrintLargeBytes(ref info, context, stream);
        }
      }
    }

    /// <summary>
    /// Same five-way choice as the binary printer, for text, xml and string types, with lengths in
    /// bytes at two per character. Side files use SINGLE_NCLOB and a .xml or .txt name, empty
    /// values print '', deferred values print '' and join ChunkUpload, and xml values are wrapped
    /// in CONVERT(xml, ...).
    /// </summary>
    private void PrintValue_CharString(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      if (context.Reader.Fast_IsNull(info.ReaderIndex))
      {
        context.Consumer.Out(info.NULL);
      }
      else
      {
        long num = info.TargetType.Type == SqlDataType.Variant ? info.SourceType.MaxBytes : context.Reader.Fast_GetLength(info.ReaderIndex);
        int residence = context.Reader.Fast_GetResidence(info.ReaderIndex);
        bool isXml = info.SourceType.Type == SqlDataType.XML;
        if (residence != 0 && this.settings.LobThreshold != long.MaxValue && num >= this.settings.LobThreshold)
        {
          string @extension = SqlScriptGenerator.NextLobFileName(ref info, context, isXml ? LargeXmlExtension : LargeTextExtension);
          string intermediateDirectory = this.settings.IntermediateDirectory;
          string str = Path.Combine(this.settings.IntDirReference, @extension);
          if (!this.settings.DoNotCreateLobFiles)
          {
            using (Stream stream = context.Reader.Fast_GetStream(info.ReaderIndex))
              this.CopyStreamToFile(stream, true, intermediateDirectory, @extension);
          }
          if (this.isCanceled)
            return;
          context.Consumer.Out("(SELECT * FROM OPENROWSET(BULK N'").Out(str).Out("', SINGLE_NCLOB) AS ").Out(info.QualifiedColumnName).Out(")");
        }
        else if (num == 0L)
        {
          if (info.Prefix != null)
            context.Consumer.Out(info.Prefix);
          context.Consumer.Out("''");
          if (info.Suffix == null)
            return;
          context.Consumer.Out(info.Suffix);
        }
        else if (info.CanAppendData && num >= (long) ((context.Settings.MaxPacketSize - context.Settings.PacketSize) * 2))
        {
          // This threshold, counted in bytes, is twice the gap between MaxPacketSize and
          // PacketSize: with 65536 and 32768 it is 65536 bytes, or 32768 characters.
          context.Consumer.Out("''");
          context.ChunkUpload.Add(info);
        }
        else if (residence == 0 || residence == 1)
        {
          // The shared char buffer grows, as the byte buffer does, to hold the biggest value read
          // into memory so far; an xml value of any length is read this way.
          int num1 = (int) num / 2;
          if (this.largeCharBuffer.Length < num1)
            Array.Resize<char>(ref this.largeCharBuffer, num1);
          context.Reader.Fast_GetChars(info.ReaderIndex, 0, this.largeCharBuffer, 0, num1);
          // flag true means a plain '...' literal. Any character above 127 switches to N'...',
          // unless the sql_variant handling forced ANSI or Unicode.
          bool flag = true;
          if (info.ForceANSI)
          {
            flag = true;
          }
          else
          {
            if (info.ForceUnicode)
            {
              flag = false;
            }
            else
            {
              for (int index = 0; index < num1; ++index)
              {
                if ((int) this.largeCharBuffer[index] > (int) sbyte.MaxValue)
                {
                  flag = false;
                  break;
                }
              }
            }
          }
          if (isXml)
            context.Consumer.Out("CONVERT(xml, ");
          if (info.Prefix != null)
            context.Consumer.Out(info.Prefix);
          // Up to 1024 characters go out as one literal. Longer values pass through
          // PrintCharChunk, wrapped when StringWrap is set, and its second call with a null buffer
          // closes the last literal.
          if (num1 <= 1024)
          {
            this.PrintCharsNoWrap(context.Consumer, this.largeCharBuffer, num1, !flag);
          }
          else
          {
            long state1 = 0;
            this.PrintCharChunk(context.Consumer, this.largeCharBuffer, num1, !flag, info.StringWrap, ref state1);
            this.PrintCharChunk(context.Consumer, (char[]) null, 0, true, info.StringWrap, ref state1);
          }
          if (info.Suffix != null)
            context.Consumer.Out(info.Suffix);
          if (!isXml)
            return;
          context.Consumer.Out(")");
        }
        else
        {
          using (Stream stream = context.Reader.Fast_GetStream(info.ReaderIndex))
          {
            if (isXml)
              context.Consumer.Out("CONVERT(xml, ");
            this.PrintLargeChars(ref info, context, stream);
            if (!isXml)
              return;
            context.Consumer.Out(")");
          }
        }
      }
    }

    /// <summary>
    /// Builds table_column_NNNNN plus the extension, for example Orders_Notes_00000.txt. The prefix
    /// is computed once per context, from the first column that needs a file, and the counter rises
    /// with each file of that context.
    /// </summary>
    private static string NextLobFileName(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context, string extension)
    {
      if (context.LobFilePrefix == null)
        context.LobFilePrefix = SqlScriptGenerator.ReplaceInvalidCharsForFileName(info.TargetColumn.Parent.Name) + "_" + SqlScriptGenerator.ReplaceInvalidCharsForFileName(info.TargetColumn.Name) + "_";
      string str = context.LobFilePrefix + context.LobFileCounter.ToString().PadLeft(5, '0') + extension;
      ++context.LobFileCounter;
      return str;
    }

    /// <summary>
    /// Escapes characters not allowed in file names with #-codes. # itself is doubled first so the
    /// codes stay unambiguous: a/b becomes a#sb, while a#s becomes a##s. CRLF is replaced before
    /// lone CR and LF, so it becomes a single #n.
    /// </summary>
    private static string ReplaceInvalidCharsForFileName(string name)
    {
      StringBuilder stringBuilder = new StringBuilder(name);
      stringBuilder.Replace("#", "##");
      stringBuilder.Replace("\\", "#b");
      stringBuilder.Replace("|", "#v");
      stringBuilder.Replace("/", "#s");
      stringBuilder.Replace("<", "#l");
      stringBuilder.Replace(">", "#r");
      stringBuilder.Replace("?", "#q");
      stringBuilder.Replace(":", "#c");
      stringBuilder.Replace("*", "#a");
      stringBuilder.Replace("\"", "#d");
      stringBuilder.Replace("\r\n", "#n");
      stringBuilder.Replace("\n", "#n");
      stringBuilder.Replace("\r", "#n");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Copies a value stream to a new file, creating the directory when needed. On cancel or on any
    /// exception the partial file is deleted and the exception rethrown; OnLobFileGenerated is told
    /// only about files copied in full.
    /// </summary>
    private void CopyStreamToFile(Stream stream, bool isCharStream, string directory, string fileName)
    {
      Stream stream1 = (Stream) null;
      string path = Path.Combine(directory, fileName);
      bool flag = false;
      try
      {
        if (!Directory.Exists(directory))
          Directory.CreateDirectory(directory);
        // Used both as the file buffer size and as the read size; reads always fit in
        // largeByteBuffer, which starts larger and only grows.
        int num = 65536;
        stream1 = (Stream) new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read, num);
        if (isCharStream)
        {
          // Character streams begin with the UTF-16 little-endian byte-order mark FF FE.
          stream1.WriteByte((byte) 255);
          stream1.WriteByte((byte) 254);
          stream1.Flush();
        }
        int count;
        while ((count = stream.Read(this.largeByteBuffer, 0, num)) > 0)
        {
          stream1.Write(this.largeByteBuffer, 0, count);
          if (this.isCanceled)
          {
            flag = true;
            return;
          }
        }
        this.scriptConsumer.OnLobFileGenerated(path);
      }
      catch
      {
        flag = true;
        throw;
      }
      finally
      {
        // A partial file is removed after a cancel or failure; a failing delete is ignored so the
        // original exception, if any, propagates.
        if (flag && File.Exists(path))
        {
          try
          {
            File.Delete(path);
          }
          catch
          {
          }
        }
        if (stream1 != null)
          stream1.Dispose();
      }
    }

    /// <summary>
    /// Used by chunk uploads: reads the value again as a stream at the reader's current row and
    /// prints it as hex for binary, varbinary and image sources, and as N'...' text otherwise.
    /// </summary>
    private void PrintLargeValue(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context)
    {
      using (Stream stream = context.Reader.Fast_GetStream(info.ReaderIndex))
      {
        if (info.SourceType.Type == SqlDataType.Binary || info.SourceType.Type == SqlDataType.VarBinary || info.SourceType.Type == SqlDataType.Image)
          this.PrintLargeBytes(ref info, context, stream);
        else
          this.PrintLargeChars(ref info, context, stream);
      }
    }

    /// <summary>
    /// Reads the stream in 8 KB pieces, carrying the literal state between them so the hex literal
    /// continues without a break across reads; stops after the current piece on cancel.
    /// </summary>
    private void PrintLargeBytes(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context, Stream stream)
    {
      int count;
      long state = 0;
      while ((count = stream.Read(this.byteBuffer, 0, this.byteBuffer.Length)) > 0)
      {
        this.PrintByteChunk(context.Consumer, this.byteBuffer, count, info.StringWrap, ref state);
        if (this.isCanceled)
          break;
      }
    }

    /// <summary>
    /// Prints bytes as hex and continues a literal across calls through state: the masked low bits
    /// count bytes on the current literal, and a high flag bit records that some literal was
    /// already closed by wrapping. Each new literal starts with 0x, or " +\r\n0x" after the first.
    /// With wrapping, every literal holds 512 bytes, so 1200 bytes give literals of 512, 512 and
    /// 176 bytes joined by +.
    /// </summary>
    private void PrintByteChunk(SqlScriptConsumer consumer, byte[] buffer, int byteCount, bool stringWrap, ref long state)
    {
      long num1 = state & 281474976710655L;
      bool flag = (state & 4611686018427387904L) == 0L;
      int length = 0;
      for (int index = 0; index < byteCount; ++index)
      {
        if (num1 == 0L)
        {
          // Pending hex is flushed before the separator so the text stays in order.
          if (length != 0)
          {
            consumer.Out(this.charBuffer, 0, length);
            length = 0;
          }
          if (!flag)
            consumer.Out(" +\r\n0x");
          else
            consumer.Out("0x");
        }
        int num2 = (int) buffer[index];
        this.charBuffer[length++] = SqlScriptGenerator.HexDigits[num2 >> 4 & 15];
        this.charBuffer[length++] = SqlScriptGenerator.HexDigits[num2 & 15];
        if (length == this.charBuffer.Length)
        {
          consumer.Out(this.charBuffer, 0, length);
          length = 0;
        }
        ++num1;
        if (stringWrap && num1 == 512L)
        {
          num1 = 0L;
          flag = false;
        }
      }
      if (length != 0)
        consumer.Out(this.charBuffer, 0, length);
      state = num1;
      if (flag)
        return;
      state |= 4611686018427387904L;
    }

    /// <summary>
    /// Streams characters into charBuffer and prints them as Unicode literals through
    /// PrintCharChunk, then makes a final call to close the last literal. An empty stream prints
    /// '': the final call writes one quote, and the line after it the other.
    /// </summary>
    private void PrintLargeChars(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context, Stream stream)
    {
      ICharStream charStream = (ICharStream) stream;
      int charCount;
      long state = 0;
      bool flag = false;
      while ((charCount = charStream.ReadChars(this.charBuffer, 0, this.charBuffer.Length)) > 0)
      {
        this.PrintCharChunk(context.Consumer, this.charBuffer, charCount, true, info.StringWrap, ref state);
        flag = true;
        if (this.isCanceled)
          return;
      }
      this.PrintCharChunk(context.Consumer, (char[]) null, 0, true, info.StringWrap, ref state);
      if (flag)
        return;
      context.Consumer.Out("'");
    }

    /// <summary>
    /// Prints characters as quoted literals across calls. state holds a counter of characters since
    /// the literal opened or since the last line break, a flag that some literal was closed by
    /// wrapping (so later ones are joined with " +\r\n"), and a flag that the current literal is
    /// closed. A null buffer or zero count only closes an open literal. A quote is doubled by
    /// ending one output span just after it and starting the next span at it, so it's prints as
    /// it''s.
    /// </summary>
    private void PrintCharChunk(SqlScriptConsumer consumer, char[] buffer, int charCount, bool isUnicodeString, bool stringWrap, ref long state)
    {
      long num1 = state & 281474976710655L;
      bool flag1 = (state & 4611686018427387904L) == 0L;
      bool flag2 = (state & 2305843009213693952L) != 0L;
      int startIndex = 0;
      if (buffer == null || charCount == 0)
      {
        if (!flag2)
        {
          consumer.Out("'");
          flag2 = true;
        }
      }
      else
      {
        for (int index = 0; index < charCount; ++index)
        {
          if (num1 == 0L)
          {
            if (!flag1)
              consumer.Out(" +\r\n");
            if (isUnicodeString)
              consumer.Out("N'");
            else
              consumer.Out("'");
            flag2 = false;
          }
          if ((int) buffer[index] == 39)
          {
            consumer.Out(buffer, startIndex, index + 1 - startIndex);
            startIndex = index;
          }
          else if ((int) buffer[index] == 13 || (int) buffer[index] == 10)
            num1 = 0L;
          // CR and LF reset the counter, so wrapping counts characters since the last line break
          // and never opens a new literal in the middle of a line.
          ++num1;
          // At 1024 counted characters the literal is closed, and the next character opens a new
          // one prefixed with " +\r\n". A quote that falls exactly here is still doubled, because
          // the span written here starts at it.
          if (stringWrap && num1 == 1024L)
          {
            consumer.Out(buffer, startIndex, index + 1 - startIndex).Out("'");
            startIndex = index + 1;
            num1 = 0L;
            flag1 = false;
            flag2 = true;
          }
        }
        if (charCount != startIndex)
          consumer.Out(buffer, startIndex, charCount - startIndex);
      }
      state = num1;
      if (!flag1)
        state |= 4611686018427387904L;
      if (!flag2)
        return;
      state |= 2305843009213693952L;
    }

    /// <summary>
    /// Prints a whole value as a single literal, doubling quotes the same way as PrintCharChunk.
    /// </summary>
    private void PrintCharsNoWrap(SqlScriptConsumer consumer, char[] buffer, int charCount, bool isUnicodeString)
    {
      if (isUnicodeString)
        consumer.Out("N'");
      else
        consumer.Out("'");
      int startIndex = 0;
      for (int index = 0; index < charCount; ++index)
      {
        if ((int) buffer[index] == 39)
        {
          consumer.Out(buffer, startIndex, index + 1 - startIndex);
          startIndex = index;
        }
      }
      consumer.Out(buffer, startIndex, charCount - startIndex);
      consumer.Out("'");
    }

    /// <summary>
    /// Shared by all printers within one generator call: the output target, the fast reader
    /// positioned on the current row, the settings, the table name for chunk uploads, the values
    /// deferred for the current row, the side-file counter and prefix, and the WHERE print infos
    /// used to find a row again.
    /// </summary>
    private class ValuePrintContext
    {
      public SqlScriptConsumer Consumer;
      public IFastSqlValueReader Reader;
      public SqlScriptGeneratorSettings Settings;
      public string QualifiedTableName;
      public List<SqlScriptGenerator.ValuePrintInfo> ChunkUpload = new List<SqlScriptGenerator.ValuePrintInfo>();
      public long LobFileCounter;
      public string LobFilePrefix;
      public SqlScriptGenerator.ValuePrintInfo[] WherePrintInfoList;
    }

    /// <summary>
    /// Per-column printing plan built by GetPrintInfo and passed by reference to its own Print
    /// delegate. Prefix and Suffix wrap each non-null value (CAST, COLLATE), NULL is the text for
    /// null values, MaxScale and TimeRounding limit numeric and time precision, and the flags steer
    /// quoting, chunked appends and float suffixes.
    /// </summary>
    private struct ValuePrintInfo
    {
      public SqlScriptGenerator.ValuePrinter Print;
      public SqlColumn SourceColumn;
      public SqlColumn TargetColumn;
      public string QualifiedColumnName;
      public string ColumnCondition;
      public SqlDataTypeDescriptor SourceType;
      public SqlDataTypeDescriptor TargetType;
      public int ReaderIndex;
      public string Prefix;
      public string Suffix;
      public int MaxScale;
      public TimeRoundingDegree TimeRounding;
      public string NULL;
      public bool IsCondition;
      public bool IsComparisonKey;
      public bool CanAppendData;
      public bool IsDeprecatedLobType;
      public bool TargetIsApproxNumber;
      public bool ForceUnicode;
      public bool ForceANSI;
      public bool StringWrap;
    }

    /// <summary>
    /// Signature shared by every PrintValue_ method: writes one value of the current row to
    /// context.Consumer.
    /// </summary>
    private delegate void ValuePrinter(ref SqlScriptGenerator.ValuePrintInfo info, SqlScriptGenerator.ValuePrintContext context);
  }
}
