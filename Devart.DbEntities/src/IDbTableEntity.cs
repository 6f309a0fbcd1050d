namespace Devart.DbEntities {

	/// <summary>
	/// Represents an abstract DB entity that is a base for all table-like DB entities.
	/// </summary>
	public interface IDbTableEntity : IDbEntity {

		/// <summary>
		/// Gets a collection of columns of a DB entity.
		/// </summary>
		IDbEntityCollection Columns {
			// This may be a DbEntityCollectionWindow, whose reads throw until its base collection
			// can be found.
			get;
		}

		/// <summary>
		/// Gets a collection of indexes of a DB entity.
		/// </summary>
		IDbEntityCollection Indexes {
			// IDbTable declares Indexes again with the same signature.
			get;
		}
	}
}
