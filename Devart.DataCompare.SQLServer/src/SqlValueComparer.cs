using System;
using System.Globalization;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Result of comparing a source value with a target value; Incompatible may be added to an
  /// order. The values are the ones the merge reads (CompareFlags): Less means the source sorts
  /// first, Greater that the target does.
  /// </summary>
  [Flags]
  internal enum ValueCompareResult
  {
    Equal = 0,
    Less = 1,
    Greater = 2,
    Different = 3,
    Incompatible = 4,
  }

  /// <summary>
  /// SQL Server data type of one side of a column pair, as the comparers and serializers see it.
  /// </summary>
  public struct SqlDataTypeDescriptor
  {
    public SqlDataType Type;
    public long MaxBytes;
    public long MaxLength;
    public int Precision;
    public int Scale;
    public string Collation;
    public bool IsFixed;
    public bool IsNullable;
  }

  /// <summary>
  /// Base of the SQL Server value comparers: the selector calls Setup with the column pair and
  /// the two types, and the merge reads the values at sourcePointer and targetPointer.
  /// </summary>
  internal abstract class SqlValueComparer : ValueComparer
  {
    protected bool IsKey;
    protected bool IsEqualityComparer;
    protected SqlColumnPair ColumnPair;
    protected SqlDataTypeDescriptor SourceTypeDesc;
    protected SqlDataTypeDescriptor TargetTypeDesc;

    /// <summary>
    /// Gets whether a source value can fail to fit the target type; only such comparers are
    /// asked CheckCompatibility and may return Incompatible.
    /// </summary>
    public abstract bool CanBeIncompatible { get; }

    public abstract ValueCompareResult Compare();

    internal void Setup(bool isKey, bool choseEqualityComparer, SqlColumnPair columnPair, ref SqlDataTypeDescriptor sourceTypeDesc, ref SqlDataTypeDescriptor targetTypeDesc)
    {
      IsKey = isKey;
      IsEqualityComparer = choseEqualityComparer;
      ColumnPair = columnPair;
      SourceTypeDesc = sourceTypeDesc;
      TargetTypeDesc = targetTypeDesc;
      Configure();
    }

    protected virtual void Configure()
    {
    }

    /// <summary>
    /// Values of this column too large for the record, in read order, on the source side.
    /// </summary>
    protected SegmentListWriter SourceStreamedValues
    {
      get { return ((SqlValueSerializer)context.LeftSource.GetSerializer().columns[context.CurrentColumn]).ValuesDataStreamWriter; }
    }

    protected SegmentListWriter TargetStreamedValues
    {
      get { return ((SqlValueSerializer)context.RightSource.GetSerializer().columns[context.CurrentColumn]).ValuesDataStreamWriter; }
    }

    public sealed override CompareFlags CompareValues()
    {
      return (CompareFlags)Compare();
    }

    public sealed override bool IsFixedSize()
    {
      return CanBeIncompatible;
    }

    /// <summary>
    /// Fixed-size values hold no data outside the record, so there is nothing to finalize.
    /// </summary>
    internal override void FinalizeSource(bool value)
    {
    }

    internal override void FinalizeTarget(bool value)
    {
    }
  }

  /// <summary>
  /// Base of the comparers of approximate numbers; with RoundFloats the values are rounded to
  /// the digits their type holds (15 for float, 7 for real) before they are compared.
  /// </summary>
  internal abstract class SqlComparer_Number_Base : SqlValueComparer
  {
    internal bool RoundFloats;

    protected unsafe double GetDouble(void* value)
    {
      double result = *(double*)value;
      if (RoundFloats)
        result = double.Parse(result.ToString("G15", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
      return result;
    }

    protected unsafe float GetFloat(void* value)
    {
      float result = *(float*)value;
      if (RoundFloats)
        result = float.Parse(result.ToString("G7", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
      return result;
    }
  }
}
