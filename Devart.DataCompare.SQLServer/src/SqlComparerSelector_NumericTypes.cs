/*
 * Builds a new comparer instance for a numeric source and target type pair through a nested
 * switch, where SelectComparer's fixed-type path left the pair without a comparer. Only the Type
 * of each descriptor is read; the descriptors arrive by ref but nothing here assigns to them.
 * SelectComparer then runs Setup on whatever comes back and, for comparers derived from
 * SqlComparer_Number_Base, sets RoundFloats from the column pair's options. A null result leaves
 * the column pair with no comparer at all.
 */
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
  static partial class SqlComparerSelector
  {
    /// <summary>
    /// Picks a comparer for two numeric columns of possibly different types. The source type picks
    /// the outer case and the target type picks the inner one, so the comparer name reads source
    /// first, then target.
    /// </summary>
    static SqlValueComparer SelectNumericComparerWithConversion(bool choseEqualityComparer, ref SqlDataTypeDescriptor sourceTypeDesc, ref SqlDataTypeDescriptor targetTypeDesc)
    {
      // Pairs of the same type also show up here, because SelectComparer only calls this when no
      // fixed-type comparer was found. Equal types normally return earlier.
      switch (sourceTypeDesc.Type)
      {
        // The grid has ten source rows, and each row covers the same twelve target values folded
        // onto ten comparers, so a listed pair gets one of 100 distinct classes. Adding a numeric
        // type therefore needs a new outer case plus a new inner case in every existing row; any
        // row left out returns null for that target.
        case SqlDataType.Bit:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              // Every return builds a new instance, so each column pair owns its comparer, and the
              // Setup and RoundFloats that SelectComparer applies afterwards never touch another
              // pair's object.
              return new SqlComparer_Bit_Bit();
            case SqlDataType.TinyInt:
              return new SqlComparer_Bit_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_Bit_SmallInt();
            case SqlDataType.Integer:
              return new SqlComparer_Bit_Int();
            case SqlDataType.BigInt:
            // Timestamp is handled as BigInt on both the source and the target side across this
            // method.
            case SqlDataType.TimeStamp:
              return new SqlComparer_Bit_BigInt();
            case SqlDataType.SmallMoney:
              return new SqlComparer_Bit_SmallMoney();
            // Example: a Bit source against a Money target matches the outer Bit case and then
            // this inner case, giving SqlComparer_Bit_Money.
            case SqlDataType.Money:
              return new SqlComparer_Bit_Money();
            case SqlDataType.Numeric:
            // Numeric and Decimal are treated as one type in every row.
            case SqlDataType.Decimal:
              return new SqlComparer_Bit_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_Bit_Real();
            case SqlDataType.Float:
              return new SqlComparer_Bit_Float();
          }

          // Each break after an inner switch reaches the null at the end. This happens when the
          // target type has no case, which is how an unlisted numeric target comes out.
          break;
        case SqlDataType.TinyInt:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              return new SqlComparer_TinyInt_Bit();
            case SqlDataType.TinyInt:
              return new SqlComparer_TinyInt_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_TinyInt_SmallInt();
            case SqlDataType.Integer:
              return new SqlComparer_TinyInt_Int();
            case SqlDataType.BigInt:
            case SqlDataType.TimeStamp:
              return new SqlComparer_TinyInt_BigInt();
            case SqlDataType.SmallMoney:
              return new SqlComparer_TinyInt_SmallMoney();
            case SqlDataType.Money:
              return new SqlComparer_TinyInt_Money();
            // Listing Decimal before Numeric here, unlike the Bit row, changes nothing, since a C#
            // switch matches case labels by value and not by their order.
            case SqlDataType.Decimal:
            case SqlDataType.Numeric:
              return new SqlComparer_TinyInt_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_TinyInt_Real();
            case SqlDataType.Float:
              return new SqlComparer_TinyInt_Float();
          }

          break;
        case SqlDataType.SmallInt:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              return new SqlComparer_SmallInt_Bit();
            case SqlDataType.TinyInt:
              return new SqlComparer_SmallInt_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_SmallInt_SmallInt();
            // Direction matters: SmallInt source with Integer target gives
            // SqlComparer_SmallInt_Int here, while Integer source with SmallInt target gives
            // SqlComparer_Int_SmallInt in the Integer row. Swapping which column is the source
            // swaps the class.
            case SqlDataType.Integer:
              return new SqlComparer_SmallInt_Int();
            case SqlDataType.BigInt:
            case SqlDataType.TimeStamp:
              return new SqlComparer_SmallInt_BigInt();
            case SqlDataType.SmallMoney:
              return new SqlComparer_SmallInt_SmallMoney();
            case SqlDataType.Money:
              return new SqlComparer_SmallInt_Money();
            case SqlDataType.Decimal:
            case SqlDataType.Numeric:
              return new SqlComparer_SmallInt_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_SmallInt_Real();
            case SqlDataType.Float:
              return new SqlComparer_SmallInt_Float();
          }

          break;
        case SqlDataType.Integer:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              return new SqlComparer_Int_Bit();
            case SqlDataType.TinyInt:
              // This is the mirror of the SmallInt row's Integer case, so it must be kept in step
              // with that row when either comparer is changed or replaced.
              return new SqlComparer_Int_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_Int_SmallInt();
            case SqlDataType.Integer:
              return new SqlComparer_Int_Int();
            case SqlDataType.BigInt:
            case SqlDataType.TimeStamp:
              return new SqlComparer_Int_BigInt();
            case SqlDataType.SmallMoney:
              return new SqlComparer_Int_SmallMoney();
            case SqlDataType.Money:
              return new SqlComparer_Int_Money();
            case SqlDataType.Decimal:
            case SqlDataType.Numeric:
              return new SqlComparer_Int_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_Int_Real();
            case SqlDataType.Float:
              return new SqlComparer_Int_Float();
          }

          break;
        case SqlDataType.BigInt:
        // A Timestamp source gets the same comparers as a BigInt source.
        case SqlDataType.TimeStamp:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              return new SqlComparer_BigInt_Bit();
            case SqlDataType.TinyInt:
              return new SqlComparer_BigInt_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_BigInt_SmallInt();
            case SqlDataType.Integer:
              return new SqlComparer_BigInt_Int();
            // BigInt and TimeStamp are different SqlDataType values, so a BigInt source with a
            // TimeStamp target never goes through SelectFixedTypeComparer. If it reaches this
            // method, it gets SqlComparer_BigInt_BigInt even when an equality comparer was asked
            // for.
            case SqlDataType.BigInt:
            case SqlDataType.TimeStamp:
              return new SqlComparer_BigInt_BigInt();
            case SqlDataType.SmallMoney:
              return new SqlComparer_BigInt_SmallMoney();
            case SqlDataType.Money:
              return new SqlComparer_BigInt_Money();
            case SqlDataType.Decimal:
            case SqlDataType.Numeric:
              return new SqlComparer_BigInt_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_BigInt_Real();
            case SqlDataType.Float:
              return new SqlComparer_BigInt_Float();
          }

          break;
        case SqlDataType.SmallMoney:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              return new SqlComparer_SmallMoney_Bit();
            case SqlDataType.TinyInt:
              return new SqlComparer_SmallMoney_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_SmallMoney_SmallInt();
            case SqlDataType.Integer:
              return new SqlComparer_SmallMoney_Int();
            case SqlDataType.BigInt:
            case SqlDataType.TimeStamp:
              return new SqlComparer_SmallMoney_BigInt();
            // SmallMoney and Money also differ as SqlDataType values, so any comparer for such a
            // pair can only come from this grid. SmallMoney to Money gives
            // SqlComparer_SmallMoney_Money, and the reverse gives SqlComparer_Money_SmallMoney.
            case SqlDataType.SmallMoney:
              return new SqlComparer_SmallMoney_SmallMoney();
            case SqlDataType.Money:
              return new SqlComparer_SmallMoney_Money();
            case SqlDataType.Decimal:
            case SqlDataType.Numeric:
              return new SqlComparer_SmallMoney_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_SmallMoney_Real();
            case SqlDataType.Float:
              return new SqlComparer_SmallMoney_Float();
          }

          break;
        case SqlDataType.Money:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              return new SqlComparer_Money_Bit();
            case SqlDataType.TinyInt:
              return new SqlComparer_Money_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_Money_SmallInt();
            case SqlDataType.Integer:
              return new SqlComparer_Money_Int();
            case SqlDataType.BigInt:
            case SqlDataType.TimeStamp:
              return new SqlComparer_Money_BigInt();
            case SqlDataType.SmallMoney:
              return new SqlComparer_Money_SmallMoney();
            case SqlDataType.Money:
              return new SqlComparer_Money_Money();
            case SqlDataType.Decimal:
            case SqlDataType.Numeric:
              return new SqlComparer_Money_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_Money_Real();
            case SqlDataType.Float:
              return new SqlComparer_Money_Float();
          }

          break;
        // Example: a Numeric source against a Decimal target fails the equal-type test in
        // SelectComparer. It then matches this outer case and the inner Decimal case, giving
        // SqlComparer_Decimal_Decimal, the same class SelectFixedTypeComparer returns for two
        // Decimal columns.
        case SqlDataType.Decimal:
        case SqlDataType.Numeric:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              return new SqlComparer_Decimal_Bit();
            case SqlDataType.TinyInt:
              return new SqlComparer_Decimal_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_Decimal_SmallInt();
            case SqlDataType.Integer:
              return new SqlComparer_Decimal_Int();
            case SqlDataType.BigInt:
            case SqlDataType.TimeStamp:
              return new SqlComparer_Decimal_BigInt();
            case SqlDataType.SmallMoney:
              return new SqlComparer_Decimal_SmallMoney();
            case SqlDataType.Money:
              return new SqlComparer_Decimal_Money();
            case SqlDataType.Decimal:
            case SqlDataType.Numeric:
              return new SqlComparer_Decimal_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_Decimal_Real();
            case SqlDataType.Float:
              return new SqlComparer_Decimal_Float();
          }

          break;
        case SqlDataType.Real:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              return new SqlComparer_Real_Bit();
            case SqlDataType.TinyInt:
              return new SqlComparer_Real_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_Real_SmallInt();
            case SqlDataType.Integer:
              return new SqlComparer_Real_Int();
            case SqlDataType.BigInt:
            case SqlDataType.TimeStamp:
              return new SqlComparer_Real_BigInt();
            case SqlDataType.SmallMoney:
              return new SqlComparer_Real_SmallMoney();
            case SqlDataType.Money:
              return new SqlComparer_Real_Money();
            // A Real source against either Decimal or Numeric gives the same
            // SqlComparer_Real_Decimal, so the precision and scale in the descriptors play no part
            // in the choice here.
            case SqlDataType.Decimal:
            case SqlDataType.Numeric:
              return new SqlComparer_Real_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_Real_Real();
            case SqlDataType.Float:
              // A Real source with a Float target returns SqlComparer_Real_Float, like every
              // other row here whose comparer name starts with the source type.
              return new SqlComparer_Real_Float();
          }

          break;
        // The Float row has the same twelve targets as the Real row, differing only in the class
        // prefix, so a Float and Real pair gives Float_Real or Real_Float depending on which
        // column is the source.
        case SqlDataType.Float:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Bit:
              return new SqlComparer_Float_Bit();
            case SqlDataType.TinyInt:
              return new SqlComparer_Float_TinyInt();
            case SqlDataType.SmallInt:
              return new SqlComparer_Float_SmallInt();
            case SqlDataType.Integer:
              return new SqlComparer_Float_Int();
            case SqlDataType.BigInt:
            case SqlDataType.TimeStamp:
              return new SqlComparer_Float_BigInt();
            case SqlDataType.SmallMoney:
              return new SqlComparer_Float_SmallMoney();
            case SqlDataType.Money:
              return new SqlComparer_Float_Money();
            case SqlDataType.Decimal:
            case SqlDataType.Numeric:
              return new SqlComparer_Float_Decimal();
            case SqlDataType.Real:
              return new SqlComparer_Float_Real();
            case SqlDataType.Float:
              return new SqlComparer_Float_Float();
          }

          // Reached when a Float source has a target outside the twelve listed values, which leads
          // to the null at the end.
          break;
      }
	  
	  // Null means SelectComparer leaves the pair without a comparer.
	  return null;
    }
  }
}
