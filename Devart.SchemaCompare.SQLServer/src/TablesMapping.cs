/*
 * Maps the tables of a database pair's source and target into TablePair objects, and clears their
 * column and index lists when a pair is unmapped.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Maps the tables under a DatabasePair parent.
/// </summary>
public sealed class TablesMapping : SqlEntityMapping<TablePair, SqlTable>
{
	public DatabasePair Parent()
	{
		return (DatabasePair)base.parent;
	}

	internal TablesMapping(SyncOptions options, DatabasePair parent) : base(options, parent)
	{
	}

	internal void Parent(DatabasePair parent)
	{
		base.parent = parent;
	}

	protected override void UnmapInternal(TablePair pair)
	{
		// The child collections are emptied before the base unmapping runs.
		pair.Columns().Clear();
		pair.Indexes().Clear();
		base.UnmapInternal(pair);
	}

	protected override TablePair CreatePair(SqlTable source, SqlTable target)
	{
		return new TablePair(this, source, target);
	}

	/// <summary>
	/// Unlike the other mappings here, only IsPartAvailable is checked for Tables, not
	/// IsPartSupported; a missing side yields null.
	/// </summary>
	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		IPair parent = base.parent;
		sourceParts = ((parent.Source == null || !parent.Source.IsPartAvailable("Tables")) ? null : (IList<IDbEntity>)parent.Source.GetPart("Tables"));
		targetParts = ((parent.Target == null || !parent.Target.IsPartAvailable("Tables")) ? null : (IList<IDbEntity>)parent.Target.GetPart("Tables"));
	}
}
