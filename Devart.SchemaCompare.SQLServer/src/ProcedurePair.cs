/*
 * Pairs two stored procedures under a ProcedureMapping. Each pair, whether built from entities or
 * copied from another pair, gets its own ExtendedPropertyMapping and PermissionsMapping created
 * from the owner's OptionsStorage. AddMappings exposes those two children, extended properties
 * first, and ApplyTo turns the source procedure into script actions. The internal setters let the
 * owner and either child be replaced after construction.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;

public sealed class ProcedurePair : EntityPair<Procedure>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;
  private PermissionsMapping membersMapping;

  internal ProcedurePair(ProcedureMapping owner, Procedure source, Procedure target)
    : base((IMapping) owner, source, target)
  {
    this.Initialize(owner);
  }

  internal ProcedurePair(ProcedureMapping owner, ProcedurePair pair)
    : base((IMapping) owner, (EntityPair<Procedure>) pair)
  {
    this.Initialize(owner);
  }

  private void Initialize(ProcedureMapping owner)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
    this.membersMapping = new PermissionsMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
    mappings.Add((IMapping) this.membersMapping);
  }

  public ProcedureMapping GetOwner()
  {
    return (ProcedureMapping) this.owner;
  }

  internal void SetOwner(ProcedureMapping mapping)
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
  /// The routine script is added first. The AlterAuthorizationAction follows only when the Owner
  /// part is available on the source, so a source loaded without owner data yields exactly one
  /// action.
  /// </summary>
  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    actions.Add(new AnsiWrappedRoutine(base.Source));
    if (!((DbEntity) base.Source).IsPartAvailable("Owner"))
      return;
    actions.Add(new AlterAuthorizationAction(base.Source, ((SqlObjectBase) base.Source).GetOwner()));
  }
}
