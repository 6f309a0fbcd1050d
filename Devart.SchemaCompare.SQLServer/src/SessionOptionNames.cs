/// <summary>
/// Session option names exactly as they follow SET in T-SQL. Some contain spaces, such as
/// STATISTICS IO and TRANSACTION ISOLATION LEVEL, so they are written verbatim. They serve as
/// SessionOption.Name and as the keys of ScriptContext's option record. The same constant must
/// therefore be used for an option every time, or RequiresOptionChange will not find the earlier
/// entry. SetOptions joins value-less names with commas into one SET ... ON or SET ... OFF
/// statement. The ANSI wrapper actions use AnsiNulls and QuotedIdentifier.
/// </summary>
internal static class SessionOptionNames
{
  public static readonly string DateFirst = "DATEFIRST";
  public static readonly string DateFormat = "DATEFORMAT";
  public static readonly string DeadlockPriority = "DEADLOCK_PRIORITY";
  public static readonly string LockTimeout = "LOCK_TIMEOUT";
  public static readonly string ConcatNullYieldsNull = "CONCAT_NULL_YIELDS_NULL";
  public static readonly string CursorCloseOnCommit = "CURSOR_CLOSE_ON_COMMIT";
  public static readonly string FipsFlagger = "FIPS_FLAGGER";
  public static readonly string IdentityInsert = "IDENTITY_INSERT";
  public static readonly string Language = "LANGUAGE";
  public static readonly string Offsets = "OFFSETS";
  public static readonly string QuotedIdentifier = "QUOTED_IDENTIFIER";
  public static readonly string Arithabort = "ARITHABORT";
  public static readonly string ArithIgnore = "ARITHIGNORE";
  public static readonly string FmtOnly = "FMTONLY";
  public static readonly string NoCount = "NOCOUNT";
  public static readonly string NoExec = "NOEXEC";
  public static readonly string NumericRoundAbort = "NUMERIC_ROUNDABORT";
  public static readonly string ParseOnly = "PARSEONLY";
  public static readonly string QueryGovernorCostLimit = "QUERY_GOVERNOR_COST_LIMIT";
  public static readonly string RowCount = "ROWCOUNT";
  public static readonly string TextSize = "TEXTSIZE";
  public static readonly string AnsiDefaults = "ANSI_DEFAULTS";
  public static readonly string AnsiNullDfltOff = "ANSI_NULL_DFLT_OFF";
  public static readonly string AnsiNullDfltOn = "ANSI_NULL_DFLT_ON";
  public static readonly string AnsiNulls = "ANSI_NULLS";
  public static readonly string AnsiPadding = "ANSI_PADDING";
  public static readonly string AnsiWarnings = "ANSI_WARNINGS";
  public static readonly string ForcePlan = "FORCEPLAN";
  public static readonly string ShowPlanAll = "SHOWPLAN_ALL";
  public static readonly string ShowPlanText = "SHOWPLAN_TEXT";
  public static readonly string ShowPlanXml = "SHOWPLAN_XML";
  public static readonly string StatisticsIo = "STATISTICS IO";
  public static readonly string StatisticsXml = "STATISTICS XML";
  public static readonly string StatisticsProfile = "STATISTICS PROFILE";
  public static readonly string StatisticsTime = "STATISTICS TIME";
  public static readonly string ImplicitTransactions = "IMPLICIT_TRANSACTIONS";
  public static readonly string RemoteProcTransactions = "REMOTE_PROC_TRANSACTIONS";
  public static readonly string TransactionIsolationLevel = "TRANSACTION ISOLATION LEVEL";
  public static readonly string XactAbort = "XACT_ABORT";
}
