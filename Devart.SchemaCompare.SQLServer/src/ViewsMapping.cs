/*
 * Maps the views of a database pair's source and target into ViewPair objects, reading each side's
 * Views part.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Maps views under a DatabasePair parent.
/// </summary>
public sealed class ViewsMapping : SqlEntityMapping<ViewPair, ViewEntity>
{
	public DatabasePair Parent()
	{
		return (DatabasePair)base.parent;
	}

	internal ViewsMapping(SyncOptions options, DatabasePair parent) : base(options, parent)
	{
	}

	/// <summary>
	/// Swaps the stored parent; later calls to Parent() and GetPermissionParts use the new one.
	/// </summary>
	internal void Parent(DatabasePair parent)
	{
		base.parent = parent;
	}

	protected override ViewPair CreatePair(ViewEntity source, ViewEntity target)
	{
		return new ViewPair(this, source, target);
	}

	/// <summary>
	/// A side is null when its entity is absent or Views is unsupported or unavailable; GetPart
	/// runs only after both checks pass.
	/// </summary>
	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		IPair parent = base.parent;
		sourceParts = ((parent.Source == null || !parent.Source.IsPartSupported("Views") || !parent.Source.IsPartAvailable("Views")) ? null : (IList<IDbEntity>)parent.Source.GetPart("Views"));
		targetParts = ((parent.Target == null || !parent.Target.IsPartSupported("Views") || !parent.Target.IsPartAvailable("Views")) ? null : (IList<IDbEntity>)parent.Target.GetPart("Views"));
	}
}
