using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Decimal_Int : SqlValueComparer
	{
        private static readonly SqlDecimal maxCompatibleValue = new SqlDecimal(Int32.MaxValue);
        private static readonly SqlDecimal minCompatibleValue = new SqlDecimal(Int32.MinValue);

        private bool canBeIncompatible;

        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return canBeIncompatible; }
		}

		protected override void Configure()
		{
			// A decimal with more than 9 integer digits can exceed the int range; for
			// decimal(10,0) that is 10 - 0 = 10 > 9. With 9 or fewer digits every value fits, so
			// the range check is skipped.
			canBeIncompatible = SourceTypeDesc.Precision - SourceTypeDesc.Scale > 9;
		}

        public unsafe override bool CheckCompatibility()
        {
            if (canBeIncompatible)
            {
                SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
                // The range check runs only when Configure found the precision too wide; narrower
                // sources always fit in int.
                if (sourceValue < minCompatibleValue || sourceValue > maxCompatibleValue)
                    return false;
            }

            return true;
        }

		public unsafe override ValueCompareResult Compare()
		{
			ValueCompareResult result;
			SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
			// The int is widened to SqlDecimal so the comparison is exact and the int cannot
			// overflow.
			SqlDecimal destValue = new SqlDecimal(*(int*)targetPointer);

			int cmpResult = sourceValue.CompareTo(destValue);
			if (cmpResult < 0)
				result = ValueCompareResult.Less;
			else
			if (cmpResult > 0)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			// The order is still reported for an out-of-range source; Incompatible is ORed in on
			// top of it.
			if (canBeIncompatible && (sourceValue < minCompatibleValue || sourceValue > maxCompatibleValue))
				result |= ValueCompareResult.Incompatible;

			return result;
		}
	}
}
