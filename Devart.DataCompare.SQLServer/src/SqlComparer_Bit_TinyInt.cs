/*
 * Compares a bit source with a tinyint target by truth value: bit 0 is below any nonzero byte, and
 * bit 1 equals any nonzero byte.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_TinyInt : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            // A tinyint of 200 equals bit 1, not Greater.
            byte tgtValue = *targetPointer;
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
