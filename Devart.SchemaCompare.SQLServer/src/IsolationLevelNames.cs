/// <summary>
/// Isolation level keywords spelled as T-SQL expects them, including the spaces in multi-word
/// levels.
/// </summary>
internal static class IsolationLevelNames
{
  public static readonly string ReadUncommitted = "READ UNCOMMITTED";
  public static readonly string ReadCommitted = "READ COMMITTED";
  public static readonly string RepeatableRead = "REPEATABLE READ";
  public static readonly string Snapshot = "SNAPSHOT";
  public static readonly string Serializable = "SERIALIZABLE";
}
