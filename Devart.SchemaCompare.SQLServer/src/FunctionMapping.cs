/*
 * Maps functions of the source and target databases under a DatabasePair. GetPermissionParts
 * supplies each side's Functions part, or null for a missing side or for an unsupported or
 * unavailable part. CreatePair wraps each match in a FunctionPair.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

public sealed class FunctionMapping : SqlEntityMapping<FunctionPair, SqlFunction>
{
    internal FunctionMapping(SyncOptions description, DatabasePair owner)
        : base(description, owner)
    {
    }

    public DatabasePair GetParent()
    {
        return (DatabasePair)parent;
    }

    /// <summary>
    /// Rebinds to another database pair, so later GetPermissionParts calls read its functions.
    /// </summary>
    internal void Parent(DatabasePair owner)
    {
        this.parent = owner;
    }

    protected override FunctionPair CreatePair(SqlFunction source, SqlFunction target)
    {
        return new FunctionPair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("Functions") || !owner.Source.IsPartAvailable("Functions")) ? null : (IList<IDbEntity>)owner.Source.GetPart("Functions");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("Functions") || !owner.Target.IsPartAvailable("Functions")) ? null : (IList<IDbEntity>)owner.Target.GetPart("Functions");
    }
}
