/*
 * Pairs a source and a target SqlDatabase under a SqlDatabaseMapping and owns the schema, table
 * and sequence mappings for that database pair. Both constructors create the three mappings anew,
 * passing each the owner's OptionsStorage and this pair. Options are therefore shared through the
 * database mapping, while the mapping objects belong to one pair.
 */
using System;
using Devart.Compare;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    public sealed class SqlDatabasePair : EntityPair<SqlDatabase>
    {
        #region Object model

        private SqlTableMapping tableMapping;
        private SqlSchemaMapping schemaMapping;
        private SqlSequenceMapping sequenceMapping;

        #endregion

        #region .ctors ...

        internal SqlDatabasePair(SqlDatabaseMapping owner, SqlDatabase source, SqlDatabase target)
            : base(owner, source, target)
        {
            this.tableMapping = new SqlTableMapping(owner.OptionsStorage, this);
            this.schemaMapping = new SqlSchemaMapping(owner.OptionsStorage, this);
            this.sequenceMapping = new SqlSequenceMapping(owner.OptionsStorage, this);
        }

        /// <summary>
        /// Whatever the base constructor takes from pair, the three child mappings are not taken
        /// from it, so the copy starts with new, separate mappings.
        /// </summary>
        internal SqlDatabasePair(SqlDatabaseMapping owner, SqlDatabasePair pair)
            : base(owner, pair)
        {
            this.tableMapping = new SqlTableMapping(owner.OptionsStorage, this);
            this.schemaMapping = new SqlSchemaMapping(owner.OptionsStorage, this);
            this.sequenceMapping = new SqlSequenceMapping(owner.OptionsStorage, this);
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Gets the sql database mapping that owns the current compare pair.
        /// </summary>
        public new SqlDatabaseMapping Owner
        {
            // The owner is read through IPair and cast, which throws InvalidCastException if it is
            // not a SqlDatabaseMapping.
            get { return (SqlDatabaseMapping)(((IPair)this).Owner); }
        }

        /// <summary>
        /// Gets or sets schema mapping.
        /// </summary>
        public SqlSchemaMapping SchemaMapping
        {
            get { return schemaMapping; }
            // The setter replaces the mapping object outright, and the one created by the
            // constructor is dropped.
            internal set { schemaMapping = value; }
        }

        /// <summary>
        /// Gets or sets table mapping.
        /// </summary>
        public SqlTableMapping TableMapping
        {
            get { return tableMapping; }
            internal set { tableMapping = value; }
        }

        /// <summary>
        /// Gets or sets sequence mapping.
        /// </summary>
        public SqlSequenceMapping SequenceMapping
        {
            get { return sequenceMapping; }
            internal set { sequenceMapping = value; }
        }
        #endregion
    }
}
