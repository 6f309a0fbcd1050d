/*
 * Represents a paired source and target table entity that owns its own column and index mappings
 * and computes warnings at table level. UpdateWarnings refreshes the warnings of each column pair
 * and counts the comparable columns. It then decides whether a comparison key exists, either from
 * a chosen key index whose columns must line up with column pairs or from column pairs flagged
 * IsKey. A key index found invalid is cleared from the options and kept in InvalidKeyIndex for the
 * latest call.
 */
using System;
using System.Collections.Generic;

using Devart.Compare;
using Devart.DataCompare.SQLServer;
using Devart.DbEntities;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Represents a pair of tables,
    /// which was built by <see cref="SqlTableMapping"/> instance.
    /// </summary>
    public sealed class SqlTablePair : EntityPair<IDbTableEntity>
    {
        #region Fields

        private SqlColumnMapping columnMapping;
        private SqlIndexMapping indexMapping;
        private TablePairWarnings warnings;
        private string invalidKeyIndex;

        #endregion

        #region Constructors

        internal SqlTablePair(SqlTableMapping owner, IDbTableEntity source, IDbTableEntity target)
            : base(owner, source, target)
        {
            this.columnMapping = new SqlColumnMapping(owner.OptionsStorage, this);
            this.indexMapping = new SqlIndexMapping(owner.OptionsStorage, this);
        }

        /// <summary>
        /// Takes over the other pair's warnings but creates new column and index mapping objects
        /// rather than sharing the other pair's.
        /// </summary>
        internal SqlTablePair(SqlTableMapping owner, SqlTablePair pair)
            : base(owner, pair)
        {
            this.warnings = pair.warnings;

            this.columnMapping = new SqlColumnMapping(owner.OptionsStorage, this);
            this.indexMapping = new SqlIndexMapping(owner.OptionsStorage, this);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a reference to the owner <see cref="SqlTableMapping"/>.
        /// </summary>
        public new SqlTableMapping Owner
        {
            get { return (SqlTableMapping)base.owner; }
            internal set { base.owner = value; }
        }

        /// <summary>
        /// Gets a <see cref="SqlColumnMapping"/> instance
        /// with mapping of table columns.
        /// </summary>
        public SqlColumnMapping ColumnMapping
        {
            get { return this.columnMapping; }
        }

        /// <summary>
        /// Gets a <see cref="SqlIndexMapping"/> instance
        /// with mapping of table indexes.
        /// </summary>
        public SqlIndexMapping IndexMapping
        {
            get { return this.indexMapping; }
        }

        /// <summary>
        /// Contains a set of warnings for the pair.
        /// </summary>
        public TablePairWarnings Warnings
        {
            get { return this.warnings; }
        }

        #endregion

        #region Internal Properties

        internal bool AreTablesReady
        {
            // True only when the "Columns" part is available on both the source and the target.
            // Until then, UpdateWarnings reports None without inspecting any columns.
            get { return this.Source.IsPartAvailable("Columns") && this.Target.IsPartAvailable("Columns"); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes the value of the <see cref="Warnings"/> property.
        /// </summary>
        public TablePairWarnings UpdateWarnings()
        {
            // Reset on every call, so InvalidKeyIndex only reflects the most recent run.
            this.invalidKeyIndex = null;

            if (!AreTablesReady)
            {
                this.warnings = TablePairWarnings.None;
                return this.warnings;
            }

            bool comparisonKey = false;
            int compareColumnCount = 0;

            this.warnings = TablePairWarnings.None;

            var options = this.Owner.OptionsStorage;
            string keyIndex = options.KeyIndex.GetLocalOrDefault(this);
            bool hasKeyIndex = !string.IsNullOrEmpty(keyIndex);

            Dictionary<SqlColumn, SqlColumn> keyIndexColumns = null;
            bool invalidIndex = false;
            if (hasKeyIndex)
            {
                var indexPair = this.IndexMapping[keyIndex];
                if (indexPair == null)
                    invalidIndex = true;
                else
                {
                    var sourceIndex = indexPair.Source;
                    var targetIndex = indexPair.Target;
                    keyIndexColumns = new Dictionary<SqlColumn, SqlColumn>();
                    // Walks both index column lists in step, skipping computed columns and columns
                    // whose sort order is NotApplicable. The n-th eligible source column is paired
                    // with the n-th eligible target column.
                    for (int si = 0, ti = 0;
                        si < sourceIndex.Columns.Count && ti < targetIndex.Columns.Count;
                        si++, ti++)
                    {
                        IndexColumn scol = (IndexColumn)sourceIndex.Columns[si];
                        while (scol.Column.IsComputed || scol.SortOrder == Devart.DbEntities.SortOrder.NotApplicable)
                            scol = (IndexColumn)sourceIndex.Columns[++si];
                        IndexColumn tcol = (IndexColumn)targetIndex.Columns[ti];
                        while (tcol.Column.IsComputed || tcol.SortOrder == Devart.DbEntities.SortOrder.NotApplicable)
                            tcol = (IndexColumn)targetIndex.Columns[++ti];

                        keyIndexColumns.Add(scol.Column, tcol.Column);
                    }
                }
            }

            int keyIndexCount = 0;
            Option<bool> isKey = options.IsKey;
            Option<bool> compare = options.Compare;
            for (int i = 0; i < this.ColumnMapping.Count; i++)
            {
                var columnPair = this.ColumnMapping[i];
                columnPair.UpdateWarnings();
                // Only column pairs without IncompatibleDataTypes count as comparable or take part
                // in the key checks.
                if ((columnPair.Warnings & ColumnPairWarnings.IncompatibleDataTypes) == 0)
                {
                    compareColumnCount++;

                    SqlColumn targetColumn;
                    if (!invalidIndex && keyIndexColumns != null && keyIndexColumns.TryGetValue(columnPair.Source, out targetColumn))
                    {
                        keyIndexCount++;
                        // The key index becomes invalid when the target it maps this source to is
                        // not the column pair's own target, or when the column pair is excluded
                        // from comparison.
                        if (targetColumn != columnPair.Target || !compare.GetLocalOrDefault(columnPair))
                        {
                            invalidIndex = true;
                        }
                    }
                    // Columns flagged IsKey are used only when no key index is chosen.
                    if (!hasKeyIndex && isKey.GetLocalOrDefault(columnPair) && columnPair.CanBeComparisonKey)
                    {
                        comparisonKey = true;
                    }
                }
            }
            // Every index column pair must have been met among the comparable column pairs. For
            // example, 2 index pairs but only 1 match makes the index invalid.
            if (!invalidIndex && hasKeyIndex && keyIndexCount != keyIndexColumns.Count)
            {
                invalidIndex = true;
            }

            if (invalidIndex)
            {
                comparisonKey = false;
                this.invalidKeyIndex = keyIndex;
                // The key index option for this pair is removed, so the next call falls back to
                // IsKey columns.
                options.KeyIndex.Clear(this);
            }
            else
            {
                if (hasKeyIndex)
                    comparisonKey = true;
            }

            // Warnings are assigned rather than combined, so NoColumnsToCompare hides
            // NoComparisonKey.
            if (compareColumnCount == 0)
            {
                this.warnings = TablePairWarnings.NoColumnsToCompare;
            }
            else
            {
                if (!comparisonKey)
                    this.warnings = TablePairWarnings.NoComparisonKey;
            }

            return this.warnings;
        }

        internal string InvalidKeyIndex
        {
            get { return this.invalidKeyIndex; }
        }

        #endregion
    }
}
