/*
 * Tests two bit values for equality only, returning Different rather than Less or Greater when the
 * stored bytes differ; nothing is ever flagged Incompatible.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Bit_Bit_Equality : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public sealed override ValueCompareResult Compare() {
            if (*sourcePointer == *targetPointer) {
                return ValueCompareResult.Equal;
            } else {
                return ValueCompareResult.Different;
            }
        }
    }
}
