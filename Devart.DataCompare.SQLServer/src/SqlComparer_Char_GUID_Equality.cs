/*
 * Checks a char source against a uniqueidentifier target for equality by parsing the source string
 * into a Guid and matching its 16 bytes with the target's raw bytes. Compare and
 * CheckCompatibility both use GetSourceGuid, so a source that cannot be parsed yields Incompatible
 * from either one.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
	internal sealed class SqlComparer_Char_GUID_Equality : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			Guid sourceValue;
			if (!GetSourceGuid(out sourceValue))
				return ValueCompareResult.Incompatible;
			
			// The parsed Guid and the target are both read as four 32-bit words, and the first
			// mismatching word gives Different.
			int* source = (int*)&sourceValue;
			int* dest = (int*)targetPointer;

			if (*(source++) != *(dest++)) return ValueCompareResult.Different;
			if (*(source++) != *(dest++)) return ValueCompareResult.Different;
			if (*(source++) != *(dest++)) return ValueCompareResult.Different;
			if (*(source++) != *(dest++)) return ValueCompareResult.Different;

			return ValueCompareResult.Equal;
		}

		public unsafe override bool CheckCompatibility()
		{
			Guid value;
			return GetSourceGuid(out value);
		}

		internal unsafe override void FinalizeSource(bool storeData)
		{
			SqlValueSerializer.FinalizeValue(sourcePointer, context.LeftValues, sourceOffset, SourceStreamedValues, context, storeData);
		}
		
		unsafe bool GetSourceGuid(out Guid value)
		{
			value = Guid.Empty;

			// Half of the stored data length must lie within 26 to 40, otherwise the value is
			// rejected before any string is read.
			long size = SqlValueSerializer.GetDataLength(sourcePointer) >> 1;			// size of a CHAR value

			if (size < 26 || size > 40)
				return false;

			string src = (string)context.LeftValues[sourceOffset];
			if (src == null)
				throw new InvalidOperationException("A source value must be a string to convert into GUID.");

			try
			{
				value = new Guid(src);
			}
			catch
			{
				// A format error from the Guid constructor counts as incompatible instead of
				// propagating.
				return false;
			}
			
			return true;
		}
	}
}
