namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Specifies method of reseeding for identities.
	/// </summary>
	/// <seealso cref="ReseedMethods"/>
	public enum ReseedMethods
	{
		/// <summary>
		/// Identities are reseeded to the initial seed values. Default value of the IdentitySeed synchronization option.
		/// </summary>
		Reset = 1,
		/// <summary>
		/// Identities are seeded by current values in the source table.
		/// </summary>
		SourceCopy = 2,
	}
}
