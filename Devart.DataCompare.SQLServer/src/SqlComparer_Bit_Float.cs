/*
 * Compares a bit source with a float target by truth value: a zero target equals bit 0 and is
 * below bit 1, and any other target equals bit 1.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_Float : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            double tgtValue = *(double*)targetPointer;
            // -0.0 equals 0 under this test, so it counts as zero.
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
