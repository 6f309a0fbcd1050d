/*
 * Compares a float source with a bit target by zero versus nonzero only, and any nonzero target
 * byte counts as set.
 */
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	//bit - Integer data with ether a 1 or 0 value.
	internal sealed class SqlComparer_Float_Bit : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}
        
		public unsafe override ValueCompareResult Compare()
		{
			double sourceValue = *(double*)sourcePointer;
			byte destValue = *(byte*)targetPointer;

			if (sourceValue == 0)
			{
				if (destValue > 0)
					return ValueCompareResult.Less;
			}
			else
			{
				if (destValue == 0)
					return ValueCompareResult.Greater;
			}

			// This is reached when both sides are zero or both are nonzero, so -3 against 1 is
			// Equal.
			return ValueCompareResult.Equal;
		}
	}
}
