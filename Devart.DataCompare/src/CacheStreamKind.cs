/// <summary>
/// Selects which of the nine cache streams an IDataCache open or create call addresses.
/// </summary>
internal enum CacheStreamKind
{
  Data = 0,
  Metadata = 1,
  Hash = 2,
  Left = 3,
  Right = 4,
  Sorted = 5,
  Differences = 6,
  Keys = 7,
  Temporary = 8,
}
