/*
 * Models SQL Server metadata objects (a server, a table, a database user and an XML schema
 * collection) as entities whose properties are stored as named parts that may not be loaded yet.
 * Most property getters pass a backing field and a part name to GetPartValue, and internal Set
 * methods fill that field. Each of the four entity classes overrides three methods keyed by the
 * same part names: OverrideIsPartSupported says whether the part exists at all, in some cases by
 * server version; OverrideIsPartAvailable says whether the field holds a value; and
 * OverrideGetPart returns it. Names a class does not handle go to the base class.
 */
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Server-level entity. The debugger display reads the instanceName and machineName fields
/// directly, so it shows null for parts not yet set instead of going through GetPartValue.
/// </summary>
[DebuggerDisplay("{instanceName} on {machineName}", Name = "SQL Server {serverInfo.Edition} {serverInfo.Version}")]
public class SqlServerInfo : ServerEntity
{
	public override string EntityType						{ get { return "Server"; } }
	/// <summary>
	/// Each getter's part-name string must match a case in the three override switches below; the
	/// text can differ from the property name, as with ClrVersion, which uses "CLRVersion".
	/// </summary>
	public string MachineName							{ get { return GetPartValue(this.machineName           , "MachineName"); } }
	internal void SetMachineName(string value)			{ this.machineName            = value; }
	public string InstanceName							{ get { return GetPartValue(this.instanceName          , "InstanceName"); } }
	internal void SetInstanceName(string value)			{ this.instanceName           = value; }
	/// <summary>
	/// Value-typed parts are passed by ref because their fields are nullable; the other getters
	/// pass reference fields by value.
	/// </summary>
	public ScriptMode EngineEdition						{ get { return GetPartValue(ref this.engineEdition     , "EngineEdition"); } }
	internal void SetEngineEdition(ScriptMode value)	{ this.engineEdition     = value; }
	/// <summary>
	/// Edition and ProductVersion have no field here: both come from GetServerInfo(), which is why
	/// their availability below depends on the "ServerInfo" part.
	/// </summary>
	public SqlServerEditions Edition					{ get { return this.GetServerInfo().Edition; } }
	public Version ProductVersion						{ get { return this.GetServerInfo().Version; } }
	public string ProductLevel							{ get { return GetPartValue(this.productLevel          , "ProductLevel"); } }
	internal void SetProductLevel(string value)			{ this.productLevel           = value; }
	public string CollationName							{ get { return GetPartValue(this.collationName         , "CollationName"); } }
	internal void SetCollationName(string value)		{ this.collationName          = value; }
	internal HashSet<string> SupportedCollations			{ get { return GetPartValue(this.supportedCollations   , "SupportedCollations"); } }
	internal void SetSupportedCollations(HashSet<string> value)	{ this.supportedCollations     = value; }
	public Version ClrVersion							{ get { return GetPartValue(this.cLRVersion            , "CLRVersion"); } }
	internal void SetClrVersion(Version value)			{ this.cLRVersion             = value; }
	public int ProcessorCount							{ get { return GetPartValue(ref this.processorCount    , "ProcessorCount"); } }
	internal void SetProcessorCount(int value)			{ this.processorCount    = value; }
	public int PhysicalMemory							{ get { return GetPartValue(ref this.physicalMemory    , "PhysicalMemory"); } }
	internal void SetPhysicalMemory(int value)			{ this.physicalMemory    = value; }
	public IDbEntityCollection Logins					{ get { return GetPartValue(this.logins                , "Logins"); } }
	internal void SetLogins(IDbEntityCollection value)	{ this.logins                 = value; }
	public IDbEntityCollection Databases					{ get { return GetPartValue(this.databases             , "Databases"); } }
	internal void SetDatabases(IDbEntityCollection value)	{ this.databases              = value; }
	public IDbEntityCollection Types						{ get { return GetPartValue(this.types                 , "Types"); } }
	internal void SetTypes(IDbEntityCollection value)	{ this.types                  = value; }
	public IDbEntityCollection Assemblies				
	{ 
		get 
		{ 
			// Assemblies is gated on server version in the getter, the setter and
			// OverrideIsPartSupported alike. A server older than Sql2005Start throws
			// PartNotSupportedException here before any stored value is looked at.
			if (this.GetServerInfo().Version < SqlServerVersions.Sql2005Start)
				throw new PartNotSupportedException("Assemblies", this); 
			return GetPartValue(this.assemblies                , "Assemblies"); 
		} 
	}
	internal void SetAssemblies(IDbEntityCollection value)
	{ 
		// The same version test guards writes, so a loader cannot store assemblies for a server
		// older than Sql2005Start; it throws instead.
		if (this.GetServerInfo().Version < SqlServerVersions.Sql2005Start)
			throw new PartNotSupportedException("Assemblies", this); 
		this.assemblies                 = value; 
	} 
	/// <summary>
	/// The server sits above any schema, so both flags are constant false.
	/// </summary>
	protected internal bool HasSchemas					{ get { return false; } }
	protected internal bool IsSchemaBound			{ get { return false; } }
	public string BackupDirectory						{ get { return GetPartValue(this.backupDirectory       , "BackupDirectory"); } }
	internal void SetBackupDirectory(string value)		{ this.backupDirectory        = value; }
	#region Properties

