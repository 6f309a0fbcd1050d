using System;

namespace Devart.DbEntities {

	/// <summary>
	/// Provides a method to share a part of multiple DB entities with a common interface.
	/// </summary>
	/// <remarks>This provider is used to retrieve values that, for example, reside somewhere else or data resides in a different tables. This provider is like COALESCE method in T-SQL.</remarks>
	public interface IPartProvider {

		/// <summary>
		/// Gets a value indicating whether a part is available.
		/// </summary>
		/// <param name="entity">A <see cref="IDbEntity"/> that is requested whether such part is available.</param>
		/// <param name="partName">A part name.</param>
		/// <returns><b>True</b> if a part is available; otherwise <b>false</b>.</returns>
		Boolean IsPartAvailable(IDbEntity entity, String partName);

		/// <summary>
		/// Gets a value of a part.
		/// </summary>
		/// <param name="entity">A <see cref="IDbEntity"/> that is requested with such part.</param>
		/// <param name="partName">A part name.</param>
		/// <returns>A part value.</returns>
		Object GetPart(IDbEntity entity, String partName);
	}
}
