/*
 * Bit flags for comparison options; IgnoreCaseAndWhitespace is IgnoreCase combined with
 * IgnoreWhitespace.
 */
using System;

[Flags]
internal enum CompareFlags
{
  Default = 0,
  IgnoreCase = 1,
  IgnoreWhitespace = 2,
  IgnoreCaseAndWhitespace = 3,
  Strict = 4,
}
