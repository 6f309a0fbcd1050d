/*
 * Orders a tinyint source against a smallmoney target by scaling the byte by 10000 and comparing
 * it with the 64-bit integer read at the target.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_SmallMoney : SqlValueComparer
	{
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}

		public override unsafe ValueCompareResult Compare()
		{
			unsafe
			{
				// Scaling example: a source of 7 becomes 70000, the ten-thousandths form of
				// 7.0000.
				long v1 = ((*((byte*)(sourcePointer))) * ((long)(10000)));
				long v2 = (*((long*)(targetPointer)));
				if (v1 < v2)
				{
					return ValueCompareResult.Less;
				}
				else
				{
					if (v1 > v2)
					{
						return ValueCompareResult.Greater;
					}
					else
					{
						return ValueCompareResult.Equal;
					};
				};
			};
		}
	}
}
