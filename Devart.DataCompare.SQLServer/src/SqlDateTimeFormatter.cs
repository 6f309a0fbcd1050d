/*
 * Turns date, time, date/time and offset values into text whose date part follows the current
 * culture's order of year, month and day with a limited set of separators. The static constructor
 * fixes that order and separator once and fills lookup tables of zero-padded numbers. Each value
 * kind has a string, a StringBuilder and a char-buffer form; the string forms wrap the
 * StringBuilder ones, the composite writers chain date, time and zone writers, and
 * TimeRoundingFromDataType picks the rounding degree a SQL Server type needs.
 */
namespace Devart.DataCompare.SQLServer
{
	using System;
	using System.Text;
	using System.Globalization;


	using Devart.DbSources.SQLServer;
	using Devart.DbEntities.SQLServer;

	internal static class SqlDateTimeFormatter
	{
		#region Fields

		/// <summary>
		/// Three letters from y, m and d giving the order of date parts.
		/// </summary>
		internal static readonly string DatePartsSequence;
		/// <summary>
		/// One of '/', '-' or '.', taken from the culture when it uses one of them, otherwise '/'.
		/// </summary>
		internal static readonly char DateSeparator;
		/// <summary>
		/// Two-digit strings for 0 to 59, enough for months, days, hours, minutes, seconds and
		/// offset hours.
		/// </summary>
		private static readonly string[] NumberToString;
		/// <summary>
		/// Four-digit strings for years 0 to 9999, covering DateTime's whole year range.
		/// </summary>
		private static readonly string[] YearToString;

		#endregion Fields
		#region Constructors

		/// <summary>
		/// Reads the current culture once, so later culture changes do not affect output. The order
		/// comes from where the first 'y', 'M' and 'd' appear in the short date pattern;
		/// "dd.MM.yyyy" puts d at 0, M at 3 and y at 6, giving "dmy". A pattern lacking any of the
		/// three falls back to "ymd".
		/// </summary>
		static SqlDateTimeFormatter()
		{
			System.Globalization.DateTimeFormatInfo formatInfo = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
			// DatePartsSequence
			int yearPos = formatInfo.ShortDatePattern.IndexOf('y');
			int monthPos = formatInfo.ShortDatePattern.IndexOf('M');
			int dayPos = formatInfo.ShortDatePattern.IndexOf('d');
			if (yearPos < 0 || monthPos < 0 || dayPos < 0)
				// fallback to ISO order
				DatePartsSequence = "ymd";
			else if (yearPos < monthPos && yearPos < dayPos && monthPos < dayPos)
				DatePartsSequence = "ymd";
			else if (yearPos < monthPos && yearPos < dayPos && dayPos < monthPos)
				DatePartsSequence = "ymd";
			else if (monthPos < yearPos && monthPos < dayPos && dayPos < yearPos)
				DatePartsSequence = "mdy";
			else if (monthPos < yearPos && monthPos < dayPos && yearPos < dayPos)
				DatePartsSequence = "myd";
			else if (dayPos < monthPos && dayPos < yearPos && monthPos < yearPos)
				DatePartsSequence = "dmy";
			else // dayPos < yearPos && dayPos < monthPos && yearPos < monthPos
				DatePartsSequence = "dym";
			// DateSeparator
			DateSeparator = formatInfo.DateSeparator[0];
			if (DateSeparator != '/' && DateSeparator != '-' && DateSeparator != '.')
				DateSeparator = '/';
			// NumberToString array
			NumberToString = new string[60];
			for (int num = 0; num < NumberToString.Length; num++)
				NumberToString[num] = num.ToString().PadLeft(2, '0');
			// YearToString array
			YearToString = new string[10000];
			for (int num = 0; num < YearToString.Length; num++)
				YearToString[num] = num.ToString().PadLeft(4, '0');
		}

		#endregion Constructors
		#region Methods

