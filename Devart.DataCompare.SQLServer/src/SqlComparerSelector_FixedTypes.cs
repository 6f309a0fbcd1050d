using System;

using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
  // iodoc_begin_docset
  /// <summary>
  /// Static class SqlComparerSelector contains the SelectComparer method.
  /// </summary>
  /// <remarks>
  /// <para>
  /// The SelectComparer method serves for the selection of values comparer
  /// depending on SQL Server data type parameters and comparison features.
  /// </para>
  /// </remarks>
  /// <seealso cref="SqlColumn">
  /// <para>
  /// Values comparer is selected depending on data type of localized and remote
  /// columns. Values can be compared only with the specified columns.
  /// </para>
  /// </seealso>
  static partial class SqlComparerSelector
  {
    // iodoc_end_docset
    /// <summary>
    /// Selects the values comparer for the pair of columns.
    /// </summary>
    /// <param name="columnPair">The pair of compared columns.</param>
    /// <param name="isKey">Specifies whether the value can be a key.</param>
    /// <param name="choseEqualityComparer">Specifies whether an equality comparer
    /// should be chosen.</param>
    /// <returns>
    /// Returns values comparer or null value.
    /// </returns>
    internal static SqlValueComparer SelectComparer(SqlColumnPair columnPair, bool isKey, bool choseEqualityComparer, ref SqlDataTypeDescriptor sourceTypeDesc, ref SqlDataTypeDescriptor targetTypeDesc)
    {
      SqlValueComparer comparer = null;
      // Variant on either side wins over every other rule, even when the other column has a fixed
      // type.
      if (sourceTypeDesc.Type == SqlDataType.Variant || targetTypeDesc.Type == SqlDataType.Variant)
        comparer = new SqlComparer_Variant();
      else if (sourceTypeDesc.Type == targetTypeDesc.Type)
        comparer = SelectFixedTypeComparer(isKey, choseEqualityComparer, sourceTypeDesc.Type);

      // No comparer is chosen yet for types that differ or that SelectFixedTypeComparer does not
      // handle. In that case the pair is matched by type group.
      if (comparer == null)
      {
        SqlDataTypeGroup sourceGroup = SqlDataTypeConversion.GetDataTypeGroup(sourceTypeDesc.Type);
        SqlDataTypeGroup targetGroup = SqlDataTypeConversion.GetDataTypeGroup(targetTypeDesc.Type);
        if (sourceGroup == targetGroup)
        {
          switch (sourceGroup)
          {
            case SqlDataTypeGroup.Textual:
              // When MaxBytes reaches int.MaxValue, the key column is treated as unbounded and
              // compared by checksum. Only the source size is checked.
              if (isKey && sourceTypeDesc.MaxBytes >= int.MaxValue)
                comparer = new SqlComparer_Checksum();
              else
                comparer = new SqlComparer_Char();
              break;
            case SqlDataTypeGroup.Binary:
              // The same rule as for text: unbounded binary keys are compared by checksum.
              if (isKey && sourceTypeDesc.MaxBytes >= int.MaxValue)
                comparer = new SqlComparer_Checksum();
              else
                comparer = new SqlComparer_Binary();
              break;
            case SqlDataTypeGroup.Numeric:
              // choseEqualityComparer is passed on, but the numeric selector never reads it. Mixed
              // numeric pairs always get ordering comparers.
              comparer = SelectNumericComparerWithConversion(choseEqualityComparer, ref sourceTypeDesc, ref targetTypeDesc);
              break;
            case SqlDataTypeGroup.DateTime:
              comparer = SelectDateTimeComparerWithConversion(choseEqualityComparer, ref sourceTypeDesc, ref targetTypeDesc);
              break;
          }
        }
        else if (sourceGroup == SqlDataTypeGroup.XML && targetGroup == SqlDataTypeGroup.Textual)
          comparer = new SqlComparer_XML_Char_Equality();
        else if (sourceGroup == SqlDataTypeGroup.Textual && targetGroup == SqlDataTypeGroup.XML)
          comparer = new SqlComparer_Char_XML_Equality();
        else if (sourceGroup == SqlDataTypeGroup.Textual && targetGroup == SqlDataTypeGroup.GUID)
          comparer = new SqlComparer_Char_GUID_Equality();
        else if (sourceGroup == SqlDataTypeGroup.GUID && targetGroup == SqlDataTypeGroup.Textual)
          comparer = new SqlComparer_GUID_Char_Equality();
      }

      // Setup runs after selection on any comparer that derives from SqlValueComparer, whichever
      // branch made it. The descriptors are passed by ref, so Setup may change them.
      SqlValueComparer valueComparer = comparer as SqlValueComparer;
      if (valueComparer != null)
        valueComparer.Setup(isKey, choseEqualityComparer, columnPair, ref sourceTypeDesc, ref targetTypeDesc);

      // Every comparer that derives from SqlComparer_Number_Base reads RoundFloats from the
      // options of this column pair. The setting is applied after Setup.
      SqlComparer_Number_Base numberComparer = comparer as SqlComparer_Number_Base;
      if (numberComparer != null)
        numberComparer.RoundFloats = columnPair.Owner.OptionsStorage.RoundFloats.Get(columnPair);

      // The result may be null when no comparer fits the two types, so callers have to check it.
      return comparer;
    }

    /// <summary>
    /// It serves for selection of the comparer depending on the fixed types.
    /// </summary>
    /// <param name="isKey">Specifies whether the value can be a key.</param>
    /// <param name="choseEqualityComparer">Specifies whether will the comparer
    /// be chosen on the basis of IEquatable interface and whether will it be used
    /// afterwards for comparison of key values.</param>
    /// <remarks>
    /// The method check whether is the specified data type fixed. If yes
    /// value comparer is selected regardless to the type of remote column 
    /// which is compared with the local one.
    /// </remarks>
    /// <returns>
    /// Returns values comparer or null value.
    /// </returns>
    static SqlValueComparer SelectFixedTypeComparer(bool isKey, bool choseEqualityComparer, SqlDataType dataType)
    {
      // This method only runs when both columns have the same SqlDataType, so each case picks one
      // comparer for that type.
      switch (dataType)
      {
        case SqlDataType.Bit:
          return choseEqualityComparer ?
            new SqlComparer_Bit_Bit_Equality() : (SqlValueComparer)new SqlComparer_Bit_Bit();
        case SqlDataType.TinyInt:
          return choseEqualityComparer ?
            new SqlComparer_TinyInt_TinyInt_Equality() : (SqlValueComparer)new SqlComparer_TinyInt_TinyInt();
        case SqlDataType.SmallInt:
          return choseEqualityComparer ?
            new SqlComparer_SmallInt_SmallInt_Equality() : (SqlValueComparer)new SqlComparer_SmallInt_SmallInt();
        case SqlDataType.Integer:
          return choseEqualityComparer ?
            new SqlComparer_Int_Int_Equality() : (SqlValueComparer)new SqlComparer_Int_Int();
        case SqlDataType.BigInt:
        // Timestamp uses the same 64-bit comparers as BigInt.
        case SqlDataType.TimeStamp:
          return choseEqualityComparer ?
            new SqlComparer_BigInt_BigInt_Equality() : (SqlValueComparer)new SqlComparer_BigInt_BigInt();
        case SqlDataType.Real:
          return choseEqualityComparer ?
            new SqlComparer_Real_Real_Equality() : (SqlValueComparer)new SqlComparer_Real_Real();
        case SqlDataType.Float:
          return choseEqualityComparer ?
            new SqlComparer_Float_Float_Equality() : (SqlValueComparer)new SqlComparer_Float_Float();
        case SqlDataType.SmallMoney:
          return choseEqualityComparer ?
            new SqlComparer_SmallMoney_SmallMoney_Equality() : (SqlValueComparer)new SqlComparer_SmallMoney_SmallMoney();
        case SqlDataType.Money:
          return choseEqualityComparer ?
            new SqlComparer_Money_Money_Equality() : (SqlValueComparer)new SqlComparer_Money_Money();
        case SqlDataType.Numeric:
        // Numeric and Decimal always get the ordering comparer, even when choseEqualityComparer is
        // set.
        case SqlDataType.Decimal:
          return new SqlComparer_Decimal_Decimal();
        case SqlDataType.UniqueIdentifier:
          // When an equality comparer is wanted, the GUID comparer also depends on the process
          // word size: IntPtr.Size of 8 picks the x64 variant.
          return choseEqualityComparer ?
            System.IntPtr.Size == 8 ? new SqlComparer_Guid_Guid_Equality_x64() : (SqlValueComparer)new SqlComparer_Guid_Guid_Equality() : new SqlComparer_Guid_Guid();
        case SqlDataType.Time:
          return choseEqualityComparer ?
            new SqlComparer_Time_Time_Equality() : (SqlValueComparer)new SqlComparer_Time_Time();
        // The four date types share one comparer when both sides have the same type.
        case SqlDataType.DateTime:
        case SqlDataType.SmallDateTime:
        case SqlDataType.DateTime2:
        case SqlDataType.Date:
          return choseEqualityComparer ?
            new SqlComparer_DateTime_DateTime_Equality() : (SqlValueComparer)new SqlComparer_DateTime_DateTime();
        case SqlDataType.DateTimeOffset:
          return choseEqualityComparer ?
           new SqlComparer_DateTimeOffset_DateTimeOffset_Equality() : (SqlValueComparer)new SqlComparer_DateTimeOffset_DateTimeOffset();
        case SqlDataType.XML:
          // XML has only an equality comparer and cannot be ordered, so it is rejected as a key.
          if (isKey)
            throw new InvalidOperationException("An XML column cannot be a comparison key.");
          return new SqlComparer_XML_XML_Equality();
        default:
          // Null makes SelectComparer fall back to matching by type group, for example for text
          // and binary types.
          return null; //should be null
      }
    }
  }
}
