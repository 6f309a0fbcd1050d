/*
 * Tests two tinyint values for equality by comparing the single bytes at each pointer; it reports
 * only Equal or Different.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_TinyInt_Equality : SqlValueComparer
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
				if (*sourcePointer == *targetPointer)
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
