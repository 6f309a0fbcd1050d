/*
 * Compares a bit source with an int target by truth value: bit 0 is below any nonzero target, and
 * bit 1 equals it.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_Int : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            // The uint view makes every nonzero int, negatives included, count as true.
            uint tgtValue = *(uint*)targetPointer;
            if (srcValue == 0) {
                if (tgtValue > 0) {
                    return ValueCompareResult.Less;
                }
            } else {
                if (tgtValue == 0) {
                    return ValueCompareResult.Greater;
                }
            }
            return ValueCompareResult.Equal;
        }
    }
}
