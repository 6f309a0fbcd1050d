/*
 * Compares a bit source with a decimal target by truth value, zero against nonzero, and flags bit
 * 1 when the target has no integer digits.
 */
using System.Data.SqlTypes;
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_Decimal : SqlValueComparer {
        private bool canBeIncompatible;
        public override bool CanBeIncompatible {
            get { return canBeIncompatible; }
        }
        protected override void Configure() {
            // For decimal(3,3) precision equals scale, so the largest value is 0.999 and bit 1
            // cannot be stored; only 0 fits.
            canBeIncompatible = (TargetTypeDesc.Precision - TargetTypeDesc.Scale) == 0;
        }
        unsafe public override bool CheckCompatibility() {
            return (!canBeIncompatible) || (*sourcePointer == 0);
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            bool compatible = true;
            if ((canBeIncompatible) && (srcValue > 0)) {
                compatible = false;
            }
            ValueCompareResult res = ValueCompareResult.Equal;
            // The zero test reads the decimal in place, with no conversion.
            if (SqlDecimalUtils.IsZero(targetPointer)) {
                if (srcValue > 0) {
                    res = ValueCompareResult.Greater;
                }
            } else {
                if (srcValue == 0) {
                    res = ValueCompareResult.Less;
                }
            }
            if (!compatible) {
                res |= ValueCompareResult.Incompatible;
            }
            return res;
        }
    }
}
