/*
 * Orders two bit values by their raw stored byte, so 0 is Less than 1 and equal bytes are Equal;
 * CanBeIncompatible is false, so nothing is ever flagged.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_Bit : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            byte tgtValue = *targetPointer;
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
