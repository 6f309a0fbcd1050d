/*
 * Models a unique key (PrimaryKey derives from it) whose columns come either from a copy of a
 * unique index's key columns or from a live filtered window over the referenced index's columns.
 * The index is held as a cached object or an id, and the id is resolved against the parent table's
 * "Indexes" part. IsSystemNamed and Columns are parts, and the sealed Override methods keep
 * subclasses from changing them.
 */
using System;
using System.Collections.Generic;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents a table or view unique key.
/// </summary>
public class UniqueKey : SqlObjectBase
{
	private IDbEntityCollection columns;
	private bool? isSystemNamed;
	private int indexRef = -1;
	/// <summary>
	/// Shared by all instances and created on the first InitColumnsWindow call; it keeps
	/// non-included columns and treats IsIncluded as false where that part is unsupported.
	/// </summary>
	private static DbEntityPredicate partitionedPredicate;

	private Index index;

	public override string EntityType
	{
		get { return "UniqueKey"; }
	}

	public bool IsSystemNamed
	{
		get { return GetPartValue<bool>(ref isSystemNamed, "IsSystemNamed"); }
	}

	internal void SetIsSystemNamed(bool value)
	{
		isSystemNamed = value;
	}

	public override bool IsScriptable
	{
		get { return false; }
	}

	public IDbEntityCollection Columns
	{
		get { return GetPartValue<IDbEntityCollection>(columns, "Columns"); }
	}

	internal void SetColumns(IDbEntityCollection value)
	{
		columns = value;
	}

	public Index IndexReference
	{
		get
		{
			if (index != null)
				return index;

			// -1 means neither SetIndexReference nor SetIndexId has supplied an index.
			if (this.indexRef < 0)
				throw new PartNotAvailableException("IndexRef", this);

			IDbEntity table = this.Parent;
			IDbEntityCollection indexes = (IDbEntityCollection)table.GetPart("Indexes");
			IDbEntity entity = indexes.GetEntityByID(indexRef);
			if (entity == null)
				throw new DbEntityNotFoundException(indexRef, string.Format(SqlEntitiesSR.EntityNotFoundByID, "Index", indexRef));

			// The cached index is reused until SetIndexId clears it.
			this.index = (Index)entity;
			return this.index;
		}
	}

	internal void SetIndexReference(Index value)
	{
		if (value != null)
		{
			if (!value.IsPartAvailable("ID"))
				throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));

			this.indexRef = (int)value.ID;
		}
		this.index = value;
	}

	internal int IndexId
	{
		get { return indexRef; }
	}

	internal void SetIndexId(int value)
	{
		indexRef = value; index = null;
	}

	protected internal sealed override bool OverrideIsPartSupported(string partName)
	{
		switch (partName)
		{
			case "IsSystemNamed":
			case "Columns":
				return true;

			default:
				return base.OverrideIsPartSupported(partName);
		}
	}

	protected internal sealed override bool OverrideIsPartAvailable(string partName)
	{
		switch (partName)
		{
			case "IsSystemNamed":
				return isSystemNamed != null;

			case "Columns":
				return columns != null;

			default:
				return base.OverrideIsPartAvailable(partName);
		}
	}

	protected internal sealed override object OverrideGetPart(string partName)
	{
		switch (partName)
		{
			case "IsSystemNamed":
				return isSystemNamed.Value;

			case "Columns":
				return columns;

			default:
				return base.OverrideGetPart(partName);
		}
	}

	internal void BuildColumnsFromIndex(Index index)
	{
		if (index == null)
			throw new ArgumentNullException("index");
		if (!index.IsUnique)
			throw new ArgumentException(SqlEntitiesSR.IndexMustBeUnique, "index");

		IDbEntityCollection indexColumns = index.Columns;
		// The collection is sized to the index's column count, made writable while filling, then
		// set read-only before it is stored.
		DbEntityCollection key = new DbEntityCollection(((ICollection<IDbEntity>)indexColumns).Count);
		key.IsReadOnly = false;

		for (int i = 0; i < ((ICollection<IDbEntity>)indexColumns).Count; ++i)
		{
			IndexColumn column = (IndexColumn)((IList<IDbEntity>)indexColumns)[i];
			// Included columns are skipped. For example, an index on A and B that includes C
			// yields a key with copies of A and B.
			if (!column.IsIncluded)
			{
				// The copies belong to this key and keep only the column id, so their Column
				// getter resolves through this key's Parent, the table.
				IndexColumn icolumn = new IndexColumn();
				icolumn.Parent = this;
				icolumn.SetServerInfo(column.GetServerInfo());
				icolumn.SetSortOrder(column.SortOrder);
				icolumn.SetIsIncluded(false);
				icolumn.SetColumnId(column.ColumnId);
				key.Add(icolumn);
			}
		}

		key.IsReadOnly = true;

		this.SetColumns(key);
	}

	internal void InitColumnsWindow()
	{
		FindBaseCollectionDelegate find = delegate
		{
			// IndexReference is read each time the window asks for its base, so an index or index
			// id must be set by then.
			return IndexColumns;
		};

		if (partitionedPredicate == null)
			partitionedPredicate = delegate(IDbEntity item)
			{
				return !item.IsPartSupported("IsIncluded") || !((IndexColumn)item).IsIncluded;
			};

		DbEntityCollectionWindow window = new DbEntityCollectionWindow(find, partitionedPredicate);
		this.columns = window;
	}

	private IDbEntityCollection IndexColumns
	{
		get
		{
			return this.IndexReference.Columns;
		}
	}
}
