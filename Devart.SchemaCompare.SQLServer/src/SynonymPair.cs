/*
 * Links a source and target synonym under a SynonymsMapping and exposes its two child mappings in
 * a fixed order for the caller to walk. Synchronizing turns the source into a create action, with
 * an owner change appended only when that part was loaded.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two Synonym objects with property and permission sub-mappings.
/// </summary>
public sealed class SynonymPair : EntityPair<Synonym>, ISyncPair
{
  /// <summary>
  /// Built in Initialize and replaced only through SetOptionsMapping; AddMappings hands out
  /// whatever is stored at the time it is called.
  /// </summary>
  private ExtendedPropertyMapping optionsMapping;
  private PermissionsMapping membersMapping;

  internal SynonymPair(SynonymsMapping owner, Synonym source, Synonym target)
    : base((IMapping) owner, source, target)
  {
    // Both constructors build separate sub-mappings for each pair.
    this.Initialize(owner);
  }

  internal SynonymPair(SynonymsMapping owner, SynonymPair pair)
    : base((IMapping) owner, (EntityPair<Synonym>) pair)
  {
    this.Initialize(owner);
  }

  private void Initialize(SynonymsMapping owner)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
    this.membersMapping = new PermissionsMapping(owner.OptionsStorage, (IPair) this);
  }

  /// <summary>
  /// Extended properties are added before permissions; a list filled earlier keeps the old objects
  /// if a setter later replaces a field.
  /// </summary>
  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
    mappings.Add((IMapping) this.membersMapping);
  }

  public SynonymsMapping GetOwner()
  {
    return (SynonymsMapping) this.owner;
  }

  internal void SetOwner(SynonymsMapping mapping)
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

  public PermissionsMapping GetPermissionsMapping()
  {
    return this.membersMapping;
  }

  internal void SetMembersMapping(PermissionsMapping mapping)
  {
    this.membersMapping = mapping;
  }

  /// <summary>
  /// The synonym is scripted first; the owner action follows only when the "Owner" part was loaded.
  /// </summary>
  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    actions.Add(new CreateSynonymAction(base.Source));
    // The owner is read through the SqlObjectBase cast only after this check, so a synonym loaded
    // without the Owner part yields just the create action.
    if (!((DbEntity) base.Source).IsPartAvailable("Owner"))
      return;
    actions.Add(new AlterAuthorizationAction(base.Source, ((SqlObjectBase) base.Source).GetOwner()));
  }
}
