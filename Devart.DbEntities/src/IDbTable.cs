namespace Devart.DbEntities {

	/// <summary>
	/// Represents a table (table) of a database.
	/// </summary>
	public interface IDbTable : IDbTableEntity {

		/// <summary>
		/// Gets a collection of constraints of a DB entity.
		/// </summary>
		IDbEntityCollection Constraints {
			// A window may be returned here. Check IsPartAvailable("Constraints") before
			// enumerating, or reads may throw.
			get;
		}

		/// <summary>
		/// Gets a collection of indexes of a DB entity.
		/// </summary>
		IDbEntityCollection Indexes {
			// This redeclares IDbTableEntity.Indexes, so an implementer can back both with one
			// property.
			get;
		}

		/// <summary>
		/// Gets a collection of triggers of a DB entity.
		/// </summary>
		IDbEntityCollection Triggers {
			// Like the other collection parts, this may be a window that is not available yet.
			get;
		}
	}
}
