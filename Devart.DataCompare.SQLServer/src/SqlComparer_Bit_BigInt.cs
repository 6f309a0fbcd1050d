/*
 * Compares a bit source with a bigint target by truth value, zero against nonzero, so bit 1 equals
 * every nonzero target.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_BigInt : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            // The cast to ulong makes negative targets count as nonzero too, so -5 equals bit 1.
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
