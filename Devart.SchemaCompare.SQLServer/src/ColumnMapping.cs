using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Pairs the columns of a table; the parent is any IPair, though GetParent casts it to TablePair.
/// </summary>
public sealed class ColumnMapping : SqlEntityMapping<ColumnPair, SqlColumn>
{
    internal ColumnMapping(SyncOptions description, IPair owner)
        : base(description, owner)
    {
    }

    /// <summary>
    /// Throws InvalidCastException if the parent is not a TablePair.
    /// </summary>
    public TablePair GetParent()
    {
        return (TablePair)parent;
    }

    internal void Parent(TablePair owner)
    {
        this.parent = owner;
    }

    protected override ColumnPair CreatePair(SqlColumn source, SqlColumn target)
    {
        ColumnPair pair = new ColumnPair(this, source, target);
        return pair;
    }

    /// <summary>
    /// Support and availability are both checked; either failing leaves that side null rather than
    /// an empty list.
    /// </summary>
    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("Columns") || !owner.Source.IsPartAvailable("Columns")) ? null : (IList<IDbEntity>)owner.Source.GetPart("Columns");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("Columns") || !owner.Target.IsPartAvailable("Columns")) ? null : (IList<IDbEntity>)owner.Target.GetPart("Columns");
    }
}
