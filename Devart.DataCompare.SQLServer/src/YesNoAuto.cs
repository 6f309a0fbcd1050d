namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Specifies use of a "YES" and "NO" value. Additionally, a member of this enum may specifies that Devart and SQL sides should automatically select the most effective value. With the 'Auto' value a decision of the "YES" or "NO" should be taken.
	/// </summary>
	public enum YesNoAuto
	{
		/// <summary>
		/// Denied.
		/// </summary>
		No = 0,
		/// <summary>
		/// Authorized.
		/// </summary>
		Yes = 1,
		/// <summary>
		/// Applies default behavior.
		/// </summary>
		Auto = 2
	}
}
