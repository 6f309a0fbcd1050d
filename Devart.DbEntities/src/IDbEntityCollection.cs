using System;
using System.Collections.Generic;

namespace Devart.DbEntities {

	/// <summary>
	/// Defines a strongly typed collection that can be individually accessed by index.
	/// </summary>
	public interface IDbEntityCollection : IList<IDbEntity> {

		/// <summary>
		/// Gets a <see cref="IDbEntity"/> that has a specified ID.
		/// </summary>
		/// <param name="id">An ID of the <see cref="IDbEntity"/> to locate in the collection.</param>
		/// <returns>A <see cref="IDbEntity"/> that has a specified ID if found; otherwise <b>null</b> (<b>Nothing</b> in Visual Basic) if not found.</returns>
        IDbEntity GetEntityByID(Int64 id);

		/// <summary>
		///  Searches for the specified <see cref="IDbEntity"/> and returns the first occurrence within a whole collection.
		/// </summary>
		/// <param name="match">An object to locate in the collection.</param>
		/// <returns>The first <see cref="IDbEntity"/> that supports the conditions defined by the specified predicate, if found; otherwise, a null. </returns>
		IDbEntity Find(Predicate<IDbEntity> match);
	}
}
