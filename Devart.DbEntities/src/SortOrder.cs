namespace Devart.DbEntities {
	
	/// <summary>
	/// Enumerates a sort order.
	/// </summary>
	public enum SortOrder {
		
		/// <summary>
		/// Is not applicable.
		/// </summary>
		NotApplicable = 0,

		/// <summary>
		/// Ascending sort order.
		/// </summary>
		Ascending = 1,

		/// <summary>
		/// Descending sort order.
		/// </summary>
		Descending = 2
	}
}
