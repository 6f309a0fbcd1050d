/*
 * Holds a source and target unique key for one UniqueKeysMapping, exposes a single child mapping
 * built from that owner's option storage, and, when synchronized, reduces to one
 * KeyConstraintScript for the source.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two UniqueKey objects. Only extended properties sit under the pair.
/// </summary>
public sealed class UniqueKeyPair : EntityPair<UniqueKey>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;

  internal UniqueKeyPair(UniqueKeysMapping owner, UniqueKey source, UniqueKey target)
    : base((IMapping) owner, source, target)
  {
    // Separate property mapping per pair, including copied pairs.
    this.Initialize(owner);
  }

  internal UniqueKeyPair(UniqueKeysMapping owner, UniqueKeyPair pair)
    : base((IMapping) owner, (EntityPair<UniqueKey>) pair)
  {
    this.Initialize(owner);
  }

  private void Initialize(UniqueKeysMapping owner)
  {
    // Passing this pair ties the new mapping to it rather than to the pair a copy was made from.
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
  }

  public UniqueKeysMapping GetOwner()
  {
    // The cast throws if the owner was set to another mapping type.
    return (UniqueKeysMapping) this.owner;
  }

  internal void SetOwner(UniqueKeysMapping mapping)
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
  /// Scripts the source key only.
  /// </summary>
  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    // The target, the tracker and the marker are not read, so the result depends on the source key
    // alone.
    actions.Add(new KeyConstraintScript(base.Source));
  }
}
