/*
 * Pairs a source and target extended property as a leaf: AddMappings adds no child mappings, and
 * no ApplyTo is defined here.
 */
using Devart.Compare;

public sealed class ExtendedPropertyPair : EntityPair<SqlExtendedProperty>
{
  internal ExtendedPropertyPair(IMapping owner, SqlExtendedProperty source, SqlExtendedProperty target)
    : base(owner, source, target)
  {
  }

  internal ExtendedPropertyPair(IMapping owner, ExtendedPropertyPair pair)
    : base(owner, (EntityPair<SqlExtendedProperty>) pair)
  {
  }

  public override void AddMappings(System.Collections.Generic.IList<IMapping> mappings)
  {
  }
}
