/*
 * Compares a bigint source with a money target stored as a long scaled by 10000, by scaling the
 * source the same way before comparing.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_BigInt_Money : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return true; }
        }
        unsafe public override bool CheckCompatibility() {
            long value = *(long*)sourcePointer;
            // 922337203685477 is long.MaxValue divided by 10000 and truncated, the largest whole
            // value whose scaled form fits in a long.
            if ((value < -922337203685477L) || (value > 922337203685477L)) {
                return false;
            }
            return true;
        }
        unsafe public override ValueCompareResult Compare() {
            ValueCompareResult res;
            long srcValue = *(long*)sourcePointer;
            bool compatible = true;
            if ((srcValue < -922337203685477L) || (srcValue > 922337203685477L)) {
                compatible = false;
            }
            // A source of 5 becomes 50000 and equals a stored 5.0000; the range test has already
            // run on the unscaled value.
            srcValue *= 10000;
            long tgtValue = *(long*)targetPointer;
            if (srcValue < tgtValue) {
                res = ValueCompareResult.Less;
            } else if (srcValue > tgtValue) {
                res = ValueCompareResult.Greater;
            } else {
                res = ValueCompareResult.Equal;
            }
            if (!compatible) {
                res |= ValueCompareResult.Incompatible;
            }
            return res;
        }
    }
}
