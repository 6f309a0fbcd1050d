/*
 * Pairs the tables and views (and custom queries) of a source database with those of a target
 * database. Each entity gets a key built from its normalized schema-qualified name. PerformMapping
 * rebuilds the pair list in three steps: it indexes the previous pairs by source and target key,
 * collects the filtered entities of both sides, then reuses earlier pairs whose saved keys still
 * match and pairs the rest by equal keys. The parent's schema pairs decide which schemas take part
 * and translate target schema names into source names so that keys line up. Finally each pair is
 * numbered and its indexes and columns are mapped.
 */
namespace Devart.DataCompare.SQLServer
{
  using Devart.Compare;
  using Devart.DataCompare;
  using Devart.DbEntities;
  using Devart.Parallel;
  using System;
  using System.Collections.Generic;
  using System.Text.RegularExpressions;

  public sealed class SqlTableMapping : SqlEntityMapping<SqlTablePair, IDbTableEntity>
  {
    internal SqlTableMapping(SqlDataCompareOptionsStorage optionsStorage, SqlDatabasePair parent)
      : base(optionsStorage, parent)
    {
    }

    public SqlDatabasePair Parent
    {
      get
      {
        return (SqlDatabasePair) this.parent;
      }
      internal set
      {
        this.parent = value;
      }
    }

    public IAsyncTask StartMapping()
    {
      return this.StartMappingInternal();
    }

    public void DoMapping()
    {
      this.DoMappingInternal();
    }

    public sealed override SqlTablePair Map(IDbTableEntity source, IDbTableEntity target)
    {
      return base.Map(source, target);
    }

    /// <summary>
    /// Child index and column pairs are cleared before the base class drops the table pair itself.
    /// </summary>
    protected override void UnmapInternal(SqlTablePair pair)
    {
      pair.ColumnMapping.Clear();
      pair.IndexMapping.Clear();
      base.UnmapInternal(pair);
    }

    protected override SqlTablePair CreatePair(IDbTableEntity source, IDbTableEntity target)
    {
      return new SqlTablePair(this, source, target);
    }

