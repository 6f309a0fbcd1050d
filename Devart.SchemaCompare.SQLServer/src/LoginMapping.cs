/*
 * Maps server logins under a CompositePair and skips logins that IsComparableLogin rejects.
 * GetPermissionParts reads each side's Logins part, or null for a missing side or for an
 * unsupported or unavailable part. It passes each non-null list through the filter, and CreatePair
 * wraps each match in a LoginPair.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;

public sealed class LoginMapping : SqlEntityMapping<LoginPair, Login>
{
    /// <summary>
    /// Built on first use and shared by all instances.
    /// </summary>
    private static Func<Login, bool> loginFilter;

    internal LoginMapping(SyncOptions description, CompositePair owner)
        : base(description, owner)
    {
    }

    public CompositePair GetParent()
    {
        return (CompositePair)parent;
    }

    internal void Parent(CompositePair owner)
    {
        this.parent = owner;
    }

    protected override LoginPair CreatePair(Login source, Login target)
    {
        return new LoginPair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("Logins") || !owner.Source.IsPartAvailable("Logins")) ? null : (IList<IDbEntity>)owner.Source.GetPart("Logins");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("Logins") || !owner.Target.IsPartAvailable("Logins")) ? null : (IList<IDbEntity>)owner.Target.GetPart("Logins");
        if (LoginMapping.loginFilter == null)
            LoginMapping.loginFilter = new Func<Login, bool>(LoginMapping.IsComparableLogin);
        Func<Login, bool> func;
        // A null side stays null instead of being filtered.
        if (sourceEntities != null)
        {
            func = LoginMapping.loginFilter;
            sourceEntities = SqlEntityMapping<LoginPair, Login>.FilterEntities(sourceEntities, func);
        }
        if (targetEntities != null)
        {
            func = LoginMapping.loginFilter;
            targetEntities = SqlEntityMapping<LoginPair, Login>.FilterEntities(targetEntities, func);
        }
    }

    /// <summary>
    /// A login is dropped if its LoginType is GroupObject or UserTable, its name is exactly sa, or
    /// its name starts with ##. The sa test is case-sensitive, so a login named SA is kept.
    /// </summary>
    private static bool IsComparableLogin(Login login)
    {
        return login.LoginType != ObjectCodeLetters.GroupObject && login.LoginType != ObjectCodeLetters.UserTable && ((DbEntity)login).Name != "sa" && !((DbEntity)login).Name.StartsWith("##");
    }
}
