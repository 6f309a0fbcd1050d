/*
 * Orders a float source against a tinyint target by widening the byte to double. Sources outside 0
 * to 255 are flagged while keeping their order.
 */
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

        public unsafe override bool CheckCompatibility()
        {
            double sourceValue = *(double*)sourcePointer;
            return (sourceValue >= byte.MinValue) && (sourceValue <= byte.MaxValue);
        }
        
		public unsafe override ValueCompareResult Compare()
		{
			ValueCompareResult result;
			double sourceValue = *(double*)sourcePointer;
			double destValue = *(byte*)targetPointer;

			if (sourceValue < destValue)
				result = ValueCompareResult.Less;
			else
			if (sourceValue > destValue)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;
			
			// For example, -1.0 against 0 gives Less plus Incompatible and 255.5 gives Greater
			// plus Incompatible, while 7.5 stays compatible.
			if (sourceValue < (double)byte.MinValue || sourceValue > (double)byte.MaxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
	}
}
