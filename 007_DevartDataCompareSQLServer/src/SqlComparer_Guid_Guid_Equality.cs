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

		public unsafe override CompareResult Compare()
		{
			// Equality needs no ordering, so the 16 bytes are compared as four ints.
			int* source = (int*)ptr;
			int* dest = (int*)destPtr;

			if (*(source++) != *(dest++)) return CompareResult.NotEqual;
			if (*(source++) != *(dest++)) return CompareResult.NotEqual;
			if (*(source++) != *(dest++)) return CompareResult.NotEqual;
			if (*(source++) != *(dest++)) return CompareResult.NotEqual;

			return CompareResult.Equal;
		}
	}
}
