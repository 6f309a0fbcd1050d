/*
 * Orders a float source against a decimal target by turning the double into SqlDecimal, and flags
 * sources whose magnitude exceeds what the target's integer digits can hold. Configure must run
 * first, since it fills the bounds that CheckCompatibility and Compare read.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlComparer_Float_Decimal : SqlValueComparer
    {
        double maxCompatibleValue;
        double minCompatibleValue;

        public override bool CanBeIncompatible
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return true; }
        }

        protected override void Configure()
        {
            int n = TargetTypeDesc.Precision - TargetTypeDesc.Scale;
            // The bound sits just below 10 to the power of the integer-digit count: decimal(5,2)
            // gives n = 3 and a bound near 999.9999999999999, so 1000.0 is flagged.
            maxCompatibleValue = 0.9999999999999999 * Math.Pow(10.0, n);
            minCompatibleValue = -1.0 * maxCompatibleValue;
        }

        public override bool CheckCompatibility()
        {
            unsafe
            {
                double value = *(double*)sourcePointer;
                return (minCompatibleValue <= value) && (value <= maxCompatibleValue);
            }
        }

        public unsafe override ValueCompareResult Compare()
        {
            ValueCompareResult result;
            // A float of 10^38 or more in magnitude lies beyond every decimal; SqlDecimal would throw on it.
            if (Math.Abs(*(double*)sourcePointer) >= 1e38)
                return (*(double*)sourcePointer < 0 ? ValueCompareResult.Less : ValueCompareResult.Greater) | ValueCompareResult.Incompatible;
            SqlDecimal sourceValue = new SqlDecimal(*(double*)sourcePointer);
            SqlDecimal destValue = *(SqlDecimal*)targetPointer;

            if (sourceValue < destValue)
                result = ValueCompareResult.Less;
            else if (sourceValue > destValue)
                result = ValueCompareResult.Greater;
            else
                result = ValueCompareResult.Equal;

            // Compare always runs the range test, because CanBeIncompatible is true for every
            // column.
            if (!CheckCompatibility())
                result |= ValueCompareResult.Incompatible;
            
			return result;
        }
    }
}
