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

		public unsafe override ValueCompareResult Compare()
		{
			SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
			// The double is converted to SqlDecimal so that both sides are compared in decimal
			// form.
			SqlDecimal destValue = new SqlDecimal(*(double*)targetPointer); 
			
			int result = sourceValue.CompareTo(destValue);

			if (result < 0)
				return ValueCompareResult.Less;
			else
			if (result > 0)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
	}
}