    /// <summary>
    /// Name-comparison options and the table/view switches are read once for the parent database
    /// and then hold for the whole run.
    /// </summary>
    protected internal override void PerformMapping(IAsyncTask asyncTask)
    {
      SqlDatabasePair parent = this.GetParent<SqlDatabasePair>();

      string compareLanguageLCID = this.OptionsStorage.NameCompareLanguage.Get(parent);
      StringCompareStyles compareStyle = this.OptionsStorage.NameCompareStyle.Get(parent);
      bool ignoreSpace = this.OptionsStorage.IgnoreWhitespace.Get(parent);
      bool ignoreUnderscore = this.OptionsStorage.IgnoreUnderscores.Get(parent);

      bool enableTables = !this.OptionsStorage.ExcludeTables.Get(parent);
      bool enableViews = this.OptionsStorage.IncludeViews.Get(parent);

      var sortKeyProvider = new SqlSortKeyProvider(compareLanguageLCID, compareStyle, ignoreSpace, ignoreUnderscore);
      // The previous pairs stay in oldMappingPairs so they can be reused, while the live list and
      // pairsMap restart empty.
      var oldMappingPairs = this.pairs;
      this.pairs = new List<SqlTablePair>();
      pairsMap.Clear();

      Dictionary<SqlSortKey, KeyValuePair<SqlTablePair, SqlSortKey>> optionsMapBySourceKey =
        new Dictionary<SqlSortKey, KeyValuePair<SqlTablePair, SqlSortKey>>();
      Dictionary<SqlSortKey, KeyValuePair<SqlTablePair, SqlSortKey>> optionsMapByTargetKey =
        new Dictionary<SqlSortKey, KeyValuePair<SqlTablePair, SqlSortKey>>();
      HashSet<SqlSortKey> preservationListSource = new HashSet<SqlSortKey>();
      HashSet<SqlSortKey> preservationListTarget = new HashSet<SqlSortKey>();

      var schemaMappingSource = new Dictionary<string, string>();
      var schemaMappingTarget = new Dictionary<string, string>();

      // Source schema names map to themselves and target names map to their paired source name.
      // For example, the schema pair dbo/sales makes target table sales.Orders key as dbo.Orders.
      // Add throws if two schema pairs share a source or target name.
      foreach (SqlSchemaPair schemaPair in parent.SchemaMapping)
      {
        schemaMappingSource.Add(schemaPair.Source.Name, schemaPair.Source.Name);
        schemaMappingTarget.Add(schemaPair.Target.Name, schemaPair.Source.Name);
      }

      // The old pairs are walked from last to first, so when two old pairs share a key, the
      // earlier one is written last and wins. Cancelling the task stops the loop, leaving the
      // lookup maps partly filled.
      for (int i = oldMappingPairs.Count - 1; i >= 0 && asyncTask.State != TaskState.Cancelled; i--)
      {
        SqlTablePair pair = oldMappingPairs[i];
        IDbTableEntity source = pair.Source;
        IDbTableEntity target = pair.Target;
        // Source keys are built with no schema translation, while target keys are translated into
        // source schema names.
        SqlSortKey sourceKey = GetSortKey(source, sortKeyProvider, null);
        SqlSortKey targetKey = GetSortKey(target, sortKeyProvider, schemaMappingTarget);

        optionsMapBySourceKey[sourceKey] = new KeyValuePair<SqlTablePair, SqlSortKey>(pair, targetKey);
        optionsMapByTargetKey[targetKey] = new KeyValuePair<SqlTablePair, SqlSortKey>(pair, sourceKey);

        bool tablePreserve = false;
        // Only a locally set Preserve value of true counts. Keys added here let
        // FilterTablesCollection skip the schema, blacklist and regex checks for that entity.
        if ((this.OptionsStorage.Preserve.GetLocal(pair, out tablePreserve))
          && tablePreserve)
        {
          preservationListSource.Add(sourceKey);
          preservationListTarget.Add(targetKey);
        }
      }

      // Tables and views share one dictionary per side. Views are added after tables, so a view
      // with the same key replaces the table.
      Dictionary<SqlSortKey, IDbTableEntity> sourceTables = new Dictionary<SqlSortKey, IDbTableEntity>();
      if (enableTables && parent.Source.IsPartAvailable("Tables"))
        FilterTablesCollection(sourceTables, parent.Source.Tables, preservationListSource,
          sortKeyProvider, schemaMappingSource, asyncTask);

      if (enableViews && parent.Source.IsPartAvailable("Views"))
        FilterTablesCollection(sourceTables, parent.Source.Views, preservationListSource,
          sortKeyProvider, schemaMappingSource, asyncTask);

      Dictionary<SqlSortKey, IDbTableEntity> targetTables = new Dictionary<SqlSortKey, IDbTableEntity>();
      if (enableTables && parent.Target.IsPartAvailable("Tables"))
        FilterTablesCollection(targetTables, parent.Target.Tables, preservationListTarget,
          sortKeyProvider, schemaMappingTarget, asyncTask);

      if (enableViews && parent.Target.IsPartAvailable("Views"))
        FilterTablesCollection(targetTables, parent.Target.Views, preservationListTarget,
          sortKeyProvider, schemaMappingTarget, asyncTask);

      // The first item of the task carries the progress sink. Each paired source reports 2 units
      // and each unpaired source reports 1.
      IMappingProgress mappingProgress = (IMappingProgress)asyncTask.Items[0];
      foreach (KeyValuePair<SqlSortKey, IDbTableEntity> sourcePair in sourceTables)
      {
        SqlSortKey sourceKey = sourcePair.Key;
        IDbTableEntity sourceTable = sourcePair.Value;

        KeyValuePair<SqlTablePair, SqlSortKey> pairBySourceKey;
        // The old pair is refreshed with the current entities and its owner. The target is then
        // removed so that no later source can take it.
        if ((optionsMapBySourceKey != null) && optionsMapBySourceKey.TryGetValue(sourceKey, out pairBySourceKey))
        {
          SqlSortKey savedTargetKey = pairBySourceKey.Value;
          IDbTableEntity targetTable;
          if (targetTables.TryGetValue(savedTargetKey, out targetTable))
          {
            targetTables.Remove(savedTargetKey);

            SqlTablePair pair = pairBySourceKey.Key;
            pair.Source = sourceTable;
            pair.Target = targetTable;
            pair.Owner = this;
            this.pairs.Add(pair);
            mappingProgress.OnProgress(2);
            continue;
          }
        }

        SqlSortKey currentTargetKey = sourceKey;
        KeyValuePair<SqlTablePair, SqlSortKey> pairByTargetKey;
        // The key is skipped when an old pair used it as a target for a different source that
        // still exists. For example, with old pair A→B, a current source B is not paired with
        // target B while source A is present, which leaves B for A.
        if ((optionsMapByTargetKey != null) && optionsMapByTargetKey.TryGetValue(currentTargetKey, out pairByTargetKey))
        {
          SqlSortKey currentSourceKey = pairByTargetKey.Value;
          if (!currentSourceKey.Equals(currentTargetKey) && sourceTables.ContainsKey(currentSourceKey))
            continue;
        }

        IDbTableEntity targetTableEntity;
        if(targetTables.TryGetValue(currentTargetKey, out targetTableEntity))
        {
          SqlTablePair pair = new SqlTablePair(this, sourceTable, targetTableEntity);
          this.pairs.Add(pair);
          mappingProgress.OnProgress(2);
          continue;
        }

        mappingProgress.OnProgress(1);
      }

      // SortOrder follows the order in which pairs were added. pairsMap indexes each pair by both
      // its source and target entity. Child mappings run with the same task before warnings are
      // recomputed.
      for (int i = 0; i < this.pairs.Count; i++)
      {
        SqlTablePair pair = this.pairs[i];

        pair.SortOrder = i;
        pairsMap[pair.Source] = pair;
        pairsMap[pair.Target] = pair;

        pair.IndexMapping.PerformMapping(asyncTask);
        pair.ColumnMapping.PerformMapping(asyncTask);
        pair.UpdateWarnings();
      }
    }

