/*
 * Orders two 64-bit signed integers read straight from the source and target value pointers,
 * returning Less, Greater or Equal. It reports that such a pair can never be incompatible.
 */
using System;
using System.Data.SqlTypes;

using Devart.Compare;

namespace Devart.DataCompare.SQLServer
{
  internal sealed class SqlComparer_BigInt_BigInt : SqlValueComparer
  {
    public override ValueCompareResult Compare()
    {
      unsafe
      {
        var xx = *(Int64*)sourcePointer;
        var yy = *(Int64*)targetPointer;

        if (xx < yy)
          return ValueCompareResult.Less;
        if (xx > yy)
          return ValueCompareResult.Greater;
        return ValueCompareResult.Equal;
      }
    }

    public override bool CanBeIncompatible
    {
      get { return false; }
    }
  }
}
