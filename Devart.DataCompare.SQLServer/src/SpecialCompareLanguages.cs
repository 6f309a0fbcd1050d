namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Names of special comparison languages supported by SQL Server.
	/// </summary>
	public static class SpecialCompareLanguages
	{
		/// <summary>
		/// "Invariant" language.
		/// </summary>
		public const string Invariant = "inv";
		/// <summary>
		/// "Binary" comparison language.
		/// </summary>
		public const string Binary = "bin";
		/// <summary>
		/// "Binary Code Point" comparison language.
		/// </summary>
		public const string CodePoints = "bin2";
	}
}
