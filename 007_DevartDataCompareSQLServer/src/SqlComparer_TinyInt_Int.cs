using System.Data.SqlTypes;

using Devart.Compare;
using Devart.Compare.Providers.Common;
using Devart.Compare.Providers.SqlClient;
using Devart.DataCompare.SQLServer.Providers;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Widens the tinyint to int. Every value 0..255 fits an int target, so nothing is flagged
	/// incompatible.
	/// </summary>
	internal sealed class SqlComparer_TinyInt_Int : ValueComparer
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
				int v1 = (*((byte*)(pValue1)));
				int v2 = (*((int*)(pValue2)));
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