	private string machineName;
	private string instanceName;
	private ScriptMode? engineEdition;
	private Version cLRVersion;
	private string productLevel;
	private string collationName;
	private IDbEntityCollection logins;
	private IDbEntityCollection databases;
	private IDbEntityCollection types;
	private IDbEntityCollection assemblies;
	private int? processorCount;
	private int? physicalMemory;
	private HashSet<string> supportedCollations;
	private string backupDirectory;
	#endregion
	/// <summary>
	/// Lists every part this class serves. All are supported unconditionally except Assemblies,
	/// which depends on the server version.
	/// </summary>
	protected internal override bool OverrideIsPartSupported(string name)
	{
		switch (name)
		{
			case "MachineName":
			case "InstanceName":
			case "EngineEdition":
			case "Edition":
			case "ProductVersion":
			case "ProductLevel":
			case "CollationName":
			case "SupportedCollations":
			case "BackupDirectory":
			case "CLRVersion":
			case "ProcessorCount":
			case "PhysicalMemory":
			case "Databases":
			case "Types":
			case "Logins":				return true;
			case "Assemblies":			return GetServerInfo().Version >= SqlServerVersions.Sql2005Start;
			default:					return base.OverrideIsPartSupported(name);
		}
	}
	/// <summary>
	/// Reference-typed parts are available when their field is non-null and nullable value parts
	/// when they have a value. Types and Assemblies ask IsEntityCollectionAvailable instead of a
	/// plain null test.
	/// </summary>
	protected internal override bool OverrideIsPartAvailable(string name)
	{
		switch (name)
		{
			case "MachineName":			return this.machineName != null;
			case "InstanceName":		return this.instanceName != null;
			case "EngineEdition":		return this.engineEdition != null;
			case "Edition":				return this.IsPartAvailable("ServerInfo");
			case "ProductVersion":		return this.IsPartAvailable("ServerInfo");
			case "ProductLevel":		return productLevel != null;
			case "CollationName":		return collationName != null;
			case "SupportedCollations":	return supportedCollations != null;
			case "BackupDirectory":		return backupDirectory != null;
			case "CLRVersion":			return cLRVersion != null;
			case "ProcessorCount":		return processorCount != null;
			case "PhysicalMemory":		return physicalMemory != null;
			case "Databases":			return this.databases != null;
			case "Types":				return this.IsEntityCollectionAvailable(this.types);
			case "Logins":				return this.logins != null;
			case "Assemblies":			return IsEntityCollectionAvailable(this.assemblies);
			default:					return base.OverrideIsPartAvailable(name);
		}
	}
	/// <summary>
	/// Returns the raw stored value for the part. Edition and ProductVersion are read through from
	/// GetServerInfo() each time.
	/// </summary>
	protected internal override object OverrideGetPart(string name)
	{
		switch (name)
		{
			case "MachineName":			return this.machineName;
			case "InstanceName":		return this.instanceName;
			// engineEdition is returned as the boxed nullable itself, unlike ProcessorCount and
			// PhysicalMemory below, which unwrap with .Value.
			case "EngineEdition":		return this.engineEdition;
			case "Edition":				return this.GetServerInfo().Edition;
			case "ProductVersion":		return this.GetServerInfo().Version;
			case "ProductLevel":		return productLevel;
			case "CollationName":		return collationName;
			case "SupportedCollations":	return supportedCollations;
			case "BackupDirectory":		return backupDirectory;
			case "CLRVersion":			return cLRVersion;
			// The value types are stored as nullable fields so that null can mean "not loaded
			// yet"; .Value throws on null, so GetPart must only be called after OverrideIsPartAvailable
			// has returned true for the same name.
			case "ProcessorCount":		return this.processorCount.Value;
			case "PhysicalMemory":		return this.physicalMemory.Value;
			case "Databases":			return this.databases;
			case "Types":				return this.types;
			case "Assemblies":			return this.assemblies;
			case "Logins":				return this.logins;
			default:					return base.OverrideGetPart(name);
		}
	}
}

