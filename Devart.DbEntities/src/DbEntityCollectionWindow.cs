using System;
using System.Collections;
using System.Collections.Generic;

namespace Devart.DbEntities {

	/// <summary>
	/// Provides a bookmark to a <see cref="DbEntityCollection"/> (can be available or not available). If available it is possible to get a collection of entities that supports a predicate; otherwise not available.
	/// </summary>
	public sealed class DbEntityCollectionWindow : IDbEntityCollection {

		/// <summary>
		/// Creates an instance of <see cref="DbEntityCollectionWindow"/> that is a bookmark to a <see cref="DbEntityCollection"/>.
		/// </summary>
		/// <param name="baseCollection">A base collection must be of <see cref="DbEntityCollection"/>.</param>
		/// <param name="entityPredicate">A method that is used to test whether a <see cref="IDbEntity"/> should be added to a window.</param>
		/// <remarks>This window always returns a correct window no matter what the base collection is.</remarks>
        public DbEntityCollectionWindow(IDbEntityCollection baseCollection, DbEntityPredicate entityPredicate) {
            // Both arguments are checked before the type check, so null gives
            // ArgumentNullException, not ArgumentException.
            if (baseCollection == null)
                throw new ArgumentNullException("baseCollection");
            if (entityPredicate == null)
                throw new ArgumentNullException("entityPredicate");

            // Only the concrete type is accepted, because the window needs the internal Version to
            // detect changes.
            this.baseCollection = baseCollection as DbEntityCollection;
            if (this.baseCollection == null)
                throw new ArgumentException("The 'baseCollection' must be of 'DbEntityCollection'.", "baseCollection");

            // No findDelegate is set, so this window is always available and stays tied to this
            // one collection.
            this.entityPredicate = entityPredicate;
        }
 
		/// <summary>
		/// Creates an instance of <see cref="DbEntityCollectionWindow"/> that is a bookmark to a <see cref="DbEntityCollection"/>.
		/// </summary>
		/// <param name="findDelegate">A find delegate that is used to locate a <see cref="DbEntityCollection"/>.</param>
		/// <param name="entityPredicate">A method that is used to test whether a <see cref="IDbEntity"/> should be added to a window.</param>
		/// <remarks>This window may be unavailable at present if <b>findDelegate</b> returns a NULL-reference. Use <b>IsAvailable</b> property to check window availability.</remarks>
        public DbEntityCollectionWindow(FindBaseCollectionDelegate findDelegate, DbEntityPredicate entityPredicate) {
            // The base collection is not looked up here. The first lookup happens on first access
            // or through IsAvailable.
            if (findDelegate == null)
                throw new ArgumentNullException("findDelegate");
            if (entityPredicate == null)
                throw new ArgumentNullException("entityPredicate");

            // baseCollection stays null until the delegate first returns a usable collection.
            this.findDelegate = findDelegate;
			this.entityPredicate = entityPredicate;
        }

		/// <summary>
		/// Gets a <see cref="Boolean"/> value indicating whether the window is available.
		/// </summary>
		/// <remarks><b>True</b> if <b>findDelegate</b> for constructor returns a <b>non-null </b>-reference and the returned <b>non-null </b>-reference is equals to the base collection, otherwise <b>false</b>. Use this property before accessing the window if the window is created by the <b>findDelegate</b> constructor is used.</remarks>
		public Boolean IsAvailable {
			// Calls the find delegate each time it is read, and swallows any exception from it as
			// false.
			get { return this.VerifyBaseCollection(false); }
		}

		#region IList<T> implementation

		/// <summary>
		/// Replaced with <see cref="O:Devart.DbEntities.DbEntityCollectionWindow.Item"/> because in this implementation the <see cref="DbEntityCollectionWindow"/> is read-only.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">IDbEntityCollectionWindow doesn't support this</exception>
		public void Add(IDbEntity item) {
			// The window is always read-only. Changes must be made on the base collection and show
			// up on the next read.
			throw new InvalidOperationException(DbEntitiesSR.ReadOnlyCollection);
		}

		/// <summary>
		/// Replaced with <see cref="O:Devart.DbEntities.DbEntityCollectionWindow.Item"/> because in this implementation the <see cref="DbEntityCollectionWindow"/> is read-only.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">IDbEntityCollectionWindow doesn't support this</exception>
		public void Clear() {
			throw new InvalidOperationException(DbEntitiesSR.ReadOnlyCollection);
		}

		/// <summary>
		/// Determines whether a window contains a specified item.
		/// </summary>
		/// <param name="item">An object to locate in the window.</param>
		/// <returns><b>True</b> if <b>item</b> is found in the window; otherwise <b>false</b>.</returns>
		public Boolean Contains(IDbEntity item) {
            // Every read rebuilds first, if needed, so the result reflects the base collection's
            // current contents.
            this.UpdateInnerList();
            return innerList.Contains(item);
        }

