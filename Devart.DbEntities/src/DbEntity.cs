using System;
using System.Diagnostics;

namespace Devart.DbEntities
{
	/// <summary>
	/// Provides a common implementation for the <see cref="IDbEntity"/>.
	/// </summary>
	[DebuggerDisplay("{name}", Name = "{EntityType} ID={id}")]
	public abstract class DbEntity : IDbEntity
	{
		/// <summary>
		/// Gets a type of an entity.
		/// </summary>
		public abstract String EntityType {
			get;
		}

		#region Parts

		/// <summary>
		/// Nullable, so "not loaded" stays distinct from an ID of 0. IsPartAvailable("ID") relies
		/// on HasValue.
		/// </summary>
		private Nullable<Int64> id;
		/// <summary>
		/// A null name means the Name part is not available, so null cannot stand for a loaded
		/// name.
		/// </summary>
		private String name;
		/// <summary>
		/// Null means no Parent is available. FindParent treats that as the end of the chain only
		/// once the getter is reached.
		/// </summary>
		private IDbEntity parent;

		/// <summary>
		/// Gets a value indicating whether a Name part is supported.
		/// </summary>
		protected internal virtual Boolean IsNameSupported {
			// Subclasses override these three flags to turn off a built-in part. Every getter and
			// setter checks its flag first.
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether an ID part is supported.
		/// </summary>
		protected internal virtual Boolean IsIDSupported {
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether a Parent part is supported.
		/// </summary>
		protected internal virtual Boolean IsParentSupported {
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether a part is supported.
		/// </summary>
		/// <param name="partName">A part name. It can't be a <b>null</b>-reference (<b>Nothing</b> in Visual Basic).</param>
		/// <returns><b>True</b> whenever a part of this specific metadata program model is supported; otherwise <b>false</b>.</returns>
		/// <remarks>This method will never be called for the builtin parts that are supported.</remarks>
		protected internal virtual Boolean OverrideIsPartSupported(String partName) {
			// Only reached for names other than ID, Name and Parent. Any custom part is
			// unsupported unless a subclass overrides this.
			return false;
		}

		/// <summary>
		/// Gets a value indicating whether a part is available.
		/// </summary>
		/// <param name="partName">A part name. It can't be a <b>null</b>-reference (<b>Nothing</b> in Visual Basic).</param>
		/// <returns><b>True</b> whenever a part of this specific metadata program model is available; otherwise <b>false</b>.</returns>
		/// <remarks>This method will never be called for the builtin parts as it is guaranteed that they are implemented.</remarks>
		protected internal virtual Boolean OverrideIsPartAvailable(String partName) {
            // A subclass that reports a custom part as supported must override this, or
            // IsPartAvailable throws NotImplementedException for that part.
            throw new NotImplementedException(String.Format(DbEntitiesSR.OverrideIsPartAvailableNotImplemented, this.EntityType ?? String.Empty, this.GetType().FullName, partName));
		}

		/// <summary>
		/// Gets a value of a part.
		/// </summary>
		/// <param name="partName">A part name. It can't be a <b>null</b>-reference (<b>Nothing</b> in Visual Basic).</param>
		/// <returns>Returns a value of the specified part.</returns>
		/// <remarks>This method will never be called for the builtin parts as it is guaranteed that they are implemented and available.</remarks>
        protected internal virtual Object OverrideGetPart(String partName) {
            // Reached only after IsPartAvailable returned true for a custom part, so a subclass
            // that supports a part must override this as well.
            throw new NotImplementedException(String.Format(DbEntitiesSR.OverrideGetPartNotImplemented, this.EntityType ?? String.Empty, this.GetType().FullName, partName));
        }

		/// <summary>
		/// Gets a value of an ID part.
		/// </summary>
		/// <exception cref="PartNotSupportedException">ID part is not supported.</exception>
		/// <exception cref="PartNotAvailableException">ID part is not available.</exception>
		public Int64 ID {
			// The support check comes before the value check, so an unsupported part always gives
			// PartNotSupportedException, even when a value is stored.
			get {
                if (!this.IsIDSupported)
                    throw new PartNotSupportedException("ID", this);

                // Throws PartNotAvailableException while the ID has never been set.
                return this.GetPartValue(ref id, "ID");
            }
			// Setting is refused for an unsupported part, so the stored field can never hold a
			// value for a part that is turned off.
			protected internal set {
                if (!this.IsIDSupported)
                    throw new PartNotSupportedException("ID", this);

                this.id = value;
            }
		}

		/// <summary>
		/// Gets a value of a Name part.
		/// </summary>
		/// <exception cref="PartNotSupportedException">Name part is not supported.</exception>
		/// <exception cref="PartNotAvailableException">Name part is not available.</exception>
		public String Name {
			// The support check runs first, so an unsupported Name never reaches the availability
			// check.
			get {
                if (!this.IsNameSupported)
                    throw new PartNotSupportedException("Name", this);

				// Goes through the reference overload, so a Name value that is a provider or
				// window would be resolved there. A plain string is returned as is.
				return this.GetPartValue(name, "Name");
            }
			// Assigning null makes the Name part unavailable again.
			protected internal set {
                if (!this.IsNameSupported)
                    throw new PartNotSupportedException("Name", this);

                this.name = value;
            }
		}

		/// <summary>
		/// Gets a value of a Parent part.
		/// </summary>
		/// <exception cref="PartNotSupportedException">Parent part is not supported.</exception>
		/// <exception cref="PartNotAvailableException">Parent part is not available.</exception>
		public IDbEntity Parent {
			// The support check runs before any value is read.
			get {
                if (!this.IsParentSupported)
                    throw new PartNotSupportedException("Parent", this);

                // The parent goes through the same window and provider handling as any reference
                // part.
                return this.GetPartValue(this.parent, "Parent");
            }
			// Assigning null makes Parent unavailable and ends a FindParent walk at this level.
			protected internal set {
                if (!this.IsParentSupported)
                    throw new PartNotSupportedException("Parent", this);

                this.parent = value;
            }
		}

		/// <summary>
		/// Gets a value indicating whether a part is supported.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <returns><b>True</b> if the specified part is supported; otherwise <b>false</b>.</returns>
		/// <exception cref="System.ArgumentNullException"><b>partName</b> is a <b>null</b>-reference (<b>Nothing</b> in Visual Basic).</exception>
		public Boolean IsPartSupported(String partName) {
            // An empty name is rejected with ArgumentNullException, the same as null.
            if (String.IsNullOrEmpty(partName))
                throw new ArgumentNullException("partName");

            // The built-in names are matched exactly and case-sensitively. Any other spelling is
            // passed on to OverrideIsPartSupported.
            switch (partName) {
                case "ID":
                    return this.IsIDSupported;
                case "Name":
                    return this.IsNameSupported;
                case "Parent":
                    return this.IsParentSupported;
            }

            // Only names other than ID, Name and Parent reach this call.
            return OverrideIsPartSupported(partName);
        }

		/// <summary>
		/// Gets a value indicating whether a part is available.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <returns><b>True</b> if the specified part is available; otherwise <b>false</b>.</returns>
		/// <exception cref="PartNotSupportedException">Specified part is not supported.</exception>
		public Boolean IsPartAvailable(String partName) {
            // Also rejects null or empty names, through IsPartSupported, with
            // ArgumentNullException.
            if (!this.IsPartSupported(partName))
                throw new PartNotSupportedException(partName, this);

            // Built-in availability looks only at the raw fields. Unlike the getters, it does not
            // ask a window or provider held in them.
            switch (partName) {
                case "ID":
                    return this.id.HasValue;
                case "Name":
                    return this.name != null;
                case "Parent":
                    return this.parent != null;
            }

            // Only reached for a custom part that has already been reported as supported.
            return OverrideIsPartAvailable(partName);
        }

		/// <summary>
		/// Gets a value indicating whether a part is supported and then available.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <returns><b>True</b> if the specified part is supported and available; otherwise <b>false</b>.</returns>
		/// <exception cref="System.ArgumentNullException"><b>partName</b> is a <b>null</b>-reference (<b>Nothing</b> in Visual Basic).</exception>
		public Boolean IsPartSupportedAndAvailable(String partName) {
			// The && short-circuit stops IsPartAvailable from throwing PartNotSupportedException,
			// so an unsupported part returns false here.
			return this.IsPartSupported(partName) && this.IsPartAvailable(partName);
		}

		/// <summary>
		/// Gets a value of a specified part.
		/// </summary>
		/// <param name="partName">A part name.</param>
		/// <returns>Returns a value of the specified part.</returns>
		/// <exception cref="PartNotAvailableException">Specified part is not available.</exception>
		public Object GetPart(String partName) {
            // An unsupported part throws PartNotSupportedException from IsPartAvailable, not
            // PartNotAvailableException.
            if (!this.IsPartAvailable(partName))
                throw new PartNotAvailableException(partName, this);

            switch (partName) {
                case "ID":
                    // Safe to read Value: availability for ID means HasValue was true.
                    return id.Value;
                case "Name":
                    return this.name;
                case "Parent":
                    // Returns the raw field. A window or provider stored here is not resolved the
                    // way the Parent getter resolves it.
                    return this.parent;
            }

            return OverrideGetPart(partName);
        }

		// Is used to check if the Part is provided by an IPartProvider (which must be capable of determining whether or not the part is available, but if the provider is not implemented yet so we assume that it is supported) or by a DbEntityCollectionWindow which is usually not supported until a metadata is fully loaded.
		// Returns true by default when the Part value is not a null-reference (Nothing in Visual Basic); otherwise false.
		// Must be called just after the "IsPartSupported" method.
		/// <summary>
		/// Gets a value indicating whether a part value is available.
		/// </summary>
		/// <param name="part">A value of a part.</param>
		/// <param name="partName">A part name.</param>
		/// <returns><b>True</b> if a part is available; otherwise <b>false</b>.</returns>
		protected Boolean IsPartValueAvailable(Object part, String partName) {
            // Null is always unavailable, whatever the part is.
            if (part == null)
                return false;

            // A window counts as available only while its base collection can currently be found.
            DbEntityCollectionWindow window = part as DbEntityCollectionWindow;
            if (window != null)
                return window.IsAvailable;

            IPartProvider provider = part as IPartProvider;
            // Any other non-null value counts as available. A provider decides for itself, per
            // entity and part name.
            return provider == null || provider.IsPartAvailable(this, partName);
        }

		// Must be called after the "IsPartSupported" and "IsPartValueAvailable" methods.
		// Throws an exception when the Part is not available.
		/// <summary>
		/// Gets a value of the specified part.
		/// </summary>
		/// <typeparam name="T">A part value type.</typeparam>
		/// <param name="part">A value of a part.</param>
		/// <param name="partName">A part name.</param>
		/// <returns>A value of the specified part.</returns>
		/// <exception cref="PartNotAvailableException"><b>part</b> is a <b>null</b>-reference (<b>Nothing</b> in Visual Basic)</exception>
		protected T GetPartValue<T>(ref Nullable<T> part, String partName) where T : struct {
            // Throws rather than returning default(T), so an unset ID never reads as 0.
            if (!part.HasValue)
                throw new PartNotAvailableException(partName, this);

            return part.Value;
        }

		// Must be called after the "IsPartSupported" and "IsPartValueAvailable" methods.
		// Throws an exception when the Part is not available.
		/// <summary>
		/// Gets a value of the specified part.
		/// </summary>
		/// <typeparam name="T">A part value type.</typeparam>
		/// <param name="partName">A part name.</param>
		/// <returns>A value of the specified part.</returns>
		/// <exception cref="PartNotAvailableException"><b>part</b> is a <b>null</b>-reference (<b>Nothing</b> in Visual Basic)</exception>
		protected T GetPartValue<T>(T part, String partName) where T : class {
            // Null always means not available. This never returns null.
            if (part == null)
                throw new PartNotAvailableException(partName, this);

            // A window is returned as the value itself and is checked only for availability. It is
            // never asked for a part.
            DbEntityCollectionWindow window = part as DbEntityCollectionWindow;
            if (window != null) {
                // Checking here means callers get a window whose base collection can currently be
                // found, not one that fails later.
                if (!window.IsAvailable)
                    throw new PartNotAvailableException(partName, this);
            } else {
                // A provider stands in for the value: its GetPart result is cast to T, so it must
                // return that type.
                IPartProvider provider = part as IPartProvider;
                if (provider != null)
                    return (T)provider.GetPart(this, partName);
            }

            // Reached for plain values and for available windows.
            return part;
        }

		// Is used to check if the Part is available in a DbEntityCollectionWindow.
		// This method will not throw exceptions.
		// Returns true only if the DbEntityCollectionWindow is available; otherwise false.
		// Returns true in all other cases excepts when an entity collection is a NULL where a false is returned.
		protected Boolean IsEntityCollectionAvailable(IDbEntityCollection collection) {
            // A window reports its own availability. Any other collection counts as available just
            // by being non-null.
            DbEntityCollectionWindow window = collection as DbEntityCollectionWindow;
            return window != null ? window.IsAvailable : collection != null;
        }

		#endregion
	}
}
