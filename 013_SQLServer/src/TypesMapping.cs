using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Maps user-defined types under a TablePair3 parent.
/// </summary>
public sealed class TypesMapping : SqlEntityMapping<TableDetailPair, UserType>
{
	public TablePair3 Parent()
	{
		return (TablePair3)base.parent;
	}

	internal TypesMapping(SyncOptions options, TablePair3 parent) : base(options, parent)
	{
	}

	internal void Parent(TablePair3 parent)
	{
		base.parent = parent;
	}

	protected override TableDetailPair CreatePair(UserType source, UserType target)
	{
		return new TableDetailPair(this, source, target);
	}

	/// <summary>
	/// A side is null when it is missing or the Types part is unsupported or unavailable.
	/// </summary>
	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		IPair parent = base.parent;
		sourceParts = ((parent.Source == null || !parent.Source.IsPartSupported("Types") || !parent.Source.IsPartAvailable("Types")) ? null : (IList<IDbEntity>)parent.Source.GetPart("Types"));
		targetParts = ((parent.Target == null || !parent.Target.IsPartSupported("Types") || !parent.Target.IsPartAvailable("Types")) ? null : (IList<IDbEntity>)parent.Target.GetPart("Types"));
	}
}
