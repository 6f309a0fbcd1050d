/*
 * Integer codes 0 to 9 that identify the kinds of column values a select yields: the data, char or
 * binary lengths, sql_variant metadata, filestream path and binary checksum.
 */
namespace Devart.DataCompare.SQLServer
{
	using System.Data.SqlTypes;


	using System.Data.SqlClient;
	using Devart.DbSources.SQLServer;

	internal static class SelectColumnTypes
	{
		// order of SqlVariant fields MUST be respected
		internal const int Data = 0;

		internal const int CharLength = 1;
		internal const int BinaryLength = 2;

		/// <summary>
		/// The variant metadata codes run consecutively from 3 to 7.
		/// </summary>
		internal const int VariantBaseType = 3;
		internal const int VariantPrecision = 4;
		internal const int VariantScale = 5;
		internal const int VariantMaxLength = 6;
		internal const int VariantCollation = 7;

		internal const int FileStreamPath = 8;

		internal const int BinaryChecksum = 9;
	}
}
