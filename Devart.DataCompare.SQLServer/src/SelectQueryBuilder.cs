using System.Collections.Generic;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Builds the SELECT of each side of a table pair. The select list follows the compared column
  /// pairs in their order, with as many reader columns per pair as its value serializer reads;
  /// the key columns, which come first, are ordered the same way on both sides so the rows can be
  /// merged.
  /// </summary>
  internal static class SelectQueryBuilder
  {
    internal static void BuildQueries(SqlTablePair tablePair, List<IPair> keyIndexColumns, bool sourceTablePairIsPreferable, out TableDescriptor sourceQuery, out TableDescriptor targetQuery)
    {
      SqlDataCompareOptionsStorage options = tablePair.Owner.OptionsStorage;

      // A key index chosen for the pair gives the key sort orders and is the index the rows are
      // read through.
      SqlIndexPair keyIndexPair = null;
      string keyIndexName = options.KeyIndex.GetLocalOrDefault(tablePair);
      if (!string.IsNullOrEmpty(keyIndexName) && keyIndexName != tablePair.InvalidKeyIndex)
        keyIndexPair = tablePair.IndexMapping[keyIndexName];

      sourceQuery = CreateQuery(tablePair.Source, keyIndexPair == null ? null : keyIndexPair.Source, options.SourceWhereClause.Get(tablePair));
      targetQuery = CreateQuery(tablePair.Target, keyIndexPair == null ? null : keyIndexPair.Target, options.TargetWhereClause.Get(tablePair));

      for (int i = 0; i < keyIndexColumns.Count; i++)
      {
        SqlColumnPair columnPair = (SqlColumnPair)keyIndexColumns[i];
        bool isKey = options.IsKey.GetLocalOrDefault(columnPair);
        SortOrder order = SortOrder.NotApplicable;
        string collation = null;
        if (isKey)
        {
          order = GetKeyOrder(keyIndexPair, columnPair);
          // Text keys of both sides are ordered by one collation, the one of the side whose order
          // the server can keep, and the comparer compares by the same collation.
          if (SqlDataTypeConversion.GetDataTypeGroup(columnPair.ResultSourceType.Type) == SqlDataTypeGroup.Textual &&
            columnPair.ResultSourceType.Collation != columnPair.ResultTargetType.Collation)
          {
            collation = sourceTablePairIsPreferable ? columnPair.ResultSourceType.Collation : columnPair.ResultTargetType.Collation;
            columnPair.SelectedCollation = collation;
          }
        }
        AddColumns(sourceQuery, columnPair.Source, columnPair.ResultSourceType, isKey, order, collation);
        AddColumns(targetQuery, columnPair.Target, columnPair.ResultTargetType, isKey, order, collation);
      }
    }

    private static TableDescriptor CreateQuery(IDbTableEntity table, SqlIndex keyIndex, string restriction)
    {
      string name = table is SchemaObject
        ? SqlIdentifier.Quote(((SchemaObject)table).GetSchemaName()) + "." + SqlIdentifier.Quote(table.Name)
        : SqlIdentifier.Quote(table.Name);
      TableDescriptor query = new TableDescriptor(name, table, keyIndex, null);
      query.Restriction = restriction;
      return query;
    }

    private static SortOrder GetKeyOrder(SqlIndexPair keyIndexPair, SqlColumnPair columnPair)
    {
      if (keyIndexPair != null)
      {
        foreach (IDbEntity entity in (IEnumerable<IDbEntity>)keyIndexPair.Target.Columns)
        {
          IndexColumn indexColumn = (IndexColumn)entity;
          if (indexColumn.Column == columnPair.Target && indexColumn.SortOrder != SortOrder.NotApplicable)
            return indexColumn.SortOrder;
        }
      }
      return SortOrder.Ascending;
    }

    /// <summary>
    /// Adds the reader columns of one column in the order its value serializer reads them: the
    /// six sql_variant properties and value, the length and value of xml, the checksum and value
    /// of an unbounded key, or just the value.
    /// </summary>
    private static void AddColumns(TableDescriptor query, SqlColumn column, SqlDataTypeDescriptor type, bool isKey, SortOrder order, string collation)
    {
      string name = SqlIdentifier.Quote(column.Name);
      SqlDataTypeGroup group = SqlDataTypeConversion.GetDataTypeGroup(type.Type);
      if (type.Type == SqlDataType.Variant)
      {
        AddColumn(query, name, column, SelectColumnTypes.VariantBaseType, SortOrder.NotApplicable, null);
        AddColumn(query, name, column, SelectColumnTypes.VariantPrecision, SortOrder.NotApplicable, null);
        AddColumn(query, name, column, SelectColumnTypes.VariantScale, SortOrder.NotApplicable, null);
        AddColumn(query, name, column, SelectColumnTypes.VariantMaxLength, SortOrder.NotApplicable, null);
        AddColumn(query, name, column, SelectColumnTypes.VariantCollation, SortOrder.NotApplicable, null);
      }
      else if (type.Type == SqlDataType.XML)
      {
        AddColumn(query, name, column, SelectColumnTypes.BinaryLength, SortOrder.NotApplicable, null);
      }
      else if (isKey && type.MaxBytes >= int.MaxValue && (group == SqlDataTypeGroup.Textual || group == SqlDataTypeGroup.Binary))
      {
        // The checksum is selected and ordered by as an expression of its own.
        AddColumn(query, "BINARY_CHECKSUM(" + name + ")", column, SelectColumnTypes.Data, order, null);
        order = SortOrder.NotApplicable;
      }
      ColumnSortSpec value = AddColumn(query, name, column, SelectColumnTypes.Data, order, collation);
      if (order != SortOrder.NotApplicable && type.MaxBytes < int.MaxValue)
        value.MaxLength = (int)type.MaxBytes;
    }

    private static ColumnSortSpec AddColumn(TableDescriptor query, string name, SqlColumn column, int type, SortOrder order, string collation)
    {
      ColumnSortSpec result = new ColumnSortSpec(name, column, query.Columns.Count, order, null, -1L, null);
      result.Type = type;
      result.Collate = collation;
      query.Columns.Add(result);
      return result;
    }
  }
}