		internal static string DateToString(DateTime date)
		{
			StringBuilder result = new StringBuilder(10);
			DateToString(date, result);
			return result.ToString();
		}
		/// <summary>
		/// Appends the three parts in DatePartsSequence order with DateSeparator between them; with
		/// "dmy" and '.', year 5, month 3, day 7 gives "07.03.0005".
		/// </summary>
		internal static void DateToString(DateTime date, StringBuilder sb) {
			for (int k = 0; k < 3; k++)
			{
				if (k > 0)
					sb.Append(DateSeparator);
				switch (DatePartsSequence[k])
				{
					case 'y':
						sb.Append(YearToString[date.Year]);
						break;
					case 'm':
						sb.Append(NumberToString[date.Month]);
						break;
					case 'd':
						sb.Append(NumberToString[date.Day]);
						break;
				}
			}
		}
		/// <summary>
		/// Same layout, written straight into buffer at charCount, which advances by exactly ten;
		/// the caller must leave room. Month and day digits come from division instead of the
		/// lookup table.
		/// </summary>
		internal static void DateToString(DateTime date, char[] buffer, ref int charCount) {
			int y, m, d;
			y = date.Year;
			m = date.Month;
			d = date.Day;
			string ySrt;
			for (int k = 0; k < 3; k++)
			{
				if (k > 0) {
					buffer[charCount] = DateSeparator;
					charCount++;
				}
				switch (DatePartsSequence[k])
				{
					case 'y':
						ySrt = YearToString[y];
						buffer[charCount] = ySrt[0];
						charCount++;
						buffer[charCount] = ySrt[1];
						charCount++;
						buffer[charCount] = ySrt[2];
						charCount++;
						buffer[charCount] = ySrt[3];
						charCount++;
						break;
					case 'm':
						buffer[charCount] = (char)('0' + m / 10);
						charCount++;
						buffer[charCount] = (char)('0' + m % 10);
						charCount++;
						break;
					case 'd':
						buffer[charCount] = (char)('0' + d / 10);
						charCount++;
						buffer[charCount] = (char)('0' + d % 10);
						charCount++;
						break;
				}
			}
		}

