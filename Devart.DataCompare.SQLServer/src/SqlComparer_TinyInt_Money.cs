/*
 * Orders a tinyint source against a money target by scaling the byte to the target's 64-bit
 * fixed-point units.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_Money : SqlValueComparer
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
				// Money is compared as a long in ten-thousandths; for example, a source of 3
				// becomes 30000 and is Equal to a stored 30000 (3.0000).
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
