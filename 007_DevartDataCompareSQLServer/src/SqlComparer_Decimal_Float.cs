using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Decimal_Float : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override CompareResult Compare()
		{
			SqlDecimal sourceValue = *(SqlDecimal*)ptr;
			// The double is converted to SqlDecimal so that both sides are compared in decimal
			// form.
			SqlDecimal destValue = new SqlDecimal(*(double*)destPtr); 
			
			int result = sourceValue.CompareTo(destValue);

			if (result < 0)
				return CompareResult.Less;
			else
			if (result > 0)
				return CompareResult.Greater;
			else
				return CompareResult.Equal;
		}
	}
}
