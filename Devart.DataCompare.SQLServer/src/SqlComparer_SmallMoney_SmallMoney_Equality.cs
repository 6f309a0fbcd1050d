/*
 * Tests two smallmoney values for equality by comparing their 4-byte integer images; it reports
 * only Equal or Different, never an ordering.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_SmallMoney_SmallMoney_Equality : SqlValueComparer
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
				// Identical raw integers mean identical amounts, so no scaling is needed for an
				// equality test.
				if (*((int*)(sourcePointer)) == *((int*)(targetPointer)))
				{
					return ValueCompareResult.Equal;
				}
				else
				{
					return ValueCompareResult.Different;
				};
			};
		}
	}
}
