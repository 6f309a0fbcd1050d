/*
 * Pairs two indexes under an IndexMapping, has no child mappings, and in ApplyTo chooses the
 * script type from the source index's EntityType string.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer;

public sealed class IndexPair : EntityPair<SqlIndex>, ISyncPair
{
  internal IndexPair(IndexMapping owner, SqlIndex source, SqlIndex target)
    : base((IMapping) owner, source, target)
  {
  }

  internal IndexPair(IndexMapping owner, IndexPair pair)
    : base((IMapping) owner, (EntityPair<SqlIndex>) pair)
  {
  }

  /// <summary>
  /// Reads the owner through the IPair.Owner property instead of the owner field.
  /// </summary>
  public IndexMapping GetOwner()
  {
    return (IndexMapping) ((IPair) this).Owner;
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
  }

  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    // Only "Index" and "SpatialIndex" are handled. Any other EntityType throws
    // NotSupportedException before any action is added.
    if (((DbEntity) base.Source).EntityType == "Index")
      actions.Add(new IndexScript((Index) base.Source));
    else if (((DbEntity) base.Source).EntityType == "SpatialIndex")
      actions.Add(new SpatialIndexScript((SpatialIndex) base.Source));
    else
      throw new System.NotSupportedException(string.Format("Index type '{0}' is not supported.", (object) ((DbEntity) base.Source).EntityType));
    // A disabled index gets a DisableIndexScript placed after its create script; an enabled index
    // gets nothing more.
    if (base.Source.IsEnabled)
      return;
    actions.Add(new DisableIndexScript(base.Source));
  }
}
