using System;

namespace Devart.DbEntities {

	/// <summary>
	/// Represents a base generic interface for all DB entities.
	/// </summary>
	public interface IDbEntity {

		/// <summary>
		/// Gets a type of an entity.
		/// </summary>
		String EntityType {
			// Compared by exact string match, as in FindParent, so the case must match exactly.
			get;
		}

		#region Parts

		/// <summary>
		/// Gets a value of an ID part.
		/// </summary>
		/// <exception cref="PartNotSupportedException">ID part is not supported.</exception>
		/// <exception cref="PartNotAvailableException">ID part is not available.</exception>
		Int64 ID {
			// There is no null ID: "not loaded" is reported by PartNotAvailableException, not by a
			// value such as 0.
			get;
		}

		/// <summary>
		/// Gets a value of a Name part.
		/// </summary>
		/// <exception cref="PartNotSupportedException">Name part is not supported.</exception>
		/// <exception cref="PartNotAvailableException">Name part is not available.</exception>
		String Name {
			// A loaded name is never null. Null stands for "not available".
			get;
		}

		/// <summary>
		/// Gets a value of a Parent part.
		/// </summary>
		/// <exception cref="PartNotSupportedException">Parent part is not supported.</exception>
		/// <exception cref="PartNotAvailableException">Parent part is not available.</exception>
		IDbEntity Parent {
			// Null here marks the top of the chain, and FindParent stops there.
			get;
		}

		/// <summary>
		/// Gets a value indicating whether a part is supported.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <returns><b>True</b> if the specified part is supported; otherwise <b>false</b>.</returns>
		/// <exception cref="System.ArgumentNullException"><b>partName</b> is a <b>null</b>-reference (<b>Nothing</b> in Visual Basic).</exception>
		Boolean IsPartSupported(String partName);

		/// <summary>
		/// Gets a value indicating whether a part is available.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <returns><b>True</b> if the specified part is available; otherwise <b>false</b>.</returns>
		/// <exception cref="PartNotSupportedException">Specified part is not supported.</exception>
		Boolean IsPartAvailable(String partName);

		/// <summary>
		/// Gets a value of a specified part.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <returns>Returns a value of the specified part.</returns>
		/// <exception cref="PartNotAvailableException">Specified part is not available.</exception>
		Object GetPart(String partName);

		#endregion
	}
}
