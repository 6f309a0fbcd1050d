using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_SmallInt : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool IsSourceValueValid()
        {
            double sourceValue = *(double*)ptr;
            // Only the range -32768..32767 is tested; fractions are not.
            return (sourceValue >= short.MinValue) && (sourceValue <= short.MaxValue);
        }
        
		public unsafe override CompareResult Compare()
		{
			CompareResult result;
			double sourceValue = *(double*)ptr;
			double destValue = *(short*)destPtr;

			if (sourceValue < destValue)
				result = CompareResult.Less;
			else
			if (sourceValue > destValue)
				result = CompareResult.Greater;
			else
				result = CompareResult.Equal;
			
			// The order is still reported for a source outside the smallint range, with
			// Incompatible added.
			if (sourceValue < (double)short.MinValue || sourceValue > (double)short.MaxValue)
				result |= CompareResult.Incompatible;

			return result;
		}
	}
}
