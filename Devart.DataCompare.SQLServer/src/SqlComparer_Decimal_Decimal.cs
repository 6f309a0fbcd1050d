/*
 * Compares two decimals with SqlDecimal.CompareTo, and flags sources whose integer part needs more
 * digits than the target offers. Configure sets the bounds that CheckCompatibility and Compare
 * both use, so it must run first.
 */
using System;
using System.Data.SqlTypes;
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Decimal_Decimal : SqlValueComparer {
        private bool canBeIncompatible;
        private SqlDecimal maxCompatibleValue;
        private SqlDecimal minCompatibleValue;
        public override bool CanBeIncompatible {
            get { return canBeIncompatible; }
        }
        protected override void Configure() {
            // Integer digits are precision minus scale; decimal(10,2) into decimal(6,2) compares 8
            // with 4, which enables the check.
            canBeIncompatible = SourceTypeDesc.Precision - SourceTypeDesc.Scale > TargetTypeDesc.Precision - TargetTypeDesc.Scale;
            if (canBeIncompatible) {
                // The bound is 10^d itself and is exclusive: with 4 target digits, 9999.99 fits
                // and 10000 does not.
                maxCompatibleValue = new SqlDecimal(Math.Pow(10, TargetTypeDesc.Precision - TargetTypeDesc.Scale) );
                minCompatibleValue = - maxCompatibleValue;
            }
        }
        unsafe public override bool CheckCompatibility() {
            if (canBeIncompatible) {
                SqlDecimal value = *(SqlDecimal*)sourcePointer;
                // Only the integer part is tested; extra fractional digits never mark a value
                // incompatible.
                if (value <= minCompatibleValue || value >= maxCompatibleValue) {
                    return false;
                }
            }
            return true;
        }
        unsafe public override ValueCompareResult Compare() {
            ValueCompareResult res;
            SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
            SqlDecimal targetValue = *(SqlDecimal*)targetPointer;
            int cmp = sourceValue.CompareTo(targetValue);
            if (cmp < 0) {
                res = ValueCompareResult.Less;
            } else if (cmp > 0) {
                res = ValueCompareResult.Greater;
            } else {
                res = ValueCompareResult.Equal;
            }
            // Uses the same exclusive bounds as CheckCompatibility, so a source of -10000 gives
            // Less or Greater plus Incompatible.
            if ((canBeIncompatible) && (sourceValue <= minCompatibleValue || sourceValue >= maxCompatibleValue)) {
                res |= ValueCompareResult.Incompatible;
            }
            return res;
        }
    }
}
