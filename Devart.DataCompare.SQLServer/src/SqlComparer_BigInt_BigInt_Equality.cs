/*
 * Tells whether two bigint values are equal by reading both 8-byte slots as long. It reports only
 * Equal or Different, never an order, and never flags incompatibility.
 */
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_BigInt_BigInt_Equality : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe sealed override ValueCompareResult Compare()
		{
			if (*(long*)sourcePointer == *(long*)targetPointer)
				return ValueCompareResult.Equal;
			
			return ValueCompareResult.Different;
		}
	}
}
