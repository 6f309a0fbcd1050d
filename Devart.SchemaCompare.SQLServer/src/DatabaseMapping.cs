/*
 * Holds the single database pair under a CompositePair. Map refuses a second pair and
 * PerformMapping always throws, so pairs enter only through Map or RestorePair. GetPermissionParts
 * reads each side's Databases list when that part is available.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.Parallel;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;

public sealed class DatabaseMapping : SqlEntityMapping<DatabasePair, SqlDatabase>
{
    internal DatabaseMapping(SyncOptions description, CompositePair owner)
        : base(description, owner)
    {
    }

    public CompositePair GetParent()
    {
        return (CompositePair)parent;
    }

    public override DatabasePair Map(SqlDatabase source, SqlDatabase target)
    {
        if (base.Count > 0)
            throw new InvalidOperationException("Database mapping can contain only one pair for now.");
        // Reached only while the mapping is empty, so this adds at most one pair.
        return (DatabasePair)base.Map(source, target);
    }

    /// <summary>
    /// Goes straight to the base class, skipping the single-pair check in Map.
    /// </summary>
    internal void RestorePair(DatabasePair pair, SqlDatabase source, SqlDatabase target)
    {
        base.RestorePair(pair, source, target);
    }

    /// <summary>
    /// Clears the pair's schema and table mappings before unmapping it, so no child pairs
    /// outlive their parent.
    /// </summary>
    protected override void UnmapInternal(DatabasePair pair)
    {
        pair.GetSchemaMapping().Clear();
        pair.GetTablesMapping().Clear();
        base.UnmapInternal(pair);
    }

    protected override DatabasePair CreatePair(SqlDatabase source, SqlDatabase target)
    {
        return new DatabasePair(this, source, target);
    }

    protected internal override void PerformMapping(IAsyncTask task)
    {
        throw new InvalidOperationException("Database mapping can contain only one pair for now.");
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        CompositePair owner = this.GetParent();
        // Only availability is checked here, not IsPartSupported as in the sibling mappings.
        sourceEntities = (owner.GetSourceEntity() == null || !((DbEntity)owner.GetSourceEntity()).IsPartAvailable("Databases")) ? (IList<IDbEntity>)null : owner.GetSourceEntity().Databases;
        targetEntities = (owner.GetTargetEntity() == null || !((DbEntity)owner.GetTargetEntity()).IsPartAvailable("Databases")) ? (IList<IDbEntity>)null : owner.GetTargetEntity().Databases;
    }
}
