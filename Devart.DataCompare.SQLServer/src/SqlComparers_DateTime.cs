using System;

namespace Devart.DataCompare.SQLServer
{
  // Date/time values are cached as ticks: date and time types as DateTime ticks, time as the
  // ticks of the time of day, and datetimeoffset as the offset in minutes (2 bytes) followed by
  // the UTC ticks. SQL Server compares datetimeoffset values by their UTC time, converts a value
  // without offset to datetimeoffset with offset +00:00, and converts datetimeoffset to a type
  // without offset by keeping its local date and time.

  internal static class SqlDateTimeValues
  {
    internal static unsafe long GetUtcTicks(byte* value)
    {
      return *(long*)(value + 2);
    }

    internal static unsafe long GetLocalTicks(byte* value)
    {
      return *(long*)(value + 2) + *(short*)value * TimeSpan.TicksPerMinute;
    }

    internal static ValueCompareResult Compare(long source, long target)
    {
      if (source < target)
        return ValueCompareResult.Less;
      if (source > target)
        return ValueCompareResult.Greater;
      return ValueCompareResult.Equal;
    }

    /// <summary>
    /// Tells whether a date and time fits the range of the target type.
    /// </summary>
    internal static bool FitsType(long ticks, SqlDataType type)
    {
      switch (type)
      {
        case SqlDataType.SmallDateTime:
          return ticks >= new DateTime(1900, 1, 1).Ticks && ticks < new DateTime(2079, 6, 6, 23, 59, 30).Ticks;
        case SqlDataType.DateTime:
          return ticks >= new DateTime(1753, 1, 1).Ticks;
        default:
          return true;
      }
    }
  }

  internal sealed class SqlComparer_Time_Time : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return SqlDateTimeValues.Compare(*(long*)sourcePointer, *(long*)targetPointer);
    }
  }

  internal sealed class SqlComparer_Time_Time_Equality : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return *(long*)sourcePointer == *(long*)targetPointer ? ValueCompareResult.Equal : ValueCompareResult.Different;
    }
  }

  internal sealed class SqlComparer_DateTime_DateTime : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return SqlDateTimeValues.Compare(*(long*)sourcePointer, *(long*)targetPointer);
    }
  }

  internal sealed class SqlComparer_DateTime_DateTime_Equality : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return *(long*)sourcePointer == *(long*)targetPointer ? ValueCompareResult.Equal : ValueCompareResult.Different;
    }
  }

  /// <summary>
  /// A source value outside the range of the narrower target type keeps its order and adds
  /// Incompatible.
  /// </summary>
  internal sealed class SqlComparer_DateTime_DateTime_Incompatibility : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return true; } }

    public override unsafe bool CheckCompatibility()
    {
      return SqlDateTimeValues.FitsType(*(long*)sourcePointer, TargetTypeDesc.Type);
    }

    public override unsafe ValueCompareResult Compare()
    {
      ValueCompareResult result = SqlDateTimeValues.Compare(*(long*)sourcePointer, *(long*)targetPointer);
      if (!CheckCompatibility())
        result |= ValueCompareResult.Incompatible;
      return result;
    }
  }

  internal sealed class SqlComparer_DateTime_DateTimeOffset : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return SqlDateTimeValues.Compare(*(long*)sourcePointer, SqlDateTimeValues.GetUtcTicks(targetPointer));
    }
  }

  /// <summary>
  /// Only the time of day of the source is compared with the time target.
  /// </summary>
  internal sealed class SqlComparer_DateTime_Time_Equality : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return *(long*)sourcePointer % TimeSpan.TicksPerDay == *(long*)targetPointer ? ValueCompareResult.Equal : ValueCompareResult.Different;
    }
  }

  internal sealed class SqlComparer_DateTimeOffset_DateTime : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return SqlDateTimeValues.Compare(SqlDateTimeValues.GetLocalTicks(sourcePointer), *(long*)targetPointer);
    }
  }

  internal sealed class SqlComparer_DateTimeOffset_DateTime_Incompatibility : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return true; } }

    public override unsafe bool CheckCompatibility()
    {
      return SqlDateTimeValues.FitsType(SqlDateTimeValues.GetLocalTicks(sourcePointer), TargetTypeDesc.Type);
    }

    public override unsafe ValueCompareResult Compare()
    {
      ValueCompareResult result = SqlDateTimeValues.Compare(SqlDateTimeValues.GetLocalTicks(sourcePointer), *(long*)targetPointer);
      if (!CheckCompatibility())
        result |= ValueCompareResult.Incompatible;
      return result;
    }
  }

  internal sealed class SqlComparer_DateTimeOffset_DateTimeOffset : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return SqlDateTimeValues.Compare(SqlDateTimeValues.GetUtcTicks(sourcePointer), SqlDateTimeValues.GetUtcTicks(targetPointer));
    }
  }

  /// <summary>
  /// Equal only when both the UTC time and the offset match.
  /// </summary>
  internal sealed class SqlComparer_DateTimeOffset_DateTimeOffset_Equality : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return SqlDateTimeValues.GetUtcTicks(sourcePointer) == SqlDateTimeValues.GetUtcTicks(targetPointer) && *(short*)sourcePointer == *(short*)targetPointer
        ? ValueCompareResult.Equal : ValueCompareResult.Different;
    }
  }

  internal sealed class SqlComparer_DateTimeOffset_Time_Equality : SqlValueComparer
  {
    public override bool CanBeIncompatible { get { return false; } }

    public override unsafe ValueCompareResult Compare()
    {
      return SqlDateTimeValues.GetLocalTicks(sourcePointer) % TimeSpan.TicksPerDay == *(long*)targetPointer ? ValueCompareResult.Equal : ValueCompareResult.Different;
    }
  }
}
