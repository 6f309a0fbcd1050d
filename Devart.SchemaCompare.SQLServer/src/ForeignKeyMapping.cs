/*
 * Maps foreign keys of the two tables held by a TablePair parent. GetPermissionParts reads the
 * ForeignKeys part through the IPair interface, giving null for a missing side or for an
 * unsupported or unavailable part. CreatePair wraps each match in a ForeignKeyPair.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Pairs foreign keys of tables; the parent is expected to be a TablePair.
/// </summary>
public sealed class ForeignKeyMapping : SqlEntityMapping<ForeignKeyPair, SqlForeignKey>
{
    internal ForeignKeyMapping(SyncOptions description, TablePair owner)
        : base(description, owner)
    {
    }

    public TablePair GetParent()
    {
        return (TablePair)parent;
    }

    /// <summary>
    /// Rebinds the mapping to another table pair, so the next GetPermissionParts call reads that
    /// pair's keys.
    /// </summary>
    internal void Parent(TablePair owner)
    {
        this.parent = owner;
    }

    protected override ForeignKeyPair CreatePair(SqlForeignKey source, SqlForeignKey target)
    {
        return new ForeignKeyPair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("ForeignKeys") || !owner.Source.IsPartAvailable("ForeignKeys")) ? null : (IList<IDbEntity>)owner.Source.GetPart("ForeignKeys");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("ForeignKeys") || !owner.Target.IsPartAvailable("ForeignKeys")) ? null : (IList<IDbEntity>)owner.Target.GetPart("ForeignKeys");
    }
}
