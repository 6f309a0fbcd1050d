/*
 * Broad families into which SQL Server data types are grouped, numbered zero to six.
 */
namespace Devart.DataCompare.SQLServer
{
	using System;
	using System.Data.SqlTypes;


	using Devart.DbSources.SQLServer;

	internal enum SqlDataTypeGroup
	{
		Numeric = 0,
		DateTime = 1,
		Textual = 2,
		XML = 3,
		Binary = 4,
		GUID = 5,
		Variant = 6
	}
}
