/*
 * Models one entry of an index: its sort order, whether it is an included column, its position,
 * and a reference to a table column held either as an object or as a numeric id. Column resolves
 * the id against the Columns part of the parent's parent, the owning table. SortOrder and
 * IsIncluded are parts, and IsIncluded is supported only on 2005 or later.
 */
using System;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents an index columns.
/// </summary>
public sealed class IndexColumn : SqlObjectBase
{
	/// <summary>
	/// -1 means unknown, 0 means no column, and a positive value is a column id.
	/// </summary>
	int columnRef = -1;
	SortOrder? sortOrder;
	bool? isIncluded;

	SqlColumn column;
	int? indexOrder;

	public override string EntityType
	{
		get
		{
			return "IndexColumn";
		}
	}

	protected internal bool IsSortable
	{
		get
		{
			return false;
		}
	}

	public SortOrder SortOrder
	{
		get { return GetPartValue<SortOrder>(ref sortOrder, "SortOrder"); }
	}

	internal void SetSortOrder(SortOrder value)
	{
		sortOrder = value;
	}

	public bool IsIncluded
	{
		get { return GetPartValue<bool>(ref isIncluded, "IsIncluded"); }
	}

	internal void SetIsIncluded(bool value)
	{
		isIncluded = value;
	}

	public SqlColumn Column
	{
		get
		{
			if (column != null)
				return column;

			// Example: a columnRef of -1 throws, 0 returns null, and 7 looks up column 7 in the
			// table.
			if (columnRef < 0)
				throw new PartNotAvailableException("ColumnRef", this);
			else if (columnRef == 0)
				return null;

			IDbEntity index = this.Parent;
			IDbEntity table = index.Parent;
			// Requires Parent to be set and to have its own Parent that exposes a "Columns" part.
			IDbEntityCollection columns = (IDbEntityCollection)table.GetPart("Columns");
			IDbEntity entity = columns.GetEntityByID(columnRef);
			if (entity == null)
				throw new DbEntityNotFoundException(columnRef, string.Format(SqlEntitiesSR.EntityNotFoundByID, "Column", columnRef));

			return (SqlColumn)entity;
		}
	}

	internal void SetColumn(SqlColumn value)
	{
		if (value != null)
		{
			if (!value.IsPartAvailable("ID"))
				throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));

			// Requires the column's ID part to be available, because only the id is kept when the
			// object is later cleared.
			this.columnRef = (int)value.ID;
		}
		column = value;
	}

	internal int ColumnId
	{
		get { return columnRef; }
	}

	internal void SetColumnId(int value)
	{
		// Clearing the object makes Column resolve the new id instead of returning the old column.
		columnRef = value; column = null;
	}

	public int SortOrderIndex
	{
		get { return GetPartValue<int>(ref indexOrder, "SortOrder"); }
	}

	internal void SetSortOrderIndex(int value)
	{
		indexOrder = value;
	}

	protected internal override bool OverrideIsPartSupported(string partName)
	{
		switch (partName)
		{
			case "SortOrder":
				return true;

			case "IsIncluded":
				return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);

			default:
				return base.OverrideIsPartSupported(partName);
		}
	}

	protected internal override bool OverrideIsPartAvailable(string partName)
	{
		switch (partName)
		{
			case "SortOrder":
				return sortOrder != null;

			case "IsIncluded":
				return isIncluded != null;

			default:
				return base.OverrideIsPartAvailable(partName);
		}
	}

	protected internal override object OverrideGetPart(string partName)
	{
		switch (partName)
		{
			case "SortOrder":
				return sortOrder;

			case "IsIncluded":
				return isIncluded.Value;

			default:
				return base.OverrideGetPart(partName);
		}
	}
}
