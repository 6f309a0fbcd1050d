using Devart.Compare;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Represents a child pair for a parent pair.
  /// </summary>
  /// <preliminary/>
  public sealed class SqlSequencePair : EntityPair<Sequence>
  {

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlSequencePair"/> class.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="source">The source <see cref="Sequence">sequence</see>.</param>
    /// <param name="target">The target <see cref="Sequence">sequence</see>.</param>
    internal SqlSequencePair(SqlSequenceMapping owner, Sequence source, Sequence target)
      : base(owner, source, target) {
    }

    /// <summary>
    /// Copy constructor that builds a pair for the given owner from an existing pair; the base
    /// class decides what is carried over.
    /// </summary>
    internal SqlSequencePair(SqlSequenceMapping owner, SqlSequencePair pair)
      : base(owner, pair) {
    }

    /// <summary>
    /// Gets a parent <see cref="SqlSequenceMapping"/>.
    /// </summary>
    new public SqlSequenceMapping Owner
    {
      // The cast holds because every constructor of this class takes a SqlSequenceMapping as
      // owner.
      get { return (SqlSequenceMapping)((IPair)this).Owner; }
    }
  }
}
