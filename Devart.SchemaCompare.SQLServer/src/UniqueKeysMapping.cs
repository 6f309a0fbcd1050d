using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Maps the unique keys of a table pair.
/// </summary>
public sealed class UniqueKeysMapping : SqlEntityMapping<UniqueKeyPair, UniqueKey>
{
	public TablePair Pair()
	{
		return (TablePair)base.parent;
	}

	internal UniqueKeysMapping(SyncOptions options, TablePair parent) : base(options, parent)
	{
	}

	internal void Parent(TablePair parent)
	{
		base.parent = parent;
	}

	protected override UniqueKeyPair CreatePair(UniqueKey source, UniqueKey target)
	{
		return new UniqueKeyPair(this, source, target);
	}

	/// <summary>
	/// The keys come from UniqueKeys on each side, and only when the UniqueKeys part is supported and
	/// available; otherwise that side is null.
	/// </summary>
	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		TablePair pair = this.Pair();
		sourceParts = ((pair.Source == null || !pair.Source.IsPartSupportedAndAvailable("UniqueKeys")) ? null : pair.Source.UniqueKeys);
		targetParts = ((pair.Target == null || !pair.Target.IsPartSupportedAndAvailable("UniqueKeys")) ? null : pair.Target.UniqueKeys);
	}
}