/// <summary>
/// Table entity. It holds table options as nullable value fields and child objects (columns, keys,
/// constraints, indexes, statistics, triggers) as entity collections, all exposed as named parts.
/// </summary>
public sealed class SqlTable : SchemaObject, IDbTableEntity
{
	public override string EntityType						{ get { return "Table"; } }
	public bool UsesAnsiNulls							{ get { return GetPartValue(ref this.usesAnsiNulls			, "UsesAnsiNulls"); } }
	internal void SetUsesAnsiNulls(bool value)			{ this.usesAnsiNulls               = value; }
	public bool IsPublished								{ get { return GetPartValue(ref this.isPublished            , "IsPublished"); } }
	internal void SetIsPublished(bool value)			{ this.isPublished                 = value; }
	public bool IsSchemaPublished						{ get { return GetPartValue(ref this.isSchemaPublished      , "IsSchemaPublished"); } }
	internal void SetIsSchemaPublished(bool value)		{ this.isSchemaPublished           = value; }
	public bool IsMergePublished						{ get { return GetPartValue(ref this.isMergePublished       , "IsMergePublished"); } }
	internal void SetIsMergePublished(bool value)		{ this.isMergePublished            = value; }
	public bool IsReplicated							{ get { return GetPartValue(ref this.isReplicated           , "IsReplicated"); } }
	internal void SetIsReplicated(bool value)			{ this.isReplicated                = value; }
	public bool HasReplicationFilter					{ get { return GetPartValue(ref this.hasReplicationFilter   , "HasReplicationFilter"); } }
	internal void SetHasReplicationFilter(bool value)	{ this.hasReplicationFilter        = value; }
	public bool IsSyncTranSubscribed					{ get { return GetPartValue(ref this.isSyncTranSubscribed   , "IsSyncTranSubscribed"); } }
	internal void SetIsSyncTranSubscribed(bool value)	{ this.isSyncTranSubscribed        = value; }
	public bool HasUncheckedAssemblyData				{ get { return GetPartValue(ref this.hasUncheckedAssemblyData		, "HasUncheckedAssemblyData"); } }
	internal void SetHasUncheckedAssemblyData(bool value)	{ this.hasUncheckedAssemblyData     = value; }
	public int TextInRowLimit							{ get { return GetPartValue(ref this.textInRowLimit         , "TextInRowLimit"); } }
	internal void SetTextInRowLimit(int value)			{ this.textInRowLimit              = value; }
	public bool LargeValueTypesOutOfRow					{ get { return GetPartValue(ref this.largeValueTypesOutOfRow, "LargeValueTypesOutOfRow"); } }
	internal void SetLargeValueTypesOutOfRow(bool value)	{ this.largeValueTypesOutOfRow     = value; }
	public bool LockOnBulkLoad							{ get { return GetPartValue(ref this.lockOnBulkLoad         , "LockOnBulkLoad"); } }
	internal void SetLockOnBulkLoad(bool value)			{ this.lockOnBulkLoad              = value; }
	public bool IsTrackedByCdc							{ get { return GetPartValue(ref this.isTrackedByCDC					, "IsTrackedByCDC"); } }
	internal void SetIsTrackedByCdc(bool value)			{ this.isTrackedByCDC				= value; }
	/// <summary>
	/// LockEscalation and IsTrackedByCdc are supported only on SQL Server 2008 or later; see
	/// OverrideIsPartSupported.
	/// </summary>
	public ExecutionState LockEscalation				{ get { return GetPartValue(ref this.lockEscalation					, "LockEscalation"); } }
	internal void SetLockEscalation(ExecutionState value)	{ this.lockEscalation				= value; }
	/// <summary>
	/// Child-object collections are reference fields, so GetPartValue receives them by value, not
	/// by ref.
	/// </summary>
	public IDbEntityCollection Columns				{ get { return GetPartValue(this.columns                   , "Columns"); } }
	internal void SetColumns(IDbEntityCollection value)	{ this.columns = value; }
	public IDbEntityCollection UniqueKeys				{ get { return GetPartValue(this.uniqueKeys                , "UniqueKeys"); } }
	internal void SetUniqueKeys(IDbEntityCollection value)	{ this.uniqueKeys                = value; }
	public IDbEntityCollection ForeignKeys				{ get { return GetPartValue(this.foreignKeys               , "ForeignKeys"); } }
	internal void SetForeignKeys(IDbEntityCollection value)	{ this.foreignKeys               = value; }
	public IDbEntityCollection CheckConstraints			{ get { return GetPartValue(this.checkConstraints          , "CheckConstraints"); } }
	internal void SetCheckConstraints(IDbEntityCollection value)	{ this.checkConstraints          = value; }
	public IDbEntityCollection DefaultConstraints		{ get { return GetPartValue(this.defaultConstraints        , "DefaultConstraints"); } }
	internal void SetDefaultConstraints(IDbEntityCollection value)	{ this.defaultConstraints        = value; }
	public IDbEntityCollection Indexes				{ get { return GetPartValue(this.indexes                   , "Indexes"); } }
	internal void SetIndexes(IDbEntityCollection value)		{ this.indexes = value; }
	public IDbEntityCollection Statistics				{ get { return GetPartValue(this.statistics                , "Statistics"); } }
	internal void SetStatistics(IDbEntityCollection value)	{ this.statistics                = value; }
	public IDbEntityCollection Triggers					{ get { return GetPartValue(this.triggers                  , "Triggers"); } }
	internal void SetTriggers(IDbEntityCollection value)	{ this.triggers                   = value; }
	#region Properties

