/*
 * Maps DDL triggers of the source and target databases held by a DatabasePair. GetPermissionParts
 * supplies each side's Triggers part, or null when that side is missing or the part is unsupported
 * or unavailable. CreatePair wraps each match in a DatabaseTriggerPair.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Pairs database-level triggers under a DatabasePair parent.
/// </summary>
public sealed class DatabaseTriggerMapping : SqlEntityMapping<DatabaseTriggerPair, DdlTrigger>
{
    internal DatabaseTriggerMapping(SyncOptions description, DatabasePair owner)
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

    protected override DatabaseTriggerPair CreatePair(DdlTrigger source, DdlTrigger target)
    {
        return new DatabaseTriggerPair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        // TriggerMapping reads the same part name, Triggers, so which triggers come back depends
        // on the entity this parent holds.
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("Triggers") || !owner.Source.IsPartAvailable("Triggers")) ? null : (IList<IDbEntity>)owner.Source.GetPart("Triggers");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("Triggers") || !owner.Target.IsPartAvailable("Triggers")) ? null : (IList<IDbEntity>)owner.Target.GetPart("Triggers");
    }
}
