/*
 * Orders a float source against a money target on raw integers: the double is turned into
 * SqlMoney, and its scaled 64-bit value is compared with the target's raw long. Sources outside
 * the money range return early with Incompatible set, before any SqlMoney is built.
 */
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_Money : SqlValueComparer
	{
        /// <summary>
        /// The limits are the long range divided by 10000, since the raw target counts 1/10000
        /// units.
        /// </summary>
        const double maxValue = 9223372036854775807.0d / 10000d;
		const double minValue = -9223372036854775808.0d / 10000d;
       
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
            // The long at byte offset 8 of the SqlMoney struct is read as its raw value, so 1.5
            // gives 15000.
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
