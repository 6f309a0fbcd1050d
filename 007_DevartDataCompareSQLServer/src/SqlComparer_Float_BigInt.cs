using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_BigInt : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool IsSourceValueValid()
        {
            double sourceValue = *(double*)ptr;
            // long.MaxValue converts to 2^63 as a double, so a source equal to 2^63 passes this
            // check.
            return (sourceValue >= long.MinValue) && (sourceValue <= long.MaxValue);
        }
        
		public unsafe override CompareResult Compare()
		{
			CompareResult result;
			double sourceValue = *(double*)ptr;
			double destValue = *(long*)destPtr;

			if (sourceValue < destValue)
				result = CompareResult.Less;
			else
			if (sourceValue > destValue)
				result = CompareResult.Greater;
			else
				result = CompareResult.Equal;
			
			// Both long bounds become doubles for this test, so a source of exactly 2^63 is not
			// flagged.
			if (sourceValue < long.MinValue || sourceValue > long.MaxValue)
				result |= CompareResult.Incompatible;

			return result;
		}
	}
}
