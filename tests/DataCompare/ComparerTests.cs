/*
 * These tests check which value comparer SqlComparerSelector picks for a pair of source and target
 * column types, and what that comparer returns when it is bound to raw values. Select builds the
 * two type descriptors and asks for either an ordering comparer or, when equality is set, an
 * equality-only one. Compare binds the addresses of two unmanaged values as record pointers at
 * offset zero, then calls Compare. AssertOrder checks a smaller, an equal and a larger source
 * against one target. The mixed-type cases also check that a source outside the target's range is
 * flagged Incompatible as well as Less or Greater.
 */
using System;
using System.Data.SqlTypes;
using Devart.DataCompare.SQLServer;
using Devart.DbEntities.SQLServer;
using Xunit;

namespace Tests.DataCompare
{
  /// <summary>
  /// The comparer chosen for a pair of column types, and its answer on equal, smaller and larger
  /// source values. The values are laid out as the serializers store them in a record.
  /// </summary>
  public class ComparerTests
  {
    /// <summary>
    /// Precision and scale default to zero, and only the decimal cases set them. The two flags
    /// passed to SelectComparer are always each other's negation.
    /// </summary>
    private static SqlValueComparer Select(SqlDataType source, SqlDataType target, bool equality = false, int sourcePrecision = 0, int sourceScale = 0, int targetPrecision = 0, int targetScale = 0)
    {
      // These are locals rather than inline expressions because SelectComparer takes the
      // descriptors by ref.
      SqlDataTypeDescriptor sourceType = new SqlDataTypeDescriptor { Type = source, Precision = sourcePrecision, Scale = sourceScale };
      SqlDataTypeDescriptor targetType = new SqlDataTypeDescriptor { Type = target, Precision = targetPrecision, Scale = targetScale };
      // None of the comparers used here reads options of the column pair.
      return SqlComparerSelector.SelectComparer(null, !equality, equality, ref sourceType, ref targetType);
    }

    private static unsafe ValueCompareResult Compare<TSource, TTarget>(SqlValueComparer comparer, TSource source, TTarget target)
      where TSource : unmanaged
      where TTarget : unmanaged
    {
      // The pointers refer to this method's own copies of the parameters, so they stay valid only
      // until it returns. That is why Bind and Compare both run inside this call. Both values are
      // read from offset zero, and no merge context is bound here.
      comparer.Bind(null, (byte*)&source, (byte*)&target, 0, 0);
      return comparer.Compare();
    }

    private static void AssertOrder<TSource, TTarget>(SqlValueComparer comparer, TSource less, TSource equal, TSource greater, TTarget target)
      where TSource : unmanaged
      where TTarget : unmanaged
    {
      Assert.Equal(ValueCompareResult.Less, Compare(comparer, less, target));
      Assert.Equal(ValueCompareResult.Equal, Compare(comparer, equal, target));
      Assert.Equal(ValueCompareResult.Greater, Compare(comparer, greater, target));
    }

    [Fact]
    public void IntWithInt()
    {
      SqlValueComparer comparer = Select(SqlDataType.Integer, SqlDataType.Integer);
      Assert.IsType<SqlComparer_Int_Int>(comparer);
      // Traced: -5 against 7 gives Less, 7 against 7 gives Equal, and int.MaxValue against 7 gives
      // Greater.
      AssertOrder(comparer, -5, 7, int.MaxValue, 7);
    }

    [Fact]
    public void IntEqualityOnlyTellsDifferent()
    {
      SqlValueComparer comparer = Select(SqlDataType.Integer, SqlDataType.Integer, equality: true);
      Assert.IsType<SqlComparer_Int_Int_Equality>(comparer);
      Assert.Equal(ValueCompareResult.Equal, Compare(comparer, 7, 7));
      // For 6 against 7, the equality comparer reports Different rather than a direction.
      Assert.Equal(ValueCompareResult.Different, Compare(comparer, 6, 7));
    }

    [Fact]
    public void IntWithBigIntWidens()
    {
      SqlValueComparer comparer = Select(SqlDataType.Integer, SqlDataType.BigInt);
      Assert.IsType<SqlComparer_Int_BigInt>(comparer);
      AssertOrder(comparer, int.MinValue, 5, 6, 5L);
      // The source 2147483647 against the target 2147483648 must come out Less, which holds only
      // when the two are compared at 64 bits.
      Assert.Equal(ValueCompareResult.Less, Compare(comparer, int.MaxValue, (long)int.MaxValue + 1));
    }

    [Fact]
    public void BigIntWithIntMarksValuesThatDoNotFit()
    {
      SqlValueComparer comparer = Select(SqlDataType.BigInt, SqlDataType.Integer);
      Assert.IsType<SqlComparer_BigInt_Int>(comparer);
      AssertOrder(comparer, 4L, 5L, 6L, 5);
      // The source 2147483648 has no int value, so the result carries Incompatible alongside
      // Greater.
      Assert.Equal(ValueCompareResult.Greater | ValueCompareResult.Incompatible, Compare(comparer, (long)int.MaxValue + 1, 5));
    }

    [Fact]
    public void MoneyWithMoney()
    {
      // money is kept as its scaled 64-bit integer: 1250.75 is 12507500.
      SqlValueComparer comparer = Select(SqlDataType.Money, SqlDataType.Money);
      // In the same scaled form, -105000 is -10.5 and 12507501 is one ten-thousandth above
      // 1250.75.
      AssertOrder(comparer, -105000L, 12507500L, 12507501L, 12507500L);
    }

