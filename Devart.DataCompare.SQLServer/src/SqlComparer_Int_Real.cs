/*
 * Orders an int source against a real target after converting the int to float, which rounds ints
 * above 2^24. For example, 16777217 becomes 16777216 and compares Equal to a target of that value.
 */
using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	//float: ~7 digits of precision
	internal sealed class SqlComparer_Int_Real : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			float sourceValue = *(int*)sourcePointer;
			float destValue = *(float*)targetPointer;

			if (sourceValue < destValue)
				return ValueCompareResult.Less;
			else
			if (sourceValue > destValue)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
	}
}
