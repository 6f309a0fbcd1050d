using System.Data.SqlTypes;

using Devart.Compare;
using Devart.Compare.Providers.Common;
using Devart.Compare.Providers.SqlClient;
using Devart.DataCompare.SQLServer.Providers;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Equality-only tinyint comparer that compares the first stored byte of each value.
	/// </summary>
	internal sealed class SqlComparer_TinyInt_TinyInt_Equality : ValueComparer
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
				if (*pValue1 == *pValue2)
				{
					return ValueComparisonResult.Equal;
				}
				else
				{
					return ValueComparisonResult.NotEqual;
				};
			};
		}
	}
}
