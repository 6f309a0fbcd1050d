/*
 * Compares a bigint source with a decimal target by lifting the long into SqlDecimal, and flags
 * sources with more integer digits than the target holds. Configure sets the bounds that
 * CheckCompatibility and Compare both read, so it must run first.
 */
using System;
using System.Data.SqlTypes;
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_BigInt_Decimal : SqlValueComparer {
        private bool canBeIncompatible;
        private long maxCompatibleValue;
        private long minCompatibleValue;
        public override bool CanBeIncompatible {
            get { return canBeIncompatible; }
        }
        protected override void Configure() {
            // Integer digits the target can hold; decimal(10,2) gives 8, so the bounds become
            // ±99,999,999.
            int intDigits = TargetTypeDesc.Precision - TargetTypeDesc.Scale;
            // Any long fits once the target has 19 integer digits, since long.MaxValue has 19
            // digits.
            canBeIncompatible = intDigits < 19;
            if (canBeIncompatible) {
                // 10^intDigits minus one is the largest whole number with that many digits; for
                // decimal(5,5) it is 0, so only a zero source fits.
                maxCompatibleValue = (long)Math.Pow(10, intDigits) - 1;
                minCompatibleValue = -maxCompatibleValue;
            }
        }
        unsafe public override bool CheckCompatibility() {
            if (canBeIncompatible) {
                long value = *(long*)sourcePointer;
                if ((value < minCompatibleValue) || (value > maxCompatibleValue)) {
                    return false;
                }
            }
            return true;
        }
        unsafe public override ValueCompareResult Compare() {
            ValueCompareResult res;
            SqlDecimal srcValue = new SqlDecimal(*(long*)sourcePointer);
            SqlDecimal tgtValue = *(SqlDecimal*)targetPointer;
            if (srcValue < tgtValue) {
                res = ValueCompareResult.Less;
            } else if (srcValue > tgtValue) {
                res = ValueCompareResult.Greater;
            } else {
                res = ValueCompareResult.Equal;
            }
            if ((canBeIncompatible) && (!CheckCompatibility())) {
                res |= ValueCompareResult.Incompatible;
            }
            return res;
        }
    }
}
