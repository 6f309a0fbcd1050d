/*
 * Models one SQL Server database as a set of lazily filled parts: scalar settings are held in
 * nullable fields and child object collections in reference fields, each written by an internal
 * Set method and read through a public property. Most properties pass their field and a string
 * part key to GetPartValue. The three Deferred Loading overrides answer, per key, whether the part
 * is supported on the connected server version, whether it is already loaded, and what its current
 * value is. A part's key must be spelled identically in its getter and in every switch, because a
 * key missing from a switch falls through to the base class. No method in this class resets a
 * nullable field to null once it has been set.
 */
using System;
using System.Diagnostics;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// There is no constructor here, so every part field starts unloaded (null, or -1 for the snapshot
/// id), and a new instance reports none of its own parts as available until a Set method runs.
/// </summary>
public sealed class SqlDatabase : SqlObjectBase {

	#region Overrides

	/// <summary>
	/// The string is a constant, so every SqlDatabase reports the same entity kind whatever parts
	/// are loaded.
	/// </summary>
	public override string EntityType {
		[System.Diagnostics.DebuggerStepThrough]
		get { return "Database"; }
	}

	#endregion // Overrides

	#region Parts

	#region CompatibilityLevel

	/// <summary>
	/// Null means the part is not loaded yet; GetPartValue receives the field by ref so a deferred
	/// load can fill it in place.
	/// </summary>
	private int? _CompatibilityLevel;

