using System;

namespace Devart.DbEntities {

	/// <summary>
	/// Provides set of useful extension methods for the <see cref="IDbEntity"/>.
	/// </summary>
	public static class ExtensionsForIDbEntity {

		/// <summary>
		/// Finds a parent of a DB entity.
		/// </summary>
		/// <param name="entity">A DB entity.</param>
		/// <param name="parentEntityType">An entity type of a parent DB entity.</param>
		/// <returns>A parent that is located in the parent chain of a DB entity.</returns>
		public static T FindParent<T>(this IDbEntity entity, String parentEntityType) where T : class {
            // Both checks run before the walk, so a bad argument fails even when the entity has no
            // parent.
            if (entity == null)
                throw new ArgumentNullException("entity");
            // An empty type string is rejected the same way as null, with ArgumentNullException.
            if (String.IsNullOrEmpty(parentEntityType))
                throw new ArgumentNullException("parentEntityType");

            // The walk starts at the entity's parent, never the entity itself, and reads Parent on
            // each step. A level that does not support or have a Parent part throws from that
            // getter instead of ending the walk.
            for (IDbEntity parent = entity.Parent; parent != null; parent = parent.Parent) {
                // The string comparison is ordinal and case-sensitive.
                if (parent.EntityType == parentEntityType) {
                    // A parent with a matching type but the wrong CLR type is skipped, and the
                    // search goes on upward rather than failing.
                    T castedParent = parent as T;
                    if (castedParent != null)
                        return castedParent;
                }
            }

            // Reached when the chain ends with no match. The type string becomes SearchCriteria.
            throw new DbEntityNotFoundException(parentEntityType, String.Format("A parent DB entity of type '{0}' could not be found.", parentEntityType));
        }
    }
}