    /// <summary>
    /// Both sides count each available table and view plus the columns and indexes of each.
    /// </summary>
    protected override int EstimateObjectsCount()
    {
      SqlDatabasePair parent = this.GetParent<SqlDatabasePair>();
      return CountObjectsToMap(parent.Source) + CountObjectsToMap(parent.Target);
    }

    /// <summary>
    /// Adds the entities of originalCollection that pass the filters to result, keyed as GetSortKey
    /// builds them. Each excluded entity reports one progress unit.
    /// </summary>
    private void FilterTablesCollection(Dictionary<SqlSortKey, IDbTableEntity> result, IList<IDbEntity> originalCollection, HashSet<SqlSortKey> exceptionList,
      SqlSortKeyProvider sortKeyProvider, Dictionary<string, string> schemaMapping, IAsyncTask asyncTask)
    {
      if (originalCollection.Count == 0)
        return;

      SqlDatabasePair parent = this.GetParent<SqlDatabasePair>();
      HashSet<string> tablesBlackList = this.OptionsStorage.TableBlacklist.Get(parent);
      bool useTableFilter = this.OptionsStorage.UseTableFilter.Get(parent);

      // If the pattern is invalid, the constructor throws and the catch leaves tableFilter null,
      // so no regex exclusion happens.
      Regex tableFilter = null;      
      if (useTableFilter)
      {
        try
        {
          tableFilter = new Regex(this.OptionsStorage.TableFilter.Get(parent),
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
        catch
        {
        }
      }

      IMappingProgress mappingProgress = (IMappingProgress)asyncTask.Items[0];
      for (int i = 0; i < originalCollection.Count && asyncTask.State != TaskState.Cancelled; i++)
      {
        IDbTableEntity table = (IDbTableEntity)originalCollection[i];

        SqlSortKey tableKey = GetSortKey(table, sortKeyProvider, schemaMapping);
        bool tableExcludeByFilter = false;

        if ((exceptionList == null) || !exceptionList.Contains(tableKey))
        {
          // An entity whose schema is absent from the schema pairs is excluded. Custom queries
          // have no schema name and pass this check.
          if (!tableExcludeByFilter && ((schemaMapping != null)))
          {
            string schemaName = null;
            SqlTable tableEntity = table as SqlTable;
            if (tableEntity != null)
              schemaName = tableEntity.GetSchemaName();
            else
            {
              ViewEntity viewEntity = table as ViewEntity;
              if (viewEntity != null)
                schemaName = viewEntity.GetSchemaName();
            }

            if (schemaName != null && !schemaMapping.ContainsKey(schemaName))
              tableExcludeByFilter = true;
          }

          // The blacklist is checked against the untranslated schema.name of the entity, or the
          // bare name for other entity kinds.
          if (!tableExcludeByFilter && (tablesBlackList != null))
          {
            string name = table.Name;
            SqlTable tableEntity = table as SqlTable;
            if (tableEntity != null)
              name = tableEntity.GetSchemaName() + '.' + name;
            else
            {
              ViewEntity viewEntity = table as ViewEntity;
              if (viewEntity != null)
                name = viewEntity.GetSchemaName() + '.' + name;
            }
            if (tablesBlackList.Contains(name))
              tableExcludeByFilter = true;
          }

          // The regex is tested on the bare name without the schema, and a match excludes the
          // entity.
          if (!tableExcludeByFilter && (tableFilter != null))
            tableExcludeByFilter = tableFilter.IsMatch(table.Name);
        }

        if (!tableExcludeByFilter)
        {
          // An entity whose key is already present replaces the earlier one.
          result[tableKey] = table;
        }
        else
        {
          mappingProgress.OnProgress(1);
        }
      }
    }
    
    /// <summary>
    /// Tables and views key as schema.name, with the schema translated through schemaMapping when
    /// it has an entry. Custom queries key by name alone, and any other entity type throws. The
    /// provider then normalizes the key using the language, style, whitespace and underscore
    /// options.
    /// </summary>
    private static SqlSortKey GetSortKey(IDbTableEntity tableEntity, SqlSortKeyProvider sortKeyProvider, Dictionary<string, string> schemaMapping)
    {
      string entityType = tableEntity.EntityType;
      string key;

      if (entityType == "Table")
      {
        string schemaName = ((SqlTable) tableEntity).GetSchemaName();
        string newSchemaName;
        if (schemaMapping != null && schemaMapping.TryGetValue(schemaName, out newSchemaName))
          schemaName = newSchemaName;

        key = schemaName + '.' + tableEntity.Name;
      }
      else if (entityType == "View")
      {
        string schemaName = ((ViewEntity) tableEntity).GetSchemaName();
        string newSchemaName;
        if (schemaMapping != null && schemaMapping.TryGetValue(schemaName, out newSchemaName))
          schemaName = newSchemaName;

        key = schemaName + '.' + tableEntity.Name;
      }
      else if (entityType == CustomQuery.CustomQueryEntityType)
      {
        key = tableEntity.Name;
      }
      else
      {
        throw new InvalidOperationException(string.Format("The entity of type '{0}' is not a recognized table entity.", entityType ?? string.Empty));
      }

      return sortKeyProvider.GetSortKey(key);
    }

    private static int CountObjectsToMap(SqlDatabase database)
    {
      int count = 0;

      if (database.IsPartAvailable("Tables"))
      {
        count += database.Tables.Count;
        foreach (SqlTable table in (IEnumerable<IDbEntity>) database.Tables)
          count += CountObjectsToMap(table);
      }

      if (database.IsPartAvailable("Views"))
      {
        count += database.Views.Count;
        foreach (ViewEntity view in (IEnumerable<IDbEntity>) database.Views)
          count += CountObjectsToMap(view);
      }

      return count;
    }
    
    /// <summary>
    /// Columns and indexes are counted only when their parts are available, so unloaded parts add
    /// zero.
    /// </summary>
    private static int CountObjectsToMap(IDbTableEntity table)
    {
      int count = 0;

      if (table.IsPartAvailable("Columns"))
        count += table.Columns.Count;
      if (table.IsPartAvailable("Indexes"))
        count += table.Indexes.Count;

      return count;
    }

    /// <summary>
    /// Reports the column and index count of each entity in tables that is not yet mapped.
    /// </summary>
    private void ProcessUnmappedTables(IList<IDbEntity> tables, IMappingProgress progress)
    {
      for (int i = 0; i < tables.Count; i++)
      {
        IDbTableEntity table = (IDbTableEntity) tables[i];
        if (!IsMapped(table))
          progress.OnProgress(CountObjectsToMap(table));
      }
    }

    /// <summary>
    /// The last name is the entity and the one before it, if any, is the schema. For example, names
    /// {"dbo","Orders"} yield Quote("dbo") + '.' + Quote("Orders").
    /// </summary>
    protected override string GetEntityNameForPairID(string[] names)
    {
      string name = names[names.Length - 1];
      string schemaName = names.Length > 1 ? names[names.Length - 2] : null;
      if (schemaName == null)
        return SqlIdentifier.Quote(name);
      return SqlIdentifier.Quote(schemaName) + '.' + SqlIdentifier.Quote(name);
    }

    /// <summary>
    /// Tables and views are quoted as schema.name; any other entity, such as a custom query, is
    /// quoted by name only.
    /// </summary>
    protected override string GetEntityNameForPairID(IDbTableEntity entity)
    {
      if (entity is SqlTable)
        return SqlIdentifier.Quote(((SqlTable)entity).GetSchemaName()) + '.' + SqlIdentifier.Quote(((SqlTable)entity).Name);
      else if (entity is ViewEntity)
        return SqlIdentifier.Quote(((ViewEntity)entity).GetSchemaName()) + '.' + SqlIdentifier.Quote(((ViewEntity)entity).Name);
      else
        return SqlIdentifier.Quote(entity.Name);
    }
  }
}
