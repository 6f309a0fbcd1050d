/*
 * Orders a decimal source against a bigint target by widening the target to SqlDecimal, and flags
 * sources whose value lies outside the long range. Configure decides once per column whether such
 * a source is possible, and both CheckCompatibility and Compare skip the range test when it is
 * not.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Decimal_BigInt : SqlValueComparer
	{
        private static readonly SqlDecimal maxCompatibleValue = new SqlDecimal(Int64.MaxValue);
        private static readonly SqlDecimal minCompatibleValue = new SqlDecimal(Int64.MinValue);

        private bool canBeIncompatible;

        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return canBeIncompatible; }
		}

		protected override void Configure()
		{
			// A long holds any 18-digit integer, so only more than 18 integer digits can overflow:
			// decimal(20,2) gives 18 and is never checked, while decimal(21,2) gives 19 and is.
			canBeIncompatible = SourceTypeDesc.Precision - SourceTypeDesc.Scale > 18;
		}

		public unsafe override bool CheckCompatibility()
        {
            if (canBeIncompatible)
            {
                SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
                if (sourceValue < minCompatibleValue || sourceValue > maxCompatibleValue)
                    return false;
            }

            return true;
        }

		public unsafe override ValueCompareResult Compare()
		{
			ValueCompareResult result;
			SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
			SqlDecimal destValue = new SqlDecimal(*(long*)targetPointer);

			int cmpResult = sourceValue.CompareTo(destValue);
			if (cmpResult < 0)
				result = ValueCompareResult.Less;
			else
			if (cmpResult > 0)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			// The order is kept and Incompatible is added, so 1E19 against 5 gives Greater plus
			// Incompatible.
			if (canBeIncompatible && (sourceValue < minCompatibleValue || sourceValue > maxCompatibleValue))
				result |= ValueCompareResult.Incompatible;

			return result;
		}
	}
}
