/*
 * Ties a source and target statistic to the StatisticsMapping that owns them and, during
 * synchronization, turns the source into a single StatisticsScript action.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two Statistics objects and scripts only the source statistic. It has no child mappings.
/// </summary>
public sealed class StatisticsPair : EntityPair<Statistics>, ISyncPair
{
  internal StatisticsPair(StatisticsMapping owner, Statistics source, Statistics target)
    : base((IMapping) owner, source, target)
  {
  }

  internal StatisticsPair(StatisticsMapping owner, StatisticsPair pair)
    : base((IMapping) owner, (EntityPair<Statistics>) pair)
  {
  }

  public StatisticsMapping GetOwner()
  {
    // The cast throws InvalidCastException if the owner field holds a mapping of another type.
    return (StatisticsMapping) this.owner;
  }

  internal void SetOwner(StatisticsMapping mapping)
  {
    this.owner = (IMapping) mapping;
  }

  /// <summary>
  /// Adds nothing, so the caller's list comes back exactly as it was passed in.
  /// </summary>
  public override void AddMappings(IList<IMapping> mappings)
  {
  }

  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    actions.Add(new StatisticsScript(base.Source));
  }
}
