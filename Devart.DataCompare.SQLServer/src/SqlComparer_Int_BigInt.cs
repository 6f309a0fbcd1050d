/*
 * Orders an int source against a bigint target by widening the int to long, which is exact for
 * every int, so no value is ever flagged incompatible.
 */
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

		public unsafe override ValueCompareResult Compare()
		{
			long sourceValue = *(int*)sourcePointer;
			long destValue = *(long*)targetPointer;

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
