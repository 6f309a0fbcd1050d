/*
 * Pairs a source and target SqlForeignKey under a ForeignKeyMapping owner and gives each pair an
 * ExtendedPropertyMapping built from the owner's OptionsStorage. Both constructors call
 * Initialize, so the options mapping exists as soon as the pair does. AddMappings hands it to the
 * caller's list, and SetOptionsMapping can replace it. Syncing adds one ForeignKeyScript for the
 * source key.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;

public sealed class ForeignKeyPair : EntityPair<SqlForeignKey>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;

  internal ForeignKeyPair(ForeignKeyMapping owner, SqlForeignKey source, SqlForeignKey target)
    : base((IMapping) owner, source, target)
  {
    this.Initialize(owner);
  }

  internal ForeignKeyPair(ForeignKeyMapping owner, ForeignKeyPair pair)
    : base((IMapping) owner, (EntityPair<SqlForeignKey>) pair)
  {
    this.Initialize(owner);
  }

  private void Initialize(ForeignKeyMapping owner)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
  }

  public ForeignKeyMapping GetOwner()
  {
    return (ForeignKeyMapping) this.owner;
  }

  /// <summary>
  /// optionsMapping is not rebuilt here; it still holds the OptionsStorage of the owner passed to
  /// the constructor.
  /// </summary>
  internal void SetOwner(ForeignKeyMapping mapping)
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
    actions.Add(new ForeignKeyScript(base.Source));
  }
}
