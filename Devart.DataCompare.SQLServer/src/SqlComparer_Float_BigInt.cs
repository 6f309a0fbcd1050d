/*
 * Orders a float source against a bigint target by widening the long to double. Sources outside
 * the long range are flagged while keeping their order.
 */
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_BigInt : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool CheckCompatibility()
        {
            double sourceValue = *(double*)sourcePointer;
            return (sourceValue >= long.MinValue) && (sourceValue <= long.MaxValue);
        }
        
		public unsafe override ValueCompareResult Compare()
		{
			ValueCompareResult result;
			double sourceValue = *(double*)sourcePointer;
			double destValue = *(long*)targetPointer;

			if (sourceValue < destValue)
				result = ValueCompareResult.Less;
			else
			if (sourceValue > destValue)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;
			
			// For example, 1e19 exceeds long.MaxValue, so against a target of 0 it gives Greater
			// plus Incompatible. CheckCompatibility applies the same bounds.
			if (sourceValue < long.MinValue || sourceValue > long.MaxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
	}
}
