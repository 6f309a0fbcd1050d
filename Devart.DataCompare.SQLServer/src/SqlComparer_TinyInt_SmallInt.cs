/*
 * Orders a tinyint source against a smallint target by widening the unsigned byte to short and
 * comparing.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_SmallInt : SqlValueComparer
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
				// The unsigned byte (0 to 255) always fits in a short, so the comparison stays
				// exact; for example, 200 against -1 gives Greater.
				short v1 = (*((byte*)(sourcePointer)));
				short v2 = (*((short*)(targetPointer)));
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
