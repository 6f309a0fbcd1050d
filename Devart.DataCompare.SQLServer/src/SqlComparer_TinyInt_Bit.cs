/*
 * Orders a tinyint source against a bit target by treating each side as zero or non-zero, which
 * makes any non-zero byte count as one.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_Bit : SqlValueComparer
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
				byte v1 = (*((byte*)(sourcePointer)));
				byte v2 = (*((byte*)(targetPointer)));
				// Only zero versus non-zero decides the order; for example, 5 against a bit of 1
				// is Equal, and 0 against 1 is Less.
				if (v1 == 0)
				{
					if (v2 > 0)
					{
						return ValueCompareResult.Less;
					};
				}
				else
				{
					if (v2 == 0)
					{
						return ValueCompareResult.Greater;
					};
				};
				return ValueCompareResult.Equal;
			};
		}
	}
}
