/*
 * Orders a float source against a smallmoney target on raw integers: the double becomes SqlMoney,
 * and its scaled 64-bit value is compared with the raw long read from the target. Sources outside
 * the fixed bounds return early as Less or Greater by sign, with Incompatible set.
 */
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_SmallMoney : SqlValueComparer
	{        
		const double maxValue = 214748.359375;
		const double minValue = -214748.359375;
        
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool CheckCompatibility()
        {
            double value = *(double*)sourcePointer;
            return (minValue <= value) && (value <= maxValue);
        }
        
		public unsafe override ValueCompareResult Compare()
		{
            ValueCompareResult result;
            // A value out of range is larger or smaller than any target; SqlMoney would throw on it.
            if (!CheckCompatibility())
                return (*(double*)sourcePointer < 0 ? ValueCompareResult.Less : ValueCompareResult.Greater) | ValueCompareResult.Incompatible;
            SqlMoney sourceValue = new SqlMoney((decimal)(*(double*)sourcePointer));
            // The long at byte offset 8 of the SqlMoney struct is taken as its count of 1/10000
            // units, so 12.25 gives 122500.
            long sourceIntegerValue = *(long*)(((byte*)&sourceValue) + 8);
            long destIntegerValue = *(long*)targetPointer;

			if (sourceIntegerValue < destIntegerValue)
                result = ValueCompareResult.Less;
			else
			if (sourceIntegerValue > destIntegerValue)
                result = ValueCompareResult.Greater;
			else
                result = ValueCompareResult.Equal;

			return result;
		}
	}
}