		/// <summary>
		/// Copies items from a window to a compatible one-dimensional array, starting at a specified index of the target array.
		/// </summary>
		/// <param name="array">A compatible one-dimensional <see cref="System.Array"/> that is the destination of the elements copied from <see cref="IDbEntityCollection"/>.</param>
		/// <param name="arrayIndex">A zero-based index in the <b>array</b> at which copying begins.</param>
		public void CopyTo(IDbEntity[] array, Int32 arrayIndex) {
            // Throws InvalidOperationException, or rethrows the delegate's exception, when the
            // base collection cannot be found.
            this.UpdateInnerList();
            innerList.CopyTo(array, arrayIndex);
        }

		/// <summary>
		/// Gets a number of entities in a window.
		/// </summary>
		public Int32 Count {
			get {
                this.UpdateInnerList();
                // Example: base items A, B and C, with a predicate that passes only B, give a
                // Count of 1.
                return innerList.Count;
            }
		}

		/// <summary>
		/// Gets a value indicating whether a window is read-only.
		/// </summary>
		/// <remarks>Always returns <b>true</b> because a window cannot be modified.</remarks>
		public Boolean IsReadOnly {
			// Always true, whatever the base collection's IsReadOnly is.
			get { return true; }
		}

		/// <summary>
		/// Searches for the specified item and returns a zero-based index of the first occurrence within a window.
		/// </summary>
		/// <param name="item">An object to locate in the list. The value can be <b>null</b> for reference types.</param>
		/// <returns>The zero-based index of the first occurrence of <b>item</b> within a specific window. Returns <b>-1</b> if the item is not found.</returns>
		public Int32 IndexOf(IDbEntity item) {
			this.UpdateInnerList();
			// The index is a position in the filtered list, not in the base collection.
			return innerList.IndexOf(item);
		}

		/// <summary>
		/// Replaced with <see cref="O:Devart.DbEntities.DbEntityCollectionWindow.Item"/> because in this implementation the <see cref="DbEntityCollectionWindow"/> is read-only.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">IDbEntityCollectionWindow doesn't support this</exception>
		public void Insert(Int32 index, IDbEntity item) {
			// Thrown without any lookup, so this fails the same way whether or not the window is
			// available.
			throw new InvalidOperationException(DbEntitiesSR.ReadOnlyCollection);
		}

		/// <summary>
		/// Gets an item at the specified index.
		/// </summary>
		/// <param name="index">An index of the item to get.</param>
		/// <returns>Returns an item of a window.</returns>
		public IDbEntity this[Int32 index] {
            get {
                this.UpdateInnerList();
                // Positions run over the filtered list. For example, index 0 is the first base
                // item that passes the predicate.
                return innerList[index];
            }
            set {
                // Throws before any rebuild or lookup.
                throw new InvalidOperationException(DbEntitiesSR.ReadOnlyCollection);
            }
        }

		/// <summary>
		/// Replaced with <see cref="O:Devart.DbEntities.DbEntityCollectionWindow.Item"/> because in this implementation the <see cref="DbEntityCollectionWindow"/> is read-only.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">IDbEntityCollectionWindow doesn't support this</exception>
		public Boolean Remove(IDbEntity item) {
			// Throws even when the item is not in the window.
			throw new InvalidOperationException(DbEntitiesSR.ReadOnlyCollection);
		}

		/// <summary>
		/// Replaced with <see cref="O:Devart.DbEntities.DbEntityCollectionWindow.Item"/> because in this implementation the <see cref="DbEntityCollectionWindow"/> is read-only.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">IDbEntityCollectionWindow doesn't support this</exception>
		public void RemoveAt(Int32 index) {
			// Throws before the index is checked.
			throw new InvalidOperationException(DbEntitiesSR.ReadOnlyCollection);
		}

