/*
 * Maps DML triggers under any IPair parent. GetPermissionParts reads each side's Triggers part, or
 * null for a missing side or for an unsupported or unavailable part. CreatePair wraps each match
 * in a TriggerPair.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

public sealed class TriggerMapping : SqlEntityMapping<TriggerPair, DmlTrigger>
{
    internal TriggerMapping(SyncOptions description, IPair owner)
        : base(description, owner)
    {
    }

    protected override TriggerPair CreatePair(DmlTrigger source, DmlTrigger target)
    {
        return new TriggerPair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("Triggers") || !owner.Source.IsPartAvailable("Triggers")) ? null : (IList<IDbEntity>)owner.Source.GetPart("Triggers");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("Triggers") || !owner.Target.IsPartAvailable("Triggers")) ? null : (IList<IDbEntity>)owner.Target.GetPart("Triggers");
    }
}
