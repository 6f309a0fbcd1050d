/*
 * Pairs a source and target default constraint under a DefaultConstraintMapping and gives the pair
 * one ExtendedPropertyMapping child built from the owner's OptionsStorage. Both constructors run
 * Initialize, so a pair copied from another pair gets a newly created child mapping. ApplyTo
 * scripts only the source constraint.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer;

public sealed class DefaultConstraintPair : EntityPair<DefaultConstraint>, ISyncPair
{
  private ExtendedPropertyMapping optionsMapping;

  internal DefaultConstraintPair(DefaultConstraintMapping owner, DefaultConstraint source, DefaultConstraint target)
    : base((IMapping) owner, source, target)
  {
    this.Initialize(owner);
  }

  internal DefaultConstraintPair(DefaultConstraintMapping owner, DefaultConstraintPair pair)
    : base((IMapping) owner, (EntityPair<DefaultConstraint>) pair)
  {
    this.Initialize(owner);
  }

  private void Initialize(DefaultConstraintMapping owner)
  {
    this.optionsMapping = new ExtendedPropertyMapping(owner.OptionsStorage, (IPair) this);
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
    mappings.Add((IMapping) this.optionsMapping);
  }

  public DefaultConstraintMapping GetOwner()
  {
    return (DefaultConstraintMapping) this.owner;
  }

  internal void SetOwner(DefaultConstraintMapping mapping)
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
  /// Adds a single DefaultConstraintScript for the source; the changes and marker arguments are not
  /// read.
  /// </summary>
  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    actions.Add(new DefaultConstraintScript(base.Source));
  }
}
