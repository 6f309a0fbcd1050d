using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Decimal_Money : SqlValueComparer
	{
        private static readonly SqlDecimal maxCompatibleValue;
        private static readonly SqlDecimal minCompatibleValue;

        /// <summary>
        /// The money limits come from SqlMoney itself, so the bounds match the type exactly.
        /// </summary>
        static SqlComparer_Decimal_Money()
        {
            SqlMoney money = SqlMoney.MaxValue;
            maxCompatibleValue = new SqlDecimal(money.Value);
            money = SqlMoney.MinValue;
            minCompatibleValue = new SqlDecimal(money.Value);
        }

        private bool canBeIncompatible;

        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return canBeIncompatible; }
		}

		protected override void Configure()
		{
			// 15 or more integer digits can exceed the money range, which has 15 integer digits
			// plus 4 fractional; decimal(15,0) is checked.
			canBeIncompatible = SourceTypeDesc.Precision - SourceTypeDesc.Scale >= 15;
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
            ValueCompareResult result = CompareWithMoney(sourcePointer, targetPointer);

            if (canBeIncompatible && !CheckCompatibility())
                result |= ValueCompareResult.Incompatible;

            return result;
        }

        /// <summary>
        /// Compares a decimal with a money or smallmoney value: the raw money value counts 1/10000
        /// units, so it is scaled back before SqlDecimal compares the amounts.
        /// </summary>
        internal static unsafe ValueCompareResult CompareWithMoney(byte* sourcePointer, byte* targetPointer)
        {
            SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
            SqlDecimal targetValue = new SqlDecimal(((decimal)(*(long*)targetPointer)) / 10000);

            if ((bool)(sourceValue < targetValue))
                return ValueCompareResult.Less;
            if ((bool)(sourceValue > targetValue))
                return ValueCompareResult.Greater;
            return ValueCompareResult.Equal;
        }
	}
}
