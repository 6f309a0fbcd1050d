/*
 * Orders a tinyint source against a float target by converting the unsigned byte to double and
 * comparing.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_Float : SqlValueComparer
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
				// Every value from 0 to 255 is exact as a double, so only the target's value
				// decides the order.
				double v1 = (*((byte*)(sourcePointer)));
				double v2 = (*((double*)(targetPointer)));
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
