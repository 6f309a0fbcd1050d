using System;

namespace Devart.DbEntities {

	/// <summary>
	/// The exception that is thrown when a part of a <see cref="IDbEntity"/> is not available.
	/// </summary>
	public class PartNotAvailableException : DbEntityException {

		/// <summary>
		/// Creates an instance of <see cref="PartNotAvailableException"/>.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <param name="entity">A DB entity.</param>
		public PartNotAvailableException(String partName, IDbEntity entity) : base(entity, GetDefaultMessage(partName, entity)) {
            // The default message is built in the base call, before PartName is assigned, which is
            // why it reads the argument directly.
            this.PartName = partName;
        }

		/// <summary>
		/// Creates an instance of <see cref="PartNotAvailableException"/>.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <param name="entity">A DB entity.</param>
		/// <param name="message">An exception message.</param>
		public PartNotAvailableException(String partName, IDbEntity entity, String message) : base(entity, message ?? GetDefaultMessage(partName, entity)) {
            // Only a null message falls back to the default text; an empty string is kept as the
            // message.
            this.PartName = partName;
        }

		/// <summary>
		/// Creates an instance of <see cref="PartNotAvailableException"/>.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <param name="entity">A DB entity.</param>
		/// <param name="message">An exception message.</param>
		/// <param name="innerException">A reference to the inner exception.</param>
		public PartNotAvailableException(String partName, IDbEntity entity, String message, Exception innerException) : base(entity, message ?? GetDefaultMessage(partName, entity), innerException) {
            // Same null fallback as the three-argument constructor, with the inner exception kept.
            this.PartName = partName;
        }

		/// <summary>
		/// Gets a part name that is not available.
		/// </summary>
		public String PartName {
			get;
			private set;
		}

		/// <summary>
		/// Null part names and entity types become empty strings so that String.Format never sees
		/// null. The arguments go in as {0} part name and {1} entity type, while the resource text
		/// labels {2} as the part.
		/// </summary>
		private static String GetDefaultMessage(String partName, IDbEntity entity) {
            // With a null entity the message still formats, with an empty type.
            return String.Format(DbEntitiesSR.PartNotAvailable, partName ?? String.Empty, entity != null ? entity.EntityType ?? String.Empty : String.Empty);
        }
    }
}