	private bool? usesAnsiNulls;
	private bool? isPublished;
	private bool? isSchemaPublished;
	private bool? isMergePublished;
	private bool? isReplicated;
	private bool? hasReplicationFilter;
	private bool? isSyncTranSubscribed;
	private bool? hasUncheckedAssemblyData;
	private int? textInRowLimit;
	private bool? largeValueTypesOutOfRow;
	private bool? lockOnBulkLoad;
	private bool? isTrackedByCDC;
	private ExecutionState? lockEscalation;

	private IDbEntityCollection columns;
	private IDbEntityCollection indexes;
	private IDbEntityCollection uniqueKeys;
	private IDbEntityCollection foreignKeys;
	private IDbEntityCollection checkConstraints;
	private IDbEntityCollection defaultConstraints;
	private IDbEntityCollection triggers;
	private IDbEntityCollection statistics;

	/// <summary>
	/// -1 marks "no id set". SetFileGroupId also clears the cached name and object, so they cannot go
	/// on describing an older id.
	/// </summary>
	private	int fileGroupId = -1;
	private string fileGroupName;
	private SqlContainedObject fileGroup;

	internal int FileGroupId { get { return fileGroupId; } }
	/// <summary>
	/// Setting the id resets both fileGroupName and fileGroup to null, so a cached name or object
	/// is rebuilt for the new id.
	/// </summary>
	internal void SetFileGroupId(int value) { fileGroupId = value; fileGroupName = null; fileGroup = null; }

	/// <summary>
	/// Uses the same -1 "not set" convention as fileGroupId.
	/// </summary>
	private int filestreamFileGroupId = -1;
	private string filestreamFileGroupName;
	private SqlContainedObject filestreamFileGroup;
	
