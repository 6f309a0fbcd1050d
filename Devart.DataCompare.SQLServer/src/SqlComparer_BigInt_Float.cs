/*
 * Orders a bigint source against a float target by converting both to double; CanBeIncompatible is
 * false, so nothing is flagged.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_BigInt_Float : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            // Longs past 2^53 round, so 9007199254740993 compares Equal to a target of
            // 9007199254740992.
            double srcValue = *(long*)sourcePointer;
            double tgtValue = *(double*)targetPointer;
            if (srcValue < tgtValue) {
                return ValueCompareResult.Less;
            } else if (srcValue > tgtValue) {
                return ValueCompareResult.Greater;
            } else {
                return ValueCompareResult.Equal;
            }
        }
    }
}
