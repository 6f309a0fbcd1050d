/*
 * Orders an int source against a decimal target by widening the int to SqlDecimal, and flags
 * sources with more integer digits than the target allows. Configure sets the bounds once per
 * column, and both CheckCompatibility and Compare read them and skip the test when no int can
 * overflow.
 */
using Devart.Compare;
using System.Runtime.CompilerServices;
using System.Data.SqlTypes;
using System;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlComparer_Int_Decimal : SqlValueComparer
	{
        bool canBeIncompatible;
        int maxCompatibleValue;
        int minCompatibleValue;

		public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return canBeIncompatible; }
		}

		protected override void Configure()
		{
            int n = TargetTypeDesc.Precision - TargetTypeDesc.Scale;
			// Ten or more integer digits hold every int, since int.MaxValue has ten digits.
			canBeIncompatible = n < 10;
            
            if (canBeIncompatible)
            {
                // For example, decimal(5,2) gives n = 3 and bounds of -999 to 999, so a source of
                // 1000 is flagged.
                maxCompatibleValue = (int)Math.Pow(10, n) - 1;
                minCompatibleValue = -1 * maxCompatibleValue;
            }
		}

		public unsafe override bool CheckCompatibility()
        {
            if (canBeIncompatible)
            {
                int value = *(int*)sourcePointer;
                if (value < minCompatibleValue || value > maxCompatibleValue)
                    return false;
            }
            return true;
        }

		public unsafe override ValueCompareResult Compare()
        {
            ValueCompareResult result;
            SqlDecimal sourceValue = new SqlDecimal(*(int*)sourcePointer);
            SqlDecimal destValue = *(SqlDecimal*)targetPointer;

            if (sourceValue < destValue)
                result = ValueCompareResult.Less;
            else if (sourceValue > destValue)
                result = ValueCompareResult.Greater;
            else
                result = ValueCompareResult.Equal;

            if (canBeIncompatible && !CheckCompatibility())
                result |= ValueCompareResult.Incompatible;

			return result;
        }
	}
}
