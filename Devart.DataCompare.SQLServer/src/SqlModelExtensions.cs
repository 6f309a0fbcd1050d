using System.Collections.Generic;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Model questions the data sync plan asks that the entity model answers only through its
  /// parts.
  /// </summary>
  internal static class SqlModelExtensions
  {
    /// <summary>
    /// A timestamp (rowversion) column is filled by the server on every change.
    /// </summary>
    internal static bool IsTimestamp(this SqlColumn column)
    {
      return column.DataType == SqlDataType.TimeStamp;
    }

    internal static bool IsTimestamped(this SqlTable table)
    {
      foreach (IDbEntity column in (IEnumerable<IDbEntity>)table.Columns)
        if (((SqlColumn)column).IsTimestamp())
          return true;
      return false;
    }

    /// <summary>
    /// Tells whether the trigger fires on the event: the trigger lists the event itself or an
    /// event group that holds it (for example DDL_TABLE_EVENTS holds ALTER_TABLE).
    /// </summary>
    internal static bool IsEventSupported(this SqlModule trigger, string eventName)
    {
      if (trigger.Events.Contains(eventName))
        return true;
      List<DbContainer> groups = new List<DbContainer>();
      return FindEventGroups(EventTypeCatalog.DdlEvents, eventName, groups) && groups.Exists(group => trigger.Events.Contains(group.Name));
    }

    private static bool FindEventGroups(DbContainer group, string eventName, List<DbContainer> groups)
    {
      groups.Add(group);
      foreach (DbObject child in group.Children)
      {
        if (child.Name == eventName)
          return true;
        DbContainer childGroup = child as DbContainer;
        if (childGroup != null && FindEventGroups(childGroup, eventName, groups))
          return true;
      }
      groups.RemoveAt(groups.Count - 1);
      return false;
    }
  }
}
