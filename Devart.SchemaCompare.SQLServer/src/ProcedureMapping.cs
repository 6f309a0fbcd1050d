/*
 * Maps procedures of the source and target databases under a DatabasePair. GetPermissionParts
 * supplies each side's part named Proceures, or null for a missing side or for an unsupported or
 * unavailable part. CreatePair wraps each match in a ProcedurePair.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

public sealed class ProcedureMapping : SqlEntityMapping<ProcedurePair, Procedure>
{
    internal ProcedureMapping(SyncOptions description, DatabasePair owner)
        : base(description, owner)
    {
    }

    public DatabasePair GetParent()
    {
        return (DatabasePair)parent;
    }

    /// <summary>
    /// Rebinds to another database pair, so later GetPermissionParts calls read its procedures.
    /// </summary>
    internal void Parent(DatabasePair owner)
    {
        this.parent = owner;
    }

    protected override ProcedurePair CreatePair(Procedure source, Procedure target)
    {
        return new ProcedurePair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("Proceures") || !owner.Source.IsPartAvailable("Proceures")) ? null : (IList<IDbEntity>)owner.Source.GetPart("Proceures");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("Proceures") || !owner.Target.IsPartAvailable("Proceures")) ? null : (IList<IDbEntity>)owner.Target.GetPart("Proceures");
    }
}
