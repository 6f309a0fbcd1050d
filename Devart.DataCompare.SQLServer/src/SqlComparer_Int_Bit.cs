/*
 * Compares an int source with a bit target by zero versus nonzero only, and any nonzero target
 * byte counts as set.
 */
using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	//bit - Integer data with ether a 1 or 0 value.
	internal sealed class SqlComparer_Int_Bit : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			// Read as uint, a negative int is simply nonzero, so -5 against 1 is Equal.
			uint sourceValue = *(uint*)sourcePointer;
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

			return ValueCompareResult.Equal;
		}
	}
}
