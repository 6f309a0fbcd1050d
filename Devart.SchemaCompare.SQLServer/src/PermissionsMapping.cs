/*
 * Maps the permissions of the parent pair's source and target objects, leaving out those granted
 * to built-in schemas or fixed roles.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;

public sealed class PermissionsMapping : SqlEntityMapping<PermissionPair, Permission>
{
    internal PermissionsMapping(SyncOptions optionsStorage, IPair parent) : base(optionsStorage, parent)
    {
    }

    protected override PermissionPair CreatePair(Permission source, Permission target)
    {
        return new PermissionPair(this, source, target);
    }

    /// <summary>
    /// A side gives null when the parent has no object there, or the object does not support or
    /// have a Permissions part. Null lists skip filtering and count as empty during mapping.
    /// </summary>
    protected override void GetPermissionParts(out IList<IDbEntity> srcEntities, out IList<IDbEntity> tgtEntities)
    {
        IPair parent = base.parent;
        if (((parent.Source == null) || !parent.Source.IsPartSupported("Permissions")) || !parent.Source.IsPartAvailable("Permissions"))
        {
            srcEntities = null;
        }
        else
        {
            srcEntities = (IList<IDbEntity>)parent.Source.GetPart("Permissions");
        }
        if (((parent.Target == null) || !parent.Target.IsPartSupported("Permissions")) || !parent.Target.IsPartAvailable("Permissions"))
        {
            tgtEntities = null;
        }
        else
        {
            tgtEntities = (IList<IDbEntity>)parent.Target.GetPart("Permissions");
        }
        // Keeps a permission only when its grantee's name is neither a built-in schema name nor a
        // fixed role name.
        Func<Permission, bool> predicate = x => !DatabaseUser.IsBuiltInSchema(((IDbEntity)x.Grantee).Name) && !DatabaseRole.IsFixedRoleName(((IDbEntity)x.Grantee).Name);
        if (srcEntities != null)
        {
            srcEntities = SqlEntityMapping<PermissionPair, Permission>.FilterEntities(srcEntities, predicate);
        }
        if (tgtEntities != null)
        {
            tgtEntities = SqlEntityMapping<PermissionPair, Permission>.FilterEntities(tgtEntities, predicate);
        }
    }
}
