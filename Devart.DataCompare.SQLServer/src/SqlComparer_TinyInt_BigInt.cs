/*
 * Orders a tinyint source against a bigint target by widening the unsigned byte to a long and
 * comparing the two.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_BigInt : SqlValueComparer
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
				// The byte is read unsigned (0 to 255) and widened, so a negative target such as
				// -5 always makes a source of 200 Greater.
				long v1 = (*((byte*)(sourcePointer)));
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
