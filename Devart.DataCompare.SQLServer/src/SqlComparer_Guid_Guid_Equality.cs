/*
 * Tells whether two uniqueidentifier values are equal by matching their 16 bytes as four 32-bit
 * words, stopping at the first mismatch. It reports only Equal or Different, never an order.
 */
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Guid_Guid_Equality : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			int* source = (int*)sourcePointer;
			int* dest = (int*)targetPointer;

			if (*(source++) != *(dest++)) return ValueCompareResult.Different;
			if (*(source++) != *(dest++)) return ValueCompareResult.Different;
			if (*(source++) != *(dest++)) return ValueCompareResult.Different;
			if (*(source++) != *(dest++)) return ValueCompareResult.Different;

			return ValueCompareResult.Equal;
		}
	}
}
