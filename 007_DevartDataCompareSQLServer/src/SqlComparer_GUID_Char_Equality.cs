using System;
using System.Globalization;
using Devart.DbEntities.SQLServer;
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_GUID_Char_Equality : SqlComparer_Char_Base {
        protected override void Configure() {
            Configure(SqlDataType.NChar, 38, TargetTypeDesc.Type, TargetTypeDesc.MaxLength, null, CultureInfo.InvariantCulture.LCID, StringCompareStyles.IgnoreCase, true);
        }

        unsafe public override ValueCompareResult Compare() {
            Guid sourceGuid = *(Guid*)sourcePointer;
            // The "B" format gives 38 characters with braces, which matches the nchar(38) source
            // length configured above.
            string sourceStr = sourceGuid.ToString("B");
            return Compare(sourceStr);
        }

        /// <summary>
        /// Compatibility is based on the formatted string's length, not on stored bytes.
        /// </summary>
        unsafe public override bool CheckCompatibility() {
            Guid sourceGuid = *(Guid*)sourcePointer;
            string sourceStr = sourceGuid.ToString("B");
            return CheckCompatibility(sourceStr);
        }

        internal unsafe override void FinalizeTarget(bool storeData) {
            SqlValueSerializer.FinalizeValue(targetPointer, context.ValueObjects, targetOffset, TargetStreamedValues, context, storeData);
        }
    }
}
