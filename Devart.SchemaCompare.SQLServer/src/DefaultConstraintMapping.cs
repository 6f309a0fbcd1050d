/*
 * Maps default constraints between the source and target tables of its TablePair parent. It takes
 * each side's DefaultConstraints list when that part is supported and available, and null
 * otherwise. CreatePair wraps each match in a DefaultConstraintPair.
 */
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Pairs default constraints of the tables held by a TablePair parent.
/// </summary>
public sealed class DefaultConstraintMapping : SqlEntityMapping<DefaultConstraintPair, DefaultConstraint>
{
    internal DefaultConstraintMapping(SyncOptions description, TablePair owner)
        : base(description, owner)
    {
    }

    public TablePair GetParent()
    {
        return (TablePair)parent;
    }

    /// <summary>
    /// Rebinds the mapping to another table pair, so later GetPermissionParts calls read that
    /// pair's tables.
    /// </summary>
    internal void Parent(TablePair owner)
    {
        this.parent = owner;
    }

    protected override DefaultConstraintPair CreatePair(DefaultConstraint source, DefaultConstraint target)
    {
        return new DefaultConstraintPair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        TablePair owner = this.GetParent();
        // The DbEntity cast exposes IsPartSupportedAndAvailable, which makes both checks in one
        // call.
        sourceEntities = (owner.Source == null || !((DbEntity)owner.Source).IsPartSupportedAndAvailable("DefaultConstraints")) ? (IList<IDbEntity>)null : owner.Source.DefaultConstraints;
        targetEntities = (owner.Target == null || !((DbEntity)owner.Target).IsPartSupportedAndAvailable("DefaultConstraints")) ? (IList<IDbEntity>)null : owner.Target.DefaultConstraints;
    }
}
