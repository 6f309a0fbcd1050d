using Devart.Compare;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Int_Int : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override CompareResult Compare()
		{
			int sourceValue = *(int*)ptr;
			int destValue = *(int*)destPtr;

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
