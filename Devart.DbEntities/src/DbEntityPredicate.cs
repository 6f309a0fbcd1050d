namespace Devart.DbEntities {

	/// <summary>
	/// Represents methods that is used to test whether a <see cref="IDbEntity"/> supports conditions.
	/// </summary>
	/// <remarks>This method is usually used by <see cref="DbEntityCollectionWindow"/>.</remarks>
	public delegate bool DbEntityPredicate(IDbEntity entity);
}
