namespace Devart.DbEntities {

	/// <summary>
	/// Represents a view of a database.
	/// </summary>
	public interface IDbView : IDbTableEntity {

		/// <summary>
		/// Gets a definition of a DB entity.
		/// </summary>
		string Definition {
			// Null is expected to mean the definition is not loaded, in line with the other
			// reference parts.
			get;
		}
	}
}