    [Fact]
    public void RealAndFloatWithMoneyMarkValuesOutOfRange()
    {
      SqlValueComparer real = Select(SqlDataType.Real, SqlDataType.Money);
      // The target 15000L is money 1.5, so 1.25f, 1.5f and 1.75f fall below, on and above it.
      AssertOrder(real, 1.25f, 1.5f, 1.75f, 15000L);
      // The value 1e16 lies outside the money range of about ±9.2e14, so the result is Greater
      // with Incompatible.
      Assert.Equal(ValueCompareResult.Greater | ValueCompareResult.Incompatible, Compare(real, 1e16f, 15000L));
      SqlValueComparer @float = Select(SqlDataType.Float, SqlDataType.Money);
      Assert.Equal(ValueCompareResult.Less | ValueCompareResult.Incompatible, Compare(@float, -1e16, 15000L));
    }

    [Fact]
    public void FloatAndRealBeyondTheDecimalRangeCompareWithDecimal()
    {
      SqlDecimal value = SqlDecimal.Parse("1234567.89");
      Assert.Equal(ValueCompareResult.Less, Compare(Select(SqlDataType.Decimal, SqlDataType.Float, false, 18, 2), value, 1e39));
      Assert.Equal(ValueCompareResult.Greater, Compare(Select(SqlDataType.Decimal, SqlDataType.Real, false, 18, 2), value, -3e38f));
      Assert.Equal(ValueCompareResult.Less | ValueCompareResult.Incompatible, Compare(Select(SqlDataType.Float, SqlDataType.Decimal, false, 0, 0, 18, 2), -1e39, value));
      Assert.Equal(ValueCompareResult.Greater | ValueCompareResult.Incompatible, Compare(Select(SqlDataType.Real, SqlDataType.Decimal, false, 0, 0, 18, 2), 3e38f, value));
    }

    /// <summary>
    /// A cached sql_variant slot holds the base type code, then the value: money at byte 2, as
    /// its scaled 64-bit integer. The comparer of the base type reads it there.
    /// </summary>
    [Fact]
    public unsafe void VariantMoneyIsComparedAfterItsTypeHeader()
    {
      SqlValueComparer comparer = Select(SqlDataType.Variant, SqlDataType.Variant);
      // Both buffers start zero-filled, and only the first ten bytes of each are written below.
      byte[] source = new byte[32], target = new byte[32];
      // The base type code goes into the first two bytes as a 16-bit value.
      BitConverter.TryWriteBytes(source, (short)SqlDataType.Money);
      BitConverter.TryWriteBytes(source.AsSpan(2), 125000L);
      BitConverter.TryWriteBytes(target, (short)SqlDataType.Money);
      BitConverter.TryWriteBytes(target.AsSpan(2), 130000L);
      fixed (byte* sourcePointer = source, targetPointer = target)
      {
        // Unlike the other cases, this one binds a merge context with two-slot value arrays.
        comparer.Bind(new Devart.DataCompare.MergeContext { LeftValues = new object[2], RightValues = new object[2] }, sourcePointer, targetPointer, 0, 0);
        // The source 125000 is 12.5 and the target 130000 is 13.0, so the result is Less.
        Assert.Equal(ValueCompareResult.Less, comparer.Compare());
      }
    }

    [Fact]
    public void DecimalWithDecimalIgnoresScale()
    {
      SqlValueComparer comparer = Select(SqlDataType.Decimal, SqlDataType.Decimal, false, 18, 2, 18, 4);
      Assert.IsType<SqlComparer_Decimal_Decimal>(comparer);
      SqlDecimal target = SqlDecimal.Parse("1234567.8900");
      // The values 1234567.89 at scale 2 and 1234567.8900 at scale 4 compare Equal.
      AssertOrder(comparer, SqlDecimal.Parse("-1234567.89"), SqlDecimal.Parse("1234567.89"), SqlDecimal.Parse("1234567.90"), target);
    }

    [Fact]
    public void DateTimeWithDateTime()
    {
      SqlValueComparer comparer = Select(SqlDataType.DateTime, SqlDataType.DateTime);
      Assert.IsType<SqlComparer_DateTime_DateTime>(comparer);
      // A datetime is given as its tick count, so target - 1 is one tick earlier.
      long target = new DateTime(2020, 1, 2, 3, 4, 5, 123).Ticks;
      AssertOrder(comparer, target - 1, target, new DateTime(2021, 12, 31).Ticks, target);
    }

    [Fact]
    public void UniqueIdentifierSortsAsSqlServerDoes()
    {
      // SQL Server orders uniqueidentifier by its last six bytes first, so a guid that is larger
      // in its first bytes but smaller in the last group sorts first.
      SqlValueComparer comparer = Select(SqlDataType.UniqueIdentifier, SqlDataType.UniqueIdentifier);
      Assert.IsType<SqlComparer_Guid_Guid>(comparer);
      Guid target = new Guid("00000000-0000-0000-0000-000000000002");
      Guid largerFirstBytes = new Guid("FFFFFFFF-0000-0000-0000-000000000001");
      // The source's last group, 000000000001, is below the target's 000000000002, so it sorts
      // first despite the FFFFFFFF at its start.
      Assert.Equal(ValueCompareResult.Less, Compare(comparer, largerFirstBytes, target));
      Assert.Equal(ValueCompareResult.Equal, Compare(comparer, target, target));
      Assert.Equal(ValueCompareResult.Greater, Compare(comparer, new Guid("00000000-0000-0000-0000-000000000003"), target));
    }
  }
}
