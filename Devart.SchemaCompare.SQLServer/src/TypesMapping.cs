/*
 * Maps the user-defined data types of a database pair's source and target into UserTypePair
 * objects, reading each side's Types part.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Maps user-defined types under a DatabasePair parent.
/// </summary>
public sealed class TypesMapping : SqlEntityMapping<UserTypePair, DataTypeBase>
{
	public DatabasePair Parent()
	{
		return (DatabasePair)base.parent;
	}

	internal TypesMapping(SyncOptions options, DatabasePair parent) : base(options, parent)
	{
	}

	/// <summary>
	/// Replaces the stored parent, which the next permission-part lookup then uses.
	/// </summary>
	internal void Parent(DatabasePair parent)
	{
		base.parent = parent;
	}

	protected override UserTypePair CreatePair(DataTypeBase source, DataTypeBase target)
	{
		return new UserTypePair(this, source, target);
	}

	/// <summary>
	/// A side is null when its entity is absent or Types is unsupported or unavailable; GetPart
	/// runs only after both checks pass.
	/// </summary>
	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		IPair parent = base.parent;
		sourceParts = ((parent.Source == null || !parent.Source.IsPartSupported("Types") || !parent.Source.IsPartAvailable("Types")) ? null : (IList<IDbEntity>)parent.Source.GetPart("Types"));
		targetParts = ((parent.Target == null || !parent.Target.IsPartSupported("Types") || !parent.Target.IsPartAvailable("Types")) ? null : (IList<IDbEntity>)parent.Target.GetPart("Types"));
	}
}
