/*
 * Pairs two DML triggers under a TriggerMapping with one ExtendedPropertyMapping child, which each
 * constructor creates directly from the owner's OptionsStorage. ApplyTo converts the source
 * trigger into a definition script followed by optional disable and ordering actions. Each
 * optional action depends on the source's state or on whether its part was loaded.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two DmlTrigger objects; the scripted steps are the same as in DatabaseTriggerPair.
/// </summary>
public sealed class TriggerPair : EntityPair<DmlTrigger>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;

  internal TriggerPair(TriggerMapping owner, DmlTrigger source, DmlTrigger target)
    : base((IMapping) owner, source, target)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
  }

  internal TriggerPair(TriggerMapping owner, TriggerPair pair)
    : base((IMapping) owner, (EntityPair<DmlTrigger>) pair)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
  }

  public TriggerMapping GetOwner()
  {
    return (TriggerMapping) this.owner;
  }

  internal void SetOwner(TriggerMapping mapping)
  {
    this.owner = (IMapping) mapping;
  }

  public ExtendedPropertyMapping GetExtendedPropertyMapping()
  {
    return this.optionsMapping;
  }

  internal void SetOptionsMapping(ExtendedPropertyMapping mapping)
  {
    this.optionsMapping = mapping;
  }

  /// <summary>
  /// Actions come in this order: the definition, then a disable if the source is not enabled, then
  /// ordering for FirstEvents, then ordering for LastEvents. Each event name adds one
  /// TriggerOrderScript; an empty list or an unavailable part adds none.
  /// </summary>
  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    actions.Add(new ObjectDefinitionScript(base.Source));
    if (!((SqlModule) base.Source).IsEnabled)
      actions.Add(new DisableTriggerScript(base.Source));
    if (((DbEntity) base.Source).IsPartAvailable("FirstEvents"))
    {
      foreach (string eventName in ((SqlModule) base.Source).FirstEvents)
        actions.Add(new TriggerOrderScript(base.Source, true, eventName));
    }
    if (!((DbEntity) base.Source).IsPartAvailable("LastEvents"))
      return;
    foreach (string eventName in ((SqlModule) base.Source).LastEvents)
      actions.Add(new TriggerOrderScript(base.Source, true, eventName));
  }
}
