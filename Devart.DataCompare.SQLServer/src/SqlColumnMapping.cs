/*
 * Builds and rebuilds the list of column pairs between the source and target tables of a table
 * pair. PerformMapping first indexes the previous pairs by name sort keys, then filters both
 * column lists, restores old pairs whose two columns still exist, and pairs the remaining source
 * columns with target columns that have an equal sort key. Finally it renumbers the pairs,
 * refreshes their warnings and rebuilds pairsMap. Sort keys come from a SqlSortKeyProvider
 * configured by the name-comparison options of the parent table pair. Progress is reported through
 * the IMappingProgress stored at asyncTask.Items[0], and cancellation is checked between the
 * phases.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Devart.Compare;
using Devart.DataCompare.SQLServer;
using Devart.DbEntities;
using Devart.DbSources.SQLServer;
using Devart.Parallel;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Mapping of columns,
    /// wich was built by <see cref="SqlTablePair"/> instance.
    /// </summary>
    public sealed class SqlColumnMapping : SqlEntityMapping<SqlColumnPair, SqlColumn>
    {
        internal SqlColumnMapping(SqlDataCompareOptionsStorage optionsStorage, SqlTablePair parent)
            : base(optionsStorage, parent)
        {
        }

        /// <summary>
        /// Gets the parent <see cref="SqlTablePair"/> whose columns are mapped.
        /// </summary>
        public SqlTablePair ParentPair
        {
            get { return GetParent<SqlTablePair>(); }
        }

        /// <summary>
        /// Asynchronously builds the column pairs and updates warnings.
        /// </summary>
        /// <returns>An <see cref="IAsyncTask"/>.</returns>
        public IAsyncTask StartMapping()
        {
            return StartMappingInternal();
        }

        /// <summary>
        /// Synchronously builds the column pairs and updates warnings.
        /// </summary>
        public void DoMapping()
        {
            DoMappingInternal();
        }

        #region Internal methods

        /// <summary>
        /// Computes the warnings as soon as the pair is built, so the returned pair already carries
        /// the warnings for these two columns.
        /// </summary>
        protected override SqlColumnPair CreatePair(SqlColumn source, SqlColumn target)
        {
            var pair = new SqlColumnPair(this, source, target);
            pair.UpdateWarnings();
            return pair;
        }

        /// <summary>
        /// A restored pair has its warnings recalculated in the same way as a new pair in
        /// CreatePair.
        /// </summary>
        protected override void OnPairRestored(SqlColumnPair pair)
        {
            pair.UpdateWarnings();
        }

        /// <summary>
        /// Rebuilds pairs and pairsMap from scratch. Old pair objects are reused wherever possible,
        /// so that options stored locally on a pair stay attached to it. The old list is captured
        /// before this.pairs and pairsMap are reset. If the task is cancelled before the matching
        /// loop, the mapping is left with an empty pair list and an empty pairsMap.
        /// </summary>
        protected internal override void PerformMapping(IAsyncTask asyncTask)
        {
            var tableParent = GetParent<SqlTablePair>();

            var optionsStorage = this.OptionsStorage;
            var nameCompareLanguage = optionsStorage.NameCompareLanguage.Get(tableParent);
            var nameCompareStyle = optionsStorage.NameCompareStyle.Get(tableParent);
            var ignoreWhitespace = optionsStorage.IgnoreWhitespace.Get(tableParent);
            var ignoreUnderscores = optionsStorage.IgnoreUnderscores.Get(tableParent);

            // Names are compared through sort keys, so names that differ only in ways the options
            // say to ignore (whitespace, underscores, language or style) produce equal keys and
            // match.
            var sortKeyProvider = new SqlSortKeyProvider(nameCompareLanguage, nameCompareStyle, ignoreWhitespace, ignoreUnderscores);

            // The old mapping of pairs is saved.
            var oldPairs = this.pairs;
            // Pair array will be building from beginning again.
            this.pairs = new List<SqlColumnPair>();
            // Build the dictionary of all columns in specified collections.
            this.pairsMap.Clear();

            // Each old pair is indexed from both sides: its source key maps to the pair and its
            // old target key, and its target key maps to the pair and its old source key. A
            // current column can therefore find both its former pair and its former partner.
            Dictionary<SqlSortKey, KeyValuePair<SqlColumnPair, SqlSortKey>> oldSourceSortKeys = new Dictionary<SqlSortKey, KeyValuePair<SqlColumnPair, SqlSortKey>>();
            Dictionary<SqlSortKey, KeyValuePair<SqlColumnPair, SqlSortKey>> oldTargetSortKeys = new Dictionary<SqlSortKey, KeyValuePair<SqlColumnPair, SqlSortKey>>();

            HashSet<SqlSortKey> preservedSourceKeys = new HashSet<SqlSortKey>();
            HashSet<SqlSortKey> preservedTargetKeys = new HashSet<SqlSortKey>();
            // Walking backwards means that, when two old pairs yield the same key, the one with
            // the lower index is written last and wins. For example, with pairs at indexes 3 and 1
            // sharing key K, the entry from index 1 remains.
            for (int i = oldPairs.Count - 1; i >= 0; i--)
            {
                var oldPair = oldPairs[i];
                var sourceColumn = oldPair.Source;
                var targetColumn = oldPair.Target;
                var srcName = sourceColumn.Name;
                var trgName = targetColumn.Name;
                var srcKey = sortKeyProvider.GetSortKey(srcName);
                var trgKey = sortKeyProvider.GetSortKey(trgName);

                oldSourceSortKeys[srcKey] = new KeyValuePair<SqlColumnPair, SqlSortKey>(oldPair, trgKey);
                oldTargetSortKeys[trgKey] = new KeyValuePair<SqlColumnPair, SqlSortKey>(oldPair, srcKey);
                
                bool preserve;
                // A pair counts as preserved only if Preserve is set locally on that pair and is
                // true. Its keys are passed to FilterColumnsCollection, and columns with those
                // keys escape every exclusion filter there.
                if (optionsStorage.Preserve.GetLocal(oldPair, out preserve) && preserve)
                {
                    preservedSourceKeys.Add(srcKey);
                    preservedTargetKeys.Add(trgKey);
                }
            }

            if ((asyncTask.State == TaskState.Cancelled))
                return;

            var sourceColumns = FilterColumnsCollection(tableParent.Source.Columns, preservedSourceKeys, sortKeyProvider, asyncTask);
            if ((asyncTask.State == TaskState.Cancelled))
                return;

            var targetColumns = FilterColumnsCollection(tableParent.Target.Columns, preservedTargetKeys, sortKeyProvider, asyncTask);
            if ((asyncTask.State == TaskState.Cancelled))
                return;

            // Precondition: the task's first item must be an IMappingProgress, otherwise this cast
            // throws.
            var progress = (IMappingProgress)asyncTask.Items[0];

            foreach (KeyValuePair<SqlSortKey, SqlColumn> e in sourceColumns)
            {
                var srcKey = e.Key;
                var sourceColumn = e.Value;
                KeyValuePair<SqlColumnPair, SqlSortKey> oldPair;
                if (oldSourceSortKeys != null && oldSourceSortKeys.TryGetValue(srcKey, out oldPair))
                {
                    var trgKey = oldPair.Value;
                    SqlColumn targetColumn;
                    // An old pair is restored only if its old partner key is still present among
                    // the filtered target columns. Removing that target stops any later source
                    // column from pairing with it by name.
                    if (targetColumns.TryGetValue(trgKey, out targetColumn))
                    {
                        // Exact pair of columns is found.
                        targetColumns.Remove(trgKey);

                        var columnPair = oldPair.Key;
                        // The existing pair object is kept and repointed to the current column
                        // objects and to this mapping as owner.
                        columnPair.Source = sourceColumn;
                        columnPair.Target = targetColumn;
                        columnPair.Owner = this;
                        // Add the pair to a new position in `pairs` array
                        pairs.Add(columnPair);

                        // Progress is counted in columns: 2 when a source and a target are
                        // consumed together, 1 for a source column left unmatched.
                        progress.OnProgress(2);
                        continue;
                    }
                }

                // Pair not found?
                var targetKey = srcKey;
                // If this source key was the target side of an old pair whose source had a
                // different key, and that old source column is still present, name matching is
                // skipped. Example: old pair A→B, and the current columns include A and B. Source
                // B is not auto-paired with target B, which stays reserved for A. Dictionary order
                // is not sorted, so B may be reached before A.
                if (oldTargetSortKeys != null && oldTargetSortKeys.TryGetValue(targetKey, out oldPair))
                {
                    var oldKey = oldPair.Value;
                    if (!oldKey.Equals(targetKey) && sourceColumns.ContainsKey(oldKey))
                    {
                        // There is already another pair with this old target name, so don't allow to pair one by sort key.
                        continue;
                    }
                }

                SqlColumn targetColumn2;
                // Fallback: a source column pairs with the target column that has the same sort
                // key.
                if (targetColumns.TryGetValue(targetKey, out targetColumn2))
                {
                    var columnPair = new SqlColumnPair(this, sourceColumn, targetColumn2);
                    pairs.Add(columnPair);
                    progress.OnProgress(2);
                }
                else
                {
                    progress.OnProgress(1);
                }
            }

            // Pairs are renumbered in their new order. pairsMap is keyed by both the source and
            // the target column, so a lookup by either column finds the pair.
            for (int i = 0; i < pairs.Count; i++)
            {
                var pair = pairs[i];
                // Pairs may have a new order.
                pair.SortOrder = i;
                // Refresh collection of warnings.
                pair.UpdateWarnings();

                // New pair dictionary.
                this.pairsMap[pair.Source] = pair;
                this.pairsMap[pair.Target] = pair;
            }
        }

        /// <summary>
        /// Returns the total number of columns on both sides, in the same units that progress is
        /// reported in. For example, 5 source and 4 target columns give 9.
        /// </summary>
        protected override int EstimateObjectsCount()
        {
            var tableParent = GetParent<SqlTablePair>();
            return tableParent.Source.Columns.Count + tableParent.Target.Columns.Count;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Returns the columns that survive filtering, keyed by sort key. If two columns share a
        /// key, the later one overwrites the earlier. Column sets are always dropped. Columns whose
        /// key is in exceptionList bypass every other filter.
        /// </summary>
        private Dictionary<SqlSortKey, SqlColumn> FilterColumnsCollection(
            IList<IDbEntity> originalCollection, HashSet<SqlSortKey> exceptionList,
            SqlSortKeyProvider sortKeyProvider, IAsyncTask asyncTask)
        {
            Dictionary<SqlSortKey, SqlColumn> res = new Dictionary<SqlSortKey, SqlColumn>();

            if (originalCollection.Count == 0)
                return res;

            var tablePair = GetParent<SqlTablePair>();
            var list = this.OptionsStorage.ColumnBlacklist.Get(tablePair);
            var excludeRowVersion = this.OptionsStorage.ExcludeRowVersion.Get(tablePair);
            var excludeIdentity = this.OptionsStorage.ExcludeIdentity.Get(tablePair);
            var excludeRowID = this.OptionsStorage.ExcludeRowID.Get(tablePair);
            var excludeGUID = this.OptionsStorage.ExcludeGUID.Get(tablePair);
            var excludeComputed = this.OptionsStorage.ExcludeComputed.Get(tablePair);
            var excludeLOB = this.OptionsStorage.ExcludeLOB.Get(tablePair);
            var excludeFileStream = this.OptionsStorage.ExcludeFileStream.Get(tablePair);
            var useColumnFilter = this.OptionsStorage.UseColumnFilter.Get(tablePair);

            // Fast path when there is no blacklist and no exclusion option is on: every
            // non-column-set column is kept and no progress is reported.
            if ((list == null || list.Count == 0) &&
                !(excludeRowVersion || excludeIdentity || excludeGUID || excludeRowID ||
                excludeComputed || excludeLOB || excludeFileStream || useColumnFilter))
            {
                for (int i = 0; i < originalCollection.Count; i++)
                {
                    SqlColumn column = (SqlColumn)originalCollection[i];
                    if (column.IsColumnSet)
                        continue;
                    var sortKey = sortKeyProvider.GetSortKey(column.Name);
                    res[sortKey] = column;
                }
                return res;
            }

            IMappingProgress progress = (IMappingProgress)asyncTask.Items[0];

            // If the filter pattern fails to compile, the exception is swallowed and columnFilter
            // stays null, so the regex filter is simply not applied.
            Regex columnFilter = null;
            if (useColumnFilter)
            {
                try
                {
                    columnFilter = new Regex(this.OptionsStorage.ColumnFilter.Get(tablePair),
                        RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                }
                catch
                {
                    // just skip this
                }
            }

            for (int i = 0; i < originalCollection.Count; i++)
            {
                SqlColumn column = (SqlColumn)originalCollection[i];
                if (column.IsColumnSet)
                    continue;

                var sortKey = sortKeyProvider.GetSortKey(column.Name);
                bool reject = false;
                if (exceptionList == null || !exceptionList.Contains(sortKey))
                {
                    if (list != null)
                    {
                        // The blacklist is checked against the unquoted column name.
                        string lowColumnName = SqlIdentifier.Unquote(column.Name);
                        reject |= list != null && list.Contains(lowColumnName);
                    }

                    reject |= excludeRowVersion && column.DataType == SqlDataType.TimeStamp;
                    reject |= excludeIdentity && column.IsIdentity;
                    reject |= excludeRowID && column.IsRowGuid;
                    // Row GUID columns are left to excludeRowID. excludeGUID only rejects the
                    // other uniqueidentifier columns.
                    reject |= excludeGUID && !column.IsRowGuid && column.DataType == SqlDataType.UniqueIdentifier;
                    reject |= excludeComputed && column.IsComputed;
                    // Any MaxLength above 8000 counts as a large object. For example, MaxLength
                    // 8000 is kept and 8001 is rejected.
                    reject |= excludeLOB && (column.MaxLength >= int.MaxValue || column.MaxLength > 8000);
                    reject |= excludeFileStream && column.IsFileStream;
                    if (!reject && columnFilter != null)
                    {
                        // The regex is tested only if no other rule has rejected the column, and
                        // it runs against the raw name. A match excludes the column.
                        reject = columnFilter.IsMatch(column.Name);
                    }
                }

                if (!reject)
                    res[sortKey] = column;
                else
                    progress.OnProgress(1);
            }
            return res;
        }
        #endregion
    }
}
