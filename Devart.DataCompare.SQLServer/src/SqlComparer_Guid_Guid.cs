/*
 * Orders two uniqueidentifier values byte by byte in the grouping SQL Server uses for sorting,
 * which is also the order SqlGuid compares in. Bytes 10 to 15 come first, then 8 and 9, then 6 and
 * 7, then 4 and 5, and 0 to 3 last. The first differing byte decides Less or Greater, and all 16
 * bytes equal gives Equal.
 */
using System.Runtime.CompilerServices;
using System.Data.SqlTypes;
using Devart.Compare;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Guid_Guid : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			byte* src = (byte*)sourcePointer; // 16 bytes
			byte* dest = (byte*)targetPointer; // 16 bytes

			// Each byte is compared as unsigned, so 0x80 sorts above 0x7F.
			byte srcByte, destByte;
			// The last six bytes decide first, so if two GUIDs differ at both byte 0 and byte 15,
			// byte 15 alone gives the result.
			srcByte = src[10]; destByte = dest[10];		
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[11]; destByte = dest[11];	
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[12]; destByte = dest[12];	
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[13]; destByte = dest[13];	
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[14]; destByte = dest[14];	
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[15]; destByte = dest[15];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;

			// Bytes 8 and 9 are reached only when bytes 10 to 15 all match.
			srcByte = src[8]; destByte = dest[8];	
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[9]; destByte = dest[9];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;

			// Within each group the lower index is compared first, so bytes 6 and 7 are taken in
			// stored order, not as a little-endian number.
			srcByte = src[6]; destByte = dest[6];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[7]; destByte = dest[7];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;

			srcByte = src[4]; destByte = dest[4];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[5]; destByte = dest[5];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;

			// Bytes 0 to 3 are compared last, so they only break ties left by the other twelve
			// bytes.
			srcByte = src[0]; destByte = dest[0];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[1]; destByte = dest[1];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[2]; destByte = dest[2];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			srcByte = src[3]; destByte = dest[3];
			if (srcByte < destByte) return ValueCompareResult.Less; else if (srcByte > destByte) return ValueCompareResult.Greater;
			
			return ValueCompareResult.Equal;
		}
	}
}
