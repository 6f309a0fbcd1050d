using Devart.Compare;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Pairs one source index with one target index under a SqlIndexMapping.
    /// </summary>
    public sealed class SqlIndexPair : EntityPair<SqlIndex>
    {
        /// <summary>
        /// Initializes a new instance of SqlIndexPair class.
        /// </summary>
        /// <param name="owner">Instance of EntityMapping class owning the pair.</param>
        /// <param name="source">Instance of entity associated with source table.</param>
        /// <param name="target">Instance of entity associated with target table.</param>
        internal SqlIndexPair(SqlIndexMapping owner, SqlIndex source, SqlIndex target)
            : base(owner, source, target)
        {
        }

        /// <summary>
        /// Initializes a new instance of SqlIndexPair class.
        /// </summary>
        /// <param name="owner">Instance of EntityMapping class owning the pair.</param>
        /// <param name="pair">Instance of SqlIndexPair class whose properties are copied.</param>
        internal SqlIndexPair(SqlIndexMapping owner, SqlIndexPair pair)
            : base(owner, pair)
        {
        }

        /// <summary>
        /// Gets the index mapping instance that owns the current compare pair.
        /// </summary>
        public new SqlIndexMapping Owner
        {
            // Reads the owner through IPair and casts it, so the owner must be a SqlIndexMapping.
            get { return (SqlIndexMapping)(((IPair)this).Owner); }
        }
    }

}
