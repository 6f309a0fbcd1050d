using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Maps the tables under a TablePair3 parent.
/// </summary>
public sealed class TablesMapping : SqlEntityMapping<TablePair4, SqlTable>
{
	public TablePair3 Parent()
	{
		return (TablePair3)base.parent;
	}

	internal TablesMapping(SyncOptions options, TablePair3 parent) : base(options, parent)
	{
	}

	internal void Parent(TablePair3 parent)
	{
		base.parent = parent;
	}

	/// <summary>
	/// Column and index mappings are cleared before the pair is unmapped, so that no child state
	/// remains on it.
	/// </summary>
	protected override void UnmapInternal(TablePair4 pair)
	{
		pair.Columns().Clear();
		pair.Indexes().Clear();
		base.UnmapInternal(pair);
	}

	protected override TablePair4 CreatePair(SqlTable source, SqlTable target)
	{
		return new TablePair4(this, source, target);
	}

	/// <summary>
	/// Unlike the other mappings, this checks only that Tables is available, not that it is
	/// supported.
	/// </summary>
	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		IPair parent = base.parent;
		sourceParts = ((parent.Source == null || !parent.Source.IsPartAvailable("Tables")) ? null : (IList<IDbEntity>)parent.Source.GetPart("Tables"));
		targetParts = ((parent.Target == null || !parent.Target.IsPartAvailable("Tables")) ? null : (IList<IDbEntity>)parent.Target.GetPart("Tables"));
	}
}
