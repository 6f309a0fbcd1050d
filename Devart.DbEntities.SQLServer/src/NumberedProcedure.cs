/*
 * Models one numbered version of a SQL Server stored procedure: its text, encryption flag and
 * optional EXECUTE AS principal. The procedure number has no field of its own; it is the entity's
 * ID. Setters fill private fields, and the getters and Override methods read them by part name.
 * ExecuteAsPrincipalRef is reported as supported only on SQL Server 2005 or later.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

/// <summary>
/// <para>SQL Server numbered stored procedure. </para>
/// </summary>
	public sealed class NumberedProcedure : SchemaObject, Devart.DbEntities.SQLServer.INumberedProcedure
	{	
		private System.Nullable<bool> m_oIsEncrypted;
		private IPrincipal m_oExecuteAsPrincipalRef;
		/// <summary>
		/// Kept as Object; Definition() casts it to String on every read.
		/// </summary>
		internal Object definition;
		
		#region Public members
			
		public override String EntityType
		{
			get { return "NumberedProcedure"; }
		}
		
		public IPrincipal ExecuteAsPrincipal()
		{
			return GetPartValue<IPrincipal>(m_oExecuteAsPrincipalRef , "ExecuteAsPrincipalRef");
		}
		
		internal void SetExecuteAsPrincipal(IPrincipal value)
		{
			m_oExecuteAsPrincipalRef = value;
		}
		
		public String Definition()
		{
			return (String)GetPartValue<Object>(definition , "Definition");
		}
		
		internal void SetDefinition(String value)
		{
			definition = value;
		}
		
		// Indicates if the procedure text is encrypted.
		public bool IsEncrypted()
		{
			return GetPartValue<bool>(ref m_oIsEncrypted , "IsEncrypted");
		}
		
		internal void SetIsEncrypted(bool value)
		{
			m_oIsEncrypted = value;
		}
		
		public int ProcNumber
		{
			// The number is the long ID narrowed to int; SetProcNumber writes the ID itself, so
			// number and ID can't drift apart.
			get { return (int)this.ID; }
		}
		
		internal void SetProcNumber(int value)
		{
			this.ID = (long)value;
		}
		
		#endregion
		#region Part members
				
		protected internal override bool OverrideIsPartSupported(string partName)
		{
			switch(partName)
			{
				case "ProcNumber" : 
				case "Definition" : 
				case "IsEncrypted" : 
					return true;
				case "ExecuteAsPrincipalRef" : 
					// Support depends on the connected server's version, so an older server
					// reports the principal unsupported whatever the field holds.
					return SqlServerVersions.IsSql2005OrLater(GetServerInfo().Version);
				default:
					return base.OverrideIsPartSupported(partName);
			}
		}
		
		protected internal override bool OverrideIsPartAvailable(string partName)
		{
			switch (partName)
			{
				case "ExecuteAsPrincipalRef" : 
					return m_oExecuteAsPrincipalRef != null;

				case "ProcNumber" : 
					// Available exactly when the ID is, since ProcNumber is the ID.
					return IsPartAvailable("ID");
				case "Definition" : 
					// Availability of the definition is decided by IsPartValueAvailable rather
					// than a plain null check.
					return IsPartValueAvailable(definition, partName);

				case "IsEncrypted" : 
					return m_oIsEncrypted.HasValue;

				default:
					return base.OverrideIsPartAvailable(partName);
			}
		}
		
		protected internal override object OverrideGetPart(string partName)
		{
			switch (partName)
			{
				
				case "ExecuteAsPrincipalRef" : 
					return m_oExecuteAsPrincipalRef;

				case "ProcNumber" : 
					// This returns the ID as a long, not the int that ProcNumber returns.
					return this.ID;
				case "Definition" : 
					// Read through Definition(), so the value is cast to String here too.
					return Definition();

				case "IsEncrypted" : 
					return m_oIsEncrypted.Value;

				default:
					return base.OverrideGetPart(partName);
			}
		}
		

		#endregion
		public NumberedProcedure()
		{
		}
	}
