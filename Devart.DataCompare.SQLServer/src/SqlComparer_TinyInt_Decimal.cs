/*
 * Orders a tinyint source against a decimal target and flags sources that cannot fit the target's
 * integer digits. Configure derives the largest value that fits from the target's precision and
 * scale. CheckCompatibility tests the source against that limit, and Compare adds the Incompatible
 * flag to its ordering result when the test fails.
 */
using System;
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_Decimal : SqlValueComparer
	{

		// Settings
		private bool canBeIncompatible;
		/// <summary>
		/// Largest tinyint value that fits the target; it is set only when canBeIncompatible is
		/// true.
		/// </summary>
		private byte maxCompatibleValue;



		public override bool CanBeIncompatible
		{
			get
			{
				return canBeIncompatible;
			}
		}

		protected override void Configure()
		{
			// Worked example: decimal(4,2) has 2 integer digits, so the limit is 10^2 - 1 = 99 and
			// a source of 150 is incompatible; with 3 or more integer digits all values 0 to 255
			// fit.
			int intDigits = TargetTypeDesc.Precision - TargetTypeDesc.Scale;
			canBeIncompatible = intDigits < 3;
			if (canBeIncompatible)
			{
				maxCompatibleValue = (byte)(Math.Pow(10.0, intDigits) - 1);
			};
		}


		public override unsafe bool CheckCompatibility()
		{
			if (canBeIncompatible)
			{
				byte v1 = *(byte*)(sourcePointer);
				if (v1 > maxCompatibleValue)
				{
					return false;
				};
			};

			return true;
		}

		public override unsafe ValueCompareResult Compare()
		{
			ValueCompareResult result;
			// The byte is converted through uint so that the SqlDecimal holds its unsigned value.
			SqlDecimal v1 = new SqlDecimal((uint)(*((byte*)(sourcePointer))));
			SqlDecimal v2 = *((SqlDecimal*)(targetPointer));
			if ((v1 < v2).IsTrue)
			{
				result = ValueCompareResult.Less;
			}
			else
			{
				if ((v1 > v2).IsTrue)
				{
					result = ValueCompareResult.Greater;
				}
				else
				{
					result = ValueCompareResult.Equal;
				};
			};
			if (!CheckCompatibility())
			{
				// Incompatible is combined with the ordering bits, so callers still receive Less,
				// Greater or Equal alongside the flag.
				result |= ValueCompareResult.Incompatible;
			};
			return result;
		}
	}
}
