/*
 * Holds a matched pair of database roles with two child mappings built from the owner's option
 * storage, and scripts the source role for synchronization. AddMappings hands the child mappings
 * to the caller's list. ApplyTo emits the role's creation, then its members and its ownership,
 * adding each of those two steps only when that part of the source was loaded.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer;

public sealed class DatabaseRolePair : EntityPair<DatabaseRole>, ISyncPair
{
  private ExtendedPropertyMapping propertiesMapping;
  private PermissionsMapping membersMapping;

  internal DatabaseRolePair(DatabaseRoleMapping owner, DatabaseRole source, DatabaseRole target)
    : base((IMapping) owner, source, target)
  {
    // Both constructors, including the one that copies another pair, build new child mappings that
    // refer to this pair.
    this.Initialize(owner);
  }

  internal DatabaseRolePair(DatabaseRoleMapping owner, DatabaseRolePair pair)
    : base((IMapping) owner, (EntityPair<DatabaseRole>) pair)
  {
    this.Initialize(owner);
  }

  private void Initialize(DatabaseRoleMapping owner)
  {
    this.propertiesMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
    this.membersMapping = new PermissionsMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.propertiesMapping);
    mappings.Add((IMapping) this.membersMapping);
  }

  public DatabaseRoleMapping GetDatabase()
  {
    return (DatabaseRoleMapping) this.owner;
  }

  internal void SetDatabase(DatabaseRoleMapping mapping)
  {
    // Replaces the owner that GetDatabase later casts back.
    this.owner = (IMapping) mapping;
  }

  public ExtendedPropertyMapping GetPropertiesMapping()
  {
    return this.propertiesMapping;
  }

  internal void SetPropertiesMapping(ExtendedPropertyMapping mapping)
  {
    this.propertiesMapping = mapping;
  }

  public PermissionsMapping GetPermissionsMapping()
  {
    return this.membersMapping;
  }

  internal void SetMembersMapping(PermissionsMapping mapping)
  {
    this.membersMapping = mapping;
  }

  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    // The create action is added first, so the member and authorization actions follow it in the
    // list.
    actions.Add(new CreateRoleAction(base.Source));
    // When members were not loaded, no member actions are scripted.
    if (((DbEntity) base.Source).IsPartAvailable("Members"))
    {
      foreach (IPrincipal member in base.Source.Members)
        actions.Add(new AddRoleMemberAction(member, base.Source));
    }
    // Without an available owner, the authorization step is skipped.
    if (!((DbEntity) base.Source).IsPartAvailable("Owner"))
      return;
    actions.Add(new AlterAuthorizationAction(base.Source, ((SqlObjectBase) base.Source).GetOwner()));
  }
}
