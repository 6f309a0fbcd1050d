/*
 * Maps schemas of the source and target databases under a DatabasePair. GetPermissionParts reads
 * each side's Schemas part, or null for a missing side or for an unsupported or unavailable part.
 * It passes each non-null list through IsUserSchema, so the base class pairs only schemas whose
 * names are not system names.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System;
using System.Collections.Generic;

/// <summary>
/// Pairs schemas, dropping those whose names DatabaseSchema.IsSystemSchemaName accepts.
/// </summary>
public sealed class SchemaMapping : SqlEntityMapping<DatabaseSchemaPair, DatabaseSchema>
{
    /// <summary>
    /// Built on first use and shared by all instances.
    /// </summary>
    private static Func<DatabaseSchema, bool> schemaFilter;

    internal SchemaMapping(SyncOptions description, DatabasePair owner)
        : base(description, owner)
    {
    }

    public DatabasePair GetParent()
    {
        return (DatabasePair)parent;
    }

    /// <summary>
    /// Rebinds to another database pair, so later GetPermissionParts calls read its schemas.
    /// </summary>
    internal void Parent(DatabasePair owner)
    {
        this.parent = owner;
    }

    protected override DatabaseSchemaPair CreatePair(DatabaseSchema source, DatabaseSchema target)
    {
        return new DatabaseSchemaPair(this, source, target);
    }

    protected override void GetPermissionParts(out IList<IDbEntity> sourceEntities, out IList<IDbEntity> targetEntities)
    {
        IPair owner = this.parent;
        sourceEntities = (owner.Source == null || !owner.Source.IsPartSupported("Schemas") || !owner.Source.IsPartAvailable("Schemas")) ? null : (IList<IDbEntity>)owner.Source.GetPart("Schemas");
        targetEntities = (owner.Target == null || !owner.Target.IsPartSupported("Schemas") || !owner.Target.IsPartAvailable("Schemas")) ? null : (IList<IDbEntity>)owner.Target.GetPart("Schemas");
        // Created lazily; if first calls run at the same time, each assigns an equivalent
        // delegate.
        if (SchemaMapping.schemaFilter == null)
            SchemaMapping.schemaFilter = new Func<DatabaseSchema, bool>(SchemaMapping.IsUserSchema);
        Func<DatabaseSchema, bool> func;
        // A null side stays null instead of being filtered.
        if (sourceEntities != null)
        {
            func = SchemaMapping.schemaFilter;
            sourceEntities = SqlEntityMapping<DatabaseSchemaPair, DatabaseSchema>.FilterEntities(sourceEntities, func);
        }
        if (targetEntities != null)
        {
            func = SchemaMapping.schemaFilter;
            targetEntities = SqlEntityMapping<DatabaseSchemaPair, DatabaseSchema>.FilterEntities(targetEntities, func);
        }
    }

    /// <summary>
    /// The decision rests only on the name, so a user schema sharing a name IsSystemSchemaName
    /// accepts is dropped too.
    /// </summary>
    private static bool IsUserSchema(DatabaseSchema schema)
    {
        return !DatabaseSchema.IsSystemSchemaName(((DbEntity)schema).Name);
    }
}
