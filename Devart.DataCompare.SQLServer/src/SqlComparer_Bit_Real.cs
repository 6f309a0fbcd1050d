/*
 * Compares a bit source with a real target by truth value: a zero target equals bit 0 and is below
 * bit 1, and any other target equals bit 1.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_Real : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            float tgtValue = *(float*)targetPointer;
            // -0.0f equals 0 here and so counts as zero.
            if (tgtValue == 0) {
                if (srcValue > 0) {
                    return ValueCompareResult.Greater;
                }
            } else {
                if (srcValue == 0) {
                    return ValueCompareResult.Less;
                }
            }
            return ValueCompareResult.Equal;
        }
    }
}
