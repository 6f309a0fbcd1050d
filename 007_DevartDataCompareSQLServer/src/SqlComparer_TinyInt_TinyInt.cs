using System.Data.SqlTypes;

using Devart.Compare;
using Devart.Compare.Providers.Common;
using Devart.Compare.Providers.SqlClient;
using Devart.DataCompare.SQLServer.Providers;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Orders two tinyint values. Every tinyint fits a tinyint target, so the result is never
	/// marked incompatible.
	/// </summary>
	internal sealed class SqlComparer_TinyInt_TinyInt : ValueComparer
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
				if ((*((byte*)(pValue1))) < (*((byte*)(pValue2))))
				{
					return ValueComparisonResult.Less;
				}
				else
				{
					if ((*((byte*)(pValue1))) > (*((byte*)(pValue2))))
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