	internal int OwnerId { get { return filestreamFileGroupId; } }
	/// <summary>
	/// Mirrors SetFileGroupId for the filestream trio: the id is stored and the cached name and
	/// object are reset to null.
	/// </summary>
	internal void SetOwnerId(int value) { filestreamFileGroupId = value; filestreamFileGroupName = null; filestreamFileGroup = null; }
	#endregion
	/// <summary>
	/// The fourteen core options and collections are always supported. HasUncheckedAssemblyData
	/// needs a 2005-or-later version, and IsTrackedByCDC and LockEscalation need 2008 or later.
	/// </summary>
	protected internal override bool OverrideIsPartSupported(string name)
	{
		switch (name)
		{
			case "UsesAnsiNulls":
			case "IsPublished":
			case "IsSchemaPublished":
			case "IsMergePublished":
			case "IsReplicated":
			case "HasReplicationFilter":
			case "IsSyncTranSubscribed":
			case "TextInRowLimit":
			case "LargeValueTypesOutOfRow":
			case "LockOnBulkLoad":
			case "Columns":
			case "Indexes":
			case "UniqueKeys":
			case "ForeignKeys":
			case "CheckConstraints":
			case "DefaultConstraints":
			case "Triggers":
			case "Statistics":			return true;
			// On a server before 2005 this returns false, so HasUncheckedAssemblyData is not
			// treated as a part of the table at all.
			case "HasUncheckedAssemblyData":	return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);
			case "IsTrackedByCDC":
			case "LockEscalation":	return SqlServerVersions.IsSql2008OrLater(this.GetServerInfo().Version);
			default:					return base.OverrideIsPartSupported(name);
		}
	}
	/// <summary>
	/// Scalar options count as available once their nullable field has a value. Collections defer
	/// to IsEntityCollectionAvailable rather than a plain null test.
	/// </summary>
	protected internal override bool OverrideIsPartAvailable(string name)
	{
		switch (name)
		{
			case "UsesAnsiNulls":			return this.usesAnsiNulls != null;
			case "IsPublished":				return this.isPublished != null;
			case "IsSchemaPublished":		return this.isSchemaPublished != null;
			case "IsMergePublished":		return this.isMergePublished != null;
			case "IsReplicated":			return this.isReplicated != null;
			case "HasReplicationFilter":	return this.hasReplicationFilter != null;
			case "IsSyncTranSubscribed":	return this.isSyncTranSubscribed != null;
			case "HasUncheckedAssemblyData":return this.hasUncheckedAssemblyData != null;
			case "TextInRowLimit":			return this.textInRowLimit != null;
			case "LargeValueTypesOutOfRow":	return this.largeValueTypesOutOfRow != null;
			case "LockOnBulkLoad":			return this.lockOnBulkLoad != null;
			case "IsTrackedByCDC":			return this.isTrackedByCDC != null;
			case "LockEscalation":			return this.lockEscalation != null;
			case "Columns":					return this.IsEntityCollectionAvailable(this.columns);
			case "Indexes":					return this.IsEntityCollectionAvailable(this.indexes);
			case "UniqueKeys":				return this.IsEntityCollectionAvailable(this.uniqueKeys);
			case "ForeignKeys":				return this.IsEntityCollectionAvailable(this.foreignKeys);
			case "CheckConstraints":		return this.IsEntityCollectionAvailable(this.checkConstraints);
			case "DefaultConstraints":		return this.IsEntityCollectionAvailable(this.defaultConstraints);
			case "Triggers":				return this.IsEntityCollectionAvailable(this.triggers);
			case "Statistics":				return this.IsEntityCollectionAvailable(this.statistics);
			default:						return base.OverrideIsPartAvailable(name);
		}
	}
	protected internal override object OverrideGetPart(string name)
	{
		switch (name)
		{
			// .Value throws when the option has not been loaded, so callers have to check
			// OverrideIsPartAvailable first.
			case "UsesAnsiNulls":			return this.usesAnsiNulls.Value;
			case "IsPublished":				return this.isPublished.Value;
			case "IsSchemaPublished":		return this.isSchemaPublished.Value;
			case "IsMergePublished":		return this.isMergePublished.Value;
			case "IsReplicated":			return this.isReplicated.Value;
			case "HasReplicationFilter":	return this.hasReplicationFilter.Value;
			case "IsSyncTranSubscribed":	return this.isSyncTranSubscribed.Value;
			case "HasUncheckedAssemblyData":return this.hasUncheckedAssemblyData.Value;
			case "TextInRowLimit":			return this.textInRowLimit.Value;
			case "LargeValueTypesOutOfRow":	return this.largeValueTypesOutOfRow.Value;
			case "LockOnBulkLoad":			return this.lockOnBulkLoad.Value;
			case "IsTrackedByCDC":			return this.isTrackedByCDC.Value;
			case "LockEscalation":			return this.lockEscalation.Value;
			case "Columns":					return this.columns;
			case "Indexes":					return this.indexes;
			case "UniqueKeys":				return this.uniqueKeys;
			// From ForeignKeys onward the collection is returned through GetPartValue, the same
			// path as the public properties, rather than as the bare field.
			case "ForeignKeys":				return GetPartValue(this.foreignKeys, "ForeignKeys");
			case "CheckConstraints":		return GetPartValue(this.checkConstraints, "CheckConstraints");
			case "DefaultConstraints":		return GetPartValue(this.defaultConstraints, "DefaultConstraints");
			case "Triggers":				return GetPartValue(this.triggers, "Triggers");
			case "Statistics":				return GetPartValue(this.statistics, "Statistics");
			default:						return base.OverrideGetPart(name);
		}
	}
}

