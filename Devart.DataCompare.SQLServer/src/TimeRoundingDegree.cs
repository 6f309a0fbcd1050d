namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Specifies how the time part of a date/time value is rounded when formatted.
	/// </summary>
	public enum TimeRoundingDegree
	{
		/// <summary>
		/// No rounding.
		/// </summary>
		None = 0,
		/// <summary>
		/// For microseconds. Shows 7 last digits in any case (default).
		/// </summary>
		Adaptive = 1,
		/// <summary>
		/// Skip Time data.
		/// </summary>
		Omit = 2,
		/// <summary>
		/// HH
		/// </summary>
		Hour = 3,
		/// <summary>
		/// HH:MM
		/// </summary>
		Minute = 4,
		/// <summary>
		/// HH:MM:SS
		/// </summary>
		Second = 5,
		/// <summary>
		/// HH:MM:SS.m
		/// </summary>
		Decisecond = 6,
		/// <summary>
		/// HH:MM:SS.mm
		/// </summary>
		Centisecond = 7,
		/// <summary>
		/// HH:MM:SS.mmm
		/// </summary>
		Millisecond = 8,
		HundredMicroseconds = 9,
		TenMicroseconds = 10,
		/// <summary>
		/// HH:MM:SS.mmmmmm
		/// </summary>
		Microsecond = 11,
		HundredNanoseconds = 12,
		TenNanoseconds = 13
	}
}
