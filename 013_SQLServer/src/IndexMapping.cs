using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;

/// <summary>
/// Pairs indexes, leaving out those IsComparableIndex rejects.
/// </summary>
public sealed class IndexMapping : SqlEntityMapping<IndexPair, Index>
{
    /// <summary>
    /// Shared filter delegate, created lazily on first use.
    /// </summary>
    private static Func<Index, bool> indexFilter;

    internal IndexMapping(SyncOptions description, IPair owner)
        : base(description, owner)
    {
    }

    protected override IndexPair CreatePair(Index source, Index target)
    {
        IndexPair pair = new IndexPair(this, source, target);
        return pair;
    }

    /// <summary>
    /// Filtering runs only on non-null sides; a side that was null stays null.
    /// </summary>
    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("Indexes") || !owner.Source.IsPartAvailable("Indexes")) ? null : (IList<IDbEntity>)owner.Source.GetPart("Indexes");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("Indexes") || !owner.Target.IsPartAvailable("Indexes")) ? null : (IList<IDbEntity>)owner.Target.GetPart("Indexes");
        if (IndexMapping.indexFilter == null)
            IndexMapping.indexFilter = new Func<Index, bool>(IndexMapping.IsComparableIndex);
        Func<Index, bool> func;
        if (sourceEntities != null)
        {
            func = IndexMapping.indexFilter;
            sourceEntities = SqlEntityMapping<IndexPair, Index>.FilterEntities(sourceEntities, func);
        }
        if (targetEntities != null)
        {
            func = IndexMapping.indexFilter;
            targetEntities = SqlEntityMapping<IndexPair, Index>.FilterEntities(targetEntities, func);
        }
    }

    /// <summary>
    /// Any Index that is not an IndexDefinition is always kept; a definition is kept only when both
    /// i() and s() are false.
    /// </summary>
    private static bool IsComparableIndex(Index index)
    {
        return !(index is IndexDefinition) || !((IndexDefinition)index).i() && !((IndexDefinition)index).s();
    }
}