		/// <summary>
		/// Sixteen fits the longest result, "hh:mm:ss" plus a dot and seven digits.
		/// </summary>
		internal static string TimeToString(TimeSpan time, TimeRoundingDegree rounding) {
			StringBuilder result = new StringBuilder(16);
			TimeToString(time, rounding, result);
			return result.ToString();
		}
		/// <summary>
		/// Throws ArgumentException for any degree outside Minute to Second+7, including Omit and
		/// Hour. A nonzero fraction under a degree finer than Second is cut from
		/// TimeSpan.ToString(); otherwise the tables build hh:mm or hh:mm:ss.
		/// </summary>
		internal static void TimeToString(TimeSpan time, TimeRoundingDegree rounding, StringBuilder sb) {
			if (rounding < TimeRoundingDegree.Minute || rounding > TimeRoundingDegree.Second + 7)
				throw new ArgumentException(string.Format("Invalid rouding degree of '{0}' for time formatting.", rounding), "rounding");
			// Whole seconds fall through to the fixed HH:MM:SS form, so no fractional part is
			// written for them; any fraction, even below a millisecond, is written.
			if (rounding == TimeRoundingDegree.None || rounding > TimeRoundingDegree.Second && time.Ticks % TimeSpan.TicksPerSecond != 0)
			{
				string time_s = time.ToString();
				if (rounding == TimeRoundingDegree.None)
					sb.Append(time_s);
				else
				{
					if (rounding < TimeRoundingDegree.Minute || rounding > TimeRoundingDegree.Second + 7)
						throw new ArgumentException(string.Format("Invalid rouding degree of '{0}' for time formatting.", rounding), "rounding");
					// Kept prefix length: 5, plus 3 for ":ss", plus a dot and one digit per step
					// past Second. Millisecond (8) gives 5+3+1+3 = 12, so 10:20:30.0450000 becomes
					// "10:20:30.045"; digits are cut, not rounded.
					int needChars = (int)TimeRoundingDegree.Second;
					if (rounding >= TimeRoundingDegree.Second)
						needChars += 3;
					if (rounding >= TimeRoundingDegree.Decisecond)
						needChars += 1 + ((int)rounding - (int)TimeRoundingDegree.Second);
					if (needChars > time_s.Length)
						needChars = time_s.Length;
					sb.Append(time_s, 0, needChars);
				}
			}
			else
			{
				sb.Append(NumberToString[time.Hours]);
				sb.Append(':');
				sb.Append(NumberToString[time.Minutes]);
				// Minute stops at hh:mm, dropping seconds.
				if (rounding > TimeRoundingDegree.Minute)
				{
					sb.Append(':');
					sb.Append(NumberToString[time.Seconds]);
				}
			}
		}
		/// <summary>
		/// Writes at least five characters; a nonzero fraction adds a dot and as many digits as the
		/// rounding asks for, up to seven.
		/// </summary>
		internal static void TimeToString(TimeSpan time, TimeRoundingDegree rounding, char[] buffer, ref int charCount)
		{
			// Same range check as the StringBuilder form, so both writers accept the same degrees.
			if (rounding < TimeRoundingDegree.Minute || rounding > TimeRoundingDegree.Second + 7)
				throw new ArgumentException(string.Format("Invalid rouding degree of '{0}' for time formatting.", rounding), "rounding");
			// The caller must leave room for up to sixteen characters after charCount.
			int hs = time.Hours, ms = time.Minutes;
			buffer[charCount] = (char)('0' + hs / 10);
			charCount++;
			buffer[charCount] = (char)('0' + hs % 10);
			charCount++;
			buffer[charCount] = (char)':';
			charCount++;
			buffer[charCount] = (char)('0' + ms / 10);
			charCount++;
			buffer[charCount] = (char)('0' + ms % 10);
			charCount++;
			if (rounding > TimeRoundingDegree.Minute)
			{
				int ss = time.Seconds;
				buffer[charCount] = (char)':';
				charCount++;
				buffer[charCount] = (char)('0' + ss / 10);
				charCount++;
				buffer[charCount] = (char)('0' + ss % 10);
				charCount++;
				if (rounding > TimeRoundingDegree.Second)
				{
					// The fraction in 100-nanosecond ticks, 0 to 9999999; as many digits as the
					// type's scale are written (up to 7, datetime2(7) and time(7)).
					int fs = (int)(time.Ticks % TimeSpan.TicksPerSecond);
					if (fs != 0)
					{
						buffer[charCount] = (char)'.';
						charCount++;
						// One digit per step past Second; later digits are dropped without
						// rounding.
						int digits = ((int)rounding - (int)TimeRoundingDegree.Second);
						if (digits > 7) digits = 7;
						// A fraction has seven tick digits, so dividing by a million first yields
						// the tenths digit.
						int divider = 1000000;
						int nextDigit;
						for (int k = 0; k < digits; k++)
						{
							// Peels digits from the tenths down; 45 ms with three digits gives
							// "045".
							nextDigit = fs / divider;
							buffer[charCount] = (char)('0' + nextDigit);
							charCount++;
							fs -= nextDigit * divider;
							divider /= 10;
						}
					}
				}
			}
		}

		/// <summary>
		/// Six characters: sign, two hour digits, colon, two minute digits.
		/// </summary>
		internal static string TimeZoneToString(TimeSpan offset)
		{
			StringBuilder result = new StringBuilder(6);
			TimeZoneToString(offset, result);
			return result.ToString();
		}
		/// <summary>
		/// TimeSpan.Hours and Minutes both carry the span's sign, so both are checked: a -00:30
		/// offset has Hours 0 and Minutes -30 and still gets '-'. A zero offset gives "+00:00".
		/// </summary>
		internal static void TimeZoneToString(TimeSpan offset, StringBuilder sb)
		{
			int hs = offset.Hours;
			int ms = offset.Minutes;
			bool negative = false;
			if (hs < 0) {
				hs = -hs;
				negative = true;
			}
			if (ms < 0) {
				ms = -ms;
				negative = true;
			}
			if (negative)
				sb.Append('-');
			else
				sb.Append('+');
			sb.Append(NumberToString[hs]);
			sb.Append(':');
			sb.Append(NumberToString[ms]);
		}
		/// <summary>
		/// Buffer form of the same layout; charCount advances by six.
		/// </summary>
		internal static void TimeZoneToString(TimeSpan offset, char[] buffer, ref int charCount)
		{
			int hs = offset.Hours;
			int ms = offset.Minutes;
			bool negative = false;
			if (hs < 0) {
				hs = -hs;
				negative = true;
			}
			if (ms < 0) {
				ms = -ms;
				negative = true;
			}
			if (negative) {
				buffer[charCount] = '-';
				charCount++;
			}
			else {
				buffer[charCount] = '+';
				charCount++;
			}
			buffer[charCount] = (char)('0' + hs / 10);
			charCount++;
			buffer[charCount] = (char)('0' + hs % 10);
			charCount++;
			buffer[charCount] = (char)':';
			charCount++;
			buffer[charCount] = (char)('0' + ms / 10);
			charCount++;
			buffer[charCount] = (char)('0' + ms % 10);
			charCount++;
		}

