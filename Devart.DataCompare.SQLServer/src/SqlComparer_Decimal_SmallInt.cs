/*
 * Compares a decimal source with a smallint target by lifting the short into SqlDecimal, and flags
 * sources outside -32768..32767 when the source type can reach them.
 */
using System;
using System.Data.SqlTypes;
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Decimal_SmallInt : SqlValueComparer {
        /// <summary>
        /// Inclusive bounds shared by all instances and built once.
        /// </summary>
        static SqlDecimal maxCompatibleValue = new SqlDecimal(short.MaxValue);
        static SqlDecimal minCompatibleValue = new SqlDecimal(short.MinValue);
        private bool canBeIncompatible;
        public override bool CanBeIncompatible {
            get { return canBeIncompatible; }
        }
        protected override void Configure() {
            // Four integer digits top out at 9999, inside the short range; five or more can pass
            // 32767, e.g. decimal(7,2) holding 40000.00.
            canBeIncompatible = SourceTypeDesc.Precision - SourceTypeDesc.Scale > 4;
        }
        unsafe public override bool CheckCompatibility() {
            if (canBeIncompatible) {
                SqlDecimal value = *(SqlDecimal*)sourcePointer;
                // Fractions inside the range, such as 12.5, are not flagged.
                if (value < minCompatibleValue || value > maxCompatibleValue) {
                    return false;
                }
            }
            return true;
        }
        unsafe public override ValueCompareResult Compare() {
            ValueCompareResult res;
            SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
            SqlDecimal targetValue = new SqlDecimal(*(short*)targetPointer);
            int cmp = sourceValue.CompareTo(targetValue);
            if (cmp < 0) {
                res = ValueCompareResult.Less;
            } else if (cmp > 0) {
                res = ValueCompareResult.Greater;
            } else {
                res = ValueCompareResult.Equal;
            }
            if ((canBeIncompatible) && ((sourceValue < minCompatibleValue) || (sourceValue > maxCompatibleValue))) {
                res |= ValueCompareResult.Incompatible;
            }
            return res;
        }
    }
}