		/// <summary>
		///  Returns an enumerator that iterates through a window.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> object that can be used to iterate through a window.</returns>
		public IEnumerator<IDbEntity> GetEnumerator() {
			this.UpdateInnerList();
			// Returns the inner list's enumerator, so the next rebuild during a loop would
			// invalidate it.
			return innerList.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a window.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> object that can be used to iterate through a window.</returns>
		IEnumerator IEnumerable.GetEnumerator() {
			this.UpdateInnerList();
			// Follows the same rebuild rule as the generic enumerator.
			return ((IEnumerable)innerList).GetEnumerator();
		}

		#endregion

		#region Extensions

		/// <summary>
		/// Gets a <see cref="IDbEntity"/> that has a specified ID.
		/// </summary>
		/// <param name="id">An ID of the <see cref="IDbEntity"/> to locate in the window.</param>
		/// <returns>A <see cref="IDbEntity"/> that has a specified ID if found; otherwise <b>null</b> (<b>Nothing</b> in Visual Basic) if not found.</returns>
		public IDbEntity GetEntityByID(Int64 id) {
			this.UpdateInnerList();
			// The lookup uses the filtered list's own ID dictionary, so an entity that fails the
			// predicate is not found even if it is in the base.
			return this.innerList.GetEntityByID(id);
		}

		/// <summary>
		/// Searches for the specified <see cref="IDbEntity"/> and returns the first occurrence within a whole window.
		/// </summary>
		/// <param name="match">An object to locate in the window.</param>
		/// <returns>The first <see cref="IDbEntity"/> that supports the conditions defined by the specified predicate, if found; otherwise, a null. </returns>
		/// <exception cref="System.ArgumentNullException"><b>match</b> is a <b>null</b>-reference (<b>Nothing</b> in Visual Basic).</exception>
		public IDbEntity Find(Predicate<IDbEntity> match) {
			this.UpdateInnerList();
			// Searches only the entities that passed the predicate.
			return this.innerList.Find(match);
		}

		#endregion

		#region Members

		// Throws an exception when the base collection cannot be found.
		// Returns true when the base collection is found; otherwise false.
		private Boolean VerifyBaseCollection(Boolean throwException) {
			// A window created over a fixed base collection has no find delegate.
			if (this.findDelegate == null)
				return true;

			// In throwing mode, every failure below raises an exception; otherwise each one
			// returns false.
			IDbEntityCollection baseCollectionTemp;
			try {
				// The delegate runs on every check, so it is called again on each read of the
				// window.
				baseCollectionTemp = this.findDelegate();
			} catch {
				// The bare catch takes every exception. A bare throw keeps the original stack
				// trace.
				if (throwException) throw;
				return false;
			}

			if (baseCollectionTemp == null) {
				if (throwException)
					throw new InvalidOperationException("Find delegate must not return NULL.");
				return false;
			}

			// A foreign IDbEntityCollection is refused, because only DbEntityCollection exposes
			// Version.
			if (!(baseCollectionTemp is DbEntityCollection)) {
				if (throwException)
					throw new InvalidOperationException("The 'findDelegate' must return an object of 'DbEntityCollection'.");
				return false;
			}

			// A delegate returns a different collection.
			// A new collection was created.
            if (this.baseCollection != null && !Object.ReferenceEquals(this.baseCollection, baseCollectionTemp))
                // Forces to update the window because it is a different collection.
				this.lastListVersion = -1;

			// The latest collection is always kept, so a later null result still leaves the last
			// one stored.
			this.baseCollection = (DbEntityCollection)baseCollectionTemp;
			return true;
		}

		// Throws an exception when the window collection is not available.
		private void UpdateInnerList() {
            // Finds a base collection.
            this.VerifyBaseCollection(true);

            // Checks whether the base collection is changed.
            if (this.baseCollection.Version != this.lastListVersion) {
                // The filtered list is opened only for this refill and locked again in finally, so
                // a throwing predicate cannot leave it writable.
                this.innerList.IsReadOnly = false;
                try {
                    // A failure partway leaves a partial list, but lastListVersion is not updated,
                    // so the next access rebuilds it.
                    this.innerList.Clear();
                    // Index-based reading of the base avoids its enumerator, so the predicate
                    // cannot trigger a collection-modified exception.
                    for (Int32 i = 0; i < this.baseCollection.Count; i++) {
                        IDbEntity entity = this.baseCollection[i];
                        // The predicate also receives null entries from the base.
                        if (this.entityPredicate(entity))
                            this.innerList.Add(entity);
                    }
                } finally {
                    this.innerList.IsReadOnly = true;
                }

                // Recorded only after a full refill. Until the base changes version again, reads
                // use the cached filtered list.
                this.lastListVersion = this.baseCollection.Version;
            }
        }

        /// <summary>
        /// Null until the first successful lookup when a find delegate is used.
        /// </summary>
        private DbEntityCollection baseCollection;
        /// <summary>
        /// Null means the window was built over a fixed collection.
        /// </summary>
        private FindBaseCollectionDelegate findDelegate;
        private DbEntityPredicate entityPredicate;
        /// <summary>
        /// Owned by this window and never exposed, so only UpdateInnerList ever changes it.
        /// </summary>
        private DbEntityCollection innerList = new DbEntityCollection();
        /// <summary>
        /// -1 never matches a real Version, since Version starts at 0 and only increases, which
        /// forces the first rebuild.
        /// </summary>
        private Int32 lastListVersion = -1;

        #endregion
    }
}
