/*
 * Orders a float source against an int target by widening the int to double, which is exact for
 * every int. Sources outside the int range are flagged while keeping their order.
 */
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_Int : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool CheckCompatibility()
        {
            double sourceValue = *(double*)sourcePointer;
            return (sourceValue >= int.MinValue) && (sourceValue <= int.MaxValue);
        }
        
		public unsafe override ValueCompareResult Compare()
		{
			ValueCompareResult result;
			double sourceValue = *(double*)sourcePointer;
			double destValue = *(int*)targetPointer;

			if (sourceValue < destValue)
				result = ValueCompareResult.Less;
			else
			if (sourceValue > destValue)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;
			
			// For example, 3e9 against 10 gives Greater plus Incompatible, while a fraction such
			// as 2.5 stays compatible because only the range is tested.
			if (sourceValue < int.MinValue || sourceValue > int.MaxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
	}
}
