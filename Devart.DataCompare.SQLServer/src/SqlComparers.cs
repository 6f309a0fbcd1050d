/*
 * Compares one value from a source column with one value from a target column for pairs of SQL
 * Server data types. Each sealed class handles one source/target type pair: Compare reads both
 * values through sourcePointer and targetPointer, casts the bytes to the types of that pair, and
 * returns Less, Greater or Equal. It adds Incompatible when the source value cannot be held by the
 * target type. The _Equality classes only tell equal from unequal, returning Less | Greater for
 * any difference. The decimal-target classes set their bounds in Configure from the target
 * precision and scale, so Configure must run before CheckCompatibility or Compare.
 */
using System;
using System.Data.SqlTypes;

using Devart;

namespace Devart.DataCompare.SQLServer
{

	/// <summary>
	/// Equality-only comparer for two 32-bit integers; every int fits another int, so the pair is
	/// never incompatible.
	/// </summary>
	internal sealed class SqlComparer_Int_Int_Equality : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			// An unequal pair gets both Less and Greater at once, meaning only "different" with no
			// order; callers must not read it as either direction alone.
			if (*(int*)sourcePointer == *(int*)targetPointer)
				return ValueCompareResult.Equal;
			else
				return ValueCompareResult.Less | ValueCompareResult.Greater;
		}
