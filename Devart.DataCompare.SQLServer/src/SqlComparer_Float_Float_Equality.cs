/*
 * Reports only Equal or Different for two float values, after each one passes through the base
 * class's GetDouble. The comparison that follows is exact.
 */
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_Float_Equality : SqlComparer_Number_Base
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			double sourceValue = GetDouble((double*)sourcePointer);
			double destValue = GetDouble((double*)targetPointer);

			if (sourceValue == destValue)
				return ValueCompareResult.Equal;

			return ValueCompareResult.Different;
		}
	}
}
