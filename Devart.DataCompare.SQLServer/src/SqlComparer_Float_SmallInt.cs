/*
 * Orders a float source against a smallint target by widening the short to double. Sources outside
 * the short range are flagged while keeping their order.
 */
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

        public unsafe override bool CheckCompatibility()
        {
            double sourceValue = *(double*)sourcePointer;
            return (sourceValue >= short.MinValue) && (sourceValue <= short.MaxValue);
        }
        
		public unsafe override ValueCompareResult Compare()
		{
			ValueCompareResult result;
			double sourceValue = *(double*)sourcePointer;
			double destValue = *(short*)targetPointer;

			if (sourceValue < destValue)
				result = ValueCompareResult.Less;
			else
			if (sourceValue > destValue)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;
			
			// For example, 40000.0 against 5 gives Greater plus Incompatible and -32768.5 gives
			// Less plus Incompatible, while 1.5 stays compatible because only the range is tested.
			if (sourceValue < (double)short.MinValue || sourceValue > (double)short.MaxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
	}
}
