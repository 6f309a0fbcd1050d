/*
 * Compares a bigint source with a one-byte tinyint target, and flags every source outside 0..255,
 * negatives included, as Incompatible.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_BigInt_TinyInt : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return true; }
        }
        unsafe public override bool CheckCompatibility() {
            long value = *(long*)sourcePointer;
            if ((value < 0) || (value > 255)) {
                return false;
            }
            return true;
        }
        unsafe public override ValueCompareResult Compare() {
            ValueCompareResult res;
            long srcValue = *(long*)sourcePointer;
            // The target is one unsigned byte widened to long, so it always lies in 0..255.
            long tgtValue = *targetPointer;
            if (srcValue < tgtValue) {
                res = ValueCompareResult.Less;
            } else if (srcValue > tgtValue) {
                res = ValueCompareResult.Greater;
            } else {
                res = ValueCompareResult.Equal;
            }
            // A source of -1 is Less than every target and is still flagged.
            if ((srcValue < 0) || (srcValue > 255)) {
                res |= ValueCompareResult.Incompatible;
            }
            return res;
        }
    }
}
