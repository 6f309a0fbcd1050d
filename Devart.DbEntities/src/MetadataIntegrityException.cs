using System;

namespace Devart.DbEntities
{
	/// <summary>
	/// Represents an exception that is thrown whenever a metadata integrity is not guaranteed.
	/// </summary>
	public sealed class MetadataIntegrityException : Exception
	{
		/// <summary>
		/// Creates an instance of <see cref="MetadataIntegrityException"/>.
		/// </summary>
		/// <param name="message">An exception message.</param>
		public MetadataIntegrityException(String message) : base(message) { }
	}
}
