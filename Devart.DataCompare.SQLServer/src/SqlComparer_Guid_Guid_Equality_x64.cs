/*
 * Tells whether two uniqueidentifier values are equal by matching their 16 bytes as two 64-bit
 * words, half the reads of the 32-bit-word variant. Only Equal or Different is reported.
 */
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Guid_Guid_Equality_x64 : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			long* source = (long*)sourcePointer;
			long* dest = (long*)targetPointer;

			if (*(source++) != *(dest++)) return ValueCompareResult.Different;
			if (*(source++) != *(dest++)) return ValueCompareResult.Different;

			return ValueCompareResult.Equal;
		}
	}
}
