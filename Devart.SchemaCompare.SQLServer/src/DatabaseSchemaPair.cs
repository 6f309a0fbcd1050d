/*
 * Holds a matched pair of schemas with an extended-property mapping and a permissions mapping. It
 * scripts the source schema as a create action, followed by an authorization change when the owner
 * part was loaded.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;

public sealed class DatabaseSchemaPair : EntityPair<DatabaseSchema>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;
  private PermissionsMapping permissionsMapping;

  internal DatabaseSchemaPair(SchemaMapping owner, DatabaseSchema source, DatabaseSchema target)
    : base((IMapping) owner, source, target)
  {
    // Reads the owner back through GetOwner, so this relies on the base constructor having already
    // stored it in owner.
    this.Initialize(this.GetOwner());
  }

  internal DatabaseSchemaPair(SchemaMapping owner, DatabaseSchemaPair pair)
    : base((IMapping) owner, (EntityPair<DatabaseSchema>) pair)
  {
    this.Initialize(this.GetOwner());
  }

  private void Initialize(SchemaMapping owner)
  {
    // Each pair gets its own pair of mappings, both built from the owner's OptionsStorage and
    // bound to this pair as their IPair.
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
    this.permissionsMapping = new PermissionsMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
    mappings.Add((IMapping) this.permissionsMapping);
  }

  public SchemaMapping GetOwner()
  {
    return (SchemaMapping) this.owner;
  }

  internal void SetOwner(SchemaMapping mapping)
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
    // Creation is listed before the authorization change that applies to the created schema.
    actions.Add(new CreateSchema(base.Source));
    if (!((DbEntity) base.Source).IsPartAvailable("Owner"))
      return;
    actions.Add(new AlterAuthorizationAction(base.Source, ((SqlObjectBase) base.Source).GetOwner()));
  }
}
