/*
 * Compares a bigint source with an int target by widening the int to long, which keeps ordering
 * exact, and flags sources outside the int range as Incompatible.
 */
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_BigInt_Int : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return true; }
        }
        /// <summary>
        /// Compare repeats this range test inline instead of calling here, so the two must change
        /// together.
        /// </summary>
        unsafe public override bool CheckCompatibility() {
            long value = *(long*)sourcePointer;
            if ((value < int.MinValue) || (value > int.MaxValue)) {
                return false;
            }
            return true;
        }
        unsafe public override ValueCompareResult Compare() {
            ValueCompareResult res;
            long srcValue = *(long*)sourcePointer;
            long tgtValue = *(int*)targetPointer;
            if (srcValue < tgtValue) {
                res = ValueCompareResult.Less;
            } else if (srcValue > tgtValue) {
                res = ValueCompareResult.Greater;
            } else {
                res = ValueCompareResult.Equal;
            }
            // A source of 3000000000 is Greater than every int target and also carries
            // Incompatible.
            if ((srcValue < int.MinValue) || (srcValue > int.MaxValue)) {
                res |= ValueCompareResult.Incompatible;
            }
            return res;
        }
    }
}
