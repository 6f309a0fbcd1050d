/*
 * Orders an int source against a float target by widening the int to double, which holds every int
 * exactly, so no source is ever flagged incompatible.
 */
using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	//float: ~15 digits of precision
	internal sealed class SqlComparer_Int_Float : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			double sourceValue = *(int*)sourcePointer;
			double destValue = *(double*)targetPointer;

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
