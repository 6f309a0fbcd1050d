using System.Data.SqlTypes;

using Devart.Compare;
using Devart.Compare.Providers.Common;
using Devart.Compare.Providers.SqlClient;
using Devart.DataCompare.SQLServer.Providers;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Widens the tinyint to long before ordering. Because 0..255 always fits, the result never
	/// carries TargetIncompatible.
	/// </summary>
	internal sealed class SqlComparer_TinyInt_BigInt : ValueComparer
	{
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}

		public override unsafe ValueComparisonResult Compare()
		{
			unsafe
			{
				long v1 = (*((byte*)(pValue1)));
				long v2 = (*((long*)(pValue2)));
				if (v1 < v2)
				{
					return ValueComparisonResult.Less;
				}
				else
				{
					if (v1 > v2)
					{
						return ValueComparisonResult.Greater;
					}
					else
					{
						return ValueComparisonResult.Equal;
					};
				};
			};
		}
	}
}
