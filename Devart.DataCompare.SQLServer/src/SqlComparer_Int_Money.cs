/*
 * Orders an int source against a money target by scaling the int to the target's long units and
 * comparing two longs; the result is Less, Greater or Equal with no Incompatible flag.
 */
using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlComparer_Int_Money : SqlValueComparer
	{
		public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

        public unsafe sealed override ValueCompareResult Compare()
        {
            // The int is scaled to money units of 1/10000 in long arithmetic, so int.MaxValue *
            // 10000 does not overflow.
            long sourceValue = *(int*)sourcePointer * 10000L;
            long destValue = *(long*)targetPointer;

            // Example: source 3 scales to 30000, so target 30000 gives Equal.
            if (sourceValue < destValue)
                return ValueCompareResult.Less;
            
            if (sourceValue > destValue)
                return ValueCompareResult.Greater;
            
            return ValueCompareResult.Equal;
        }
	}
}
