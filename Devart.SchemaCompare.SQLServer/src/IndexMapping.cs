/*
 * Maps indexes under any IPair parent and leaves out indexes that back primary or unique keys.
 * GetPermissionParts reads each side's Indexes part, or null for a missing side or for an
 * unsupported or unavailable part. It filters each non-null list through IsComparableIndex, and
 * the base class pairs what remains.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;

public sealed class IndexMapping : SqlEntityMapping<IndexPair, SqlIndex>
{
    /// <summary>
    /// Built on first use and shared by all instances.
    /// </summary>
    private static Func<SqlIndex, bool> indexFilter;

    internal IndexMapping(SyncOptions description, IPair owner)
        : base(description, owner)
    {
    }

    protected override IndexPair CreatePair(SqlIndex source, SqlIndex target)
    {
        IndexPair pair = new IndexPair(this, source, target);
        return pair;
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("Indexes") || !owner.Source.IsPartAvailable("Indexes")) ? null : (IList<IDbEntity>)owner.Source.GetPart("Indexes");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("Indexes") || !owner.Target.IsPartAvailable("Indexes")) ? null : (IList<IDbEntity>)owner.Target.GetPart("Indexes");
        if (IndexMapping.indexFilter == null)
            IndexMapping.indexFilter = new Func<SqlIndex, bool>(IndexMapping.IsComparableIndex);
        Func<SqlIndex, bool> func;
        // A null side stays null instead of being filtered.
        if (sourceEntities != null)
        {
            func = IndexMapping.indexFilter;
            sourceEntities = SqlEntityMapping<IndexPair, SqlIndex>.FilterEntities(sourceEntities, func);
        }
        if (targetEntities != null)
        {
            func = IndexMapping.indexFilter;
            targetEntities = SqlEntityMapping<IndexPair, SqlIndex>.FilterEntities(targetEntities, func);
        }
    }

    /// <summary>
    /// Any SqlIndex that is not an Index is always kept; an Index is kept only when it backs
    /// neither a primary key nor a unique key.
    /// </summary>
    private static bool IsComparableIndex(SqlIndex index)
    {
        // For example, an Index with IsUniqueKey true returns false and is dropped, while an Index
        // with both flags false is kept.
        return !(index is Index) || !((Index)index).IsPrimaryKey && !((Index)index).IsUniqueKey;
    }
}
