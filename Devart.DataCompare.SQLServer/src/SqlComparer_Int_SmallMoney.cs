/*
 * Orders an int source against a smallmoney target on raw integers: the int is multiplied by 10000
 * as a long, which cannot overflow, and compared with the raw long read from the target.
 */
using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlComparer_Int_SmallMoney : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return true; }
		}

        public unsafe override bool CheckCompatibility()
        {
            int value = *(int*)sourcePointer;
            // Only integers from -214748 to 214748 pass, so 300000 gains Incompatible while
            // keeping its order.
            return (214748L >= value) && (value >= -214748L);
        }

        public unsafe override ValueCompareResult Compare()
        {
            ValueCompareResult result;
            long sourceValue = *(int*)sourcePointer * 10000L;
            long destValue = *(long*)targetPointer;

            if (sourceValue < destValue)
                result = ValueCompareResult.Less;
            else if (sourceValue > destValue)
                result = ValueCompareResult.Greater;
            else
                result = ValueCompareResult.Equal;

            if (!CheckCompatibility())
                result |= ValueCompareResult.Incompatible;

			return result;
        }
	}
}
