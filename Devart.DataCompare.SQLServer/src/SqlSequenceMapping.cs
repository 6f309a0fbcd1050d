/*
 * Matches the sequences of a source and a target SQL Server database. PerformMapping first rebinds
 * pairs that already exist. Then, for each schema pair whose two sides both have the Sequences
 * part available, it runs the inherited merge matching over that schema's unmapped sequences,
 * checking for cancellation between steps. Restoring works on the database-wide sequence lists, so
 * it keys sequences by schema-qualified name, while the per-schema matching keys them by bare
 * name.
 */
using System;
using System.Collections.Generic;

using Devart.Compare;
using Devart.DbEntities;
using Devart.Parallel;

namespace Devart.DataCompare.SQLServer
{

  /// <summary>
  /// Represents a list of Sequences and matching between them.
  /// </summary>
  public sealed class SqlSequenceMapping : SqlEntityMapping<SqlSequencePair, Sequence>
  {
    internal SqlSequenceMapping(SqlDataCompareOptionsStorage optionsStorage, SqlDatabasePair parent)
      : base(optionsStorage, parent) {
    }

    protected override SqlSequencePair CreatePair(Sequence source, Sequence target) {
      return new SqlSequencePair(this, source, target);
    }

    /// <summary>
    /// Gets the parent <see cref="SqlDatabasePair">pair</see> of this mapping.
    /// </summary>
    new public SqlDatabasePair Parent
    {
      // The stored parent is cast, so it has to be a SqlDatabasePair, which is the type the
      // constructor takes.
      get { return (SqlDatabasePair)parent; }
      internal set { parent = value; }
    }

    /// <summary>
    /// Exposes the base mapping entry point inside the assembly.
    /// </summary>
    internal IAsyncTask StartMapping() {
      return StartMappingInternal();
    }

    internal void DoMapping() {
      DoMappingInternal();
    }

    protected internal override void PerformMapping(IAsyncTask asyncTask) {
      IMappingProgress progress = (IMappingProgress)asyncTask.Items[0];
      SqlDatabasePair parentPair = GetParent<SqlDatabasePair>();
      if (Count > 0) {
        RestoreSequences(progress);
      }
      if ((asyncTask.State == TaskState.Cancelled)) return;

      for (int index = 0; index < parentPair.SchemaMapping.Count; index++) {
        if ((asyncTask.State == TaskState.Cancelled)) return;
        SqlSchemaPair schemaPair = parentPair.SchemaMapping[index];
        if (schemaPair.Source.IsPartAvailable("Sequences") && schemaPair.Target.IsPartAvailable("Sequences")) {
          MapEntities(schemaPair.Source.Sequences, schemaPair.Target.Sequences, asyncTask);
        }
        if ((asyncTask.State == TaskState.Cancelled)) return;
      }
    }

    /// <summary>
    /// Works like RestoreEntities, but keys sequences by "schema.name" and has no cancellation
    /// checks. A side whose Sequences part is unavailable becomes an empty collection, which clears
    /// every pair.
    /// </summary>
    private void RestoreSequences(IMappingProgress progress) {
      SqlDatabasePair parentPair = GetParent<SqlDatabasePair>();
      IDbEntityCollection sourceSequences;
      if (parentPair.Source.IsPartAvailable("Sequences")) {
        sourceSequences = parentPair.Source.Sequences as IDbEntityCollection;
      } else {
        sourceSequences = new DbEntityCollection();
      }
      IDbEntityCollection targetSequences;
      if (parentPair.Target.IsPartAvailable("Sequences"))
      {
        targetSequences = parentPair.Target.Sequences as IDbEntityCollection;
      }
      else
      {
        targetSequences = new DbEntityCollection();
      }

      string nameLang = OptionsStorage.NameCompareLanguage.Get(parentPair);
      StringCompareStyles nameCompareStyle = OptionsStorage.NameCompareStyle.Get(parentPair);
      SqlSortKeyProvider sortKeyProvider = new SqlSortKeyProvider(nameLang, nameCompareStyle, false, false);
      List<KeyValuePair<SqlSortKey, Sequence>> sourceKeys = GetSortKeys(sourceSequences, sortKeyProvider, false);
      List<KeyValuePair<SqlSortKey, Sequence>> targetKeys = GetSortKeys(targetSequences, sortKeyProvider, false);
      if (sourceKeys.Count == 0 || targetKeys.Count == 0) {
        Clear();
        return;
      }
      // Walks backwards so that indices of unvisited pairs stay valid when UnmapAt removes one.
      for (int i = Count; --i >= 0; ) {
        SqlSequencePair pair = this[i];
        SqlSortKey sourceKey = sortKeyProvider.GetSortKey(GetFullName(pair.Source));
        int sourceKeyIndex = FindKeyIndex(sourceKeys, sourceKey);
        if (sourceKeyIndex < 0) {
          UnmapAt(pair, i);
          continue;
        }
        SqlSortKey targetKey = sortKeyProvider.GetSortKey(GetFullName(pair.Target));
        int targetKeyIndex = FindKeyIndex(targetKeys, targetKey);
        if (targetKeyIndex < 0) {
          UnmapAt(pair, i);
          continue;
        }
        RestorePair(pair, sourceKeys[sourceKeyIndex].Value, targetKeys[targetKeyIndex].Value);
        // Two progress units, one for the pair's source sequence and one for its target sequence.
        progress.OnProgress(2);
      }
    }

    /// <summary>
    /// Same as the base GetSortKeys except that the key comes from GetFullName, so the list matches
    /// the keys looked up in RestoreSequences.
    /// </summary>
    private List<KeyValuePair<SqlSortKey, Sequence>> GetSortKeys(IList<IDbEntity> entities, SqlSortKeyProvider sortKeyProvider, bool excludeMapped) {
      List<KeyValuePair<SqlSortKey, Sequence>> dictionary = new List<KeyValuePair<SqlSortKey, Sequence>>();
      for (int i = 0; i < entities.Count; i++) {
        Sequence entity = (Sequence)entities[i];
        if (excludeMapped && IsMapped(entity))
          continue;
        SqlSortKey sortKey = sortKeyProvider.GetSortKey(GetFullName(entity));
        dictionary.Add(new KeyValuePair<SqlSortKey, Sequence>(sortKey, entity));
      }
      dictionary.Sort(delegate(KeyValuePair<SqlSortKey, Sequence> x, KeyValuePair<SqlSortKey, Sequence> y) {
        return SqlSortKey.Compare(x.Key, y.Key);
      });
      return dictionary;
    }

    /// <summary>
    /// Example: sequence s1 in schema dbo gives "dbo.s1", so sequences with the same name in
    /// different schemas get different keys.
    /// </summary>
    private static string GetFullName(Sequence sequence) {
      return sequence.GetSchema().Name + "." + sequence.Name;
    }

    /// <summary>
    /// Adds up the sequences on each side whose part is available, giving the total that the
    /// progress units are counted against.
    /// </summary>
    protected override int EstimateObjectsCount() {
      int count = 0;
      SqlDatabasePair parentPair = GetParent<SqlDatabasePair>();
      if (parentPair.Source.IsPartAvailable("Sequences")) {
        count += parentPair.Source.Sequences.Count;
      }
      if (parentPair.Target.IsPartAvailable("Sequences"))
      {
        count += parentPair.Target.Sequences.Count;
      }
      return count;
    }
  }
}
