/*
 * Orders a bigint source against a real target by converting both to float; CanBeIncompatible is
 * false, so nothing is flagged.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_BigInt_Real : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            // A float keeps a 24-bit mantissa, so 16777217 becomes 16777216 and compares Equal to
            // it.
            float srcValue = *(long*)sourcePointer;
            float tgtValue = *(float*)targetPointer;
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
