/*
 * Base for SQL Server mappings that pair source entities with target entities. Subclasses supply
 * the two lists through GetPermissionParts, which runs again each time PerformMapping maps them or
 * EstimateObjectsCount counts them. RefreshMappings then walks the child mappings of the resulting
 * pairs breadth-first. The name helpers build quoted, schema-qualified pair IDs both from parsed
 * name parts and from entities.
 */
namespace Devart.SchemaCompare.SQLServer
{
    using Devart.Compare;
    using Devart.DbEntities;
    using Devart.Foundation.SQLServer;
    using Devart.Parallel;
    using System;
    using System.Collections.Generic;

    public abstract class SqlEntityMapping<TPair, TEntity> : EntityMapping<TPair, TEntity> where TPair: EntityPair<TEntity> where TEntity: IDbEntity
    {
        internal SqlEntityMapping(SyncOptions optionsStorage, IPair parent) : base(parent, optionsStorage)
        {
        }

        protected abstract void GetPermissionParts(out IList<IDbEntity> srcEntities, out IList<IDbEntity> tgtEntities);
        protected internal override void PerformMapping(IAsyncTask task)
        {
            IList<IDbEntity> result;
            IList<IDbEntity> list2;
            this.GetPermissionParts(out result, out list2);
            this.MapEntities(result, list2, task);
        }

        protected override int EstimateObjectsCount()
        {
            IList<IDbEntity> result;
            IList<IDbEntity> list2;
            this.GetPermissionParts(out result, out list2);
            return (result == null ? 0 : result.Count) + (list2 == null ? 0 : list2.Count);
        }

        internal SyncOptions OptionsStorage
        {
            get
            {
                return base.GetOptionsStorage<SyncOptions>();
            }
        }

        /// <summary>
        /// Returns the input list itself when every entity passes, and builds a copy only at the
        /// first rejected entity, seeded with the entries before it. Example: [a, b, c] with b
        /// rejected copies [a] at index 1, then adds c, giving [a, c]. Every entry must be a
        /// TEntity or the cast throws.
        /// </summary>
        protected static IList<IDbEntity> FilterEntities(IList<IDbEntity> entities, Func<TEntity, bool> predicate)
        {
            List<IDbEntity> filtered = null;
            for (int i = 0; i < entities.Count; i++)
            {
                if (!predicate((TEntity) entities[i]))
                {
                    if (filtered == null)
                    {
                        filtered = new List<IDbEntity>();
                        for (int j = 0; j < i; j++)
                        {
                            filtered.Add(entities[j]);
                        }
                    }
                }
                else if (filtered != null)
                {
                    filtered.Add(entities[i]);
                }
            }
            if (filtered == null)
            {
                return entities;
            }
            return filtered;
        }

        /// <summary>
        /// An empty list is treated like null. When only one side has entities, existing pairs are
        /// cleared and each entity is paired with default(TEntity) on the other side.
        /// </summary>
        protected void MapEntities(IList<IDbEntity> sourceEntities, IList<IDbEntity> targetEntities, IAsyncTask task)
        {
            bool flag = (sourceEntities == null) || (sourceEntities.Count == 0);
            bool flag2 = (targetEntities == null) || (targetEntities.Count == 0);
            if (flag)
            {
                if (flag2)
                {
                    base.Clear();
                    return;
                }
                base.Clear();
                for (int i = 0; i < targetEntities.Count; i++)
                {
                    TEntity source = default(TEntity);
                    TEntity target = (TEntity) targetEntities[i];
                    base.Map(source, target);
                }
            }
            else
            {
                if (flag2)
                {
                    base.Clear();
                    for (int j = 0; j < sourceEntities.Count; j++)
                    {
                        TEntity source = (TEntity) sourceEntities[j];
                        base.Map(source, default(TEntity));
                    }
                    return;
                }
                throw new NotImplementedException("Entity mapping algorithm for schema comparer is not yet implemented.");
            }
        }

        /// <summary>
        /// Refreshes mappings breadth-first: entries grows while it is walked, because each
        /// refreshed mapping appends the child mappings of its pairs. With includeSelf false, this
        /// mapping is not refreshed, only its descendants. A cancelled task stops the walk between
        /// mappings.
        /// </summary>
        internal void RefreshMappings(AsyncTask task, bool includeSelf)
        {
            List<MappingHolder> entries = new List<MappingHolder>();
            int index = 0;
            if (includeSelf)
            {
                entries.Add(CreateEntry(this));
            }
            else
            {
                PrepareRefreshList(this, entries);
            }
            while ((index < entries.Count) && task.State != TaskState.Cancelled)
            {
                MappingHolder entry = entries[index];
                IMappingInternal mapping = (IMappingInternal) entry.mapping;
                mapping.Refresh(task);
                PrepareRefreshList(entry.mapping, entries);
                index++;
            }
        }

        private static MappingHolder CreateEntry(IMapping mapping)
        {
            MappingHolder entry = new MappingHolder();
            entry.mapping = mapping;
            return entry;
        }

        /// <summary>
        /// Reuses one buffer: each pair appends its child mappings, which are wrapped as entries,
        /// and the buffer is cleared before the next pair.
        /// </summary>
        private static void PrepareRefreshList(IMapping parentMapping, IList<MappingHolder> entries)
        {
            List<IMapping> list = new List<IMapping>();
            for (int i = 0; i < parentMapping.Count; i++)
            {
                IPairInternal internal2 = (IPairInternal) parentMapping.GetPair(i);
                internal2.AddMappings(list);
                if (list.Count > 0)
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        entries.Add(CreateEntry(list[j]));
                    }
                }
                list.Clear();
            }
        }

        /// <summary>
        /// Gives one part when the name has no schema, and otherwise two parts with the schema
        /// first.
        /// </summary>
        protected override string[] SplitName(string nameString)
        {
            string schema, name;
            NameParser.ParseIdentifier(nameString, out schema, out name);
            return schema == null ? new string[] { name } : new string[] { schema, name };
        }

        /// <summary>
        /// Uses the last part as the name and the part before it, if any, as the schema, quoting
        /// each. Example: ["dbo", "T"] gives Quote("dbo") + "." + Quote("T"); any further leading
        /// parts are ignored.
        /// </summary>
        protected override string GetEntityNameForPairID(string[] parts)
        {
            string name = parts[parts.Length - 1];
            string str2 = (parts.Length > 1) ? parts[parts.Length - 2] : null;
            if (str2 == null)
            {
                return SqlIdentifier.Quote(name);
            }
            return (SqlIdentifier.Quote(str2) + "." + SqlIdentifier.Quote(name));
        }

        /// <summary>
        /// Schema objects get the same schema.name shape as the parts overload; other entities use
        /// only the quoted name.
        /// </summary>
        protected override string GetEntityNameForPairID(TEntity entity)
        {
            SchemaObject name = entity as SchemaObject;
            if (name != null)
            {
                return (SqlIdentifier.Quote(name.GetSchemaName()) + "." + SqlIdentifier.Quote(((DbEntity) name).Name));
            }
            return SqlIdentifier.Quote(entity.Name);
        }
    }
}
