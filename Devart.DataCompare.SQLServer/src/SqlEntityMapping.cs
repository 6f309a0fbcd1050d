/*
 * Keeps a list of source/target pairs of SQL Server objects and matches them by name, using sort
 * keys built from the parent pair's name-comparison options. MapEntities sorts the unmapped
 * entities on each side by key and walks both lists together in one merge pass, pairing equal
 * keys. RestoreEntities uses the binary search in FindKeyIndex to find the entities of existing
 * pairs in fresh lists, and drops pairs whose source or target is gone. Both read their progress
 * sink from the first item of the async task and stop when the task is cancelled.
 */
using System;
using System.Collections.Generic;

using Devart.Compare;
using Devart.DbEntities;
using Devart.Parallel;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Represents a list of Database objects and matching between them.
  /// </summary>
  public abstract class SqlEntityMapping<TPair, TEntity> : EntityMapping<TPair, TEntity>
    where TPair : EntityPair<TEntity>
    where TEntity : IDbEntity
  {

    #region Internal Properties
    internal SqlEntityMapping(SqlDataCompareOptionsStorage optionsStorage, IPair parent)
      : base(parent, optionsStorage) {
    }

    /// <summary>
    /// Options storage held by the base class, cast to the SQL Server type; the mapping methods
    /// read name settings from it for the parent pair.
    /// </summary>
    internal SqlDataCompareOptionsStorage OptionsStorage
    {
      get { return GetOptionsStorage<SqlDataCompareOptionsStorage>(); }
    }
    #endregion Internal Properties

    #region Protected method
    /// <summary>
    /// Points existing pairs at the entity instances in new lists, matching by exact key, so
    /// whitespace and underscores count here. With no pairs it does nothing, and an empty side
    /// clears every pair.
    /// </summary>
    protected void RestoreEntities(IList<IDbEntity> sourceEntities, IList<IDbEntity> targetEntities, IAsyncTask asyncTask) {
      if (Count == 0)
        return;
      if (sourceEntities.Count == 0 || targetEntities.Count == 0) {
        Clear();
        return;
      }
      IMappingProgress progress = (IMappingProgress)asyncTask.Items[0];
      IPair parentPair = parent;
      string nameLang = OptionsStorage.NameCompareLanguage.Get(parentPair);
      StringCompareStyles nameCompareStyle = OptionsStorage.NameCompareStyle.Get(parentPair);
      SqlSortKeyProvider sortKeyProvider = new SqlSortKeyProvider(nameLang, nameCompareStyle, false, false);
      List<KeyValuePair<SqlSortKey, TEntity>> sourceKeys = GetSortKeys(sourceEntities, sortKeyProvider, false);
      List<KeyValuePair<SqlSortKey, TEntity>> targetKeys = GetSortKeys(targetEntities, sortKeyProvider, false);

      // Walks backwards so that UnmapAt at index i cannot shift pairs that have not been visited
      // yet.
      for (int i = Count; --i >= 0; ) {
        if ((asyncTask.State == TaskState.Cancelled))
          return;
        TPair pair = this[i];
        SqlSortKey sourceKey = sortKeyProvider.GetSortKey(pair.Source.Name);
        int sourceKeyIndex = FindKeyIndex(sourceKeys, sourceKey);
        if (sourceKeyIndex < 0) {
          UnmapAt(pair, i);
          continue;
        }
        if ((asyncTask.State == TaskState.Cancelled))
          return;
        SqlSortKey targetKey = sortKeyProvider.GetSortKey(pair.Target.Name);
        int targetKeyIndex = FindKeyIndex(targetKeys, targetKey);
        if (targetKeyIndex < 0) {
          UnmapAt(pair, i);
          continue;
        }
        if ((asyncTask.State == TaskState.Cancelled))
          return;
        RestorePair(pair, sourceKeys[sourceKeyIndex].Value, targetKeys[targetKeyIndex].Value);
        progress.OnProgress(2);
      }
    }

    /// <summary>
    /// Pairs unmapped entities whose keys are equal. If either list is empty, nothing is mapped and
    /// the other list's count is reported as progress at once.
    /// </summary>
    protected void MapEntities(IList<IDbEntity> sourceEntities, IList<IDbEntity> targetEntities, IAsyncTask asyncTask) {
      IMappingProgress progress = (IMappingProgress)asyncTask.Items[0];

      if (sourceEntities.Count == 0) {
        if (targetEntities.Count > 0) {
          progress.OnProgress(targetEntities.Count);
        }
        return;
      }

      if (targetEntities.Count == 0) {
        if (sourceEntities.Count > 0) {
          progress.OnProgress(sourceEntities.Count);
        }
        return;
      }

      IPair parentPair = parent;
      string nameLang = OptionsStorage.NameCompareLanguage.Get(parentPair);
      StringCompareStyles nameCompareStyle = OptionsStorage.NameCompareStyle.Get(parentPair);
      bool ignoreWhitespace = OptionsStorage.IgnoreWhitespace.Get(parentPair);
      bool ignoreUnderscores = OptionsStorage.IgnoreUnderscores.Get(parentPair);
      SqlSortKeyProvider sortKeyProvider = new SqlSortKeyProvider(nameLang, nameCompareStyle, ignoreWhitespace, ignoreUnderscores);

      List<KeyValuePair<SqlSortKey, TEntity>> sourceKeys = GetSortKeys(sourceEntities, sortKeyProvider, true);
      if ((asyncTask.State == TaskState.Cancelled))
        return;
      List<KeyValuePair<SqlSortKey, TEntity>> targetKeys = GetSortKeys(targetEntities, sortKeyProvider, true);
      if ((asyncTask.State == TaskState.Cancelled))
        return;

      int targetIndex = 0;
      // Merge pass over two ascending lists in which targetIndex only moves forward. Example: with
      // sources [a, c] and targets [b, c], a against b gives compare < 0, so a stays unmapped and
      // b waits; c against b moves on to index 1, and c against c maps them and sets targetIndex
      // to 2.
      for (int sourceIndex = 0; sourceIndex < sourceKeys.Count; sourceIndex++) {
        if ((asyncTask.State == TaskState.Cancelled))
          return;
        SqlSortKey sourceKey = sourceKeys[sourceIndex].Key;
        if (sourceKey == null)
          continue;
        progress.OnProgress(1);
        for (; targetIndex < targetKeys.Count; targetIndex++) {
          if ((asyncTask.State == TaskState.Cancelled))
            return;
          SqlSortKey targetKey = targetKeys[targetIndex].Key;
          if (targetKey == null)
            continue;

          int compare = SqlSortKey.Compare(sourceKey, targetKey);
          // The target key is past the source key, so this source has no match and the target is
          // kept for the next source.
          if (compare < 0)
            break;
          progress.OnProgress(1);
          if (compare == 0) {
            Map(sourceKeys[sourceIndex].Value, targetKeys[targetIndex].Value);
            targetIndex++;
            break;
          }
        }
        // No targets are left, so the remaining sources cannot match and are reported in one step.
        if (targetIndex >= targetKeys.Count) {
          progress.OnProgress(sourceKeys.Count - sourceIndex - 1);
          return;
        }
      }
      if (targetIndex < targetKeys.Count) {
        progress.OnProgress(targetKeys.Count - targetIndex);
      }
    }

    /// <summary>
    /// Returns (key, entity) items sorted ascending by SqlSortKey.Compare, the order that both the
    /// merge pass and FindKeyIndex need. excludeMapped skips entities that are already paired.
    /// </summary>
    private List<KeyValuePair<SqlSortKey, TEntity>> GetSortKeys(IList<IDbEntity> entities, SqlSortKeyProvider sortKeyProvider, bool excludeMapped) {
      List<KeyValuePair<SqlSortKey, TEntity>> dictionary = new List<KeyValuePair<SqlSortKey, TEntity>>();
      for (int i = 0; i < entities.Count; i++) {
        TEntity entity = (TEntity)entities[i];
        if (excludeMapped && IsMapped(entity))
          continue;
        SqlSortKey sortKey = sortKeyProvider.GetSortKey(entity.Name);
        dictionary.Add(new KeyValuePair<SqlSortKey, TEntity>(sortKey, entity));
      }
      dictionary.Sort(delegate(KeyValuePair<SqlSortKey, TEntity> x, KeyValuePair<SqlSortKey, TEntity> y) {
        return SqlSortKey.Compare(x.Key, y.Key);
      });
      return dictionary;
    }

    /// <summary>
    /// Binary search that returns the index of the match, or otherwise the bitwise complement of
    /// the insertion point, which is always negative. Example: an empty list gives right = -1 and
    /// returns ~0 = -1.
    /// </summary>
    protected static int FindKeyIndex(List<KeyValuePair<SqlSortKey, TEntity>> keys, SqlSortKey predicate) {
      int left = 0;
      int right = keys.Count - left - 1;

      while (left <= right) {
        int index = left + ((right - left) >> 1);
        int r = SqlSortKey.Compare(keys[index].Key, predicate);
        if (r == 0)
          return index;
        if (r < 0) {
          left = index + 1;
        } else {
          right = index - 1;
        }
      }
      return ~left;
    }

    /// <summary>
    /// Orders pairs by the position of their source entity in sourceEntities. Every pair's source
    /// must be in that list, or the lookup throws KeyNotFoundException; a duplicate entity makes
    /// Add throw.
    /// </summary>
    protected void ResetPairsOrder(IList<IDbEntity> sourceEntities) {
      if (Count <= 1)
        return;
      Dictionary<IDbEntity, int> orderMap = new Dictionary<IDbEntity, int>(sourceEntities.Count);
      for (int i = 0; i < sourceEntities.Count; i++) {
        orderMap.Add(sourceEntities[i], i);
      }
      Sort(delegate(TPair x, TPair y) {
        int xOrder = orderMap[x.Source];
        int yOrder = orderMap[y.Source];
        if (xOrder < yOrder)
          return -1;
        if (xOrder > yOrder)
          return 1;
        return 0;
      });
    }

    protected override string[] SplitName(string fullName) {
      string schema, name;
      NameParser.ParseIdentifier(fullName, out schema, out name);
      // An unqualified name gives a one-element array, and a qualified one gives [schema, name].
      return schema == null ? new string[] { name } : new string[] { schema, name };
    }

    protected override string GetEntityNameForPairID(string[] names) {
      // Only the last part, the bare name, goes into the ID, quoted.
      return SqlIdentifier.Quote(names[(names.Length - 1)]);
    }

    protected override string GetEntityNameForPairID(TEntity entity) {
      return SqlIdentifier.Quote(entity.Name);
    }
    #endregion Protected method
  }
}
