/*
 * Shared constants, enums and delegates for generating and comparing scripts: flag strings, action
 * kinds, SQL option names, script targets, sync operations, object filters, and error and pair
 * callback signatures.
 */
using System;

internal static class FlagValues
{
  internal const string EnabledValue = "1";
  internal const string DisabledValue = "0";
  internal const string ForeignEnabledValue = "1";
  internal const string ForeignDisabledValue = "0";
}

/// <summary>
/// Kinds checked by FileScriptWriter: Header starts a file, Begin and End bound NOEXEC-guarded
/// transactions, and Abort actions are moved to the end of the script.
/// </summary>
internal enum ActionKind
{
  None,
  Header,
  Footer,
  Begin,
  End,
  NoExecOn,
  NoExecOff,
  Statement,
  Comment,
  Go,
  Rollback,
  Commit,
  Transaction,
  Master,
  Server,
  Data,
  Schema,
  Dbo,
  Bom,
  Preamble,
  Encoding,
  Locale,
  Version,
  Signature,
  Options,
  Batch,
  Separator,
  Marker,
  Prologue,
  Epilogue,
  Padding,
  Trailer,
  Boundary,
  Terminator,
  Spacer,
  Cursor,
  Buffer,
  Flush,
  Abort
}

public enum ComparePolicy
{
  Ignore,
  Warn,
  Fail
}

internal enum ChangeKind
{
  Add,
  Remove,
  Change,
  Keep
}

internal static class SqlOptionNames
{
  internal const string TableLockOnBulkLoad = "table lock on bulk load";
  internal const string InsertRowLock = "insert row lock";
  internal const string TextInRow = "text in row";
  internal const string LargeValueTypesOutOfRow = "large value types out of row";
  internal const string VarDecimalStorageFormat = "vardecimal storage format";
}

/// <summary>
/// OpenFile maps each target to a file suffix; a value outside these, such as -1, adds none.
/// </summary>
public enum ScriptTarget
{
  Server,
  Schema,
  Data
}

internal enum DefaultMode
{
  Default
}

internal struct MappingFlags
{
  public SqlServerVersionInfo ServerVersion;
  public bool IsSource;
  public bool IsTarget;
  public bool IsNew;
}

internal enum ObjectKind2
{
  Table,
  View,
  Index,
  Column,
  Constraint,
  Trigger,
  Procedure,
  Function,
  Schema,
  Role,
  User,
  Synonym,
  Sequence,
  Type,
  Assembly,
  Rule,
  Default,
  Key,
  Partition,
  Login,
  Database,
  Server,
  Script,
  Comment,
  Extension
}

public delegate void PairCallback(SchemaSynchronizer synchronizer, ReportIssue issue);

/// <summary>
/// Values are explicit and no member has value 1, so numeric casts must match these numbers.
/// </summary>
public enum SyncOperation
{
  None = 0,
  Create = 2,
  Alter = 3,
  Drop = 4,
  Keep = 5,
  Skip = 6,
  Merge = 7
}

/// <summary>
/// Values are powers of two so filters combine: Table | Index is 5.
/// </summary>
[Flags]
public enum ObjectFilter
{
  None = 0,
  Table = 1,
  View = 2,
  Index = 4,
  Key = 8
}

/// <summary>
/// FileScriptWriter's background writer calls this with fatal set to false, passing the failed
/// buffer's action, or null when the failure happened outside a write.
/// </summary>
internal delegate void ErrorHandler(ScriptWriter scriptWriter, Exception exception, 
  ScriptAction currentCommand, bool fatal);

public static class ScriptMarkers
{
  public const string InvariantMarker = "inv";
  public const string BinaryMarker = "bin";
  public const string BinaryMarker2 = "bin2";
}

/// <summary>
/// SchemaComparer adds dependency edges only from Source and Both actions.
/// </summary>
internal enum PairSide
{
  None,
  Source,
  Target,
  Both
}
