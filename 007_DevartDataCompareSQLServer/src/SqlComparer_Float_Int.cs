using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_Int : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool IsSourceValueValid()
        {
            double sourceValue = *(double*)ptr;
            // Both int bounds are exactly representable as double, so the test is exact.
            return (sourceValue >= int.MinValue) && (sourceValue <= int.MaxValue);
        }
        
		public unsafe override CompareResult Compare()
		{
			CompareResult result;
			double sourceValue = *(double*)ptr;
			double destValue = *(int*)destPtr;

			if (sourceValue < destValue)
				result = CompareResult.Less;
			else
			if (sourceValue > destValue)
				result = CompareResult.Greater;
			else
				result = CompareResult.Equal;
			
			// The int range check is done in double, so it is exact for these bounds.
			if (sourceValue < int.MinValue || sourceValue > int.MaxValue)
				result |= CompareResult.Incompatible;

			return result;
		}
	}
}
