/*
 * Holds a matched pair of DDL triggers with a single extended-property mapping and emits script
 * actions for the source trigger in ApplyTo. The actions come in a fixed order: the definition
 * first, then a disable action when the trigger is not enabled, then one order action per event
 * name in FirstEvents and then in LastEvents. Each event list is used only when that part of the
 * source was loaded.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two DdlTrigger objects and scripts the source trigger's definition, disabled state
/// and firing order.
/// </summary>
public sealed class DatabaseTriggerPair : EntityPair<DdlTrigger>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;

  internal DatabaseTriggerPair(DatabaseTriggerMapping owner, DdlTrigger source, DdlTrigger target)
    : base((IMapping) owner, source, target)
  {
    // Both constructors create a new mapping from the owner's option storage, bound to this pair.
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
  }

  internal DatabaseTriggerPair(DatabaseTriggerMapping owner, DatabaseTriggerPair pair)
    : base((IMapping) owner, (EntityPair<DdlTrigger>) pair)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
  }

  public DatabaseTriggerMapping GetOwner()
  {
    return (DatabaseTriggerMapping) this.owner;
  }

  internal void SetOwner(DatabaseTriggerMapping mapping)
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

  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    // For example, a disabled trigger with two first events and no loaded LastEvents yields four
    // actions: the definition, the disable action, then two order actions.
    actions.Add(new ObjectDefinitionScript(base.Source));
    // The definition is scripted whatever the trigger's state, and disabling follows it as a
    // separate action.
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
