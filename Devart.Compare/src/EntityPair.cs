/*
 * Holds one source/target entity pair inside an owning mapping, with a lazily built ID and a
 * SortOrder that the mapping uses for ordering and binary search.
 */
using System;
using System.Collections.Generic;
using Devart.DbEntities;

namespace Devart.Compare
{
	public interface IPair
	{
		IMapping Owner { get; }
		IDbEntity Source { get; }
		IDbEntity Target { get; }
	}

	internal interface IPairInternal
	{
		void AddMappings(IList<IMapping> list);
	}

	public abstract partial class EntityPair<T> : IPair, IPairInternal where T : IDbEntity
	{
		protected IMapping owner;
		protected T source;
		protected T target;

		private string pairID;

		protected EntityPair(IMapping owner, T source, T target)
			: base()
		{
			if (source == null && target == null)
				throw new ArgumentNullException("source or target must not be null");

			this.owner = owner;
			this.source = source;
			this.target = target;
		}

		/// <summary>
		/// Copies the entities and the SortOrder but not the cached ID, so the ID is built again
		/// through the new owner.
		/// </summary>
		protected EntityPair(IMapping owner, EntityPair<T> pair)
			: base()
		{
			this.owner = owner;
			this.source = pair.source;
			this.target = pair.target;
			SortOrder = pair.SortOrder;
		}

		IMapping IPair.Owner
		{
			get { return owner; }
		}

		IDbEntity IPair.Source
		{
			get { return source; }
		}

		IDbEntity IPair.Target
		{
			get { return target; }
		}

		/// <summary>
		/// Adds the child mappings of this pair to the list; a pair without children adds nothing.
		/// </summary>
		public virtual void AddMappings(IList<IMapping> mappings)
		{
		}

		internal int SortOrder { get; set; }

		/// <summary>
		/// Built once through the owner's MakePairID and then cached; it stays null while the pair
		/// has no owner.
		/// </summary>
		internal string ID
		{
			get
			{
				if (pairID == null && owner != null)
					pairID = ((IMappingInternal)owner).MakePairID(source, target);

				return pairID;
			}
		}

		public T Source
		{
			get { return source; }
			internal set { source = value; }
		}

		public T Target
		{
			get { return target; }
			internal set { target = value; }
		}
	}
}
