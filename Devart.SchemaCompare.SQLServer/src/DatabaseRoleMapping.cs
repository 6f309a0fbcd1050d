/*
 * Pairs database roles under a DatabasePair and leaves fixed roles out of the comparison.
 * GetPermissionParts reads each side's DatabaseRoles part, or null when the side is missing or the
 * part is unsupported or unavailable. It then filters each non-null list through IsUserRole before
 * the base class pairs what remains.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;

public sealed class DatabaseRoleMapping : SqlEntityMapping<DatabaseRolePair, DatabaseRole>
{
    /// <summary>
    /// Built on first use and shared by all instances.
    /// </summary>
    private static Func<DatabaseRole, bool> roleFilter;

    internal DatabaseRoleMapping(SyncOptions description, DatabasePair owner)
        : base(description, owner)
    {
    }

    public DatabasePair GetParent()
    {
        return (DatabasePair)parent;
    }

    internal void Parent(DatabasePair owner)
    {
        this.parent = owner;
    }

    protected override DatabaseRolePair CreatePair(DatabaseRole source, DatabaseRole target)
    {
        return new DatabaseRolePair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        // The parent is read as an IPair, so GetParent's cast is not involved here.
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("DatabaseRoles") || !owner.Source.IsPartAvailable("DatabaseRoles")) ? null : (IList<IDbEntity>)owner.Source.GetPart("DatabaseRoles");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("DatabaseRoles") || !owner.Target.IsPartAvailable("DatabaseRoles")) ? null : (IList<IDbEntity>)owner.Target.GetPart("DatabaseRoles");
        // Created lazily; if first calls run at the same time, each assigns an equivalent
        // delegate.
        if (DatabaseRoleMapping.roleFilter == null)
            DatabaseRoleMapping.roleFilter = new Func<DatabaseRole, bool>(DatabaseRoleMapping.IsUserRole);
        Func<DatabaseRole, bool> func;
        // A null side stays null instead of being filtered.
        if (sourceEntities != null)
        {
            func = DatabaseRoleMapping.roleFilter;
            sourceEntities = SqlEntityMapping<DatabaseRolePair, DatabaseRole>.FilterEntities(sourceEntities, func);
        }
        if (targetEntities != null)
        {
            func = DatabaseRoleMapping.roleFilter;
            targetEntities = SqlEntityMapping<DatabaseRolePair, DatabaseRole>.FilterEntities(targetEntities, func);
        }
    }

    /// <summary>
    /// A role is kept only when it is not fixed and IsFixedRoleName rejects its name.
    /// </summary>
    private static bool IsUserRole(DatabaseRole role)
    {
        return !role.IsFixed && !DatabaseRole.IsFixedRoleName(((DbEntity)role).Name);
    }
}
