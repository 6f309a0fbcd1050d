/*
 * Compares a uniqueidentifier source with a text target by formatting the GUID as text and running
 * the base class's culture comparison, ignoring case and trailing spaces.
 */
using System;
using System.Globalization;
using Devart.DbEntities.SQLServer;
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_GUID_Char_Equality : SqlComparer_Char_Base {
        protected override void Configure() {
            // The invariant LCID is not a binary sentinel, so Configure builds a CompareInfo and
            // upper-case and lower-case GUID text compare Equal.
            Configure(SqlDataType.NChar, 36, TargetTypeDesc.Type, TargetTypeDesc.MaxLength, null, CultureInfo.InvariantCulture.LCID, StringCompareStyles.IgnoreCase, true);
        }

        unsafe public override ValueCompareResult Compare() {
            Guid sourceGuid = *(Guid*)sourcePointer;
            // The "D" format gives 36 characters without braces, which matches the nchar(36) source
            // length configured above.
            string sourceStr = sourceGuid.ToString("D");
            return Compare(sourceStr);
        }

        unsafe public override bool CheckCompatibility() {
            Guid sourceGuid = *(Guid*)sourcePointer;
            string sourceStr = sourceGuid.ToString("D");
            return CheckCompatibility(sourceStr);
        }

        /// <summary>
        /// Only the target has streamed data to release; the source is a 16-byte Guid read in
        /// place.
        /// </summary>
        internal unsafe override void FinalizeTarget(bool storeData) {
            SqlValueSerializer.FinalizeValue(targetPointer, context.RightValues, targetOffset, TargetStreamedValues, context, storeData);
        }
    }
}
