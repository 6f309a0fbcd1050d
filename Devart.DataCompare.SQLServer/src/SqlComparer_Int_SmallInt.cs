/*
 * Orders an int source against a smallint target by widening the short to int. Sources outside the
 * short range are flagged while keeping their order.
 */
using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Int_SmallInt : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool CheckCompatibility()
        {
            int sourceValue = *(int*)sourcePointer;
            return (sourceValue >= short.MinValue) && (sourceValue <= short.MaxValue);
        }
        
		public unsafe override ValueCompareResult Compare()
		{
			ValueCompareResult result;
			int sourceValue = *(int*)sourcePointer;
			int destValue = *(short*)targetPointer;

			if (sourceValue < destValue)
				result = ValueCompareResult.Less;
			else
			if (sourceValue > destValue)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;
			
			// For example, 40000 against 100 gives Greater plus Incompatible, and -40000 gives
			// Less plus Incompatible.
			if (sourceValue < short.MinValue || sourceValue > short.MaxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
	}
}
