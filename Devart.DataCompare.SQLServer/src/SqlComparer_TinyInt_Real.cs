/*
 * Orders a tinyint source against a real target by converting the unsigned byte to float and
 * comparing.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_Real : SqlValueComparer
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
				// Values from 0 to 255 are exact as a float, so the conversion itself never
				// changes the order.
				float v1 = (*((byte*)(sourcePointer)));
				float v2 = (*((float*)(targetPointer)));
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
