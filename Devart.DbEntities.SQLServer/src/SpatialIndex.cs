using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

/// <summary>
/// <para>SQL Server 2008 spatial index settings. </para>
/// </summary>
	public sealed class SpatialIndex : SqlIndex
	{	
		private System.Nullable<EncryptionMode> m_oType;
		private System.Nullable<bool> m_oIsPadded;
		private System.Nullable<int> m_oFillFactor;
		private System.Nullable<bool> m_oAllowRowLocks;
		private System.Nullable<bool> m_oAllowPageLocks;
		private System.Nullable<bool> m_oStatisticsNoRecompute;
		private String m_oTesselationScheme;
		private System.Nullable<double> m_oBBoxXMin;
		private System.Nullable<double> m_oBBoxYMin;
		private System.Nullable<double> m_oBBoxXMax;
		private System.Nullable<double> m_oBBoxYMax;
		private System.Nullable<DefinitionFlags> m_oDensity1;
		private System.Nullable<DefinitionFlags> m_oDensity2;
		private System.Nullable<DefinitionFlags> m_oDensity3;
		private System.Nullable<DefinitionFlags> m_oDensity4;
		private System.Nullable<int> m_oCellsPerObject;
		/// <summary>
		/// The data space may be a file group or a partition scheme, so it is typed as
		/// SqlContainedObject. Its ID is kept in m_nDataSpaceRef.
		/// </summary>
		private SqlContainedObject m_oDataSpaceRef;
		private IDbEntityCollection m_oPartitions;
		
		#region Public members
			
		public override String EntityType
		{
			get { return "SpatialIndex"; }
		}
		
		protected override Version GetMinServerVersion()
		{
			return SqlServerVersions.Sql2008Start;
		}
		
		// Spatial index type. 
		public EncryptionMode SpatialType()
		{
			return GetPartValue<EncryptionMode>(ref m_oType , "Type");
		}
		
		internal void SetSpatialType(EncryptionMode value)
		{
			m_oType = value;
		}
		
		// Specify the name of the spatial tessellation scheme if a custom tessellation scheme is specified. 
		// <see cref="SpatialGridNames.GeometryGrid"/>, <see cref="SpatialGridNames.GeometryAutoGrid"/>, <see cref="SpatialGridNames.GeographyGrid"/>, <see cref="SpatialGridNames.GeographyAutoGrid"/>
		public String TesselationScheme()
		{
			return GetPartValue<String>(m_oTesselationScheme , "TesselationScheme");
		}
		
		internal void SetTesselationScheme(String value)
		{
			m_oTesselationScheme = value;
		}
		
		// Specify the x-min for the bounding box of the spatial index. 
		public double BBoxXMin()
		{
			return GetPartValue<double>(ref m_oBBoxXMin , "BBoxXMin");
		}
		
		internal void SetBBoxXMin(double value)
		{
			m_oBBoxXMin = value;
		}
		
		// Specify the y-min for the bounding box of the spatial index. 
		public double BBoxYMin()
		{
			return GetPartValue<double>(ref m_oBBoxYMin , "BBoxYMin");
		}
		
		internal void SetBBoxYMin(double value)
		{
			m_oBBoxYMin = value;
		}
		
		// Specify the x-max for the bounding box of the spatial index. 
		public double BBoxXMax()
		{
			return GetPartValue<double>(ref m_oBBoxXMax , "BBoxXMax");
		}
		
		internal void SetBBoxXMax(double value)
		{
			m_oBBoxXMax = value;
		}
		
		// Specify the y-max for the bounding box of the spatial index. 
		public double BBoxYMax()
		{
			return GetPartValue<double>(ref m_oBBoxYMax , "BBoxYMax");
		}
		
		internal void SetBBoxYMax(double value)
		{
			m_oBBoxYMax = value;
		}
		
		// Specify the grid density for one of the four levels of the grid. 
		public DefinitionFlags Density1()
		{
			return GetPartValue<DefinitionFlags>(ref m_oDensity1 , "Density1");
		}
		
		internal void SetDensity1(DefinitionFlags value)
		{
			m_oDensity1 = value;
		}
		
		// Specify the grid density for one of the four levels of the grid. 
		public DefinitionFlags Density2()
		{
			return GetPartValue<DefinitionFlags>(ref m_oDensity2 , "Density2");
		}
		
		internal void SetDensity2(DefinitionFlags value)
		{
			m_oDensity2 = value;
		}
		
		// Specify the grid density for one of the four levels of the grid. 
		public DefinitionFlags Density3()
		{
			return GetPartValue<DefinitionFlags>(ref m_oDensity3 , "Density3");
		}
		
		internal void SetDensity3(DefinitionFlags value)
		{
			m_oDensity3 = value;
		}
		
		// Specify the grid density for one of the four levels of the grid. 
		public DefinitionFlags Density4()
		{
			return GetPartValue<DefinitionFlags>(ref m_oDensity4 , "Density4");
		}
		
		internal void SetDensity4(DefinitionFlags value)
		{
			m_oDensity4 = value;
		}
		
		// Specify the maximum number of cells per table row that will be used to store the index. 
		public int CellsPerObject()
		{
			return GetPartValue<int>(ref m_oCellsPerObject , "CellsPerObject");
		}
		
		internal void SetCellsPerObject(int value)
		{
			m_oCellsPerObject = value;
		}
		
		// The fill factor of the index pages.
		public int FillFactor()
		{
			return GetPartValue<int>(ref m_oFillFactor , "FillFactor");
		}
		
		internal void SetFillFactor(int value)
		{
			m_oFillFactor = value;
		}
		
		// Indicates if index padding is on.
		public bool IsPadded()
		{
			return GetPartValue<bool>(ref m_oIsPadded , "IsPadded");
		}
		
		internal void SetIsPadded(bool value)
		{
			m_oIsPadded = value;
		}
		
		// Indicates if the index statistics are not recomputed automatically.
		public bool StatisticsNoRecompute()
		{
			return GetPartValue<bool>(ref m_oStatisticsNoRecompute , "StatisticsNoRecompute");
		}
		
		internal void SetStatisticsNoRecompute(bool value)
		{
			m_oStatisticsNoRecompute = value;
		}
		
		// Indicates if row-level locks are allowed when you access the index.
		public bool AllowRowLocks()
		{
			return GetPartValue<bool>(ref m_oAllowRowLocks , "AllowRowLocks");
		}
		
		internal void SetAllowRowLocks(bool value)
		{
			m_oAllowRowLocks = value;
		}
		
		// Indicates if page-level locks are allowed when you access the index.
		public bool AllowPageLocks()
		{
			return GetPartValue<bool>(ref m_oAllowPageLocks , "AllowPageLocks");
		}
		
		internal void SetAllowPageLocks(bool value)
		{
			m_oAllowPageLocks = value;
		}
		
		// Reference to a partition scheme or a file group where the spatial index is build. 
		// Reference to an entity in the same database. 
		public SqlContainedObject FileGroup()
		{
			if (m_oDataSpaceRef != null)
			{
				return m_oDataSpaceRef;
			}
			
			if (m_nDataSpaceRef < 0)
			{
				throw new PartNotAvailableException("DataSpaceRef", this);
			}

			SqlDatabase oDatabase = this.FindParent<SqlDatabase>("Database");
			// File groups are searched first and partition schemes second, so if both hold the
			// same ID the file group wins.
			if (oDatabase.IsPartAvailable("FileGroups"))
			{
				m_oDataSpaceRef = (SqlContainedObject)oDatabase.FileGroups.GetEntityByID(m_nDataSpaceRef);
			}
			// Partition schemes are searched only when the database supports that part and has it
			// loaded.
			if (m_oDataSpaceRef == null && oDatabase.IsPartSupportedAndAvailable("PartitionSchemes"))
			{
				m_oDataSpaceRef = (SqlContainedObject)oDatabase.PartitionSchemes.GetEntityByID(m_nDataSpaceRef);
			}

			// The lookup failed in both collections, or the needed collections were not loaded.
			if (m_oDataSpaceRef == null)
				throw new DbEntityNotFoundException(m_nDataSpaceRef, string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityNotFoundByID, "FileGroup", m_nDataSpaceRef));

			return m_oDataSpaceRef;
		}
		
		internal void SetFileGroup(SqlContainedObject value)
		{
			if (value != null)
			{
				if ( !value.IsPartAvailable("ID") )
				{
					throw new InvalidOperationException(string.Format(Devart.DbEntities.SQLServer.SqlEntitiesSR.EntityMustHaveID, value.EntityType));
				}

				m_nDataSpaceRef = (int)value.ID;
			}
				// A null value keeps the stored ID, so FileGroup can look it up again later.
				m_oDataSpaceRef = value;
		}
		
		internal int FileGroupId()
		{
			return m_nDataSpaceRef;
		}
		
		internal void SetFileGroupId(int tmpID)
		{
			m_nDataSpaceRef = tmpID;
			// Dropping the cached object makes the next FileGroup call resolve the new ID.
			m_oDataSpaceRef = null;
		}
		
		public IDbEntityCollection Partitions()
		{
			return GetPartValue<IDbEntityCollection>(m_oPartitions , "Partitions");
		}
		
		internal void SetPartitions(IDbEntityCollection value)
		{
			m_oPartitions = value;
		}
		
		#endregion
		#region Part members
				
		protected internal override bool OverrideIsPartSupported(string partName)
		{
			switch(partName)
			{
				case "Type" : 
				case "TesselationScheme" : 
				case "BBoxXMin" : 
				case "BBoxYMin" : 
				case "BBoxXMax" : 
				case "BBoxYMax" : 
				case "Density1" : 
				case "Density2" : 
				case "Density3" : 
				case "Density4" : 
				case "CellsPerObject" : 
				case "FillFactor" : 
				case "IsPadded" : 
				case "StatisticsNoRecompute" : 
				case "AllowRowLocks" : 
				case "AllowPageLocks" : 
					return true;
				case "Partitions" : 
					// Partitions are reported as supported only when the server version is 2012 or
					// later.
					return SqlServerVersions.IsSql2012OrLater(GetServerInfo().Version);
				default:
					return base.OverrideIsPartSupported(partName);
			}
		}
		
		protected internal override bool OverrideIsPartAvailable(string partName)
		{
			switch (partName)
			{
				case "Type" : 
					return m_oType.HasValue;

				case "TesselationScheme" : 
					return m_oTesselationScheme != null;

				case "BBoxXMin" : 
					return m_oBBoxXMin.HasValue;

				case "BBoxYMin" : 
					return m_oBBoxYMin.HasValue;

				case "BBoxXMax" : 
					return m_oBBoxXMax.HasValue;

				case "BBoxYMax" : 
					return m_oBBoxYMax.HasValue;

				case "Density1" : 
					return m_oDensity1.HasValue;

				case "Density2" : 
					return m_oDensity2.HasValue;

				case "Density3" : 
					return m_oDensity3.HasValue;

				case "Density4" : 
					return m_oDensity4.HasValue;

				case "CellsPerObject" : 
					return m_oCellsPerObject.HasValue;

				case "FillFactor" : 
					return m_oFillFactor.HasValue;

				case "IsPadded" : 
					return m_oIsPadded.HasValue;

				case "StatisticsNoRecompute" : 
					return m_oStatisticsNoRecompute.HasValue;

				case "AllowRowLocks" : 
					return m_oAllowRowLocks.HasValue;

				case "AllowPageLocks" : 
					return m_oAllowPageLocks.HasValue;

				case "Partitions" : 
					// Availability depends on the collection helper, not on a null check alone.
					return IsEntityCollectionAvailable(m_oPartitions);

				default:
					return base.OverrideIsPartAvailable(partName);
			}
		}
		
		protected internal override object OverrideGetPart(string partName)
		{
			switch (partName)
			{
				
				case "Type" : 
					return m_oType.Value;

				case "TesselationScheme" : 
					return m_oTesselationScheme;

				case "BBoxXMin" : 
					return m_oBBoxXMin.Value;

				case "BBoxYMin" : 
					return m_oBBoxYMin.Value;

				case "BBoxXMax" : 
					return m_oBBoxXMax.Value;

				case "BBoxYMax" : 
					return m_oBBoxYMax.Value;

				case "Density1" : 
					return m_oDensity1.Value;

				case "Density2" : 
					return m_oDensity2.Value;

				case "Density3" : 
					return m_oDensity3.Value;

				case "Density4" : 
					return m_oDensity4.Value;

				case "CellsPerObject" : 
					return m_oCellsPerObject.Value;

				case "FillFactor" : 
					return m_oFillFactor.Value;

				case "IsPadded" : 
					return m_oIsPadded.Value;

				case "StatisticsNoRecompute" : 
					return m_oStatisticsNoRecompute.Value;

				case "AllowRowLocks" : 
					return m_oAllowRowLocks.Value;

				case "AllowPageLocks" : 
					return m_oAllowPageLocks.Value;

				case "Partitions" : 
					return m_oPartitions;

				default:
					return base.OverrideGetPart(partName);
			}
		}
		
		internal void InitializePartitions()
		{
			// The collection shows a filtered view of the database-wide Partitions collection; it
			// does not copy it.
			DbEntityCollectionWindow oPartitions = new DbEntityCollectionWindow(new FindBaseCollectionDelegate(FindParentOfPartitions),
				new DbEntityPredicate(AllowUserPartition));

			this.m_oPartitions = oPartitions;
		}

		#endregion
		/// <summary>
		/// -1 means no data space ID has been set.
		/// </summary>
		private int m_nDataSpaceRef = -1;
		public SpatialIndex()
		{
		}
		
		private IDbEntityCollection FindParentOfPartitions() 
		{
			return this.FindParent<SqlDatabase>("Database").Partitions;
		}
		
		private bool AllowUserPartition(IDbEntity oPartition)
		{
			TablePartition oSimpleObject = (TablePartition)oPartition;
			// A partition belongs to this index only when both its index ID and its table ID
			// match. When it matches, it is linked back to this index and table.
			if (oSimpleObject.GetIndexId() == (this.ID) && oSimpleObject.GetTableId() == (this.Parent.ID))
			{
				oSimpleObject.SetIndex(this);
				oSimpleObject.SetTable((IDbTableEntity)this.Parent);
				return true;
			}
			return false;
		}
	}
