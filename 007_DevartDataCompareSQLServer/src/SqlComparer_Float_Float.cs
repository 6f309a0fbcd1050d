using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Float_Float : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override CompareResult Compare()
		{
			double sourceValue = *(double*)ptr;
			double destValue = *(double*)destPtr;

			// NaN fails both tests and falls through to Equal.
			if (sourceValue < destValue)
				return CompareResult.Less;
			else
			if (sourceValue > destValue)
				return CompareResult.Greater;
			else
				return CompareResult.Equal;
		}
	}
}
