/*
 * Orders a decimal source against a float target by turning the double into SqlDecimal and
 * comparing both as decimals. No result is ever flagged incompatible.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Decimal_Float : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
			// A float of 10^38 or more in magnitude lies beyond every decimal; SqlDecimal would throw on it.
			if (Math.Abs(*(double*)targetPointer) >= 1e38)
				return *(double*)targetPointer < 0 ? ValueCompareResult.Greater : ValueCompareResult.Less;
			SqlDecimal destValue = new SqlDecimal(*(double*)targetPointer); 
			
			int result = sourceValue.CompareTo(destValue);

			if (result < 0)
				return ValueCompareResult.Less;
			else
			if (result > 0)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
	}
}
