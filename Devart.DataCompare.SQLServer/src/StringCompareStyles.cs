namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Flags specifies additional rules during comparison for string columns.
	/// </summary>
	[System.Flags]
	public enum StringCompareStyles
	{
		/// <summary>
		/// Empty
		/// </summary>
		None = 0,
		/// <summary>
		/// Comparison for string columns will ignore case.
		/// </summary>
		IgnoreCase = 1,
		/// <summary>
		/// Comparison for string columns will ignore additional characters (additional signs in some languages that characterize sounding of a letter).
		/// </summary>
		IgnoreAccents = 2,
		/// <summary>
		/// Comparison for string columns will ignore type of Japanese Kana characters.
		/// </summary>
		IgnoreKanaType = 4,
		/// <summary>
		/// Comparison for string columns will ignore the difference between character widths.
		/// </summary>
		IgnoreWidth = 8
	}
}
