using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Never incompatible: the real target is converted to SqlDecimal and compared exactly.
	/// </summary>
	internal sealed class SqlComparer_Decimal_Real : SqlValueComparer
	{
        public override bool CanBeIncompatible
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return false; }
		}

		public unsafe override ValueCompareResult Compare()
		{
			SqlDecimal sourceValue = *(SqlDecimal*)sourcePointer;
			// The float is widened to double by the constructor, so the comparison uses the stored
			// binary value, not a rounded decimal form.
			SqlDecimal destValue = new SqlDecimal(*(float*)targetPointer); 
			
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
