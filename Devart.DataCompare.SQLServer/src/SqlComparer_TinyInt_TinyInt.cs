/*
 * Orders two tinyint values by comparing their unsigned bytes directly, with no widening.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_TinyInt_TinyInt : SqlValueComparer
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
				// Both bytes are read as unsigned, so 200 sorts after 100; each pointer is read
				// again in the second test.
				if ((*((byte*)(sourcePointer))) < (*((byte*)(targetPointer))))
				{
					return ValueCompareResult.Less;
				}
				else
				{
					if ((*((byte*)(sourcePointer))) > (*((byte*)(targetPointer))))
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
