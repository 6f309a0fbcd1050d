using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Devart.DbEntities {

	/// <summary>
	/// Provides a strongly typed collection of <see cref="IDbEntity"/> objects that can be individually accessed by index.
	/// </summary>
	[DebuggerDisplay("List of {innerList.Count} entities")]
	public sealed class DbEntityCollection : IDbEntityCollection {
		
		/// <summary>
		/// Creates an instance of the <see cref="DbEntityCollection"/> class that is empty and has the default initial capacity.
		/// </summary>
		public DbEntityCollection() {
            // New collections start read-only (isReadOnly defaults to true). Internal code must
            // clear IsReadOnly before adding items.
            this.innerList = new List<IDbEntity>();
		}

		/// <summary>
		/// Creates an instance of the <see cref="DbEntityCollection"/> class that is empty and has the specified initial capacity.
		/// </summary>
		/// <param name="capacity">Number of pre-allocated items</param>
		public DbEntityCollection(Int32 capacity) {
            // Capacity only presets the storage. A negative value throws from List.
            this.innerList = new List<IDbEntity>(capacity);
		}

		#region IList<T> implementation

		/// <summary>
		/// Adds an entity to the end of the set.
		/// </summary>
		/// <param name="item">An object to be added.</param>
		/// <exception cref="System.InvalidOperationException">Collection is read-only.</exception>
		public void Add(IDbEntity item) {
            // Every change bumps listVersion. Windows and the ID dictionary compare against it to
            // know when to rebuild.
            this.CheckReadOnly();

            innerList.Add(item);
            // Null and duplicate items are accepted here. Duplicate IDs are only caught later, by
            // GetEntityByID.
            listVersion++;
        }

		/// <summary>
		/// Clears a collection.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Collection is read-only.</exception>
		public void Clear() {
            // The read-only check comes first, so a read-only collection is left untouched.
            this.CheckReadOnly();

            innerList.Clear();
			// The version bump makes open windows refilter, even though the list was already
			// empty.
			listVersion++;

			// Null until the first GetEntityByID call builds the dictionary.
			if (entityByID != null)
				entityByID.Clear();
        }

		/// <summary>
		/// Determines whether a collection contains a specified item.
		/// </summary>
		/// <param name="item">An object to locate in the collection.</param>
		/// <returns><b>True</b> if <b>item</b> is found in the collection; otherwise <b>false</b>.</returns>
		public Boolean Contains(IDbEntity item) {
            // Uses the entities' own equality, not an ID comparison.
            return innerList.Contains(item);
        }

		/// <summary>
		/// Copies items from a collection to a compatible one-dimensional array, starting at a specified index of the target array.
		/// </summary>
		/// <param name="array">A compatible one-dimensional <see cref="System.Array"/> that is the destination of the elements copied from <see cref="IDbEntityCollection"/>.</param>
		/// <param name="arrayIndex">A zero-based index in the <b>array</b> at which copying begins.</param>
		public void CopyTo(IDbEntity[] array, Int32 arrayIndex) {
            innerList.CopyTo(array, arrayIndex);
        }

		/// <summary>
		/// Gets a number of entities in a collection.
		/// </summary>
		public Int32 Count {
			get {
                // Reads the list without any rebuild. Only GetEntityByID refreshes the ID
                // dictionary.
                return innerList.Count;
            }
		}

		/// <summary>
		/// Gets a value indicating whether a collection is read-only.
		/// </summary>
		public Boolean IsReadOnly {
			get {
                return this.isReadOnly;
            }
			internal set {
                // Internal so that only this assembly can open the collection for writing.
                // DbEntityCollectionWindow does this while it refills.
                this.isReadOnly = value;
            }
		}

		/// <summary>
		/// Searches for the specified item and returns a zero-based index of the first occurrence within a collection.
		/// </summary>
		/// <param name="item">An object to locate in the list. The value can be <b>null</b> for reference types.</param>
		/// <returns>The zero-based index of the first occurrence of <b>item</b> within a specific collection. Returns <b>-1</b> if the item is not found.</returns>
		public Int32 IndexOf(IDbEntity item) {
            // Compares by equality and returns -1 when the item is not found.
            return innerList.IndexOf(item);
        }

		/// <summary>
		/// Inserts an item to the specified index.
		/// </summary>
		/// <param name="index">A zero-based index at which item should be inserted.</param>
		/// <param name="item">An object to insert.</param>
		/// <exception cref="System.InvalidOperationException">Collection is read-only.</exception>
		public void Insert(Int32 index, IDbEntity item) {
            this.CheckReadOnly();

            // An index beyond Count throws from List, after the read-only check has passed.
            innerList.Insert(index, item);
            listVersion++;
        }

		/// <summary>
		/// Gets or sets an item at the specified index.
		/// </summary>
		/// <param name="index">An index of the item to get or set.</param>
		/// <returns>Returns an item of a collection.</returns>
		public IDbEntity this[Int32 index] {
			get {
                // An out-of-range index throws ArgumentOutOfRangeException from List.
                return innerList[index];
            }
			set {
                this.CheckReadOnly();

                // Replacing an item also changes the version, so windows and the ID lookup will
                // rebuild.
                innerList[index] = value;
                listVersion++;
            }
		}

		/// <summary>
		/// Removes the first occurrence of the specified item from a collection.
		/// </summary>
		/// <param name="item">An item to remove from a collection. The value can be <b>null</b> for reference types.</param>
		/// <returns><b>True</b> if <b>item</b> is found in the collection; otherwise <b>false</b>.</returns>
		/// <exception cref="System.InvalidOperationException">Collection is read-only.</exception>
		public Boolean Remove(IDbEntity item) {
            this.CheckReadOnly();

            Boolean removed;
            // The version changes only when something was actually removed, so a failed remove
            // does not force windows to refilter.
            if (removed = innerList.Remove(item))
                listVersion++;

            return removed;
        }

		/// <summary>
		/// Removes an item at a specified index from a collection.
		/// </summary>
		/// <param name="index">An index of the item to remove.</param>
		/// <exception cref="System.InvalidOperationException">Collection is read-only.</exception>
		public void RemoveAt(Int32 index) {
            this.CheckReadOnly();

            // The read-only check runs before the index is checked.
            innerList.RemoveAt(index);
            listVersion++;
        }

		/// <summary>
		///  Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> object that can be used to iterate through a collection.</returns>
		public IEnumerator<IDbEntity> GetEnumerator() {
			// The List enumerator throws if this collection changes during enumeration.
			return innerList.GetEnumerator();
		}

		/// <summary>
		///  Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> object that can be used to iterate through a collection.</returns>
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable)this.innerList).GetEnumerator();
		}

		#endregion

		#region Extensions

		/// <summary>
		/// Gets a <see cref="IDbEntity"/> that has a specified ID.
		/// </summary>
		/// <param name="id">An ID of the <see cref="IDbEntity"/> to locate in the collection.</param>
		/// <returns>A <see cref="IDbEntity"/> that has a specified ID if found; otherwise <b>null</b> (<b>Nothing</b> in Visual Basic) if not found.</returns>
		/// <exception cref="System.InvalidOperationException">Two or more entities have the same ID.</exception>
		public IDbEntity GetEntityByID(Int64 id) {
            // The dictionary is rebuilt lazily, only when the version has moved since the last
            // build.
            this.UpdateIDDictionary();

            IDbEntity entity;
            // The dictionary stays null if it has never been built. Entities that do not support
            // ID are never entered.
            if (this.entityByID != null && this.entityByID.TryGetValue(id, out entity))
                return entity;

            return null;
        }

		/// <summary>
		///  Searches for the specified <see cref="IDbEntity"/> and returns the first occurrence within a whole collection.
		/// </summary>
		/// <param name="match">An object to locate in the collection.</param>
		/// <returns>The first <see cref="IDbEntity"/> that supports the conditions defined by the specified predicate, if found; otherwise, a null. </returns>
		/// <exception cref="System.ArgumentNullException"><b>match</b> is a <b>null</b>-reference (<b>Nothing</b> in Visual Basic).</exception>
		public IDbEntity Find(Predicate<IDbEntity> match) {
            // A null match throws ArgumentNullException from List.Find. With no match the result
            // is null.
            return this.innerList.Find(match);
        }

		#endregion

		#region Members

		/// <summary>
		/// Guards every mutator. The message comes from the ReadOnlyCollection resource.
		/// </summary>
		private void CheckReadOnly() {
            if (this.isReadOnly)
                throw new InvalidOperationException(DbEntitiesSR.ReadOnlyCollection);
        }

		internal Int32 Version {
			// Windows compare this value with their own saved copy to detect changes in the base
			// collection.
			get { return this.listVersion; }
		}

		private void UpdateIDDictionary() {
            // Both versions start at 0, so a collection that has never been changed skips the
            // build and GetEntityByID returns null.
            if (this.listVersion == this.updateListVersion)
                return;

            // The dictionary is reused and cleared, not reallocated, on each rebuild.
            if (this.entityByID == null)
                this.entityByID = new Dictionary<Int64, IDbEntity>();
            else
                this.entityByID.Clear();

            // Initializes a dictionary.
            for (Int32 i = 0; i < this.innerList.Count; i++) {
                // Null entries are skipped rather than failing the build.
                IDbEntity entity = this.innerList[i];
                // Supported is not the same as available: an entity that supports ID but has none
                // set throws PartNotAvailableException here.
                if (entity != null && entity.IsPartSupported("ID")) {
                    // Example: two entities that both have ID 5 make Add throw, which is reported
                    // as InvalidOperationException.
                    Int64 id = entity.ID;
                    try {
                        // A failure here leaves the dictionary half-filled and the saved version
                        // unchanged, so the next call tries the whole build again.
                        this.entityByID.Add(id, entity);
                    } catch (ArgumentException exception) {
                        // The duplicate ID goes into the message as {0}, and the original
                        // ArgumentException is kept as the inner exception.
                        throw new InvalidOperationException(String.Format(DbEntitiesSR.EntitiesHaveSameID, id), exception);
                    }
                }
            }
            // The version is saved only once the whole dictionary is built.
            this.updateListVersion = this.listVersion;
        }

		/// <summary>
		/// Defaults to true: only internal code can open the collection for changes.
		/// </summary>
		private Boolean isReadOnly = true;
		private List<IDbEntity> innerList;
		private Int32 listVersion;
		private Dictionary<Int64, IDbEntity> entityByID;

		/// <summary>
		/// Starts equal to listVersion (both 0), which marks the dictionary as current.
		/// </summary>
		private Int32 updateListVersion;

		#endregion
	}
}
