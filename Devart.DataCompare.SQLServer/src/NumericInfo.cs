/*
 * Describes a numeric type: precision, scale, precise digits, decimal kind and sign support.
 */
namespace Devart.DataCompare.SQLServer
{

	using Devart.DbEntities.SQLServer;

	internal struct NumericInfo
	{
		public int Precision;
		public int Scale;
		public int PreciseDigits;
		public bool IsDecimal;
		public bool AllowsNegatives;
	}
}
