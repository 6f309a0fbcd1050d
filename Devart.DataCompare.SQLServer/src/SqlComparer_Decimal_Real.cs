/*
 * Orders a decimal source against a real target by widening the float to SqlDecimal and comparing
 * both as decimals. Incompatibility is never reported.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Decimal_Real : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
			// A real of 10^38 or more in magnitude lies beyond every decimal; SqlDecimal would throw on it.
			if (Math.Abs(*(float*)targetPointer) >= 1e38)
				return *(float*)targetPointer < 0 ? ValueCompareResult.Greater : ValueCompareResult.Less;
			SqlDecimal destValue = new SqlDecimal(*(float*)targetPointer); 
			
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
