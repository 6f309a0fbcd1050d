/*
 * Orders two float values by plain double comparison. When neither Less nor Greater holds,
 * including when either side is NaN, the result is Equal.
 */
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_Float : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			double sourceValue = *(double*)sourcePointer;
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
