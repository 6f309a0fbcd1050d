using System.Data.SqlTypes;

using Devart.Compare;
using Devart.Compare.Providers.Common;
using Devart.Compare.Providers.SqlClient;
using Devart.DataCompare.SQLServer.Providers;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Compares a tinyint with a bit by truth value alone: zero is less than any nonzero value.
	/// </summary>
	internal sealed class SqlComparer_TinyInt_Bit : ValueComparer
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
				byte v1 = (*((byte*)(pValue1)));
				byte v2 = (*((byte*)(pValue2)));
				// Any two nonzero values count as equal, so 7 and 1 give Equal.
				if (v1 == 0)
				{
					if (v2 > 0)
					{
						return ValueComparisonResult.Less;
					};
				}
				else
				{
					if (v2 == 0)
					{
						return ValueComparisonResult.Greater;
					};
				};
				return ValueComparisonResult.Equal;
			};
		}
	}
}
