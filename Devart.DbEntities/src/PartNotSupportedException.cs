using System;

namespace Devart.DbEntities{

	/// <summary>
	/// The exception that is thrown when a DB entity does not support a part.
	/// </summary>
	public class PartNotSupportedException : DbEntityException {

		/// <summary>
		/// Creates an instance of <see cref="PartNotSupportedException"/>.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <param name="entity">A DB entity.</param>
		public PartNotSupportedException(String partName, IDbEntity entity) : base(entity, GetDefaultMessage(partName, entity)) {
            // The default message is built in the base call, before PartName is assigned.
            this.PartName = partName;
        }

		/// <summary>
		/// Creates an instance of <see cref="PartNotSupportedException"/>.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <param name="entity">A DB entity.</param>
		/// <param name="message">An exception message.</param>
		public PartNotSupportedException(String partName, IDbEntity entity, String message) : base(entity, message ?? GetDefaultMessage(partName, entity)) {
            // Only null falls back to the default text; an empty message is kept as given.
            this.PartName = partName;
        }

		/// <summary>
		/// Creates an instance of <see cref="PartNotSupportedException"/>.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <param name="entity">A DB entity.</param>
		/// <param name="message">An exception message.</param>
		/// <param name="innerException">A reference to the inner exception.</param>
        public PartNotSupportedException(String partName, IDbEntity entity, String message, Exception innerException) : base(entity, message ?? GetDefaultMessage(partName, entity), innerException) {
            // Same null fallback, with the inner exception kept for the chain.
            this.PartName = partName;
        }

		/// <summary>
		/// Gets a part name that is not supported.
		/// </summary>
		public String PartName {
			get;
			private set;
		}

		/// <summary>
		/// Same formatting rule as PartNotAvailableException: nulls become empty strings, and the
		/// argument order is part name first, then entity type.
		/// </summary>
		private static String GetDefaultMessage(String partName, IDbEntity entity) {
			return String.Format(DbEntitiesSR.PartNotSupported, partName ?? String.Empty, entity != null ? entity.EntityType ?? String.Empty : String.Empty);
		}
	}
}
