/*
 * Compares a decimal source with a tinyint target by lifting the byte into SqlDecimal, and flags
 * any source below 0 or above 255.
 */
using System;
using System.Data.SqlTypes;
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Decimal_TinyInt : SqlValueComparer {
        /// <summary>
        /// Inclusive bounds, so 255.0 fits and 255.5 does not.
        /// </summary>
        static SqlDecimal maxCompatibleValue = new SqlDecimal(255);
        static SqlDecimal minCompatibleValue = new SqlDecimal(0);
        private bool canBeIncompatible;
        public override bool CanBeIncompatible {
            get { return canBeIncompatible; }
        }
        protected override void Configure() {
            // With at most 2 integer digits the source stays within -99..99. A negative source can
            // still fall below 0, so the range is always checked.
            canBeIncompatible = true;
        }
        /// <summary>
        /// Compare applies the same range test inline.
        /// </summary>
        unsafe public override bool CheckCompatibility() {
            if (canBeIncompatible) {
                SqlDecimal value = *(SqlDecimal*)sourcePointer;
                if (value < minCompatibleValue || value > maxCompatibleValue) {
                    return false;
                }
            }
            return true;
        }
        unsafe public override ValueCompareResult Compare() {
            ValueCompareResult res;
            SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
            // The target byte is read unsigned, so it always lies in 0..255.
            SqlDecimal targetValue = new SqlDecimal(*(byte*)targetPointer);
            int cmp = sourceValue.CompareTo(targetValue);
            if (cmp < 0) {
                res = ValueCompareResult.Less;
            } else if (cmp > 0) {
                res = ValueCompareResult.Greater;
            } else {
                res = ValueCompareResult.Equal;
            }
            // A source of -0.5 is Less than every target and is flagged; the field is always true,
            // so this test always runs.
            if ((canBeIncompatible) && ((sourceValue < minCompatibleValue) || (sourceValue > maxCompatibleValue))) {
                res |= ValueCompareResult.Incompatible;
            }
            return res;
        }
    }
}
