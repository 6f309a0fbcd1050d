/*
 * Keeps the list of source/target entity pairs that one parent pair owns and answers lookups by
 * entity, by position and by pair ID string. A derived class supplies the pair factory, the
 * object-count estimate and the matching logic (PerformMapping); it adds pairs through Map, so the
 * list, the entity index and the ID index stay in step. Mapping runs inside an AsyncTask that
 * resets progress counters, reports percentage changes through MappingProgress, and clears all
 * pairs when the task does not complete. Removing a pair also drops that pair's values from the
 * shared OptionsStorage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Devart.DbEntities;
using Devart.Parallel;

namespace Devart.Compare
{
	public interface IMapping
	{
		IPair ParentPair { get; }
		int Count { get; }

		IPair GetPair(int index);
	}

	internal interface IMappingProgress
	{
		void OnProgress(int objectsProcessed);
	}

	internal interface IMappingInternal
	{
		string MakePairID(IDbEntity source, IDbEntity target);
		IPair GetPairByID(string pairID);
		void Refresh(AsyncTask task);
	}

	public delegate void MappingProgressEventHandler(int percentage);

	public abstract partial class EntityMapping<TPair, TEntity> : IEnumerable<TPair>, IComparer<TPair>, IMapping, IMappingInternal, IMappingProgress
		where TPair : EntityPair<TEntity>
		where TEntity : IDbEntity
	{
		protected IPair parent;
		/// <summary>
		/// Kept in ascending SortOrder, which Unmap's binary search relies on.
		/// </summary>
		protected List<TPair> pairs;
		/// <summary>
		/// Each pair is indexed under both its source and its target, so one entity can belong to
		/// at most one pair.
		/// </summary>
		protected Dictionary<TEntity, TPair> pairsMap;
		internal OptionsStorage optionsStorage;

		/// <summary>
		/// Stays null until a lookup by ID runs on eight or more pairs; after that, InternalAdd and
		/// UnmapInternal keep it current, and Clear sets it back to null.
		/// </summary>
		private Dictionary<string, TPair> pairByIdMap;

		#region MappingProgress

		/// <summary>
		/// Progress state, reset by MappingRoutine at the start of every run.
		/// </summary>
		private int entitiesToMap;
		private int entitiesProcessed;
		private int lastPercentageValue;

		public event MappingProgressEventHandler MappingProgress;

		/// <summary>
		/// Raises MappingProgress only when the whole-number percentage changes, so many small
		/// steps inside one percent produce one event.
		/// </summary>
		void IMappingProgress.OnProgress(int objectsProcessed)
		{
			entitiesProcessed += objectsProcessed;
			// Integer division truncates: 37 processed of 200 gives 3700 / 200 = 18.
			int newPercentageValue = (entitiesProcessed * 100) / entitiesToMap;
			if (lastPercentageValue != newPercentageValue)
			{
				lastPercentageValue = newPercentageValue;
				if (MappingProgress != null)
					MappingProgress(newPercentageValue);
			}
		}

		#endregion

		internal EntityMapping(IPair parent, OptionsStorage optionsStorage)
			: base()
		{
			if (parent == null)
				throw new ArgumentNullException("parent");
			if (optionsStorage == null)
				throw new ArgumentNullException("optionsStorage");

			this.parent = parent;
			this.pairs = new List<TPair>();
			this.pairsMap = new Dictionary<TEntity, TPair>();
			this.optionsStorage = optionsStorage;
		}

		protected abstract TPair CreatePair(TEntity source, TEntity target);

		protected internal abstract void PerformMapping(IAsyncTask asyncTask);

		/// <summary>
		/// The result is the progress denominator; when it is zero or negative, PerformMapping is
		/// not called at all.
		/// </summary>
		protected abstract int EstimateObjectsCount();

		#region IMapping

		IPair IMapping.ParentPair
		{
			get { return parent; }
		}

		IPair IMapping.GetPair(int index)
		{
			return this[index];
		}

		/// <summary>
		/// True when the entity is either the source or the target of some pair.
		/// </summary>
		public bool IsMapped(TEntity entity)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");

			return pairsMap.ContainsKey(entity);
		}

		public TPair GetPair(TEntity entity)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");

			TPair pair;
			// For an unmapped entity, TryGetValue leaves pair at default, so the method returns
			// null.
			pairsMap.TryGetValue(entity, out pair);
			return pair;
		}

		#endregion

		protected T GetParent<T>() where T : IPair
		{
			return (T)parent;
		}

		internal T GetOptionsStorage<T>() where T : OptionsStorage
		{
			return (T)optionsStorage;
		}

		/// <summary>
		/// Renumbers SortOrder to 0..Count-1 after sorting, which restores the ordering that
		/// Unmap's binary search needs.
		/// </summary>
		internal void Sort(Comparison<TPair> comparison)
		{
			pairs.Sort(comparison);
			for (int i = 0; i < pairs.Count; i++)
			{
				TPair pair = pairs[i];
				pair.SortOrder = i;
			}
		}

		/// <summary>
		/// Adds the pair without the duplicate checks that Map performs; a side that is already
		/// indexed is overwritten in pairsMap.
		/// </summary>
		internal virtual void InternalAdd(TPair pair)
		{
			pairs.Add(pair);
			if (pair.Source != null)
				pairsMap[pair.Source] = pair;
			if (pair.Target != null)
				pairsMap[pair.Target] = pair;

			// The ID is stored both as is and upper-cased, and the indexer's last lookup attempt
			// uses the upper-cased key.
			if (pairByIdMap != null)
			{
				pairByIdMap[pair.ID] = pair;
				pairByIdMap[pair.ID.ToUpperInvariant()] = pair;
			}
		}

		#region IComparer<TPair> Members

		/// <summary>
		/// Orders pairs by SortOrder alone; Unmap uses this to find a pair in the list.
		/// </summary>
		int IComparer<TPair>.Compare(TPair x, TPair y)
		{
			return x.SortOrder - y.SortOrder;
		}

		#endregion

		#region IEnumerable<TPair> Members

		public TPair this[int index]
		{
			get { return pairs[index]; }
		}

		public int Count
		{
			get { return pairs.Count; }
		}

		/// <summary>
		/// The ID index is dropped first, so UnmapInternal only clears option values here; pairsMap
		/// and the list are emptied afterwards in a single step.
		/// </summary>
		public void Clear()
		{
			pairByIdMap = null;
			for (int i = 0; i < pairs.Count; i++)
				UnmapInternal(pairs[i]);
			pairsMap.Clear();
			pairs.Clear();
		}

		public IEnumerator<TPair> GetEnumerator()
		{
			return pairs.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return pairs.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Either side may be null but not both, and neither side may already be mapped; otherwise
		/// ArgumentException is thrown before any pair is created.
		/// </summary>
		public virtual TPair Map(TEntity source, TEntity target)
		{
			if (source == null && target == null)
				throw new ArgumentNullException("source and target must not be null.");
			if (source != null && pairsMap.ContainsKey(source))
				throw new ArgumentException(string.Format("An entity '{0}' already mapped.", source.Name));
			if (target != null && pairsMap.ContainsKey(target))
				throw new ArgumentException(string.Format("An entity '{0}' already mapped.", target.Name));

			TPair pair = CreatePair(source, target);
			// The new pair gets the last SortOrder plus one, not Count, so the order stays
			// strictly ascending after removals: with orders 0, 2, 5 the next pair gets 6.
			pair.SortOrder = (pairs.Count <= 0 ? 0 : pairs[pairs.Count - 1].SortOrder + 1);
			InternalAdd(pair);
			return pair;
		}

		public void Unmap(TPair pair)
		{
			// SortOrder values start at 0 and rise by at least one per position, so a pair cannot
			// sit at an index above its SortOrder; this limits the search to the first SortOrder+1
			// items. A pair that is not found is ignored.
			int pos = pairs.BinarySearch(0, Math.Min(pairs.Count, pair.SortOrder + 1), pair, this);
			if (pos >= 0)
				UnmapAt(pair, pos);
		}

		protected void UnmapAt(TPair pair, int index)
		{
			UnmapInternal(pair);
			pairs.RemoveAt(index);
			if (pair.Source != null)
				pairsMap.Remove(pair.Source);
			if (pair.Target != null)
				pairsMap.Remove(pair.Target);
		}

		/// <summary>
		/// Removes the pair from the ID index and deletes every option value stored for it;
		/// pairsMap and the list are left to the caller.
		/// </summary>
		protected virtual void UnmapInternal(TPair pair)
		{
			if (pairByIdMap != null)
			{
				pairByIdMap.Remove(pair.ID);
				pairByIdMap.Remove(pair.ID.ToUpperInvariant());
			}

			optionsStorage.Clear(pair);
		}

		/// <summary>
		/// Swaps in new entity instances for a pair, comparing by reference, and re-indexes each
		/// side that changed; OnPairRestored runs once if either side changed.
		/// </summary>
		protected bool RestorePair(TPair pair, TEntity newSource, TEntity newTarget)
		{
			bool restored = false;

			if (!object.ReferenceEquals(newSource, pair.Source))
			{
				pairsMap.Remove(pair.Source);
				pair.Source = newSource;
				pairsMap.Add(pair.Source, pair);
				restored = true;
			}

			if (!object.ReferenceEquals(newTarget, pair.Target))
			{
				pairsMap.Remove(pair.Target);
				pair.Target = newTarget;
				pairsMap.Add(pair.Target, pair);
				restored = true;
			}

			if (restored)
				OnPairRestored(pair);

			return restored;
		}

		protected virtual void OnPairRestored(TPair pair)
		{
		}

		/// <summary>
		/// Puts the mapping in the task's first item slot and attaches the completion handler
		/// before the caller starts the task.
		/// </summary>
		private AsyncTask CreateMappingTask()
		{
			var task = new AsyncTask(MappingRoutine, TaskScheduler.GetMaxScheduler());
			task.Items[0] = this;
			task.AddCompletedHandler(mapping_Completed);
			return task;
		}


		protected IAsyncTask StartMappingInternal()
		{
			var task = CreateMappingTask();
			task.Start();
			return task;
		}

		/// <summary>
		/// Runs the task on the calling thread, then blocks until its wait handle is signalled.
		/// </summary>
		protected void DoMappingInternal()
		{
			var task = CreateMappingTask();
			task.RunSynchronously();
			task.AsyncWaitHandle.WaitOne();
		}

		/// <summary>
		/// Progress counters are reset before the estimate is taken, and lastPercentageValue is -1
		/// so that a first report of 0% still raises the event.
		/// </summary>
		private object MappingRoutine(AsyncTask task)
		{
			lastPercentageValue = -1;
			entitiesProcessed = 0;
			entitiesToMap = EstimateObjectsCount();
			if (entitiesToMap > 0)
				PerformMapping(task);
			return null;
		}

		private void mapping_Completed(object sender, EventArgs e)
		{
			AsyncTask task = (AsyncTask)sender;
			task.RemoveCompletedHandler(mapping_Completed);
			// A run that was cancelled or failed leaves no partial pairs behind.
			if (task.State != TaskState.Completed)
				Clear();
		}

		#region By PairID indexer

		/// <summary>
		/// Tries three forms of the ID in turn: as given, normalized through SplitName and
		/// GetEntityNameForPairID, and case-insensitive. An empty ID throws; no match returns null.
		/// </summary>
		public TPair this[string pairID]
		{
			get
			{
				if (string.IsNullOrEmpty(pairID))
					throw new ArgumentNullException("pairID");

				// Below eight pairs, linear scans are used instead of building the dictionary.
				int count = Count;
				if (count == 0)
					return null;
				else if (count < 8)
				{
					for (int i = 0; i < count; i++)
					{
						TPair pair = this[i];
						if (pair.ID == pairID)
							return pair;
					}

					// If normalization changes the ID, pairID now holds the normalized form, and
					// the case-insensitive scan below compares against it.
					if (NormalizePairID(ref pairID))
					{
						for (int i = 0; i < count; i++)
						{
							TPair pair = this[i];
							if (pair.ID == pairID)
								return pair;
						}
					}

					// Compare, ignoring case
					for (int i = 0; i < count; i++)
					{
						TPair pair = this[i];
						if (string.Equals(pair.ID, pairID, StringComparison.InvariantCultureIgnoreCase))
							return pair;
					}
				}
				else
				{
					// Misses fall through to the next try: exact key, then normalized key, then
					// the upper-cased (possibly normalized) key.
					EnsurePairByIdMap();
					TPair result;
					if (!pairByIdMap.TryGetValue(pairID, out result)
						&& (!NormalizePairID(ref pairID) || !pairByIdMap.TryGetValue(pairID, out result)))
						pairByIdMap.TryGetValue(pairID.ToUpperInvariant(), out result);
					return result;
				}

				return null;
			}
		}

		/// <summary>
		/// Builds the dictionary with exact and upper-cased ID keys for all current pairs; later
		/// pairs with equal keys overwrite earlier ones.
		/// </summary>
		private void EnsurePairByIdMap()
		{
			if (pairByIdMap != null)
				return;

			int count = Count;
			pairByIdMap = new Dictionary<string, TPair>(count);
			for (int i = 0; i < count; i++)
			{
				TPair pair = this[i];
				pairByIdMap[pair.ID] = pair;
				pairByIdMap[pair.ID.ToUpperInvariant()] = pair;
			}
		}

		/// <summary>
		/// Rewrites the ID into the form MakePairID would produce from the parsed names and returns
		/// true only when the text changed. For an empty or null ID it sets id to empty and returns
		/// false.
		/// </summary>
		internal bool NormalizePairID(ref string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				id = string.Empty;
				return false;
			}

			int idx = id.IndexOf('/');
			// A slash at index 0 is not treated as a separator, so such an ID is normalized as a
			// single name.
			if (idx > 0)
			{
				string sourceFullName = id.Substring(0, idx);
				string targetFullName = id.Substring(idx + 1);

				string[] sourceNames = SplitName(sourceFullName);
				string[] targetNames = SplitName(targetFullName);
				string sourceName = GetEntityNameForPairID(sourceNames);
				string targetName = GetEntityNameForPairID(targetNames);
				string newID = MakePairID(sourceName, targetName);

				if (id != newID)
				{
					id = newID;
					return true;
				}
			}
			else
			{
				string[] names = SplitName(id);
				string name = GetEntityNameForPairID(names);
				if (id != name)
				{
					id = name;
					return true;
				}
			}

			return false;
		}

		protected abstract string[] SplitName(string fullName);
		protected abstract string GetEntityNameForPairID(string[] names);
		protected abstract string GetEntityNameForPairID(TEntity entity);

		/// <summary>
		/// Names that are equal ignoring case collapse to the source name: "Orders" and "orders"
		/// give "Orders", while "Orders" and "Items" give "Orders/Items".
		/// </summary>
		private string MakePairID(string sourceNormalizedName, string targetNormalizedName)
		{
			if (string.Equals(sourceNormalizedName, targetNormalizedName, StringComparison.InvariantCultureIgnoreCase))
				return sourceNormalizedName;
			else
				return sourceNormalizedName + "/" + targetNormalizedName;
		}

		string IMappingInternal.MakePairID(IDbEntity source, IDbEntity target)
		{
			// A missing side is written as "<null>", so a pair with only a source "Orders" gets
			// the ID "Orders/<null>".
			string sourceName = source == null ? "<null>" : GetEntityNameForPairID((TEntity)source);
			string targetName = target == null ? "<null>" : GetEntityNameForPairID((TEntity)target);
			return MakePairID(sourceName, targetName);
		}

		IPair IMappingInternal.GetPairByID(string pairID)
		{
			return this[pairID];
		}

		/// <summary>
		/// Runs PerformMapping again on the existing pairs, without the progress reset or the
		/// completion handler of a normal run.
		/// </summary>
		void IMappingInternal.Refresh(AsyncTask task)
		{
			PerformMapping(task);
		}

		#endregion
	}

}
