/*
 * Pairs the schemas of a source and a target database by comparing sort keys of their names, built
 * from the name-compare language, style, whitespace and underscore options. PerformMapping keeps
 * the objects of earlier pairs whose two schemas both still exist, matches the remaining schemas
 * by equal sort key, and drops the rest. FilterSchemasCollection first removes schemas hit by the
 * blacklist or the schema filter pattern, except those belonging to pairs marked to be preserved.
 * After mapping, pairs get SortOrder by position, and pairsMap indexes each pair by both of its
 * schemas.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using Devart.Parallel;

namespace Devart.DataCompare.SQLServer
{
	public sealed class SqlSchemaMapping : SqlEntityMapping<SqlSchemaPair, DatabaseSchema>
	{
		internal SqlSchemaMapping(SqlDataCompareOptionsStorage optionsStorage, SqlDatabasePair parent)
			: base(optionsStorage, parent)
		{
		}

		public SqlDatabasePair Parent
		{
			get
			{
				return (SqlDatabasePair)parent;
			}
			internal set
			{
				parent = value;
			}		
		}

		public IAsyncTask StartMapping()
		{
			return StartMappingInternal();
		}
		
		public void DoMapping()
		{
			DoMappingInternal();
		}

		protected override SqlSchemaPair CreatePair(DatabaseSchema source, DatabaseSchema target)
		{
			return new SqlSchemaPair(this, source, target);
		}

		protected internal override void PerformMapping(IAsyncTask asyncTask)
		{
			IMappingProgress progress = (IMappingProgress)asyncTask.Items[0];
			SqlDatabasePair databasePair = GetParent<SqlDatabasePair>();

			// If either database has no loaded schemas, the mapping is emptied and the other
			// side's schemas are reported as done.
			if (!((DbEntity)databasePair.Source).IsPartAvailable("Schemas"))
			{
				if (((DbEntity)databasePair.Target).IsPartAvailable("Schemas"))
					progress.OnProgress(databasePair.Target.Schemas.Count);
				Clear();
				return;
			}

			if (!((DbEntity)databasePair.Target).IsPartAvailable("Schemas"))
			{
				if (((DbEntity)databasePair.Source).IsPartAvailable("Schemas"))
					progress.OnProgress(databasePair.Source.Schemas.Count);
				Clear();
				return;
			}

			string language = OptionsStorage.NameCompareLanguage.Get(databasePair);
			StringCompareStyles compareStyle = OptionsStorage.NameCompareStyle.Get(databasePair);
			bool ignoreWhitespace = OptionsStorage.IgnoreWhitespace.Get(databasePair);
			bool ignoreUnderscores = OptionsStorage.IgnoreUnderscores.Get(databasePair);

			SqlSortKeyProvider skp = new SqlSortKeyProvider(language, compareStyle, ignoreWhitespace, ignoreUnderscores);
			// The current pair list is detached and replaced by a fresh one; pairs reused from it
			// are re-added in the loop below, and any that are not re-added are dropped.
			List<SqlSchemaPair> origPairs = this.pairs;
			List<SqlSchemaPair> procPairs = new List<SqlSchemaPair>();
			this.pairs = procPairs;
			this.pairsMap.Clear();

			// origPairsMap finds an earlier pair by its source name key and yields its target key;
			// origPairsRevMap does the reverse. With duplicate keys, the earliest pair in the list
			// wins because the loop runs backwards.
			Dictionary<SqlSortKey, KeyValuePair<SqlSchemaPair, SqlSortKey>> origPairsMap = new Dictionary<SqlSortKey, KeyValuePair<SqlSchemaPair, SqlSortKey>>();
			Dictionary<SqlSortKey, KeyValuePair<SqlSchemaPair, SqlSortKey>> origPairsRevMap = new Dictionary<SqlSortKey, KeyValuePair<SqlSchemaPair, SqlSortKey>>();
			HashSet<SqlSortKey> excludeSourceList = new HashSet<SqlSortKey>();
			HashSet<SqlSortKey> excludeTargetList = new HashSet<SqlSortKey>();
			for (int i = origPairs.Count - 1; i >= 0; i--)
			{
				SqlSchemaPair pair = origPairs[i];
				DatabaseSchema source = pair.Source;
				DatabaseSchema target = pair.Target;
				string sourceName = source.Name;
				string targetName = target.Name;
				SqlSortKey skSource = skp.GetSortKey(sourceName);
				SqlSortKey skTarget = skp.GetSortKey(targetName);
				origPairsMap[skSource] = new KeyValuePair<SqlSchemaPair, SqlSortKey>(pair, skTarget);
				origPairsRevMap[skTarget] = new KeyValuePair<SqlSchemaPair, SqlSortKey>(pair, skSource);

				bool preserve;
				// Only a preserve flag set on the pair itself counts here; its schema keys are
				// exempted from blacklist and pattern filtering so the pair can survive remapping.
				if (OptionsStorage.Preserve.GetLocal(pair, out preserve))
				{
					if (preserve)
					{
						excludeSourceList.Add(skSource);
						excludeTargetList.Add(skTarget);
					}
				}
			}

			if ((asyncTask.State == TaskState.Cancelled))
				return;
			Dictionary<SqlSortKey, DatabaseSchema> sourceSchemas = FilterSchemasCollection(databasePair.Source.Schemas, excludeSourceList, skp, asyncTask);
			if ((asyncTask.State == TaskState.Cancelled))
				return;
			Dictionary<SqlSortKey, DatabaseSchema> targetSchemas = FilterSchemasCollection(databasePair.Target.Schemas, excludeTargetList, skp, asyncTask);
			if ((asyncTask.State == TaskState.Cancelled))
				return;

			foreach (KeyValuePair<SqlSortKey, DatabaseSchema> sourcePair in sourceSchemas)
			{
				SqlSortKey sourceSortKey = sourcePair.Key;
				DatabaseSchema source = sourcePair.Value;

				KeyValuePair<SqlSchemaPair, SqlSortKey> mapInfo;
				SqlSortKey targetSortKey;
				DatabaseSchema target;

				// An earlier pair is reused when its source passed the filter and its target is
				// still present. Its Source and Target are refreshed with the current schema
				// objects, and the target is removed so it cannot be matched again.
				if (  origPairsMap != null &&
					  origPairsMap.TryGetValue(sourceSortKey, out mapInfo) &&
					  targetSchemas.TryGetValue(targetSortKey = mapInfo.Value, out target)
				   )
				{
					targetSchemas.Remove(targetSortKey);
					SqlSchemaPair pair = mapInfo.Key;
					pair.Source = source;
					pair.Target = target;
					pair.Owner = this;
					procPairs.Add(pair);
					progress.OnProgress(2);
				}
				else
				{
					targetSortKey = sourceSortKey;
					// Example: an earlier pair mapped Sales to Archive, and a source schema named
					// Archive now exists. Source Archive is skipped here because target Archive
					// belongs to the Sales pair, which is rebuilt when Sales is visited.
					if (  origPairsRevMap !=null &&
						  origPairsRevMap.TryGetValue(targetSortKey, out mapInfo) &&
						  !(sourceSortKey = mapInfo.Value).Equals(targetSortKey) && sourceSchemas.ContainsKey(sourceSortKey)
					   )
					{
						continue; // pair will be added as part of origPairsMap
					}

					// Otherwise a new pair is made only when a target has the same sort key; a
					// matched pair reports two ticks, and a source with no match reports one.
					if (targetSchemas.TryGetValue(targetSortKey, out target))
					{
						SqlSchemaPair pair = new SqlSchemaPair(this, source, target);
						this.pairs.Add(pair);
						progress.OnProgress(2);
					}
					else
					{
						progress.OnProgress(1);
					}
				}
			}

			// Numbering follows the order in which pairs were added, which follows the
			// dictionary's enumeration of source schemas.
			for (int i = 0; i < procPairs.Count; i++)
			{
				SqlSchemaPair pair = procPairs[i];
				pair.SortOrder = i;
				pairsMap[pair.Source] = pair;
				pairsMap[pair.Target] = pair;
			}
		}

		protected override int EstimateObjectsCount()
		{
			SqlDatabasePair datasbasePair = GetParent<SqlDatabasePair>();

			int count = 0;
			if (((DbEntity)datasbasePair.Source).IsPartAvailable("Schemas"))
				count += datasbasePair.Source.Schemas.Count;

			if (((DbEntity)datasbasePair.Target).IsPartAvailable("Schemas"))
				count += datasbasePair.Target.Schemas.Count;

			return count;
		}

		private Dictionary<SqlSortKey, DatabaseSchema> FilterSchemasCollection(IList<IDbEntity> originalCollection, HashSet<SqlSortKey> exceptionList, SqlSortKeyProvider sortKeyProvider, IAsyncTask asyncTask)
		{
			Dictionary<SqlSortKey, DatabaseSchema> dict = new Dictionary<SqlSortKey, DatabaseSchema>();

			if (originalCollection.Count == 0)
				return dict;

			SqlDatabasePair datasbasePair = GetParent<SqlDatabasePair>();

			HashSet<string> blacklist = OptionsStorage.SchemaBlacklist.Get(datasbasePair);
			bool applyFilter = OptionsStorage.UseSchemaFilter.Get(datasbasePair);

			// With no blacklist and no filter pattern, every schema is kept and only its sort key
			// is computed.
			if (blacklist == null || blacklist.Count == 0)
			{
				if (!applyFilter)
				{
					for (int i = 0; i < originalCollection.Count; i++)
					{
						DatabaseSchema schema = (DatabaseSchema)originalCollection[i];
						SqlSortKey skey = sortKeyProvider.GetSortKey(schema.Name);
						dict[skey] = schema;
					}
					return dict;
				}
			}

			// build regular expr
			Regex schemaFilter = null;
			if (applyFilter)
			{
				try
				{
					// An invalid pattern is ignored, and then only the blacklist applies.
					schemaFilter = new Regex(OptionsStorage.SchemaFilter.Get(datasbasePair), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
				}
				catch
				{
				}
			}

			IMappingProgress progress = (IMappingProgress)asyncTask.Items[0];
			for (int i = 0; i < originalCollection.Count; i++)
			{
				DatabaseSchema schema = (DatabaseSchema)originalCollection[i];
				SqlSortKey skey = sortKeyProvider.GetSortKey(schema.Name);
				bool skipSchema = false;
				// Keys in the exception list bypass both checks, so those schemas are always kept.
				if ((exceptionList == null || !exceptionList.Contains(skey)))
				{
					if (!skipSchema && blacklist != null)
					{
						// The blacklist is matched against the upper-case schema name.
						string upperName = schema.Name.ToUpperInvariant();
						if (blacklist.Contains(upperName))
							skipSchema = true;
					}

					if (!skipSchema && schemaFilter != null)
					{
						// Schemas matching the pattern are the ones excluded, not the ones kept.
						skipSchema = schemaFilter.IsMatch(schema.Name);
					}
				}
				if (!skipSchema)
				{
					// Two schemas with the same sort key collapse into one entry, and the later
					// one wins.
					dict[skey] = schema;
				}
				else
				{
					// Each excluded schema counts as processed.
					progress.OnProgress(1);
				}
			}
			return dict;
		}
	}
}
