using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_TinyInt : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool IsSourceValueValid()
        {
            double sourceValue = *(double*)ptr;
            // A fractional value such as 12.5 still counts as valid; only the range is checked.
            return (sourceValue >= byte.MinValue) && (sourceValue <= byte.MaxValue);
        }
        
		public unsafe override CompareResult Compare()
		{
			CompareResult result;
			double sourceValue = *(double*)ptr;
			double destValue = *(byte*)destPtr;

			if (sourceValue < destValue)
				result = CompareResult.Less;
			else
			if (sourceValue > destValue)
				result = CompareResult.Greater;
			else
				result = CompareResult.Equal;
			
			// The comparison runs on the double value, so an out-of-range source keeps its order
			// and also gets the Incompatible flag.
			if (sourceValue < (double)byte.MinValue || sourceValue > (double)byte.MaxValue)
				result |= CompareResult.Incompatible;

			return result;
		}
	}
}
