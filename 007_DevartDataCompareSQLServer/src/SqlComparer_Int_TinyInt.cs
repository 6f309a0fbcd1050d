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

        public unsafe override bool IsSourceValueValid()
        {
            int sourceValue = *(int*)ptr;
            // Negative ints are invalid for tinyint, whose range is 0..255.
            return (sourceValue >= byte.MinValue) && (sourceValue <= byte.MaxValue);
        }
        
		public unsafe override CompareResult Compare()
		{
			CompareResult result;
			int sourceValue = *(int*)ptr;
			int destValue = *(byte*)destPtr;

			if (sourceValue < destValue)
				result = CompareResult.Less;
			else
			if (sourceValue > destValue)
				result = CompareResult.Greater;
			else
				result = CompareResult.Equal;
			
			// The order is computed first, and out-of-range values additionally get the
			// Incompatible flag.
			if (sourceValue < byte.MinValue || sourceValue > byte.MaxValue)
				result |= CompareResult.Incompatible;

			return result;
		}
	}
}
