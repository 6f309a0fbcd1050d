using System;
using Devart.Compare;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Provides a comparison between columns of a pair of compare tables.
    /// </summary>
    public sealed class SqlColumnPair : EntityPair<SqlColumn>
    {
        #region Member variables...

        private ColumnPairWarnings warnings;

        #endregion

        #region Internal state

        /// <summary>
        /// Original data type of source column.
        /// </summary>
        internal SqlDataTypeDescriptor OrigSourceType;

        /// <summary>
        /// Original data type of target column.
        /// </summary>
        internal SqlDataTypeDescriptor OrigTargetType;

        /// <summary>
        /// Derived data type of source column.
        /// </summary>
        internal SqlDataTypeDescriptor ResultSourceType;

        /// <summary>
        /// Derived data type of target column.
        /// </summary>
        internal SqlDataTypeDescriptor ResultTargetType;

        /// <summary>
        /// The selected COLLATION.
        /// </summary>
        internal string SelectedCollation;

        /// <summary>
        /// If true, the source set requires re-sorting after CAST to target type.
        /// </summary>
        internal bool SourceReSortRequired;

        /// <summary>
        /// If true, the target set requires re-sorting after CAST to source type.
        /// </summary>
        internal bool TargetReSortRequired;

        #endregion

        #region .ctors ...

        /// <summary>
        /// Copies the warnings and derived types from an existing pair so that the new owner does
        /// not have to compute them again.
        /// </summary>
        internal SqlColumnPair(SqlColumnMapping owner, SqlColumn source, SqlColumn target)
            : base(owner, source, target)
        {
        }

        internal SqlColumnPair(SqlColumnMapping owner, SqlColumnPair pair)
            : base(owner, pair)
        {
            this.warnings = pair.warnings;

            this.OrigSourceType = pair.OrigSourceType;
            this.OrigTargetType = pair.OrigTargetType;
            this.ResultSourceType = pair.ResultSourceType;
            this.ResultTargetType = pair.ResultTargetType;
        }

        #endregion

        #region Public interface ...

        /// <summary>
        /// Gets or sets data compare mapping that owns the current pair.
        /// </summary>
        public new SqlColumnMapping Owner
        {
            get { return (SqlColumnMapping)owner; }
            internal set { owner = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the pair can be picked for a sort operation.
        /// </summary>
        public bool CanBeComparisonKey
        {
            // A pair qualifies as a sort key only when every check in GetComparisonKeyError
            // passes.
            get { return GetComparisonKeyError() == ComparisonKeyErrors.None; }
        }

        /// <summary>
        /// Gets a reason why the column cannot be used during merge sort operation.
        /// </summary>
        public ComparisonKeyErrors GetComparisonKeyError()
        {
            if ((warnings & ColumnPairWarnings.IncompatibleDataTypes) != 0)
                return ComparisonKeyErrors.IncompatibleDataTypes;

            // If the data types of either column are not loaded, the pair is assumed invalid.
            if (!AreColumnsReady)
                return ComparisonKeyErrors.InvalidModel;

            // Check FILESTREAM data type.
            if (Source.IsFileStream || Target.IsFileStream)
                return ComparisonKeyErrors.FilestreamsNotSortable;

            // The derived result types are compared, not the original types, because both sides
            // are sorted after any CAST.
            SqlDataType sourceType = ResultSourceType.Type;
            SqlDataType targetType = ResultTargetType.Type;

            // Check XML data type.
            if (sourceType == SqlDataType.XML || targetType == SqlDataType.XML)
                return ComparisonKeyErrors.XmlNotSortable;

            // Check sort group.
            SqlDataTypeGroup sourceGroup = SqlDataTypeConversion.GetDataTypeGroup(sourceType);
            SqlDataTypeGroup targetGroup = SqlDataTypeConversion.GetDataTypeGroup(targetType);

            // Values from different type groups do not share one sort order, so a merge over them
            // would fail.
            if (sourceGroup != targetGroup)
                return ComparisonKeyErrors.DifferentSortGroups;

            // Check large data type.
            bool sourceLarge = ResultSourceType.MaxBytes >= int.MaxValue;
            bool targetLarge = ResultTargetType.MaxBytes >= int.MaxValue;

            // MAX types are compared differently from bounded ones, so both sides must be MAX or
            // neither.
            if (sourceLarge != targetLarge)
                return ComparisonKeyErrors.OneLargeAnotherNot;

            if (sourceLarge && sourceGroup == SqlDataTypeGroup.Textual)
            {
                bool sourceIsUnicode = SqlDataTypeConversion.IsUnicode(sourceType);
                bool targetIsUnicode = SqlDataTypeConversion.IsUnicode(targetType);

                if (sourceIsUnicode != targetIsUnicode)
                    return ComparisonKeyErrors.LargeDifferentEncodings;

                // For non-Unicode MAX text the order depends on the code page, so both collations
                // must map to the same character set.
                if (!sourceIsUnicode)
                {
                    Collation sourceColl = Collation.GetOrCreate(ResultSourceType.Collation);
                    Collation targetColl = Collation.GetOrCreate(ResultTargetType.Collation);

                    if (sourceColl.CodePage != targetColl.CodePage)
                        return ComparisonKeyErrors.LargeDifferentCharSets;
                }
            }

            return ComparisonKeyErrors.None;
        }

        /// <summary>
        /// Gets warnings associated with the pair.
        /// </summary>
        public ColumnPairWarnings Warnings
        {
            get { return warnings; }
        }

        /// <summary>
        /// Updates warnings associated with the pair.
        /// </summary>
        public ColumnPairWarnings UpdateWarnings()
        {
            // Until both columns have loaded BaseDataType, no warnings are kept.
            if (AreColumnsReady)
                warnings = SqlDataTypeConversion.GetWarnings(Source, Target, Owner.OptionsStorage, this);
            else
                warnings = ColumnPairWarnings.None;

            return warnings;
        }

        internal bool AreColumnsReady
        {
            get { return Source.IsPartAvailable("BaseDataType") && Target.IsPartAvailable("BaseDataType"); }
        }

        #endregion
    }
}