#endregion
	}

	/// <summary>
	/// Money compared with money: both sides are the raw 64-bit money values, so a plain signed
	/// comparison of the longs gives the order.
	/// </summary>
	internal sealed class SqlComparer_Money_Money : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			// The raw long is the money value scaled by 10000, as the decimal comparers show when
			// they divide by 10000; comparing the scaled longs directly keeps the order without
			// converting.
			long value1 = *(long*)sourcePointer;
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Money compared with bit: only zero against nonzero matters, so the money value is reduced to
	/// a truth value before the comparison.
	/// </summary>
	internal sealed class SqlComparer_Money_Bit : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			long value1 = *(long*)sourcePointer;
			byte value2 = *targetPointer;

			// Zero money against a set bit is Less, and nonzero money against a clear bit is
			// Greater; every other case is Equal. For example, raw 50000 (5.0000) against bit 1 is
			// Equal, and raw 0 against bit 1 is Less.
			if (value1 == 0)
			{
				if (value2 > 0)
					return ValueCompareResult.Less;
			}
			else
			{
				if (value2 == 0)
					return ValueCompareResult.Greater;
			}
			
			return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Money compared with tinyint; the source is converted with SqlMoneyUtils.ToInt64 and flagged
	/// Incompatible when the result falls outside the byte range.
	/// </summary>
	internal sealed class SqlComparer_Money_TinyInt : SqlValueComparer
	{
		/// <summary>
		/// Bounds of tinyint, held as long so they can be compared with the converted money value
		/// without a cast.
		/// </summary>
		const long minValue = 0L;
		const long maxValue = (long)Byte.MaxValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Uses the same conversion and bounds as Compare, so this check and the Incompatible flag
		/// set in Compare always agree.
		/// </summary>
		public override unsafe bool CheckCompatibility()
		{
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);
			// The target byte widens to long with no sign extension, so it always lies in 0..255.
			long value2 = *targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			// The order is worked out first and Incompatible is added on top of it, so a caller
			// still learns the direction of an out-of-range value.
			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Money compared with smallint: the same scheme as the tinyint comparer, with the Int16 range
	/// as bounds.
	/// </summary>
	internal sealed class SqlComparer_Money_SmallInt : SqlValueComparer
	{
		const long minValue = (long)Int16.MinValue;
		const long maxValue = (long)Int16.MaxValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);
			// The target short is sign-extended into a long, so negative smallints compare
			// correctly with the converted money value.
			long value2 = *(short*)targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Money compared with int: the same scheme, with the Int32 range as bounds; the long source is
	/// what can leave that range.
	/// </summary>
	internal sealed class SqlComparer_Money_Int : SqlValueComparer
	{
		const long minValue = (long)Int32.MinValue;
		const long maxValue = (long)Int32.MaxValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);
			long value2 = *(int*)targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Money compared with bigint: the converted money value is already a long, so every value fits
	/// and CanBeIncompatible is false.
	/// </summary>
	internal sealed class SqlComparer_Money_BigInt : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Money compared with real: the source is converted with SqlMoneyUtils.ToFloat and the two
	/// floats are compared; no range check is made.
	/// </summary>
	internal sealed class SqlComparer_Money_Real : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			float value1 = SqlMoneyUtils.ToFloat(*(long*)sourcePointer);
			float value2 = *(float*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	internal sealed class SqlComparer_Money_Float : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			double value1 = SqlMoneyUtils.ToDouble(*(long*)sourcePointer);
			double value2 = *(double*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Source is read as a raw 64-bit money value, and the target as a raw long too; the source is
	/// flagged when it lies outside the 32-bit range.
	/// </summary>
	internal sealed class SqlComparer_Money_SmallMoney : SqlValueComparer
	{
		/// <summary>
		/// Raw bounds of the 32-bit range: plus or minus 2147483647 raw units, which with the 10000
		/// scale is plus or minus 214748.3647.
		/// </summary>
		const long maxValue = (long)Int32.MaxValue;
		const long minValue = (long)Int32.MinValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			long value1 = *(long*)sourcePointer;

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		/// <summary>
		/// The raw longs are compared without scaling, because both sides share the same 10000
		/// scale.
		/// </summary>
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			long value1 = *(long*)sourcePointer;
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Money compared with decimal(p,s); whether the money value can overflow depends on the
	/// target's integer digits, so the bounds are set per column in Configure.
	/// </summary>
	internal sealed class SqlComparer_Money_Decimal : SqlValueComparer
	{
#region Incompatibility
		/// <summary>
		/// Set only by Configure; before Configure runs it is false and no Incompatible flag is
		/// ever raised.
		/// </summary>
		bool canBeIncompatible;

		public override bool CanBeIncompatible
		{
			get
			{
				return canBeIncompatible;
			}
		}

		/// <summary>
		/// Bounds are kept in raw money units (value times 10000) so CheckCompatibility can test
		/// the raw source long without converting it.
		/// </summary>
		long maxCompatibleValue;
		long minCompatibleValue;
	
		protected override void Configure()
		{
			// Integer digits of the target decimal; decimal(10,2) gives 8.
			int integerDigitCount = TargetTypeDesc.Precision - TargetTypeDesc.Scale;
			// The money range reaches 922337203685477 in whole units, 15 digits, so a target with
			// 15 or more integer digits holds every money value and needs no check.
			canBeIncompatible = integerDigitCount < 15;
	
			if (canBeIncompatible)
			{
				// Largest raw value with integerDigitCount integer digits: for decimal(5,2), 10^3
				// * 10000 - 1 = 9999999 raw, which is 999.9999. The range is symmetric, so the
				// minimum is its negation.
				maxCompatibleValue = (long)System.Math.Pow(10, (double)integerDigitCount) * 10000L - 1L;
				minCompatibleValue = -maxCompatibleValue;
			}
		}

		/// <summary>
		/// Returns true at once when the target cannot overflow, so only narrow decimal targets
		/// read the source value.
		/// </summary>
		public override unsafe bool CheckCompatibility()
		{
			if (canBeIncompatible)
			{
				long value1 = *(long*)sourcePointer;

				if (value1 < minCompatibleValue || value1 > maxCompatibleValue)
					return false;
			}

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			// Dividing the raw long by 10000 as a decimal gives the exact money value; raw 123456
			// becomes 12.3456.
			decimal value1 = ((decimal)(*(long*)sourcePointer)) / 10000;
			SqlDecimal sqlDecimalValue1 = new SqlDecimal(value1);
			SqlDecimal sqlDecimalValue2 = *(SqlDecimal*)targetPointer;

			if ((bool)(sqlDecimalValue1 < sqlDecimalValue2))
				result = ValueCompareResult.Less;
			else if ((bool)(sqlDecimalValue1 > sqlDecimalValue2))
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			// The order from the SqlDecimal comparison stays, and Incompatible is only added on
			// top of it.
			if (canBeIncompatible)
				if (!CheckCompatibility())
					result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Equality-only comparer for money, comparing the raw 64-bit values; it returns Less | Greater
	/// when they differ.
	/// </summary>
	internal sealed class SqlComparer_Money_Money_Equality : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			if (*(long*)sourcePointer == *(long*)targetPointer)
				return ValueCompareResult.Equal;
			else
				return ValueCompareResult.Less | ValueCompareResult.Greater;
		}
#endregion
	}

	/// <summary>
	/// Real compared with real; plain float comparison, with no rounding or tolerance.
	/// </summary>
	internal sealed class SqlComparer_Real_Real : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			float value1 = *(float*)sourcePointer;
			float value2 = *(float*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Real compared with bit: zero against nonzero only. Source 2.5 against bit 1 is Equal, and 0
	/// against bit 1 is Less.
	/// </summary>
	internal sealed class SqlComparer_Real_Bit : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		/// <summary>
		/// Negative zero equals 0 in float comparison, so it is treated as zero here.
		/// </summary>
		public override unsafe ValueCompareResult Compare()
		{
			float value1 = *(float*)sourcePointer;
			byte value2 = *targetPointer;

			if (value1 == 0)
			{
				if (value2 > 0)
					return ValueCompareResult.Less;
			}
			else
			{
				if (value2 == 0)
					return ValueCompareResult.Greater;
			}
			
			return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Real compared with tinyint: the two are compared as floats, and the source is flagged when
	/// it lies outside 0..255.
	/// </summary>
	internal sealed class SqlComparer_Real_TinyInt : SqlValueComparer
	{
		/// <summary>
		/// Bounds as floats; only the range is tested, so a fraction inside the range such as 3.5
		/// is not flagged.
		/// </summary>
		const float maxValue = (float)Byte.MaxValue;
		const float minValue = (float)Byte.MinValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			float value1 = *(float*)sourcePointer;

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			float value1 = *(float*)sourcePointer;
			// The byte target widens exactly to float, so the comparison itself loses nothing.
			float value2 = *targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			// The same bounds test as CheckCompatibility, done inline so the direction in result
			// is kept.
			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Real compared with smallint: the same scheme with the Int16 range; every short converts
	/// exactly to float.
	/// </summary>
	internal sealed class SqlComparer_Real_SmallInt : SqlValueComparer
	{
		const float maxValue = (float)Int16.MaxValue;
		const float minValue = (float)Int16.MinValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			float value1 = *(float*)sourcePointer;

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			float value1 = *(float*)sourcePointer;
			float value2 = *(short*)targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Real compared with int: the same scheme with the Int32 range as float bounds; large ints are
	/// rounded when widened to float.
	/// </summary>
	internal sealed class SqlComparer_Real_Int : SqlValueComparer
	{
		const float maxValue = (float)Int32.MaxValue;
		const float minValue = (float)Int32.MinValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			float value1 = *(float*)sourcePointer;

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			float value1 = *(float*)sourcePointer;
			float value2 = *(int*)targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Real compared with bigint: both sides are compared as floats, and the source is flagged
	/// beyond the float form of the Int64 range.
	/// </summary>
	internal sealed class SqlComparer_Real_BigInt : SqlValueComparer
	{
		const float maxValue = (float)Int64.MaxValue;
		const float minValue = (float)Int64.MinValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			float value1 = *(float*)sourcePointer;

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			float value1 = *(float*)sourcePointer;
			float value2 = *(long*)targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Equality comparer for two reals that reads both sides through GetFloat from
	/// SqlComparer_Number_Base, so each side goes through the same routine before the exact ==
	/// test.
	/// </summary>
	internal sealed class SqlComparer_Real_Real_Equality : SqlComparer_Number_Base
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}

#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			float value1 = GetFloat((void*)sourcePointer);
			float value2 = GetFloat((void*)targetPointer);

			if (value1 == value2)
				return ValueCompareResult.Equal;
			else
				return ValueCompareResult.Less | ValueCompareResult.Greater;
		}
#endregion
	}

	/// <summary>
	/// Real compared with float. The target always goes through GetDouble, and the source goes
	/// through it only when RoundFloats is set.
	/// </summary>
	internal sealed class SqlComparer_Real_Float : SqlComparer_Number_Base
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}

#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			// The source is widened to double first, so GetDouble can be given the address of a
			// double in the same way as the target.
			double value1 = *(float*)sourcePointer;
			if (RoundFloats)
				value1 = GetDouble(&value1);

			double value2 = GetDouble((void*)targetPointer);

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Real compared with decimal(p,s); the real is turned into a SqlDecimal for the order, and the
	/// range test always runs.
	/// </summary>
	internal sealed class SqlComparer_Real_Decimal : SqlValueComparer
	{
#region Incompatibility
		/// <summary>
		/// Largest fraction of one with seven nines; scaled by 10^integerDigits it comes close to
		/// the largest decimal with that many integer digits.
		/// </summary>
		const float maxValue = 0.9999999f;
		const float minValue = -0.9999999f;
		
		/// <summary>
		/// Set by Configure from the target column; both are 0 until then, and every nonzero source
		/// would then be flagged.
		/// </summary>
		float maxCompatibleValue;
		float minCompatibleValue;

		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		protected override void Configure()
		{
			int integerDigitCount = TargetTypeDesc.Precision - TargetTypeDesc.Scale;
			
			// For decimal(5,2): 3 integer digits, so 0.9999999 * 1000 = 999.9999, and the minimum
			// is -999.9999.
			maxCompatibleValue = (maxValue) * (float)System.Math.Pow(10, (double)integerDigitCount);
			minCompatibleValue = (minValue) * (float)System.Math.Pow(10, (double)integerDigitCount);
		}

		public override unsafe bool CheckCompatibility()
		{
			float value1 = *(float*)sourcePointer;

			if (value1 < minCompatibleValue || value1 > maxCompatibleValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			// A real of 10^38 or more in magnitude lies beyond every decimal; SqlDecimal would throw on it.
			if (System.Math.Abs(*(float*)sourcePointer) >= 1e38)
				return (*(float*)sourcePointer < 0 ? ValueCompareResult.Less : ValueCompareResult.Greater) | ValueCompareResult.Incompatible;
			SqlDecimal value1 = new SqlDecimal((double)(*(float*)sourcePointer));
			SqlDecimal value2 = *(SqlDecimal*)targetPointer;

			if ((bool)(value1 < value2))
				result = ValueCompareResult.Less;
			else if ((bool)(value1 > value2))
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			// The range test runs on every call here, with no CanBeIncompatible shortcut, as
			// CanBeIncompatible is always true.
			if (!CheckCompatibility())
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Real compared with money: an in-range real is turned into SqlMoney and then compared as a
	/// raw long with the raw target.
	/// </summary>
	internal sealed class SqlComparer_Real_Money : SqlValueComparer
	{
		/// <summary>
		/// Float forms of the money range limits; out-of-range sources return early from Compare,
		/// before SqlMoney is built.
		/// </summary>
		const float maxValue = 922337204685477.6f;
		const float minValue = -922337204685477.6f;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			float value1 = *(float*)sourcePointer;

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			// A value out of range is larger or smaller than any target; SqlMoney would throw on it.
			if (!CheckCompatibility())
				return (*(float*)sourcePointer < 0 ? ValueCompareResult.Less : ValueCompareResult.Greater) | ValueCompareResult.Incompatible;
			SqlMoney sqlMoneyValue1 = new SqlMoney((decimal)(*(float*)sourcePointer));
			// Reads the long held 8 bytes into the SqlMoney struct and compares it directly with
			// the raw long at the target.
			long value1 = *((long*)(((byte*)&sqlMoneyValue1) + 8));
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Real compared with smallmoney: the same scheme as the money comparer, with the smallmoney
	/// range plus or minus 214748.3647.
	/// </summary>
	internal sealed class SqlComparer_Real_SmallMoney : SqlValueComparer
	{
		/// <summary>
		/// Smallmoney limits as floats; the in-range test decides whether the SqlMoney conversion
		/// in Compare is reached.
		/// </summary>
		const float maxValue = 214748.3647f;
		const float minValue = -214748.3647f;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			float value1 = *(float*)sourcePointer;

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			// A value out of range is larger or smaller than any target; SqlMoney would throw on it.
			if (!CheckCompatibility())
				return (*(float*)sourcePointer < 0 ? ValueCompareResult.Less : ValueCompareResult.Greater) | ValueCompareResult.Incompatible;
			// Only in-range values reach this line, so the decimal cast and the SqlMoney
			// constructor both get a value inside the smallmoney limits.
			SqlMoney sqlMoneyValue1 = new SqlMoney((decimal)(*(float*)sourcePointer));
			long value1 = *((long*)(((byte*)&sqlMoneyValue1) + 8));
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Smallint compared with smallint by plain signed comparison; the pair can never be
	/// incompatible.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_SmallInt : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			short value1 = *(short*)sourcePointer;
			short value2 = *(short*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallint compared with bit: zero against nonzero only.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_Bit : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			// Read unsigned; only zero versus nonzero is tested, so a negative smallint such as -1
			// counts as nonzero in the same way.
			ushort value1 = *(ushort*)sourcePointer;
			byte value2 = *targetPointer;

			if (value1 == 0)
			{
				if (value2 > 0)
					return ValueCompareResult.Less;
			}
			else
			{
				if (value2 == 0)
					return ValueCompareResult.Greater;
			}
			
			return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallint compared with tinyint: the source is flagged outside 0..255; a negative smallint is
	/// both Less and Incompatible.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_TinyInt : SqlValueComparer
	{
		const short maxValue = (short)Byte.MaxValue;
		const short minValue = (short)Byte.MinValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			short value1 = *(short*)sourcePointer;

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			short value1 = *(short*)sourcePointer;
			// The target byte widens to short with its value kept, so the comparison happens in
			// signed 16-bit.
			short value2 = *targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Smallint compared with int; every smallint fits an int, so CanBeIncompatible is false.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_Int : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			// The short is sign-extended to int before the comparison, so -5 stays -5.
			int value1 = *(short*)sourcePointer;
			int value2 = *(int*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	internal sealed class SqlComparer_SmallInt_BigInt : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			long value1 = *(short*)sourcePointer;
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallint compared with real; every 16-bit integer is exact in a float, so the widening loses
	/// nothing.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_Real : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			float value1 = *(short*)sourcePointer;
			float value2 = *(float*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallint compared with float, widened to double; every value converts exactly.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_Float : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			double value1 = *(short*)sourcePointer;
			double value2 = *(double*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallint compared with decimal(p,s), with bounds set per column in Configure.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_Decimal : SqlValueComparer
	{
#region Incompatibility
		bool canBeIncompatible;
		/// <summary>
		/// Symmetric bounds in whole units, set by Configure only when canBeIncompatible is true.
		/// </summary>
		short minCompatibleValue;
		short maxCompatibleValue;

		public override bool CanBeIncompatible
		{
			get
			{
				return canBeIncompatible;
			}
		}

		protected override void Configure()
		{
			var integerDigitCount = TargetTypeDesc.Precision - TargetTypeDesc.Scale;
			// The smallint range reaches 32767, 5 digits, so a target with 5 or more integer
			// digits holds every smallint.
			canBeIncompatible = integerDigitCount < 5;
	
			if (canBeIncompatible)
			{
				// For decimal(5,3): 2 integer digits, so the maximum is 10^2 - 1 = 99 and the
				// minimum is -99.
				maxCompatibleValue = (short)(System.Math.Pow(10, (double)integerDigitCount) - 1);
				minCompatibleValue = (short)(-maxCompatibleValue);
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			if (canBeIncompatible)
			{
				short value1 = *(short*)sourcePointer;

				if (value1 < minCompatibleValue || value1 > maxCompatibleValue)
					return false;
			}

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			// The short is widened to int because SqlDecimal is built here from an int.
			SqlDecimal value1 = new SqlDecimal((int)*(short*)sourcePointer);
			SqlDecimal value2 = *(SqlDecimal*)targetPointer;

			if ((bool)(value1 < value2))
				result = ValueCompareResult.Less;
			else if ((bool)(value1 > value2))
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			// The Incompatible flag is added on top of the order found above, and only for narrow
			// targets.
			if (canBeIncompatible)
				if (!CheckCompatibility())
					result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Smallint compared with money by scaling the smallint to raw money units.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_Money : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			// The multiplication is done in int, and 32767 * 10000 = 327670000 still fits; -3
			// becomes raw -30000 before it is compared with the target long.
			long value1 = *(short*)sourcePointer * 10000;
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallint compared with smallmoney: the smallint is scaled by 10000 and compared with a raw
	/// long read at the target, as in the money comparer.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_SmallMoney : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			long value1 = *(short*)sourcePointer * 10000;
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Equality-only comparer for smallint; it returns Less | Greater when the values differ.
	/// </summary>
	internal sealed class SqlComparer_SmallInt_SmallInt_Equality : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			if (*(short*)sourcePointer == *(short*)targetPointer)
				return ValueCompareResult.Equal;
			else
				return ValueCompareResult.Less | ValueCompareResult.Greater;
		}
#endregion
	}

	/// <summary>
	/// Smallmoney compared with smallmoney; both sides are read as 32-bit signed values and
	/// compared directly.
	/// </summary>
	internal sealed class SqlComparer_SmallMoney_SmallMoney : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			int value1 = *(int*)sourcePointer;
			int value2 = *(int*)targetPointer;

			if ((int)value1 < (int)value2)
				return ValueCompareResult.Less;
			else if ((int)value1 > (int)value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallmoney compared with bit: the source is read as a raw long and only zero against nonzero
	/// decides the result.
	/// </summary>
	internal sealed class SqlComparer_SmallMoney_Bit : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			// Raw zero is zero money at any scale, so testing the unscaled raw value is enough.
			long value1 = *(long*)sourcePointer;
			byte value2 = *targetPointer;

			if (value1 == 0)
			{
				if (value2 > 0)
					return ValueCompareResult.Less;
			}
			else
			{
				if (value2 == 0)
					return ValueCompareResult.Greater;
			}
			
			return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallmoney compared with tinyint: converted with SqlMoneyUtils.ToInt64 and flagged outside
	/// 0..255, as for money.
	/// </summary>
	internal sealed class SqlComparer_SmallMoney_TinyInt : SqlValueComparer
	{
		const long minValue = 0L;
		const long maxValue = (long)Byte.MaxValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);
			long value2 = *targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Smallmoney compared with smallint: converted with SqlMoneyUtils.ToInt64 and flagged outside
	/// the Int16 range.
	/// </summary>
	internal sealed class SqlComparer_SmallMoney_SmallInt : SqlValueComparer
	{
		const long minValue = (long)Int16.MinValue;
		const long maxValue = (long)Int16.MaxValue;
		
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);

			if (value1 < minValue || value1 > maxValue)
				return false;

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);
			long value2 = *(short*)targetPointer;

			if (value1 < value2)
				result = ValueCompareResult.Less;
			else if (value1 > value2)
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			if (value1 < minValue || value1 > maxValue)
				result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}

	/// <summary>
	/// Smallmoney compared with int; the smallmoney range, at most 214748 in whole units, lies
	/// within int, so CanBeIncompatible is false.
	/// </summary>
	internal sealed class SqlComparer_SmallMoney_Int : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			// The target int is sign-extended to long, so it is compared with the converted source
			// as a long.
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);
			long value2 = *(int*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallmoney compared with bigint, both as longs after the conversion; it can never be
	/// incompatible.
	/// </summary>
	internal sealed class SqlComparer_SmallMoney_BigInt : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			long value1 = SqlMoneyUtils.ToInt64(*(long*)sourcePointer);
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallmoney compared with real after conversion with SqlMoneyUtils.ToFloat.
	/// </summary>
	internal sealed class SqlComparer_SmallMoney_Real : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			float value1 = SqlMoneyUtils.ToFloat(*(long*)sourcePointer);
			float value2 = *(float*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	internal sealed class SqlComparer_SmallMoney_Float : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			double value1 = SqlMoneyUtils.ToDouble(*(long*)sourcePointer);
			double value2 = *(double*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallmoney compared with money; every smallmoney value fits money, so no range test is
	/// needed.
	/// </summary>
	internal sealed class SqlComparer_SmallMoney_Money : SqlValueComparer
	{
#region Incompatibility
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			// Both sides are read as raw longs with the same 10000 scale, so they are compared
			// directly.
			long value1 = *(long*)sourcePointer;
			long value2 = *(long*)targetPointer;

			if (value1 < value2)
				return ValueCompareResult.Less;
			else if (value1 > value2)
				return ValueCompareResult.Greater;
			else
				return ValueCompareResult.Equal;
		}
#endregion
	}

	/// <summary>
	/// Smallmoney compared with decimal(p,s): the same scheme as the money-to-decimal comparer,
	/// with a lower digit threshold.
	/// </summary>
	internal sealed class SqlComparer_SmallMoney_Decimal : SqlValueComparer
	{
#region Incompatibility
		bool canBeIncompatible;

		public override bool CanBeIncompatible
		{
			get
			{
				return canBeIncompatible;
			}
		}

		long maxCompatibleValue;
		long minCompatibleValue;
	
		protected override void Configure()
		{
			int integerDigitCount = TargetTypeDesc.Precision - TargetTypeDesc.Scale;
			// Smallmoney reaches 214748 in whole units, 6 digits, so a target with 6 or more
			// integer digits needs no check.
			canBeIncompatible = integerDigitCount < 6;
	
			if (canBeIncompatible)
			{
				// Raw bound as in the money comparer: decimal(6,2) has 4 integer digits, giving
				// 10^4 * 10000 - 1 = 99999999 raw, which is 9999.9999.
				maxCompatibleValue = (long)System.Math.Pow(10, (double)integerDigitCount) * 10000L - 1L;
				minCompatibleValue = -maxCompatibleValue;
			}
		}

		public override unsafe bool CheckCompatibility()
		{
			if (canBeIncompatible)
			{
				long value1 = *(long*)sourcePointer;

				if (value1 < minCompatibleValue || value1 > maxCompatibleValue)
					return false;
			}

			return true;
		}
#endregion

#region Compare operations
		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			// Exact decimal value of the raw source: raw -25000 becomes -2.5.
			decimal value1 = ((decimal)(*(long*)sourcePointer)) / 10000;
			SqlDecimal sqlDecimalValue1 = new SqlDecimal(value1);
			SqlDecimal sqlDecimalValue2 = *(SqlDecimal*)targetPointer;

			if ((bool)(sqlDecimalValue1 < sqlDecimalValue2))
				result = ValueCompareResult.Less;
			else if ((bool)(sqlDecimalValue1 > sqlDecimalValue2))
				result = ValueCompareResult.Greater;
			else
				result = ValueCompareResult.Equal;

			// The Incompatible flag joins the order already found rather than replacing it.
			if (canBeIncompatible)
				if (!CheckCompatibility())
					result |= ValueCompareResult.Incompatible;

			return result;
		}
#endregion
	}
}
