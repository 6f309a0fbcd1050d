/*
 * Orders an int source against a tinyint target by widening the byte to int, and flags source
 * values outside 0..255 as incompatible. CheckCompatibility and Compare each apply the same range
 * test on their own, so Compare sets the flag without calling CheckCompatibility, and a change to
 * the range must be made in both.
 */
using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Int_TinyInt : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool CheckCompatibility()
        {
            int sourceValue = *(int*)sourcePointer;
            // Negative ints are invalid for tinyint, whose range is 0..255.
            return (sourceValue >= byte.MinValue) && (sourceValue <= byte.MaxValue);
        }
        
		public unsafe override ValueCompareResult Compare()
		{
			ValueCompareResult result;
			int sourceValue = *(int*)sourcePointer;
			int destValue = *(byte*)targetPointer;

			// Example: source 300 against target 255 gives Greater plus Incompatible; source -1
			// against 0 gives Less plus Incompatible.
			if (sourceValue < destValue)
				result = ValueCompareResult.Less;
			else
			if (sourceValue > destValue)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;
			
			// The order is computed first, and out-of-range values additionally get the
			// Incompatible flag.
			if (sourceValue < byte.MinValue || sourceValue > byte.MaxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
	}
}
