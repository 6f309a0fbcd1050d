/*
 * Picks a value comparer for two date/time column types, switching first on the source type and
 * then on the target type. SelectComparer calls it when both types fall in the date/time group and
 * no fixed-type comparer was chosen. SelectComparer then calls Setup on whatever comes back. A
 * null result means the pair has no comparer.
 */
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
  static partial class SqlComparerSelector
  {
    /// <summary>
    /// Only the Type of each descriptor is read here; the descriptors are passed by ref to match
    /// SelectComparer's signature.
    /// </summary>
    static SqlValueComparer SelectDateTimeComparerWithConversion(bool choseEqualityComparer, ref SqlDataTypeDescriptor sourceTypeDesc, ref SqlDataTypeDescriptor targetTypeDesc)
    {
      switch (sourceTypeDesc.Type)
      {
        case SqlDataType.Time:
          // A Time source pairs only with a Time target. A Time source with any other target
          // leaves this switch and returns null.
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Time:
              return new SqlComparer_Time_Time();
          }
          break;
        case SqlDataType.Date:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.SmallDateTime:
            case SqlDataType.DateTime:
              // The mapping is not symmetric: Date against SmallDateTime or DateTime gets the
              // _Incompatibility variant, while SmallDateTime against Date gets the plain
              // comparer.
              return new SqlComparer_DateTime_DateTime_Incompatibility();
            case SqlDataType.Date:
            case SqlDataType.DateTime2:
              return new SqlComparer_DateTime_DateTime();
            case SqlDataType.DateTimeOffset:
              return new SqlComparer_DateTime_DateTimeOffset();
          }
          break;
        case SqlDataType.SmallDateTime:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.Date:
            case SqlDataType.DateTime:
            case SqlDataType.DateTime2:
            case SqlDataType.SmallDateTime:
              return new SqlComparer_DateTime_DateTime();
            case SqlDataType.DateTimeOffset:
              return new SqlComparer_DateTime_DateTimeOffset();
            case SqlDataType.Time:
              // A Time target gets a comparer only when choseEqualityComparer is true. Otherwise
              // null is returned, so SelectComparer skips Setup and returns null.
              return choseEqualityComparer ? new SqlComparer_DateTime_Time_Equality() : null;
          }
          break;
        case SqlDataType.DateTime:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.SmallDateTime:
              return new SqlComparer_DateTime_DateTime_Incompatibility();
            case SqlDataType.Date:
            case SqlDataType.DateTime2:
            case SqlDataType.DateTime:
              return new SqlComparer_DateTime_DateTime();
            case SqlDataType.DateTimeOffset:
              return new SqlComparer_DateTime_DateTimeOffset();
            case SqlDataType.Time:
              return choseEqualityComparer ? new SqlComparer_DateTime_Time_Equality() : null;
          }
          break;
        case SqlDataType.DateTime2:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.DateTime2:
              return new SqlComparer_DateTime_DateTime();
            case SqlDataType.Date:
            case SqlDataType.DateTime:
            case SqlDataType.SmallDateTime:
              return new SqlComparer_DateTime_DateTime_Incompatibility();
            case SqlDataType.DateTimeOffset:
              return new SqlComparer_DateTime_DateTimeOffset();
            case SqlDataType.Time:
              return choseEqualityComparer ? new SqlComparer_DateTime_Time_Equality() : null;
          }
          break;
        case SqlDataType.DateTimeOffset:
          switch (targetTypeDesc.Type)
          {
            case SqlDataType.DateTime2:
              // DateTime2 is the only non-offset target that gets the plain comparer from a
              // DateTimeOffset source. Date, DateTime and SmallDateTime get the _Incompatibility
              // variant.
              return new SqlComparer_DateTimeOffset_DateTime();
            case SqlDataType.Date:
            case SqlDataType.DateTime:
            case SqlDataType.SmallDateTime:
              return new SqlComparer_DateTimeOffset_DateTime_Incompatibility();
            case SqlDataType.DateTimeOffset:
              return new SqlComparer_DateTimeOffset_DateTimeOffset();
            case SqlDataType.Time:
              return choseEqualityComparer ? new SqlComparer_DateTimeOffset_Time_Equality() : null;
          }
          break;
      }
	  
	  // Reached by any unlisted pair, such as a Date source with a Time target.
	  return null;
    }
  }
}
