/*
 * Models a SQL Server full-text index, which this class requires SQL Server 2000 or later for. Its
 * own setting is the unique key index it relies on. That index is kept as a cached Index object
 * and a numeric ID, -1 when unset. On first use the ID is resolved from the parent's Indexes part,
 * and the result is cached.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

/// <summary>
/// <para>SQL Server full-text index. </para>
/// </summary>
	public sealed class FullTextIndex : SqlIndex
	{	
		private Index m_oKeyIndexRef;
		private int m_nKeyIndexRef = -1;
		
		#region Public members
			
		public override String EntityType
		{
			get { return "FullTextIndex"; }
		}
		
		protected override Version GetMinServerVersion()
		{
			return SqlServerVersions.Sql2000Start;
		}
		
		// A reference to another table index with a unique key. 
		// Reference to an entity in the same table. 
		public Index KeyIndex()
		{
			if (m_oKeyIndexRef != null)
			{
				return m_oKeyIndexRef;
			}
			
			if (m_nKeyIndexRef < 0)
			{
				throw new PartNotAvailableException("KeyIndexRef", this);
			}

			IDbEntity oIndexList = this.Parent;

			// An unknown ID throws DbEntityNotFoundException and leaves the cache empty.
			IDbEntityCollection oIndexCollection = (IDbEntityCollection)oIndexList.GetPart("Indexes");
			IDbEntity item = oIndexCollection.GetEntityByID(m_nKeyIndexRef);

			if (item == null)
				throw new DbEntityNotFoundException(m_nKeyIndexRef, string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityNotFoundByID, "Index", m_nKeyIndexRef));

			m_oKeyIndexRef = (Index)item;
				
			return m_oKeyIndexRef;
		}
		
		internal void SetKeyIndex(Index value)
		{
			if (value != null)
			{
				if ( !value.IsPartAvailable("ID") )
				{
					throw new InvalidOperationException(string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityMustHaveID, value.EntityType));
				}

				m_nKeyIndexRef = (int)value.ID;
			}
				// A null value keeps the stored ID, so KeyIndex() can resolve it again.
				m_oKeyIndexRef = value;
		}
		
		internal int KeyIndexId()
		{
			return m_nKeyIndexRef;
		}
		
		internal void SetKeyIndexId(int tmpID)
		{
			m_nKeyIndexRef = tmpID;
			// Clearing the cache makes the next KeyIndex() look up the new ID.
			m_oKeyIndexRef = null;
		}
		
		#endregion
		#region Overridden flags
		
		/// <summary>
		/// Both flags are fixed at false for full-text indexes.
		/// </summary>
		protected internal bool SupportsPartitioning()
		{
			return false;
		}
		
		protected internal bool AllowsDuplicates()
		{
			return false;
		}
		
		#endregion
	}
