/*
 * Maps check constraints between the source and target tables of its TablePair parent.
 * GetPermissionParts gives the base class each side's CheckConstraints list, or null for a side
 * that is missing or whose part is unsupported or unavailable. CreatePair wraps each matched
 * source and target in a CheckConstraintPair bound to this mapping.
 */
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Pairs check constraints of the tables held by a TablePair parent.
/// </summary>
public sealed class CheckConstraintMapping : SqlEntityMapping<CheckConstraintPair, CheckConstraintEntity>
{
    internal CheckConstraintMapping(SyncOptions description, TablePair owner)
        : base(description, owner)
    {
    }

    public TablePair GetParent()
    {
        return (TablePair)parent;
    }

    internal void Parent(TablePair owner)
    {
        // Rebinds the mapping to another table pair, so later GetPermissionParts calls read that
        // pair's tables.
        this.parent = owner;
    }

    protected override CheckConstraintPair CreatePair(CheckConstraintEntity source, CheckConstraintEntity target)
    {
        return new CheckConstraintPair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        TablePair owner = this.GetParent();
        // The DbEntity cast exposes IsPartSupportedAndAvailable, which makes both checks in one
        // call.
        sourceEntities = (owner.Source == null || !((DbEntity)owner.Source).IsPartSupportedAndAvailable("CheckConstraints")) ? (IList<IDbEntity>)null : owner.Source.CheckConstraints;
        targetEntities = (owner.Target == null || !((DbEntity)owner.Target).IsPartSupportedAndAvailable("CheckConstraints")) ? (IList<IDbEntity>)null : owner.Target.CheckConstraints;
    }
}
