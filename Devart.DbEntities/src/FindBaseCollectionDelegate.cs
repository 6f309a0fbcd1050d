namespace Devart.DbEntities {

	/// <summary>
	/// Represents a method that is used to find a DB entity collection.
	/// </summary>
	/// <remarks>This method is usually used by <see cref="DbEntityCollectionWindow"/>.</remarks>
	public delegate IDbEntityCollection FindBaseCollectionDelegate();
}