		/// <summary>
		/// 27 fits ten date characters, a space and up to sixteen time characters.
		/// </summary>
		internal static string DateTimeToString(DateTime dateTime, TimeRoundingDegree rounding) {
			StringBuilder result = new StringBuilder(27);
			DateTimeToString(dateTime, rounding, result);
			return result.ToString();
		}
		internal static void DateTimeToString(DateTime dateTime, TimeRoundingDegree rounding, StringBuilder sb) {
			DateToString(dateTime, sb);
			// TimeToString would reject Omit, so it is caught here and leaves only the date.
			if (rounding != TimeRoundingDegree.Omit)
			{
				sb.Append(' ');
				TimeToString(dateTime.TimeOfDay, rounding, sb);
			}
		}
		internal static void DateTimeToString(DateTime dateTime, TimeRoundingDegree rounding, char[] buffer, ref int charCount) {
			DateToString(dateTime, buffer, ref charCount);
			if (rounding != TimeRoundingDegree.Omit)
			{
				buffer[charCount] = ' ';
				charCount++;
				TimeToString(dateTime.TimeOfDay, rounding, buffer, ref charCount);
			}
		}

		/// <summary>
		/// 34 adds a space and the six-character offset to the 27 of a date/time.
		/// </summary>
		internal static string DateTimeOffsetToString(DateTimeOffset dateTimeOffset, TimeRoundingDegree rounding)
		{
			StringBuilder result = new StringBuilder(34);
			DateTimeOffsetToString(dateTimeOffset, rounding, result);
			return result.ToString();
		}
		internal static void DateTimeOffsetToString(DateTimeOffset dateTimeOffset, TimeRoundingDegree rounding, StringBuilder sb) {
			// Date of the value's own clock, not converted to UTC.
			DateToString(dateTimeOffset.Date, sb);
			// With Omit the offset is dropped together with the time.
			if (rounding != TimeRoundingDegree.Omit)
			{
				sb.Append(' ');
				TimeToString(dateTimeOffset.TimeOfDay, rounding, sb);
				sb.Append(' ');
				TimeZoneToString(dateTimeOffset.Offset, sb);
			}
		}
		internal static void DateTimeOffsetToString(DateTimeOffset dateTimeOffset, TimeRoundingDegree rounding, char[] buffer, ref int charCount)
		{
			DateToString(dateTimeOffset.Date, buffer, ref charCount);
			if (rounding != TimeRoundingDegree.Omit)
			{
				buffer[charCount] = ' ';
				charCount++;
				TimeToString(dateTimeOffset.TimeOfDay, rounding, buffer, ref charCount);
				buffer[charCount] = ' ';
				charCount++;
				TimeZoneToString(dateTimeOffset.Offset, buffer, ref charCount);
			}
		}

		/// <summary>
		/// Types with a scale add it to Second, so time(3) gives Millisecond (8) and scale 7 gives
		/// 12, the highest degree TimeToString accepts; date omits time, smalldatetime stops at
		/// minutes, datetime keeps milliseconds. Other types throw ArgumentException.
		/// </summary>
		internal static TimeRoundingDegree TimeRoundingFromDataType(SqlDataType dataType, int scale) {
			switch (dataType)
			{
				case SqlDataType.DateTime2:
				case SqlDataType.DateTimeOffset:
				case SqlDataType.Time:
					return TimeRoundingDegree.Second + scale;
				case SqlDataType.Date:
					return TimeRoundingDegree.Omit;
				case SqlDataType.SmallDateTime:
					return TimeRoundingDegree.Minute;
				case SqlDataType.DateTime:
					return TimeRoundingDegree.Millisecond;
				default:
					throw new ArgumentException(string.Format("A data type of '{0}' is not a date/time.", dataType), "dataType");
			}
		}

		#endregion Methods
	}
}
