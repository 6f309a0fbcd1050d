using Devart.Compare;

/// <summary>
/// Pair for extended property entities. It has no child mappings, so AddMappings adds nothing.
/// </summary>
public sealed class EmptyPair : EntityPair<SqlExtendedProperty>
{
  internal EmptyPair(IMapping owner, SqlExtendedProperty source, SqlExtendedProperty target)
    : base(owner, source, target)
  {
  }

  internal EmptyPair(IMapping owner, EmptyPair pair)
    : base(owner, (EntityPair<SqlExtendedProperty>) pair)
  {
  }

  public override void AddMappings(System.Collections.Generic.IList<IMapping> mappings)
  {
  }
}
