/*
 * Maps the database users of a database pair's source and target into UserPair objects, removing
 * from each side's list the names that DatabaseUser.IsBuiltInSchema accepts.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;

public sealed class UsersMapping : SqlEntityMapping<UserPair, DatabaseUser>
{
	/// <summary>
	/// A filter delegate created on first use and then reused by every instance.
	/// </summary>
	private static Func<DatabaseUser, bool> userFilter;

	public DatabasePair Parent()
	{
		return (DatabasePair)base.parent;
	}

	internal UsersMapping(SyncOptions options, DatabasePair parent) : base(options, parent)
	{
	}

	internal void Parent(DatabasePair parent)
	{
		base.parent = parent;
	}

	protected override UserPair CreatePair(DatabaseUser source, DatabaseUser target)
	{
		return new UserPair(this, source, target);
	}

	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		IPair parent = base.parent;
		// Each side is null when its entity is absent or its Users part is unsupported or
		// unavailable.
		sourceParts = ((parent.Source == null || !parent.Source.IsPartSupported("Users") || !parent.Source.IsPartAvailable("Users")) ? null : (IList<IDbEntity>)parent.Source.GetPart("Users"));
		targetParts = ((parent.Target == null || !parent.Target.IsPartSupported("Users") || !parent.Target.IsPartAvailable("Users")) ? null : (IList<IDbEntity>)parent.Target.GetPart("Users"));
		if (UsersMapping.userFilter == null)
		{
			UsersMapping.userFilter = new Func<DatabaseUser, bool>(UsersMapping.IsNotSystem);
		}
		Func<DatabaseUser, bool> filter = UsersMapping.userFilter;
		// Filtering applies only to sides that exist and expose Users; a null side stays null.
		if (sourceParts != null)
		{
			sourceParts = SqlEntityMapping<UserPair, DatabaseUser>.FilterEntities(sourceParts, filter);
		}
		if (targetParts != null)
		{
			targetParts = SqlEntityMapping<UserPair, DatabaseUser>.FilterEntities(targetParts, filter);
		}
	}

	/// <summary>
	/// Keeps an entity only when DatabaseUser.IsBuiltInSchema rejects its name.
	/// </summary>
	private static bool IsNotSystem(DatabaseUser entity)
	{
		return !DatabaseUser.IsBuiltInSchema(entity.Name);
	}
}