/// <summary>
/// Plain holder describing one parameter as a value plus its SQL data type, size, precision, scale
/// and name. Its public fields are set and read directly, with no checks.
/// </summary>
public sealed class ParameterSpec
{
	public object Value;
	public SqlDataType DataType;
	public int Size;
	public int Precision;
	public int Scale;
	public string Name;
}

/// <summary>
/// Database user entity. It is never scripted, because IsScriptable is always false. Its
/// version-dependent parts (Tables and Views, or DefaultSchema, Certificate and AsymmetricKey) are
/// gated in OverrideIsPartSupported.
/// </summary>
public sealed class DatabaseUser : SqlObjectBase, IPrincipal
{
	public override string EntityType							{ get { return "User"; } }
	public ObjectTypeCode UserType								{ get { return GetPartValue(ref this.userType, "UserType"); } }
	internal void SetUserType(ObjectTypeCode value)				{ this.userType = value; }
	public override bool IsScriptable							{ get { return false; } }
	public string DefaultSchema									{ get { return GetPartValue(this.defaultSchema, "DefaultSchema"); } }
	internal void SetDefaultSchema(string value)				{ this.defaultSchema = value; }
	public Login LoginRef                                       { get { return GetPartValue(loginRef, "LoginRef"); } }
	internal void SetLoginRef(Login value)						{ loginRef = value; }
	public DatabaseSchema DefaultSchemaRef						{ get { return GetPartValue(defaultSchemaRef, "DefaultSchemaRef"); } }
	internal void SetDefaultSchemaRef(DatabaseSchema value)		{ defaultSchemaRef = value; }
	public string Certificate									{ get { return GetPartValue(this.certificate, "Certificate"); } }
	/// <summary>
	/// Unlike the other setters, SetCertificate and SetAsymmetricKey are public.
	/// </summary>
	public void SetCertificate(string value)					{ certificate = value; }
	public string AsymmetricKey									{ get { return GetPartValue(this.asymmetricKey, "AsymmetricKey"); } }
	public void SetAsymmetricKey(string value)					{ asymmetricKey = value; }
	/// <summary>
	/// The part key is "SID", all capitals, matching the switch cases rather than the property
	/// name.
	/// </summary>
	public byte[] Sid											{ get { return GetPartValue(this.sid, "SID"); } }
	internal void SetSid(byte[] value)							{ this.sid = value; }
	public IDbEntityCollection Tables							{ get { return GetPartValue(this.tables, "Tables"); } }
	internal void SetTables(IDbEntityCollection value)			{ this.tables = value; }
	public IDbEntityCollection Views							{ get { return GetPartValue(this.views, "Views"); } }
	internal void SetViews(IDbEntityCollection value)			{ this.views = value; }
	/// <summary>
	/// Owner and IsDisabled bypass GetPartValue and read their fields directly. Owner is null until
	/// SetOwner is called.
	/// </summary>
	internal string Owner										{ get { return this.hasDBAccess; } }
	internal void SetOwner(string value)						{ this.hasDBAccess = value; }
	/// <summary>
	/// isDbo is a plain bool, not nullable, so IsDisabled reads false until SetIsDisabled is
	/// called.
	/// </summary>
	public bool IsDisabled										{ get { return this.isDbo; } }
	internal void SetIsDisabled(bool value)						{ this.isDbo = value; }

	#region Properties

	private ObjectTypeCode? userType;
	private string defaultSchema;
	private string certificate;
	private string asymmetricKey;
	private byte[] sid;
	private IDbEntityCollection tables;
	private IDbEntityCollection views;
	private Login loginRef;
	private DatabaseSchema defaultSchemaRef;
	private string hasDBAccess;
	private bool isDbo;
	#endregion

	/// <summary>
	/// Exact, case-sensitive match against four names: "dbo" returns true, while "DBO" or null
	/// returns false.
	/// </summary>
	public static bool IsBuiltInSchema(string name)
	{
		return name == "dbo" || name == "guest" || name == "sys" || name == "INFORMATION_SCHEMA";
	}

	#region Serialization

