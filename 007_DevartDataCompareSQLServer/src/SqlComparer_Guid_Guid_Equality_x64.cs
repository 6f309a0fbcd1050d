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

		public unsafe override CompareResult Compare()
		{
			// Two long compares cover all 16 bytes, which is fewer steps than the four-int
			// version.
			long* source = (long*)ptr;
			long* dest = (long*)destPtr;

			if (*(source++) != *(dest++)) return CompareResult.NotEqual;
			if (*(source++) != *(dest++)) return CompareResult.NotEqual;

			return CompareResult.Equal;
		}
	}
}
