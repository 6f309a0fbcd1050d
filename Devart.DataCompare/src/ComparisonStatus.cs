/// <summary>
/// Specifies the comparison status of a table pair.
/// </summary>
public enum ComparisonStatus
{
  Pending = 0,
  /// <summary>
  /// The value 1 is not used.
  /// </summary>
  Skipped = 2,
  Identical = 3,
  Compared = 4,
  Failed = 5,
}
