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

        public unsafe override bool IsSourceValueValid()
        {
            int sourceValue = *(int*)ptr;
            // The source must fit the smallint range of -32768..32767.
            return (sourceValue >= short.MinValue) && (sourceValue <= short.MaxValue);
        }
        
		public unsafe override CompareResult Compare()
		{
			CompareResult result;
			int sourceValue = *(int*)ptr;
			int destValue = *(short*)destPtr;

			if (sourceValue < destValue)
				result = CompareResult.Less;
			else
			if (sourceValue > destValue)
				result = CompareResult.Greater;
			else
				result = CompareResult.Equal;
			
			if (sourceValue < short.MinValue || sourceValue > short.MaxValue)
				result |= CompareResult.Incompatible;

			return result;
		}
	}
}
