/*
 * Links a pair of database users to the UsersMapping that owns it. Initialize gives each instance
 * its own extended-property and permissions child mappings, built from the owner's OptionsStorage.
 * Both constructors call Initialize, so a pair copied from another pair does not keep that pair's
 * children. The internal setters allow the owner or either child to be replaced later, and
 * AddMappings reports whichever children are current.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two DatabaseUser objects with property and permission sub-mappings.
/// </summary>
public sealed class UserPair : EntityPair<DatabaseUser>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;
  private PermissionsMapping membersMapping;

  internal UserPair(UsersMapping owner, DatabaseUser source, DatabaseUser target)
    : base((IMapping) owner, source, target)
  {
    this.Initialize(owner);
  }

  internal UserPair(UsersMapping owner, UserPair pair)
    : base((IMapping) owner, (EntityPair<DatabaseUser>) pair)
  {
    this.Initialize(owner);
  }

  private void Initialize(UsersMapping owner)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
    this.membersMapping = new PermissionsMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
    mappings.Add((IMapping) this.membersMapping);
  }

  public UsersMapping GetOwner()
  {
    return (UsersMapping) this.owner;
  }

  internal void SetOwner(UsersMapping mapping)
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
  /// Emits one CreateUserAction for the source. Unlike the routine, table and type pairs, no
  /// AlterAuthorizationAction is added.
  /// </summary>
  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    actions.Add(new CreateUserAction(base.Source));
  }
}