	/// <summary>
	/// Support depends on the server version. Tables and Views exist only when IsSql2000 holds;
	/// DefaultSchema, DefaultSchemaRef, Certificate and AsymmetricKey only on 2005 or later; and
	/// Owner is always reported unsupported.
	/// </summary>
	protected internal override bool OverrideIsPartSupported(string name)
	{
		switch (name)
		{
			case "Tables":
			// The two version groups are disjoint: a server passing IsSql2000 gets Tables and
			// Views, while a 2005-or-later server gets the schema and key parts instead.
			case "Views":			return SqlServerVersions.IsSql2000(this.GetServerInfo().Version);
			
			case "DefaultSchema":
			case "DefaultSchemaRef":
			case "Certificate":
			case "AsymmetricKey":	return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);

			case "UserType":
			case "LoginRef":
			case "SID":				return true;
			// Owner has no case in the availability or get switches below, so those fall through
			// to the base class.
			case "Owner":			return false;
			
			default:				return base.OverrideIsPartSupported(name);
		}
	}

	/// <summary>
	/// Each listed part is available when its field is non-null; for UserType, when the nullable
	/// holds a value.
	/// </summary>
	protected internal override bool OverrideIsPartAvailable(string name)
	{
		switch (name)
		{
			case "UserType":			return this.userType != null;
			case "DefaultSchema":		return this.defaultSchema != null;
			case "Certificate":			return this.certificate != null;
			case "AsymmetricKey":		return this.asymmetricKey != null;
			case "Tables":				return this.tables != null;
			case "Views":				return this.views != null;
			case "LoginRef":			return this.loginRef != null;
			case "DefaultSchemaRef":	return this.defaultSchemaRef != null;
			case "SID":					return this.sid != null;
			default:					return base.OverrideIsPartAvailable(name);
		}
	}

	protected internal override object OverrideGetPart(string name)
	{
		switch (name)
		{
			// userType.Value throws if UserType has not been set, so availability must be
			// confirmed first.
			case "UserType":			return this.userType.Value;
			case "DefaultSchema":		return this.defaultSchema;
			case "Certificate":			return this.certificate;
			case "AsymmetricKey":		return this.asymmetricKey;
			case "Tables":				return this.tables;
			case "Views":				return this.views;
			case "LoginRef":			return this.loginRef;
			case "DefaultSchemaRef":	return this.defaultSchemaRef;
			case "SID":					return this.sid;
			default:					return base.OverrideGetPart(name);
		}
	}

	#endregion
}

/// <summary>
/// XML schema collection entity, whose one extra part, Definition, holds text. GetMinServerVersion
/// ties the whole type to Sql2005Start or later.
/// </summary>
public class SqlXmlSchemaCollection : SchemaObject
{
	/// <summary>
	/// Stored as object although it is only set from a string; the Definition getter casts the
	/// GetPartValue result back to string.
	/// </summary>
	internal object definition;
	private int xmlCollectionId;

	public override string EntityType							{ get { return "XmlSchemaCollection"; } }
	protected override Version GetMinServerVersion()			{ return SqlServerVersions.Sql2005Start; }
	public string Definition								{ get { return (string)GetPartValue(this.definition       , "Definition"); } }
	internal void SetDefinition(string value)				{ this.definition = value; }

	protected internal override bool OverrideIsPartSupported(string name)
	{
		switch (name)
		{
			case "Definition":	return true;
			default:			return base.OverrideIsPartSupported(name);
		}
	}
	protected internal override bool OverrideIsPartAvailable(string name)
	{
		switch (name)
		{
			// Availability is decided by IsPartValueAvailable on the field, not by a null test as
			// in the other classes.
			case "Definition":	return IsPartValueAvailable(this.definition, name);
			default:			return base.OverrideIsPartAvailable(name);
		}
	}
	protected internal override object OverrideGetPart(string name)
	{
		switch (name)
		{
			// Goes through the public Definition property, so the value passes through
			// GetPartValue and the string cast rather than being read from the field.
			case "Definition":	return Definition;
			default:			return base.OverrideGetPart(name);
		}
	}

	#region Serialization
	
	/// <summary>
	/// Sequence reads and writes the xmlCollectionId field; the two names refer to the same stored
	/// integer.
	/// </summary>
	internal int Sequence { get { return xmlCollectionId; } }
	internal void SetSequence(int value) { xmlCollectionId = value; }
	#endregion
}
