using System.Data.SqlTypes;

using Devart.Compare;
using Devart.Compare.Providers.Common;
using Devart.Compare.Providers.SqlClient;
using Devart.DataCompare.SQLServer.Providers;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Converts the tinyint to float. Every value 0..255 is exact in a float, so the ordering is
	/// exact.
	/// </summary>
	internal sealed class SqlComparer_TinyInt_Real : ValueComparer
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
				float v1 = (*((byte*)(pValue1)));
				float v2 = (*((float*)(pValue2)));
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