	/// <summary>
	/// The "CompatibilityLevel" key passed here must match the case labels in all three overrides
	/// below; with any other spelling the part would reach the base class and look unsupported or
	/// unloaded.
	/// </summary>
	public int CompatibilityLevel { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<int>(ref _CompatibilityLevel, "CompatibilityLevel"); }
	}

	/// <summary>
	/// Wrapping the value in a nullable is what makes OverrideIsPartAvailable return true for this
	/// key; a stored 0 still counts as loaded, because availability tests HasValue and not the
	/// number.
	/// </summary>
	internal void SetCompatibilityLevel(int value) {
		_CompatibilityLevel = new int?(value);
	}

	#endregion // CompatibilityLevel

	#region Edition

	private ToggleState? _Edition;

	public ToggleState Edition { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<ToggleState>(ref _Edition, "Edition"); }
	}

	internal void SetEdition(ToggleState value) {
		_Edition = new ToggleState?(value);
	}

	#endregion // Edition

	#region MaxSize

	private CollectionKind? _MaxSize;

	public CollectionKind MaxSize { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<CollectionKind>(ref _MaxSize, "MaxSize"); }
	}

	internal void SetMaxSize(CollectionKind value) {
		_MaxSize = new CollectionKind?(value);
	}

	#endregion // MaxSize

	#region State

	private SqlDatabaseStates? _State;

	public SqlDatabaseStates State { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<SqlDatabaseStates>(ref _State, "State"); }
	}

	/// <summary>
	/// Each call overwrites the earlier value, and no setter here takes a nullable, so once State
	/// is loaded it stays available for the life of the object.
	/// </summary>
	internal void SetState(SqlDatabaseStates value) {
		_State = new SqlDatabaseStates?(value);
	}

	#endregion // State

	#region CollationName

	/// <summary>
	/// Reference-typed parts pass the field by value, so null here is read as "not loaded" and an
	/// empty string still counts as loaded.
	/// </summary>
	private string _CollationName;

	/// <summary>
	/// Because the field is passed by value, GetPartValue cannot assign a loaded string back into
	/// _CollationName through this call; only SetCollationName writes it.
	/// </summary>
	public string CollationName { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<string>(_CollationName, "CollationName"); }
	}

	/// <summary>
	/// Passing null puts CollationName back into the not-loaded state, since its availability check
	/// is a plain null test.
	/// </summary>
	internal void SetCollationName(string value) {
		_CollationName = value;
	}

	#endregion // CollationName

	#region IsReadOnly

	private bool? _IsReadOnly;

	public bool IsReadOnly { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _IsReadOnly, "IsReadOnly"); }
	}

	internal void SetIsReadOnly(bool value) {
		_IsReadOnly = new bool?(value);
	}

	#endregion // IsReadOnly

	#region ServiceBrokerId

	/// <summary>
	/// Holding a Guid? gives the field a state that can be told apart from any stored Guid, which
	/// is what OverrideIsPartAvailable tests through HasValue.
	/// </summary>
	private Guid? _ServiceBrokerId;

	public Guid ServiceBrokerId { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<Guid>(ref _ServiceBrokerId, "ServiceBrokerId"); }
	}

	internal void SetServiceBrokerId(Guid value) {
		_ServiceBrokerId = new Guid?(value);
	}

	#endregion // ServiceBrokerId

	#region IsBrokerEnabled

	/// <summary>
	/// IsBrokerEnabled and ServiceBrokerId each have their own nullable, so one of them can be
	/// available while the other is not.
	/// </summary>
	private bool? _IsBrokerEnabled;

	public bool IsBrokerEnabled { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _IsBrokerEnabled, "IsBrokerEnabled"); }
	}

	internal void SetIsBrokerEnabled(bool value) {
		_IsBrokerEnabled = new bool?(value);
	}

	#endregion // IsBrokerEnabled

	#region IsSnapshot

	/// <summary>
	/// A value of -1 means the snapshot source has not been loaded, so OverrideIsPartAvailable reports
	/// "IsSnapshot" as unavailable until SetSnapshotSourceId stores zero or more.
	/// </summary>
	private int _isSnapshotId = -1;

	/// <summary>
	/// Unlike the other flags this reads GetPart directly: the answer is derived from the source
	/// id, so 0 yields false and only a positive id yields true.
	/// </summary>
	public bool IsSnapshot { 
		// The object returned by GetPart is unboxed straight to bool. OverrideGetPart's IsSnapshot
		// case yields a bool computed from _isSnapshotId, and any other boxed type reaching this
		// cast would throw InvalidCastException.
		[System.Diagnostics.DebuggerStepThrough]
		get { return (bool)GetPart("IsSnapshot"); }
	}

	/// <summary>
	/// Exposes the raw id, including -1 when nothing is loaded, so internal callers can tell "not
	/// loaded" apart from "loaded, not a snapshot" (0), which the IsSnapshot property cannot show.
	/// </summary>
	internal int SnapshotSourceId {
		[System.Diagnostics.DebuggerStepThrough]
		get { return _isSnapshotId; }
	}

	/// <summary>
	/// Any negative value, not only -1, returns the part to the unloaded state, because
	/// availability checks &gt;= 0. For example, storing -5 makes IsSnapshot unavailable again, and
	/// storing 12 makes it available and true.
	/// </summary>
	internal void SetSnapshotSourceId(int value) {
		_isSnapshotId = value;
	}

	#endregion // IsSnapshot

	#region FamilyGuid

	/// <summary>
	/// The part key is "FamilyGUID" in upper case, matching the switch cases below rather than the
	/// property name FamilyGuid.
	/// </summary>
	private Guid? _FamilyGUID;

	public Guid FamilyGuid { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<Guid>(ref _FamilyGUID, "FamilyGUID"); }
	}

	internal void SetFamilyGuid(Guid value) {
		_FamilyGUID = new Guid?(value);
	}

	#endregion // FamilyGuid

	#region SnapshotIsolationState

	/// <summary>
	/// This is kept apart from the IsSnapshot source id, so setting one does not change whether the
	/// other is available.
	/// </summary>
	private ServerRole? _SnapshotIsolationState;

	public ServerRole SnapshotIsolationState { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<ServerRole>(ref _SnapshotIsolationState, "SnapshotIsolationState"); }
	}

	internal void SetSnapshotIsolationState(ServerRole value) {
		_SnapshotIsolationState = new ServerRole?(value);
	}

	#endregion // SnapshotIsolationState

	#region SqlOptions

	private ObjectAttributes? _SqlOptions;

	public ObjectAttributes SqlOptions { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<ObjectAttributes>(ref _SqlOptions, "SqlOptions"); }
	}

	internal void SetSqlOptions(ObjectAttributes value) {
		_SqlOptions = new ObjectAttributes?(value);
	}

	#endregion // SqlOptions

	#region UserAccess

	private TargetKind? _UserAccess;

	public TargetKind UserAccess { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<TargetKind>(ref _UserAccess, "UserAccess"); }
	}

	internal void SetUserAccess(TargetKind value) {
		_UserAccess = new TargetKind?(value);
	}

	#endregion // UserAccess

	#region AutoOptions

	private PermissionFlags? _AutoOptions;

	public PermissionFlags AutoOptions { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<PermissionFlags>(ref _AutoOptions, "AutoOptions"); }
	}

	internal void SetAutoOptions(PermissionFlags value) {
		_AutoOptions = new PermissionFlags?(value);
	}

	#endregion // AutoOptions

	#region CursorOptions

	private AccessFlags? _CursorOptions;

	public AccessFlags CursorOptions { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<AccessFlags>(ref _CursorOptions, "CursorOptions"); }
	}

	internal void SetCursorOptions(AccessFlags value) {
		_CursorOptions = new AccessFlags?(value);
	}

	#endregion // CursorOptions

	#region RecoveryModel

	private AccessLevel? _RecoveryModel;

	public AccessLevel RecoveryModel { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<AccessLevel>(ref _RecoveryModel, "RecoveryModel"); }
	}

	internal void SetRecoveryModel(AccessLevel value) {
		_RecoveryModel = new AccessLevel?(value);
	}

	#endregion // RecoveryModel

	#region PageVerifyOptions

	private IndexKind? _PageVerifyOptions;

	public IndexKind PageVerifyOptions { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IndexKind>(ref _PageVerifyOptions, "PageVerifyOptions"); }
	}

	internal void SetPageVerifyOptions(IndexKind value) {
		_PageVerifyOptions = new IndexKind?(value);
	}

	#endregion // PageVerifyOptions

	#region ExternalAccessOptions

	private ExecutionFlags? _ExternalAccessOptions;

	public ExecutionFlags ExternalAccessOptions { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<ExecutionFlags>(ref _ExternalAccessOptions, "ExternalAccessOptions"); }
	}

	internal void SetExternalAccessOptions(ExecutionFlags value) {
		_ExternalAccessOptions = new ExecutionFlags?(value);
	}

	#endregion // ExternalAccessOptions

	#region ParameterizationMode

	private ToggleMode? _ParameterizationMode;

	public ToggleMode ParameterizationMode { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<ToggleMode>(ref _ParameterizationMode, "ParameterizationMode"); }
	}

	internal void SetParameterizationMode(ToggleMode value) {
		_ParameterizationMode = new ToggleMode?(value);
	}

	#endregion // ParameterizationMode

	#region IsFulltextEnabled

	/// <summary>
	/// Along with IsReadOnly, this is one of the boolean settings in the ungated first group of
	/// OverrideIsPartSupported, so it is supported whatever the server version.
	/// </summary>
	private bool? _IsFulltextEnabled;

	public bool IsFulltextEnabled { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _IsFulltextEnabled, "IsFulltextEnabled"); }
	}

	internal void SetIsFulltextEnabled(bool value) {
		_IsFulltextEnabled = new bool?(value);
	}

	#endregion // IsFulltextEnabled

	#region ReadCommittedSnapshot

	/// <summary>
	/// The field and part key are spelled "ReadCommitedShapshot"; the property getter,
	/// IsPartSupported, OverrideIsPartAvailable and GetPart all use this exact spelling, so renaming one
	/// without the others breaks the lookup.
	/// </summary>
	private bool? _ReadCommitedShapshot;

	public bool ReadCommittedSnapshot { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _ReadCommitedShapshot, "ReadCommitedShapshot"); }
	}

	internal void SetReadCommittedSnapshot(bool value) {
		_ReadCommitedShapshot = new bool?(value);
	}

	#endregion // ReadCommittedSnapshot

	#region IsDateCorrelationOn

	private bool? _IsDateCorrelationOn;

	public bool IsDateCorrelationOn { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _IsDateCorrelationOn, "IsDateCorrelationOn"); }
	}

	internal void SetIsDateCorrelationOn(bool value) {
		_IsDateCorrelationOn = new bool?(value);
	}

	#endregion // IsDateCorrelationOn

	#region IsEncrypted

	private bool? _IsEncrypted;

	public bool IsEncrypted { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _IsEncrypted, "IsEncrypted"); }
	}

	internal void SetIsEncrypted(bool value) {
		_IsEncrypted = new bool?(value);
	}

	#endregion // IsEncrypted

	#region HonorBrokerPriority

	private bool? _HonorBrokerPriority;

	public bool HonorBrokerPriority { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _HonorBrokerPriority, "HonorBrokerPriority"); }
	}

	internal void SetHonorBrokerPriority(bool value) {
		_HonorBrokerPriority = new bool?(value);
	}

	#endregion // HonorBrokerPriority

	#region Tables

	/// <summary>
	/// Collection parts are plain references where null means not loaded, and
	/// OverrideIsPartAvailable passes this field to IsEntityCollectionAvailable instead of testing
	/// it directly.
	/// </summary>
	private IDbEntityCollection _Tables;

	/// <summary>
	/// As with CollationName, the field goes to GetPartValue by value, so this read cannot assign
	/// _Tables; only SetTables stores a collection.
	/// </summary>
	public IDbEntityCollection Tables { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Tables, "Tables"); }
	}

	internal void SetTables(IDbEntityCollection value) {
		_Tables = value;
	}

	#endregion // Tables

	#region Views

	private IDbEntityCollection _Views;

	public IDbEntityCollection Views { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Views, "Views"); }
	}

	internal void SetViews(IDbEntityCollection value) {
		_Views = value;
	}

	#endregion // Views

	#region Functions

	private IDbEntityCollection _Functions;

	public IDbEntityCollection Functions { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Functions, "Functions"); }
	}

	internal void SetFunctions(IDbEntityCollection value) {
		_Functions = value;
	}

	#endregion // Functions

	#region Procedures

	/// <summary>
	/// The part key is "Proceures"; the getter and all three switch statements must keep this same
	/// string for Procedures to resolve.
	/// </summary>
	private IDbEntityCollection _Proceures;

	/// <summary>
	/// The public name Procedures maps to the key "Proceures", so passing "Procedures" to any of
	/// the three overrides reaches the default branch and gets the base-class answer.
	/// </summary>
	public IDbEntityCollection Procedures { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Proceures, "Proceures"); }
	}

	internal void SetProcedures(IDbEntityCollection value) {
		_Proceures = value;
	}

	#endregion // Procedures

	#region Synonyms

	private IDbEntityCollection _Synonyms;

	/// <summary>
	/// Synonyms is version-gated with the 2005 group in OverrideIsPartSupported, but
	/// OverrideIsPartAvailable only checks it for null.
	/// </summary>
	public IDbEntityCollection Synonyms { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Synonyms, "Synonyms"); }
	}

	internal void SetSynonyms(IDbEntityCollection value) {
		_Synonyms = value;
	}

	#endregion // Synonyms

	#region Schemas

	private IDbEntityCollection _Schemas;

	public IDbEntityCollection Schemas { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Schemas, "Schemas"); }
	}

	internal void SetSchemas(IDbEntityCollection value) {
		_Schemas = value;
	}

	#endregion // Schemas

	#region Users

	private IDbEntityCollection _Users;

	public IDbEntityCollection Users { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Users, "Users"); }
	}

	internal void SetUsers(IDbEntityCollection value) {
		_Users = value;
	}

	#endregion // Users

	#region Assemblies

	private IDbEntityCollection _Assemblies;

	public IDbEntityCollection Assemblies { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Assemblies, "Assemblies"); }
	}

	internal void SetAssemblies(IDbEntityCollection value) {
		_Assemblies = value;
	}

	#endregion // Assemblies

	#region Triggers

	private IDbEntityCollection _Triggers;

	public IDbEntityCollection Triggers { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Triggers, "Triggers"); }
	}

	internal void SetTriggers(IDbEntityCollection value) {
		_Triggers = value;
	}

	#endregion // Triggers

	#region Types

	private IDbEntityCollection _Types;

	public IDbEntityCollection Types { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Types, "Types"); }
	}

	internal void SetTypes(IDbEntityCollection value) {
		_Types = value;
	}

	#endregion // Types

	#region XmlSchemaCollections

	private IDbEntityCollection _xmlSchemaCollections;

	public IDbEntityCollection XmlSchemaCollections { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_xmlSchemaCollections, "XmlSchemaCollections"); }
	}

	internal void SetXmlSchemaCollections(IDbEntityCollection value) {
		_xmlSchemaCollections = value;
	}

	#endregion // XmlSchemaCollections

	#region DatabaseRoles

	private IDbEntityCollection _DatabaseRoles;

	public IDbEntityCollection DatabaseRoles { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_DatabaseRoles, "DatabaseRoles"); }
	}

	/// <summary>
	/// SetDatabaseRoles(null) makes the part unavailable again, since its availability check is
	/// only a null test and not IsEntityCollectionAvailable.
	/// </summary>
	internal void SetDatabaseRoles(IDbEntityCollection value) {
		_DatabaseRoles = value;
	}

	#endregion // DatabaseRoles

	#region ApplicationRoles

	private IDbEntityCollection _ApplicationRoles;

	public IDbEntityCollection ApplicationRoles { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_ApplicationRoles, "ApplicationRoles"); }
	}

	internal void SetApplicationRoles(IDbEntityCollection value) {
		_ApplicationRoles = value;
	}

	#endregion // ApplicationRoles

	#region FileGroups

	private IDbEntityCollection _fileGroups;

	public IDbEntityCollection FileGroups { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_fileGroups, "FileGroups"); }
	}

	internal void SetFileGroups(IDbEntityCollection value) {
		_fileGroups = value;
	}

	#endregion // FileGroups

	#region PartitionFunctions

	private IDbEntityCollection _PartitionFunctions;

	public IDbEntityCollection PartitionFunctions { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_PartitionFunctions, "PartitionFunctions"); }
	}

	internal void SetPartitionFunctions(IDbEntityCollection value) {
		_PartitionFunctions = value;
	}

	#endregion // PartitionFunctions

	#region PartitionSchemes

	private IDbEntityCollection _PartitionSchemes;

	public IDbEntityCollection PartitionSchemes { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_PartitionSchemes, "PartitionSchemes"); }
	}

	internal void SetPartitionSchemes(IDbEntityCollection value) {
		_PartitionSchemes = value;
	}

	#endregion // PartitionSchemes

	#region Partitions

	private IDbEntityCollection _Partitions;

	public IDbEntityCollection Partitions { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Partitions, "Partitions"); }
	}

	internal void SetPartitions(IDbEntityCollection value) {
		_Partitions = value;
	}

	#endregion // Partitions

	#region Sequences

	/// <summary>
	/// This is the only collection part in the IsSql2012OrLater group of OverrideIsPartSupported;
	/// the other two parts in that group are booleans.
	/// </summary>
	private IDbEntityCollection _Sequences;

	public IDbEntityCollection Sequences { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Sequences, "Sequences"); }
	}

	internal void SetSequences(IDbEntityCollection value) {
		_Sequences = value;
	}

	#endregion // Sequences

	#endregion // Parts

	#region Deferred Loading

	/// <summary>
	/// Reports which part names this server can provide; every key here must match the string
	/// passed to GetPartValue and the cases in OverrideIsPartAvailable and GetPart.
	/// </summary>
	protected internal override bool OverrideIsPartSupported(string partName) {
		// The first group returns true with no version check. A name added here must also appear
		// in OverrideIsPartAvailable and OverrideGetPart, or it will be reported as supported
		// while its reads are routed to the base class.
		switch(partName) {
			case "CompatibilityLevel":
			case "State":
			case "CollationName":
			case "IsReadOnly":
			case "FamilyGUID":
			case "SqlOptions":
			case "UserAccess":
			case "AutoOptions":
			case "CursorOptions":
			case "RecoveryModel":
			case "PageVerifyOptions":
			case "IsFulltextEnabled":
			case "Tables":
			case "Views":
			case "Users":
			case "Types":
			case "Triggers":
			case "FileGroups":
			case "DatabaseRoles":
			case "ApplicationRoles":
			case "Functions":
			case "Proceures":
				return true;
			// GetServerInfo() is called again on each check in this group and the next, so nothing
			// is cached and the answer follows whatever version the server info reports when the
			// call is made.
			case "IsSnapshot":
			case "ServiceBrokerId":
			case "IsBrokerEnabled":
			case "ExternalAccessOptions":
			case "ParameterizationMode":
			case "ReadCommitedShapshot":
			case "IsDateCorrelationOn":
			case "SnapshotIsolationState":
			case "Assemblies":
			case "Schemas":
			case "XmlSchemaCollections":
			case "PartitionFunctions":
			case "PartitionSchemes":
			case "Partitions":
			case "Synonyms":
				// These parts exist only on SQL Server 2005 or later, so older servers report them
				// as unsupported instead of failing on load.
				return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);
			case "IsEncrypted":
			case "HonorBrokerPriority":
			case "Sequences":
				// These parts need SQL Server 2012 or later.
				return SqlServerVersions.IsSql2012OrLater(this.GetServerInfo().Version);
			// MaxSize and Edition are offered on every version, whatever the server reports.
			case "MaxSize":
			case "Edition":
				return true;
			default:
				// Names not listed here fall through to the base class, so shared parts keep their
				// inherited support rules.
				return base.OverrideIsPartSupported(partName);
		}
	}

	/// <summary>
	/// Tells whether a part is already loaded: nullable fields count once they have a value,
	/// reference fields once they are non-null.
	/// </summary>
	protected internal override bool OverrideIsPartAvailable(string partName) {
		// Each scalar case inspects only its own field, and every label is distinct, so the order
		// of the cases does not affect the result.
		switch(partName) {
			case "CompatibilityLevel":
				return _CompatibilityLevel.HasValue;
			case "State":
				return _State.HasValue;
			case "CollationName":
				return _CollationName != null;
			case "IsReadOnly":
				return _IsReadOnly.HasValue;
			case "ServiceBrokerId":
				return _ServiceBrokerId.HasValue;
			case "IsBrokerEnabled":
				return _IsBrokerEnabled.HasValue;
			case "Tables":
				return IsEntityCollectionAvailable(_Tables);
			case "Views":
				return IsEntityCollectionAvailable(_Views);
			case "Schemas":
				return IsEntityCollectionAvailable(_Schemas);
			case "Users":
				return IsEntityCollectionAvailable(_Users);
			case "Assemblies":
				return IsEntityCollectionAvailable(_Assemblies);
			case "Triggers":
				return IsEntityCollectionAvailable(_Triggers);
			case "Types":
				return IsEntityCollectionAvailable(_Types);
			case "XmlSchemaCollections":
				return IsEntityCollectionAvailable(_xmlSchemaCollections);
			case "IsSnapshot":
				// Availability is keyed on the id being non-negative, not on a cached bool,
				// because IsSnapshot has no field of its own.
				return _isSnapshotId >= 0;
			case "FamilyGUID":
				return _FamilyGUID.HasValue;
			case "FileGroups":
				return IsEntityCollectionAvailable(_fileGroups);
			case "PartitionFunctions":
				return IsEntityCollectionAvailable(_PartitionFunctions);
			case "PartitionSchemes":
				return IsEntityCollectionAvailable(_PartitionSchemes);
			case "Partitions":
				return IsEntityCollectionAvailable(_Partitions);
			case "Sequences":
				return IsEntityCollectionAvailable(_Sequences);
			// These collections only need to be non-null, while Tables, Views and others above
			// also go through IsEntityCollectionAvailable.
			case "DatabaseRoles":
				return _DatabaseRoles != null;
			case "ApplicationRoles":
				return _ApplicationRoles != null;
			case "Functions":
				return _Functions != null;
			case "Proceures":
				return _Proceures != null;
			case "Synonyms":
				return _Synonyms != null;
			case "SqlOptions":
				return _SqlOptions.HasValue;
			case "UserAccess":
				return _UserAccess.HasValue;
			case "AutoOptions":
				return _AutoOptions.HasValue;
			case "CursorOptions":
				return _CursorOptions.HasValue;
			case "RecoveryModel":
				return _RecoveryModel.HasValue;
			case "PageVerifyOptions":
				return _PageVerifyOptions.HasValue;
			case "IsFulltextEnabled":
				return _IsFulltextEnabled.HasValue;
			case "ExternalAccessOptions":
				return _ExternalAccessOptions.HasValue;
			case "ParameterizationMode":
				return _ParameterizationMode.HasValue;
			case "ReadCommitedShapshot":
				return _ReadCommitedShapshot.HasValue;
			case "IsDateCorrelationOn":
				return _IsDateCorrelationOn.HasValue;
			case "IsEncrypted":
				return _IsEncrypted.HasValue;
			case "HonorBrokerPriority":
				return _HonorBrokerPriority.HasValue;
			case "SnapshotIsolationState":
				return _SnapshotIsolationState.HasValue;
			case "MaxSize":
				return _MaxSize.HasValue;
			case "Edition":
				return _Edition.HasValue;
			// Any key not matched here goes to the base class, including the property names
			// "Procedures" and "FamilyGuid", whose part keys are spelled differently.
			default:
				return base.OverrideIsPartAvailable(partName);
		}
	}

	/// <summary>
	/// Returns the cached value boxed as object; callers must check OverrideIsPartAvailable first, because
	/// .Value on an empty nullable throws InvalidOperationException.
	/// </summary>
	protected internal override object OverrideGetPart(string partName) {
		// Reference parts return the raw field, so an unloaded collection or CollationName comes
		// back as null. Nullable parts are unwrapped with .Value.
		switch(partName) {
			case "CompatibilityLevel":
				// .Value yields the underlying type, so the result is boxed as that type and not
				// as a nullable; a stored level of 100 comes back as a boxed int that callers can
				// cast straight to int.
				return _CompatibilityLevel.Value;
			case "State":
				return _State.Value;
			case "CollationName":
				return _CollationName;
			case "IsReadOnly":
				return _IsReadOnly.Value;
			case "ServiceBrokerId":
				return _ServiceBrokerId.Value;
			case "IsBrokerEnabled":
				return _IsBrokerEnabled.Value;
			case "Tables":
				return _Tables;
			case "Views":
				return _Views;
			case "Schemas":
				return _Schemas;
			case "Users":
				return _Users;
			case "Assemblies":
				return _Assemblies;
			case "Triggers":
				return _Triggers;
			case "Types":
				return _Types;
			case "XmlSchemaCollections":
				return _xmlSchemaCollections;
			case "IsSnapshot":
				// Zero counts as loaded but not a snapshot; availability needs >= 0 while the
				// value needs > 0, so a stored 0 reads as false.
				return _isSnapshotId > 0;
			case "FamilyGUID":
				return _FamilyGUID.Value;
			case "FileGroups":
				return _fileGroups;
			case "PartitionFunctions":
				return _PartitionFunctions;
			case "PartitionSchemes":
				return _PartitionSchemes;
			case "Partitions":
				return _Partitions;
			case "Sequences":
				return _Sequences;
			case "DatabaseRoles":
				return _DatabaseRoles;
			case "ApplicationRoles":
				return _ApplicationRoles;
			case "Functions":
				return _Functions;
			case "Proceures":
				return _Proceures;
			case "Synonyms":
				return _Synonyms;
			case "SqlOptions":
				return _SqlOptions.Value;
			case "UserAccess":
				return _UserAccess.Value;
			case "AutoOptions":
				return _AutoOptions.Value;
			case "CursorOptions":
				return _CursorOptions.Value;
			case "RecoveryModel":
				return _RecoveryModel.Value;
			case "PageVerifyOptions":
				return _PageVerifyOptions.Value;
			case "IsFulltextEnabled":
				return _IsFulltextEnabled.Value;
			case "ExternalAccessOptions":
				return _ExternalAccessOptions.Value;
			case "ParameterizationMode":
				return _ParameterizationMode.Value;
			case "ReadCommitedShapshot":
				return _ReadCommitedShapshot.Value;
			case "IsDateCorrelationOn":
				return _IsDateCorrelationOn.Value;
			case "IsEncrypted":
				return _IsEncrypted.Value;
			case "HonorBrokerPriority":
				return _HonorBrokerPriority.Value;
			case "SnapshotIsolationState":
				return _SnapshotIsolationState.Value;
			case "MaxSize":
				return _MaxSize.Value;
			case "Edition":
				return _Edition.Value;
			// A key listed in OverrideIsPartSupported but missing from this switch would be
			// reported as supported, yet its value would come from the base class.
			default:
				return base.OverrideGetPart(partName);
		}
	}

	#endregion // Deferred Loading

}
