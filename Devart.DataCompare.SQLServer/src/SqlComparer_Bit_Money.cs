/*
 * Compares a bit source with a money target by truth value: bit 0 is below any nonzero amount, and
 * bit 1 equals it.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_Money : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            // An amount of 0.0001 is stored as 1, so it already counts as true.
            ulong tgtValue = (ulong)(*(long*)targetPointer);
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
