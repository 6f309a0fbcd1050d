using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Int_BigInt : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override CompareResult Compare()
		{
			// Widening the int to long keeps every value exact, so this pair is never
			// incompatible.
			long sourceValue = *(int*)ptr;
			long destValue = *(long*)destPtr;

			if (sourceValue < destValue)
				return CompareResult.Less;
			else
			if (sourceValue > destValue)
				return CompareResult.Greater;
			else
				return CompareResult.Equal;
		}
	}
}
