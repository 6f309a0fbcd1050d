/*
 * Eight single-bit flags that combine into sets, such as TableCompareResult.storedKinds.
 */
using System;

[Flags]
internal enum RecordFlags
{
  Key = 1,
  Nullable = 2,
  Indexed = 4,
  Compressed = 8,
  Cached = 16,
  Buffered = 32,
  Sorted = 64,
  WriteIndex = 128,
}
