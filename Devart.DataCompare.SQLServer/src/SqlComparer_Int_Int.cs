/*
 * Orders two int values by plain signed comparison of their 4-byte slots, so -1 against 0 gives
 * Less. No incompatibility is possible, which is why CanBeIncompatible is false.
 */
using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Int_Int : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			int sourceValue = *(int*)sourcePointer;
			int destValue = *(int*)targetPointer;

			if (sourceValue < destValue)
				return ValueCompareResult.Less;
			else
			if (sourceValue > destValue)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
	}
}
