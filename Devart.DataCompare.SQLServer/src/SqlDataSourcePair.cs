/*
 * Holds the source and target ISqlDataSource of a compare together with their SqlDatabaseMapping.
 * Seen through the IPair interface, it reports no owner and no entities.
 */
using System;
using Devart.Compare;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class SqlDataSourcePair : IPair
    {
        #region Object model

        private ISqlDataSource source;
        private ISqlDataSource target;

        #endregion

        #region .ctors ...

        internal SqlDataSourcePair(ISqlDataSource source, ISqlDataSource target)
        {
            this.source = source;
            this.target = target;
        }

        #endregion

        #region Public interface

        public ISqlDataSource Source
        {
            get { return source; }
            internal set { source = value; }
        }

        public ISqlDataSource Target
        {
            get { return target; }
            internal set { target = value; }
        }

        public SqlDatabaseMapping DatabaseMapping
        {
            get;
            internal set;
        }

        #endregion

        #region IPair Members

        /// <summary>
        /// Code that sees this object only as IPair gets null here and for Source and Target, and
        /// the typed data sources are reached through the public properties instead.
        /// </summary>
        IMapping IPair.Owner
        {
            get { return null; }
        }

        DbEntities.IDbEntity IPair.Source
        {
            get { return null; }
        }

        DbEntities.IDbEntity IPair.Target
        {
            get { return null; }
        }

        #endregion
    }
}
