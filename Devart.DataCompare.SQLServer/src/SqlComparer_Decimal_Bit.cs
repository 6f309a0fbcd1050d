/*
 * Compares a decimal source with a bit target by truth value: a zero decimal equals bit 0 and is
 * below bit 1, a nonzero one equals bit 1 and is above bit 0; nothing is flagged.
 */
using System.Data.SqlTypes;
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Decimal_Bit : SqlValueComparer {
        public override bool CanBeIncompatible {
            get { return false; }
        }
        unsafe public override ValueCompareResult Compare() {
            byte tgtValue = *(byte*)targetPointer;
            if (SqlDecimalUtils.IsZero(sourcePointer)) {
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
