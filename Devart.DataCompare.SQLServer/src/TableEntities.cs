namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// A set of entities that should be loaded into entities model.
	/// </summary>
	[System.Flags]
	public enum TableEntities
	{
		/// <summary>
		/// Base tables.
		/// </summary>
		Tables = 1,
		/// <summary>
		/// Native views and synonyms for views.
		/// </summary>
		Views = 2,
		/// <summary>
		/// Alias for <see cref="Views"/> denoting functions, which can return table-set.
		/// </summary>
		Functions = 2,
		/// <summary>
		/// The tables with their columns and indexes, as a data backup reads them.
		/// </summary>
		TablesStructure = Tables
	}
}
