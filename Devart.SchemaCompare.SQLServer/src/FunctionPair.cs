/*
 * Links a pair of functions to the FunctionMapping that owns it and builds its two child mappings
 * from the owner's OptionsStorage. ApplyTo turns the source function into script actions. Both
 * constructors go through Initialize, so each instance, including one copied from another pair,
 * owns newly created child mappings that point back to it. AddMappings lists the extended-property
 * mapping before the permissions mapping.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two SqlFunction objects and carries both extended-property and permission sub-mappings.
/// </summary>
public sealed class FunctionPair : EntityPair<SqlFunction>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;
  private PermissionsMapping membersMapping;

  internal FunctionPair(FunctionMapping owner, SqlFunction source, SqlFunction target)
    : base((IMapping) owner, source, target)
  {
    this.Initialize(owner);
  }

  internal FunctionPair(FunctionMapping owner, FunctionPair pair)
    : base((IMapping) owner, (EntityPair<SqlFunction>) pair)
  {
    this.Initialize(owner);
  }

  private void Initialize(FunctionMapping owner)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
    this.membersMapping = new PermissionsMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
    mappings.Add((IMapping) this.membersMapping);
  }

  public FunctionMapping GetOwner()
  {
    return (FunctionMapping) this.owner;
  }

  internal void SetOwner(FunctionMapping mapping)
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
  /// Scripts the source definition first. An AlterAuthorizationAction with the source's owner
  /// follows only when the Owner part was loaded; without that part no ownership change is emitted.
  /// </summary>
  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    actions.Add(new AnsiWrappedScript(base.Source));
    if (!((DbEntity) base.Source).IsPartAvailable("Owner"))
      return;
    actions.Add(new AlterAuthorizationAction(base.Source, ((SqlObjectBase) base.Source).GetOwner()));
  }
}
