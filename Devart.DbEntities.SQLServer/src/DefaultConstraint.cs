/*
 * Models one SQL Server default constraint: its default expression, whether its name is system
 * generated, and the column it is bound to. Internal setters fill private fields. Public getters
 * read those fields by part name, and the three Override methods answer support, availability and
 * generic reads for the same names. The bound column is kept both as an object and as a numeric
 * ID, so it can be set by ID and resolved later against the parent's Columns collection.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

/// <summary>
/// <para>SQL Server default constraint. </para>
/// </summary>
	public sealed class DefaultConstraint : SqlObjectBase
	{	
		private String m_oExpression;
		private System.Nullable<bool> m_oIsSystemNamed;
		private SqlColumn m_oColumnRef;
		/// <summary>
		/// Column ID, -1 when unset; with no cached column either, ColumnRef() throws
		/// PartNotAvailableException.
		/// </summary>
		private int m_nColumnRef = -1;
		
		#region Public members
			
		public override String EntityType
		{
			get { return "DefaultConstraint"; }
		}
		
		public override bool IsScriptable
		{
			get { return false; }
		}
		
		// The expression for the default constraint.
		public String Expression()
		{
			return GetPartValue<String>(m_oExpression , "Expression");
		}
		
		internal void SetExpression(String value)
		{
			m_oExpression = value;
		}
		
		// Identifies if the default constraint is system named. 
		public bool IsSystemNamed()
		{
			return GetPartValue<bool>(ref m_oIsSystemNamed , "IsSystemNamed");
		}
		
		internal void SetIsSystemNamed(bool value)
		{
			m_oIsSystemNamed = value;
		}
		
		// The column of the parent table the default constraint is bound to.
		public SqlColumn ColumnRef()
		{
			// A cached column is returned without any lookup, even if the ID has changed since.
			if (m_oColumnRef != null)
			{
				return m_oColumnRef;
			}
			
			if (m_nColumnRef < 0)
			{
				throw new PartNotAvailableException("ColumnRef", this);
			}

			// Resolution by ID: after SetColumnId(5), the column with ID 5 is fetched from the
			// parent's Columns part and cached; if no column has that ID,
			// DbEntityNotFoundException is thrown and nothing is cached.
			IDbEntity oColumnList = this.Parent;

			IDbEntityCollection oColumnCollection = (IDbEntityCollection)oColumnList.GetPart("Columns");
			IDbEntity item = oColumnCollection.GetEntityByID(m_nColumnRef);

			if (item == null)
				throw new DbEntityNotFoundException(m_nColumnRef, string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityNotFoundByID, "Column", m_nColumnRef));

			m_oColumnRef = (SqlColumn)item;
				
			return m_oColumnRef;
		}
		
		internal void SetColumnRef(SqlColumn value)
		{
			if (value != null)
			{
				if ( !value.IsPartAvailable("ID") )
				{
					throw new InvalidOperationException(string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityMustHaveID, value.EntityType));
				}

				m_nColumnRef = (int)value.ID;
			}
				// A null value clears only the cached column and keeps the stored ID, so the next
				// ColumnRef() resolves that ID again.
				m_oColumnRef = value;
		}
		
		internal int ColumnId()
		{
			return m_nColumnRef;
		}
		
		internal void SetColumnId(int tmpID)
		{
			m_nColumnRef = tmpID;
			// Clearing the cache makes the next ColumnRef() look up the new ID instead of
			// returning the previous column.
			m_oColumnRef = null;
		}
		
		#endregion
		
		#region Part members
				
		protected internal override bool OverrideIsPartSupported(string partName)
		{
			switch(partName)
			{
				case "Expression" : 
				case "IsSystemNamed" : 
				case "ColumnRef" : 
					return true;
				default:
					return base.OverrideIsPartSupported(partName);
			}
		}
		
		protected internal override bool OverrideIsPartAvailable(string partName)
		{
			switch (partName)
			{
				case "Expression" : 
					return m_oExpression != null;

				case "IsSystemNamed" : 
					return m_oIsSystemNamed.HasValue;

				case "ColumnRef" : 
					// Only a resolved column counts as available; an entity holding just an ID
					// reports ColumnRef unavailable until ColumnRef() has cached it.
					return m_oColumnRef != null;

				default:
					return base.OverrideIsPartAvailable(partName);
			}
		}
		
		protected internal override object OverrideGetPart(string partName)
		{
			switch (partName)
			{
				
				case "Expression" : 
					return m_oExpression;

				case "IsSystemNamed" : 
					return m_oIsSystemNamed.Value;

				case "ColumnRef" : 
					return m_oColumnRef;

				default:
					return base.OverrideGetPart(partName);
			}
		}
		

		#endregion
	}
