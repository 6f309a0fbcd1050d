/*
 * Pairs a source and a target DatabaseSchema under a SqlSchemaMapping and exposes a Preserve
 * option that can be set per pair.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    public sealed class SqlSchemaPair : EntityPair<DatabaseSchema>
    {
        #region .ctors...

        internal SqlSchemaPair(SqlSchemaMapping owner, DatabaseSchema source, DatabaseSchema target)
            : base(owner, source, target)
        {
        }

        internal SqlSchemaPair(SqlSchemaMapping owner, SqlSchemaPair pair)
            : base(owner, pair)
        {
        }

        #endregion

        #region Public interface of schema mapping

        /// <summary>
        /// Gets or sets data compare mapping, that owns the current pair.
        /// </summary>
        public new SqlSchemaMapping Owner
        {
            get { return (SqlSchemaMapping)owner; }
            internal set { owner = value; }
        }

        public bool Preserve
        {
            // Reads the value set for this pair, or the default when none was set. The setter
            // stores a value for this pair only, in the owner mapping's OptionsStorage.
            get { return ((SqlSchemaMapping)Owner).OptionsStorage.Preserve.GetLocalOrDefault(this); }
            set { ((SqlSchemaMapping)Owner).OptionsStorage.Preserve.Set(this, value); }
        }

        #endregion
    }

}
