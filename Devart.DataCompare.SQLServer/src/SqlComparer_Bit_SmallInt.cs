/*
 * Compares a bit source with a smallint target by truth value: bit 0 is below any nonzero target,
 * and bit 1 equals it.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_SmallInt : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte srcValue = *sourcePointer;
            // The ushort view treats negative smallints as nonzero; -1 reads as 65535.
            ushort tgtValue = *(ushort*)targetPointer;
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
