/*
 * Orders a decimal source against a smallmoney target through the money helper on the
 * decimal-money comparer, which scales the raw target back by 10000. It also flags sources outside
 * the smallmoney range, and Configure decides per column whether that flag can ever be needed.
 */
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Decimal_SmallMoney : SqlValueComparer
	{
		private static readonly SqlDecimal maxCompatibleValue = new SqlDecimal(214748.3647M);
		private static readonly SqlDecimal minCompatibleValue = new SqlDecimal(-214748.3648M);

        private bool canBeIncompatible;

		public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return canBeIncompatible; }
		}

		protected override void Configure()
		{
			// Any 5-digit integer fits the smallmoney range, so decimal(9,4) is never checked,
			// while decimal(10,4) can hold 999999 and is.
			canBeIncompatible = SourceTypeDesc.Precision - SourceTypeDesc.Scale > 5;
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

        /// <summary>
        /// An out-of-range source keeps its order and adds Incompatible.
        /// </summary>
        public unsafe override ValueCompareResult Compare()
        {
            ValueCompareResult result = SqlComparer_Decimal_Money.CompareWithMoney(sourcePointer, targetPointer);

            if (canBeIncompatible && !CheckCompatibility())
                result |= ValueCompareResult.Incompatible;

            return result;
        }
	}
}
