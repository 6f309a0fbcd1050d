/*
 * Maps extended properties under any IPair parent, so one class serves whatever entity owns the
 * properties. GetPermissionParts asks each side for its ExtendedProperties part, or null when the
 * side is missing or the part is unsupported or unavailable. CreatePair wraps each match in an
 * ExtendedPropertyPair.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

public sealed class ExtendedPropertyMapping : SqlEntityMapping<ExtendedPropertyPair, SqlExtendedProperty>
{
    internal ExtendedPropertyMapping(SyncOptions description, IPair owner)
        : base(description, owner)
    {
    }

    protected override ExtendedPropertyPair CreatePair(SqlExtendedProperty source, SqlExtendedProperty target)
    {
        return new ExtendedPropertyPair((IMapping)this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("ExtendedProperties") || !owner.Source.IsPartAvailable("ExtendedProperties")) ? null : (IList<IDbEntity>)owner.Source.GetPart("ExtendedProperties");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("ExtendedProperties") || !owner.Target.IsPartAvailable("ExtendedProperties")) ? null : (IList<IDbEntity>)owner.Target.GetPart("ExtendedProperties");
    }
}
