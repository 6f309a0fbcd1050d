/*
 * Orders a float source against a real target, passing the source through the base class's
 * GetDouble and widening the target to double. Sources beyond the real range are flagged.
 */
using System.Runtime.CompilerServices;

#pragma warning disable 675
namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_Real : SqlComparer_Number_Base
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool CheckCompatibility()
        {
            double sourceValue = *(double*)sourcePointer;

            return (sourceValue >= float.MinValue) && (sourceValue <= float.MaxValue);
        }
        
		public unsafe override ValueCompareResult Compare()
		{
			ValueCompareResult result;
			double sourceValue = GetDouble((double*)sourcePointer);
            double destValue = *(float*)targetPointer;

			// The target goes through the float overload of GetDouble only when the base class's
			// RoundFloats is set.
			if (RoundFloats)
				destValue = GetDouble((float*)&destValue);
			
			if (sourceValue < destValue)
				result = ValueCompareResult.Less;
			else
			if (sourceValue > destValue)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			// For example, 1e39 exceeds float.MaxValue and gives Greater plus Incompatible against
			// a target of 0.
			if (sourceValue < float.MinValue || sourceValue > float.MaxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
	}
}
