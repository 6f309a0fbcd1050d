using System;

namespace Devart.DbEntities {

	/// <summary>
	/// The exception that is thrown when a DB entity with a specified search criteria could not be found.
	/// </summary>
	public class DbEntityNotFoundException : Exception {

		/// <summary>
		/// Creates an instance of <see cref="DbEntityNotFoundException"/>.
		/// </summary>
		/// <param name="searchCriteria"></param>
		public DbEntityNotFoundException(Object searchCriteria) {
            // Derives from Exception rather than DbEntityException, so a catch for
            // DbEntityException does not see this type. The criteria object is kept as given,
            // including null.
            this.SearchCriteria = searchCriteria;
        }

		/// <summary>
		/// Creates an instance of <see cref="DbEntityNotFoundException"/>.
		/// </summary>
		/// <param name="searchCriteria"></param>
		/// <param name="message"></param>
		public DbEntityNotFoundException(Object searchCriteria, String message) : base(message) {
            // A null message leaves the base Exception to supply its default text; no
            // part-specific message is built here.
            this.SearchCriteria = searchCriteria;
        }

		/// <summary>
		/// Creates an instance of <see cref="DbEntityNotFoundException"/>.
		/// </summary>
		/// <param name="searchCriteria"></param>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public DbEntityNotFoundException(Object searchCriteria, String message, Exception innerException) : base(message, innerException) {
            // The inner exception is passed through unchanged so the original failure stays in the
            // chain.
            this.SearchCriteria = searchCriteria;
        }

		/// <summary>
		/// Gets a search criteria that could not be found.
		/// </summary>
		public Object SearchCriteria {
			// For FindParent this holds the entity type string that was searched for, not an
			// entity.
			get;
			private set;
		}
	}
}
