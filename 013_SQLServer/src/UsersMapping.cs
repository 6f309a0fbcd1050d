using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;

/// <summary>
/// Maps users, leaving out system entities on both sides.
/// </summary>
public sealed class UsersMapping : SqlEntityMapping<AssemblyPair, SystemEntityFilter>
{
	private static Func<SystemEntityFilter, bool> userFilter;

	public TablePair3 Parent()
	{
		return (TablePair3)base.parent;
	}

	internal UsersMapping(SyncOptions options, TablePair3 parent) : base(options, parent)
	{
	}

	internal void Parent(TablePair3 parent)
	{
		base.parent = parent;
	}

	protected override AssemblyPair CreatePair(SystemEntityFilter source, SystemEntityFilter target)
	{
		return new AssemblyPair(this, source, target);
	}

	/// <summary>
	/// The filter delegate is created lazily and cached in a static field. A race may create it
	/// twice, but every copy is equivalent.
	/// </summary>
	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		IPair parent = base.parent;
		sourceParts = ((parent.Source == null || !parent.Source.IsPartSupported("Users") || !parent.Source.IsPartAvailable("Users")) ? null : (IList<IDbEntity>)parent.Source.GetPart("Users"));
		targetParts = ((parent.Target == null || !parent.Target.IsPartSupported("Users") || !parent.Target.IsPartAvailable("Users")) ? null : (IList<IDbEntity>)parent.Target.GetPart("Users"));
		if (UsersMapping.userFilter == null)
		{
			UsersMapping.userFilter = new Func<SystemEntityFilter, bool>(UsersMapping.IsNotSystem);
		}
		Func<SystemEntityFilter, bool> filter = UsersMapping.userFilter;
		// Null sides stay null, so a missing part is never filtered into an empty list.
		if (sourceParts != null)
		{
			sourceParts = SqlEntityMapping<AssemblyPair, SystemEntityFilter>.FilterEntities(sourceParts, filter);
		}
		if (targetParts != null)
		{
			targetParts = SqlEntityMapping<AssemblyPair, SystemEntityFilter>.FilterEntities(targetParts, filter);
		}
	}

	/// <summary>
	/// Keeps an entity only when DatabaseUser.IsBuiltInSchema rejects its name.
	/// </summary>
	private static bool IsNotSystem(SystemEntityFilter entity)
	{
		return !DatabaseUser.IsBuiltInSchema(entity.Name);
	}
}
