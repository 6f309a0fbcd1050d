/*
 * Compares a bigint source with a smallint target by widening the short to long, and flags sources
 * outside -32768..32767 as Incompatible.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_BigInt_SmallInt : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return true; }
        }
        /// <summary>
        /// Compare repeats these bounds inline, so a change here must be made there too.
        /// </summary>
        unsafe public override bool CheckCompatibility() {
            long value = *(long*)sourcePointer;
            if ((value < short.MinValue) || (value > short.MaxValue)) {
                return false;
            }
            return true;
        }
        unsafe public override ValueCompareResult Compare() {
            ValueCompareResult res;
            long srcValue = *(long*)sourcePointer;
            // Widening the target keeps the ordering exact, even for sources far outside the short
            // range.
            long tgtValue = *(short*)targetPointer;
            if (srcValue < tgtValue) {
                res = ValueCompareResult.Less;
            } else if (srcValue > tgtValue) {
                res = ValueCompareResult.Greater;
            } else {
                res = ValueCompareResult.Equal;
            }
            // A source of 40000 gives Greater with Incompatible added.
            if ((srcValue < short.MinValue) || (srcValue > short.MaxValue)) {
                res |= ValueCompareResult.Incompatible;
            }
            return res;
        }
    }
}
