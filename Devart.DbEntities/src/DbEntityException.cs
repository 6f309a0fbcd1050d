using System;

namespace Devart.DbEntities {

	/// <summary>
	/// Represents an exception that relates to a DB entity.
	/// </summary>
	public abstract class DbEntityException : Exception {

		/// <summary>
		/// Creates an instance of <see cref="DbEntityException"/>.
		/// </summary>
		public DbEntityException(IDbEntity entity, string message) : base(message) {
			// A null entity is accepted and stored as given, so handlers reading DbEntity must
			// allow for null.
			this.DbEntity = entity;
		}

		/// <summary>
		/// Creates an instance of <see cref="DbEntityException"/>.
		/// </summary>
		public DbEntityException(IDbEntity entity, string message, Exception innerException) : base(message, innerException) {
			// Same rule as the two-argument constructor: the entity is stored unchecked and may be
			// null.
			this.DbEntity = entity;
		}

		/// <summary>
		/// Gets a DB entity that caused an exception.
		/// </summary>
		public IDbEntity DbEntity {
			// The setter is private, so the entity is fixed at construction and handlers cannot
			// replace it.
			get;
			private set;
		}
	}
}
