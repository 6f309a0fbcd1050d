/*
 * Describes a date/time type: which parts it carries, its year range, precision index and byte
 * count.
 */
namespace Devart.DataCompare.SQLServer
{

	using Devart.DbEntities.SQLServer;

	internal struct DateTimeInfo
	{
		public bool HasDate;
		public bool HasTime;
		public bool HasTimeZone;
		public int MinYear;
		public int MaxYear;
		public int PrecisionIndex;
		public int Bytes;
	}
}
