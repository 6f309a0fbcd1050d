/*
 * Compares a bit source with a smallmoney target by truth value: bit 0 is below any nonzero
 * amount, and bit 1 equals it.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_SmallMoney : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            // The cast matters only for the zero test, so negative amounts count as true.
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
