/*
 * Models one column pair of a SQL Server foreign key: the column in the key's own table and the
 * column it references. Each side is held as a cached column object plus a numeric ID, with -1
 * meaning unset. Internal setters fill either form. The public getters return the cached object or
 * resolve the ID on first use: the parent side through the foreign key's parent table, the
 * referenced side through the key's Table. The resolved column is then cached.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

/// <summary>
/// <para>SQL Server foreign key column. </para>
/// </summary>
	public sealed class ForeignKeyColumn : SqlObjectBase
	{	
		private SqlColumn m_oParentColumnRef;
		private SqlColumn m_oReferencedColumnRef;
		private int m_nParentColumnRef = -1;
		private int m_nReferencedColumnRef = -1;
		
		#region Public members
			
		public override String EntityType
		{
			get { return "ForeignKeyColumn"; }
		}
		
		// A reference to the foreign key column. 
		// Reference to an entity in the same database. 
		public SqlColumn ParentColumn()
		{
			if (m_oParentColumnRef != null)
			{
				return m_oParentColumnRef;
			}
			
			if (m_nParentColumnRef < 0)
			{
				throw new PartNotAvailableException("ParentColumnRef", this);
			}

			// The parent must be a SqlForeignKey or the cast throws; the key's own parent supplies
			// the Columns collection searched by ID.
			SqlForeignKey oForeignKeyList = (SqlForeignKey)this.Parent;
			IDbEntity oTableList = oForeignKeyList.Parent;

			IDbEntityCollection oColumnCollection = (IDbEntityCollection)oTableList.GetPart("Columns");
			// With an ID of 2, the table's column with ID 2 is cached and returned; an unknown ID
			// raises DbEntityNotFoundException.
			IDbEntity item = oColumnCollection.GetEntityByID(m_nParentColumnRef);

			if (item == null)
				throw new DbEntityNotFoundException(m_nParentColumnRef, string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityNotFoundByID, "Column", m_nParentColumnRef));

			m_oParentColumnRef = (SqlColumn)item;
				
			return m_oParentColumnRef;
		}
		
		internal void SetParentColumn(SqlColumn value)
		{
			if (value != null)
			{
				// An ID is required because the getter needs it to resolve the column again once
				// the cache is cleared.
				if ( !value.IsPartAvailable("ID") )
				{
					throw new InvalidOperationException(string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityMustHaveID, value.EntityType));
				}

				m_nParentColumnRef = (int)value.ID;
			}
				// With null, only the cached column is cleared; the stored ID stays and is
				// resolved again on the next ParentColumn() call.
				m_oParentColumnRef = value;
		}
		
		// A reference to the referenced column. 
		// Reference to an entity in the same database. 
		public SqlColumn ReferencedColumn()
		{
			if (m_oReferencedColumnRef != null)
			{
				return m_oReferencedColumnRef;
			}
			
			if (m_nReferencedColumnRef < 0)
			{
				throw new PartNotAvailableException("ReferencedColumnRef", this);
			}

			SqlForeignKey oForeignKeyList = (SqlForeignKey)this.Parent;
			// The referenced column is looked up through the foreign key's Table, not through
			// its parent, so it resolves against the referenced table.
			IDbEntity oTableList = oForeignKeyList.Table;

			IDbEntityCollection oColumnCollection = (IDbEntityCollection)oTableList.GetPart("Columns");
			IDbEntity item = oColumnCollection.GetEntityByID(m_nReferencedColumnRef);

			if (item == null)
				throw new DbEntityNotFoundException(m_nReferencedColumnRef, string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityNotFoundByID, "Column", m_nReferencedColumnRef));

			m_oReferencedColumnRef = (SqlColumn)item;
				
			return m_oReferencedColumnRef;
		}
		
		internal void SetReferencedColumn(SqlColumn value)
		{
			if (value != null)
			{
				if ( !value.IsPartAvailable("ID") )
				{
					throw new InvalidOperationException(string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityMustHaveID, value.EntityType));
				}

				m_nReferencedColumnRef = (int)value.ID;
			}
				// As with the parent side, null keeps the referenced ID for later resolution.
				m_oReferencedColumnRef = value;
		}
		
		internal int ParentColumnId()
		{
			return m_nParentColumnRef;
		}
		
		internal void SetParentColumnId(int tmpID)
		{
			m_nParentColumnRef = tmpID;
			// Clearing the cache makes the next ParentColumn() resolve the new ID.
			m_oParentColumnRef = null;
		}
		
		internal int ReferencedColumnId()
		{
			return m_nReferencedColumnRef;
		}
		
		internal void SetReferencedColumnId(int tmpID)
		{
			m_nReferencedColumnRef = tmpID;
			// Clearing the cache makes the next ReferencedColumn() resolve the new ID.
			m_oReferencedColumnRef = null;
		}
		
		#endregion
		#region Overridden flags
		
		protected internal bool IsSchemaQualified()
		{
			return false;
		}
		
		#endregion
	}
