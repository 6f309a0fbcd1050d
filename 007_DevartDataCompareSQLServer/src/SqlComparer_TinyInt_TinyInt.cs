using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Orders two tinyint values. Every tinyint fits a tinyint target, so the result is never
	/// marked incompatible.
	/// </summary>
	internal sealed class SqlComparer_TinyInt_TinyInt : SqlValueComparer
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
				if ((*((byte*)(sourcePointer))) < (*((byte*)(targetPointer))))
				{
					return ValueComparisonResult.Less;
				}
				else
				{
					if ((*((byte*)(sourcePointer))) > (*((byte*)(targetPointer))))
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
