/*
 * Models a SQL Server user-defined function: its kind, definition text, option flags, parameters,
 * returned table and optional EXECUTE AS principal. Each value is a private field filled by an
 * internal setter. Public getters pass the field and a part name to GetPartValue. The three
 * Override methods answer support, availability and generic reads for the same names. Part names
 * don't always match member names: FunctionType() reads "Type" and OutputTable() reads
 * "OutputTableRef". A nullable flag with no value makes its part unavailable.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

/// <summary>
/// <para>SQL Server function. </para>
/// </summary>
	public sealed class SqlFunction : SchemaObject
	{	
		private System.Nullable<bool> m_oIsEncrypted;
		private System.Nullable<bool> m_oIsSchemaBound;
		private System.Nullable<bool> m_oUsesAnsiNulls;
		private System.Nullable<bool> m_oUsesQuotedIdentifier;
		/// <summary>
		/// The function's kind, exposed as the "Type" part rather than under the getter's name.
		/// </summary>
		private System.Nullable<ObjectKind> m_oType;
		private IPrincipal m_oExecuteAsPrincipalRef;
		private IDbEntityCollection m_oParameters;
		/// <summary>
		/// Held only as an object, with no ID beside it, so it is never resolved by lookup;
		/// SetOutputTable is the only way to fill it.
		/// </summary>
		private SqlTable m_oOutputTableRef;
		/// <summary>
		/// Held as Object and cast to String by Definition().
		/// </summary>
		internal Object definition;
		
		#region Public members
			
		public override String EntityType
		{
			get { return "Function"; }
		}
		
		// Specifies the function's type.
		public ObjectKind FunctionType()
		{
			// The name passed here must match the "Type" cases in the Override switches, or
			// availability and reads would disagree.
			return GetPartValue<ObjectKind>(ref m_oType , "Type");
		}
		
		internal void SetFunctionType(ObjectKind value)
		{
			m_oType = value;
		}
		
		// Reference to an entity in the same database. 
		public IPrincipal ExecuteAsPrincipal()
		{
			return GetPartValue<IPrincipal>(m_oExecuteAsPrincipalRef , "ExecuteAsPrincipalRef");
		}
		
		internal void SetExecuteAsPrincipal(IPrincipal value)
		{
			m_oExecuteAsPrincipalRef = value;
		}
		
		// The table variable return value.
		// Reference to an entity in the same database. 
		public SqlTable OutputTable()
		{
			// Returns the table set by SetOutputTable; the "OutputTableRef" part is available only
			// while that object is non-null.
			return GetPartValue<SqlTable>(m_oOutputTableRef , "OutputTableRef");
		}
		
		internal void SetOutputTable(SqlTable value)
		{
			m_oOutputTableRef = value;
		}
		
		// Parameters.
		public IDbEntityCollection Parameters()
		{
			return GetPartValue<IDbEntityCollection>(m_oParameters , "Parameters");
		}
		
		internal void SetParameters(IDbEntityCollection value)
		{
			m_oParameters = value;
		}
		
		// The function's text
		public String Definition()
		{
			return (String)GetPartValue<Object>(definition , "Definition");
		}
		
		internal void SetDefinition(String value)
		{
			definition = value;
		}
		
		// Indicates if the function is encrypted.
		public bool IsEncrypted()
		{
			return GetPartValue<bool>(ref m_oIsEncrypted , "IsEncrypted");
		}
		
		internal void SetIsEncrypted(bool value)
		{
			m_oIsEncrypted = value;
		}
		
		// Indicates if the function uses ANSI NULLs.
		public bool UsesAnsiNulls()
		{
			return GetPartValue<bool>(ref m_oUsesAnsiNulls , "UsesAnsiNulls");
		}
		
		internal void SetUsesAnsiNulls(bool value)
		{
			m_oUsesAnsiNulls = value;
		}
		
		// Indicates if the function uses a quoted identifier.
		public bool UsesQuotedIdentifier()
		{
			return GetPartValue<bool>(ref m_oUsesQuotedIdentifier , "UsesQuotedIdentifier");
		}
		
		internal void SetUsesQuotedIdentifier(bool value)
		{
			m_oUsesQuotedIdentifier = value;
		}
		
		// Indicates if the function is schema bound.
		public bool IsSchemaBound()
		{
			return GetPartValue<bool>(ref m_oIsSchemaBound , "IsSchemaBound");
		}
		
		internal void SetIsSchemaBound(bool value)
		{
			m_oIsSchemaBound = value;
		}
		
		internal int Ordinal()
		{
			// Reads m_nOutputTableRef, an int kept apart from the OutputTableRef part: it neither
			// sets nor clears m_oOutputTableRef.
			return m_nOutputTableRef;
		}
		
		internal void SetOrdinal(int tmpID)
		{
			// Writing the ordinal changes nothing about OutputTableRef availability, which checks
			// only the object field.
			m_nOutputTableRef = tmpID;
		}
		
		#endregion
		#region Part members
				
		protected internal override bool OverrideIsPartSupported(string partName)
		{
			switch(partName)
			{
				case "Definition" : 
				case "IsEncrypted" : 
				case "UsesAnsiNulls" : 
				case "UsesQuotedIdentifier" : 
				case "IsSchemaBound" : 
				case "Parameters" : 
				case "OutputTableRef" : 
				case "Type" : 
					// These parts are supported on every server version.
					return true;
				case "ExecuteAsPrincipalRef" : 
					// The principal is supported only when the connected server reports SQL Server
					// 2005 or later.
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

				case "Definition" : 
					// Availability of the definition is decided by IsPartValueAvailable rather
					// than a plain null check.
					return IsPartValueAvailable(definition, partName);

				case "IsEncrypted" : 
					return m_oIsEncrypted.HasValue;

				case "UsesAnsiNulls" : 
					return m_oUsesAnsiNulls.HasValue;

				case "UsesQuotedIdentifier" : 
					return m_oUsesQuotedIdentifier.HasValue;

				case "IsSchemaBound" : 
					return m_oIsSchemaBound.HasValue;

				case "Parameters" : 
					// Only a null check, so an empty but non-null parameter collection still
					// counts as available.
					return m_oParameters != null;

				case "OutputTableRef" : 
					return m_oOutputTableRef != null;

				case "Type" : 
					return m_oType.HasValue;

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

				case "Definition" : 
					// Read through Definition(), which casts the stored value to String.
					return Definition();

				case "IsEncrypted" : 
					return m_oIsEncrypted.Value;

				case "UsesAnsiNulls" : 
					return m_oUsesAnsiNulls.Value;

				case "UsesQuotedIdentifier" : 
					return m_oUsesQuotedIdentifier.Value;

				case "IsSchemaBound" : 
					return m_oIsSchemaBound.Value;

				case "Parameters" : 
					return m_oParameters;

				case "OutputTableRef" : 
					return m_oOutputTableRef;

				case "Type" : 
					return m_oType.Value;

				default:
					return base.OverrideGetPart(partName);
			}
		}
		

		#endregion
		/// <summary>
		/// Starts at -1, the value Ordinal() returns until SetOrdinal is called.
		/// </summary>
		private int m_nOutputTableRef = -1;
		public SqlFunction()
		{
		}
	}
