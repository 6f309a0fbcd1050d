using System;
using System.Data.SqlTypes;

using Devart.Compare;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Compares a BIGINT with a BIT. Only zero against non-zero matters, so 5 and 1 compare as equal.
  /// </summary>
  internal sealed class SqlComparer_BigInt_Bit : SqlValueComparer
  {
    public override ValueCompareResult Compare()
    {
      unsafe
      {
        // The unchecked cast keeps the bit pattern. Only the test against zero follows, so the
        // sign does not matter.
        var xx = unchecked((UInt64)(*(Int64*)sourcePointer));
        var yy = *(byte*)targetPointer;

        // A zero BIGINT orders before a set bit. Two zeros fall through to ValueCompareResult.Equal.
        if (xx == 0)
        {
          if (yy > 0)
            return ValueCompareResult.Less;
        }
        else if (yy == 0)
        {
          // A non-zero BIGINT against a zero bit orders after it. Any non-zero value against a set
          // bit gives ValueCompareResult.Equal.
          return ValueCompareResult.Greater;
        }

        return ValueCompareResult.Equal;
      }
    }

    public override bool CanBeIncompatible
    {
      get { return false; }
    }
  }
}
