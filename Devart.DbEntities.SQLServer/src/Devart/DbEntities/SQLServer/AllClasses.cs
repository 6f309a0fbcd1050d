/*
 * Declares the shared vocabulary for the SQL Server entity model: static classes of string
 * constants naming the properties and child collections of catalog objects, enums with fixed
 * numeric codes, and small interfaces built on IDbEntity. None of it holds state or runs logic;
 * every member is a compile-time constant or a type declaration. Public const values are copied
 * into calling assemblies when those are compiled, so changing a string or number here only
 * reaches other assemblies after they are rebuilt. Many classes repeat the same ID, Name, Parent
 * and ExtendedProperties texts, so the same property named through different classes gives equal
 * strings.
 */
using System;

/// <summary>
/// Property-name strings for routines: the module body and its stored options, the execute-as
/// principal, schema binding, parameters, an output table reference and a Type key.
/// </summary>
public static class RoutineNames
{
    /// <summary>
    /// The value is upper-case "ID", not the member name "Id"; a case-sensitive comparison against
    /// "Id" would not match it. Every Id constant in this document uses the same "ID" text.
    /// </summary>
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Definition = "Definition";
    public const string IsEncrypted = "IsEncrypted";
    public const string UsesAnsiNulls = "UsesAnsiNulls";
    public const string UsesQuotedIdentifier = "UsesQuotedIdentifier";
    public const string ExtendedProperties = "ExtendedProperties";
    public const string ExecuteAsPrincipalRef = "ExecuteAsPrincipalRef";
    /// <summary>
    /// A nameof constant gives the same text as a literal here: nameof(IsSchemaBound) evaluates to
    /// "IsSchemaBound". They differ on rename: renaming a nameof constant also changes its string
    /// value, while a literal keeps its old text.
    /// </summary>
    public const string IsSchemaBound = nameof(IsSchemaBound);
    public const string SchemaRef = nameof(SchemaRef);
    public const string Parameters = nameof(Parameters);
    /// <summary>
    /// OutputTableRef and Type appear in RoutineNames but not in ProcedureDefinitionNames, which
    /// otherwise shares most of these keys.
    /// </summary>
    public const string OutputTableRef = "OutputTableRef";
    public const string Type = "Type";
}

/// <summary>
/// Three keys only: an extended property is named by Name under its Parent and carries a Value,
/// with no ID or ExtendedProperties key of its own.
/// </summary>
public static class ExtendedPropertyNames
{
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Value = "Value";
}

/// <summary>
/// Same five keys with the same values as ExpressionNames, so either class yields identical
/// strings.
/// </summary>
public static class ExpressionObjectNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Expression = "Expression";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Unknown is 0, so a default-initialized field of this type reads Unknown. The numbering differs
/// from SchemaObjectKind: (SchemaObjectKind)ObjectKind.View is 2, which is Synonym there, so values
/// must be mapped by name rather than cast.
/// </summary>
public enum ObjectKind
{
    Unknown = 0,
    Table = 1,
    View = 2,
    Procedure = 3
}

/// <summary>
/// Keys for a container of schema-scoped objects: its child collections (tables, views, synonyms,
/// XML schema collections, defaults, rules, types, sequences) plus Owner.
/// </summary>
public static class DatabaseContainerNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Tables = "Tables";
    public const string Views = "Views";
    public const string Synonyms = "Synonyms";
    public const string XmlSchemaCollections = "XmlSchemaCollections";
    public const string Defaults = "Defaults";
    public const string Rules = "Rules";
    public const string Types = "Types";
    public const string Sequences = "Sequences";
    public const string Owner = "Owner";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Contiguous values 0 to 9 in declaration order; Table is 0 and so is the default value.
/// </summary>
public enum SchemaObjectKind
{
    Table = 0,
    View = 1,
    Synonym = 2,
    Default = 3,
    Rule = 4,
    Type = 5,
    Sequence = 6,
    Function = 7,
    Procedure = 8,
    Trigger = 9
}

/// <summary>
/// Heap is 0, so an unset value reads as a table without a clustered index rather than as an
/// unknown state.
/// </summary>
public enum IndexKind
{
    Heap = 0,
    Clustered = 1,
    NonClustered = 2
}

/// <summary>
/// The common subset for any object that owns a Columns collection; TableNames and ViewNames repeat
/// these keys with the same text.
/// </summary>
public static class ColumnContainerNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Columns = "Columns";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Mixes collection keys (Columns, CheckConstraints, Indexes, UniqueKeys) with type keys (DataType,
/// BaseDataType, IsUserDefined); the type keys carry the same text as in UserTypeNames and
/// ScalarTypeNames.
/// </summary>
public static class TableNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string DataType = "DataType";
    public const string BaseDataType = "BaseDataType";
    public const string Columns = "Columns";
    public const string CheckConstraints = "CheckConstraints";
    public const string Indexes = "Indexes";
    public const string UniqueKeys = "UniqueKeys";
    public const string IsUserDefined = "IsUserDefined";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Same names and values as ToggleMode, so a cast between the two keeps the meaning; Off is 0 and
/// the default.
/// </summary>
public enum ToggleState
{
    Off = 0,
    On = 1
}

/// <summary>
/// Manual is 0, so an unset value means Manual.
/// </summary>
public enum ActivationMode
{
    Manual = 0,
    Automatic = 1
}

/// <summary>
/// No ID or Name key: an index column is placed by Parent and described by its sort order, whether
/// it is an included column, and its partition ordinal.
/// </summary>
public static class IndexColumnNames
{
    public const string Parent = "Parent";
    public const string SortOrder = "SortOrder";
    public const string IsIncluded = "IsIncluded";
    public const string PartitionOrdinal = "PartitionOrdinal";
}

/// <summary>
/// The values are separate bits but the enum has no [Flags] attribute. Combining still works with
/// bitwise operators, yet ToString does not list names: Encrypted | SchemaBound is 80 and prints as
/// "80". 0 has no name.
/// </summary>
public enum DefinitionFlags
{
    Encrypted = 16,
    SchemaBound = 64,
    Replicated = 256
}

/// <summary>
/// Index keys: identity and parent, uniqueness and key role, filter, storage options and
/// partitions, then a block of spatial-index keys.
/// </summary>
public static class IndexNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Columns = "Columns";
    public const string IsEnabled = "IsEnabled";
    public const string IsClustered = "IsClustered";
    public const string IsUnique = "IsUnique";
    /// <summary>
    /// HasFilter and Filter are used as a pair; StatisticsNames repeats both with the same text.
    /// </summary>
    public const string HasFilter = nameof(HasFilter);
    public const string Filter = nameof(Filter);
    /// <summary>
    /// IsPrimaryKey and IsUniqueKey are separate keys from IsUnique above, so a unique index and a
    /// unique key are told apart by different properties.
    /// </summary>
    public const string IsPrimaryKey = "IsPrimaryKey";
    public const string IsUniqueKey = "IsUniqueKey";
    public const string FillFactor = "FillFactor";
    public const string IsPadded = "IsPadded";
    public const string IgnoreDupKey = "IgnoreDupKey";
    /// <summary>
    /// Spelled "StatisticsNoRecompute" here but "NoRecompute" in StatisticsNames, so the two keys
    /// never compare equal.
    /// </summary>
    public const string StatisticsNoRecompute = "StatisticsNoRecompute";
    public const string AllowRowLocks = "AllowRowLocks";
    public const string AllowPageLocks = "AllowPageLocks";
    public const string Partitions = "Partitions";
    public const string Type = "Type";

    /// <summary>
    /// The keys from here to CellsPerObject describe a spatial index: its tessellation scheme,
    /// bounding box and grid densities. The value keeps the spelling "TesselationScheme".
    /// </summary>
    public const string TesselationScheme = "TesselationScheme";
    public const string BBoxXMin = "BBoxXMin";
    public const string BBoxYMin = "BBoxYMin";

    /// <summary>
    /// Together with BBoxXMin and BBoxYMin these give two opposite corners of the bounding box,
    /// four numbers in all.
    /// </summary>
    public const string BBoxXMax = "BBoxXMax";
    public const string BBoxYMax = "BBoxYMax";

    /// <summary>
    /// Four density keys, one for each grid level of a spatial index, numbered 1 to 4.
    /// </summary>
    public const string Density1 = "Density1";
    public const string Density2 = "Density2";
    public const string Density3 = "Density3";
    public const string Density4 = "Density4";
    public const string CellsPerObject = "CellsPerObject";

    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Numbering starts at 1, so 0, the default value of any field of this type, matches no name and
/// Enum.IsDefined returns false for it.
/// </summary>
public enum ContainerKind
{
    Database = 1,
    Schema = 2,
    Object = 3
}

/// <summary>
/// Plain int constants whose value is the level number. The Alt members repeat earlier values
/// (Level100Alt, Level100Alt2 and Level100Alt3 are all 100), so comparisons cannot tell them apart,
/// and a switch cannot list two of them as case labels because that would be a duplicate case.
/// </summary>
public static class CompatibilityLevels
{
    public const int Level60 = 60;
    public const int Level65 = 65;
    public const int Level70 = 70;
    public const int Level80 = 80;
    public const int Level90 = 90;
    public const int Level100 = 100;
    public const int Level100Alt = 100;
    public const int Level110 = 110;
    public const int Level80Alt = 80;
    public const int Level90Alt = 90;
    public const int Level100Alt2 = 100;
    public const int Level100Alt3 = 100;
    public const int Level110Alt = 110;
}

/// <summary>
/// Unknown is 0 and so is the default.
/// </summary>
public enum SourceKind
{
    Unknown = 0,
    Script = 1,
    Metadata = 2,
    Archive = 3
}

/// <summary>
/// Statistics keys; SampleValue and SampleKind go together to describe the sample, and HasFilter
/// with Filter mirror the index keys of the same text.
/// </summary>
public static class StatisticsNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Columns = "Columns";
    public const string SampleValue = "SampleValue";
    public const string SampleKind = "SampleKind";
    public const string HasFilter = "HasFilter";
    public const string Filter = "Filter";
    public const string NoRecompute = "NoRecompute";
}

/// <summary>
/// Declared out of numeric order, with Unknown = 0 as the default. These codes do not line up with
/// SqlDataType: (SqlDataType)SqlTypeCode.Bit is 5, which has no SqlDataType name, so convert
/// between the two by name, not by cast.
/// </summary>
public enum SqlTypeCode
{
    Bit = 5,
    VarChar = 26,
    NVarChar = 25,
    Unknown = 0,
    Integer = 4,
    Binary = 23,
    Decimal = 15,
    TinyInt = 1,
    Real = 18,
    Float = 19,
    SmallInt = 3,
    Char = 17,
    Text = 16,
    Image = 24,
    Variant = 6,
    Xml = 10
}

/// <summary>
/// Minimal keys for an object defined by a text module: identity, parent, Definition and extended
/// properties.
/// </summary>
public static class ModuleDefinitionNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Definition = "Definition";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Each name spells its own value, so Kind196 is 196 and ToString gives back the number in the
/// name. Declared out of numeric order; Kind0 is 0 and so is the default.
/// </summary>
public enum PermissionAction
{
    Kind1 = 1,
    Kind2 = 2,
    Kind196 = 196,
    Kind224 = 224,
    Kind195 = 195,
    Kind0 = 0,
    Kind3 = 3,
    Kind26 = 26,
    Kind193 = 193,
    Kind4 = 4,
    Kind5 = 5,
    Kind197 = 197,
    Kind225 = 225,
    Kind6 = 6
}

/// <summary>
/// Marked [Flags], so combinations print as names: Read | Write is 3 and ToString gives "Read,
/// Write". None is 0.
/// </summary>
[Flags]
public enum AccessFlags
{
    None = 0,
    Read = 1,
    Write = 2
}

/// <summary>
/// Constraint keys shared by check-style constraints: enabled and trust state, the expression,
/// naming and collation flags.
/// </summary>
public static class ConstraintNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string IsEnabled = "IsEnabled";
    public const string Expression = "Expression";
    public const string IsSystemNamed = "IsSystemNamed";
    public const string UsesDatabaseCollation = "UsesDatabaseCollation";
    public const string ExtendedProperties = "ExtendedProperties";
    /// <summary>
    /// IsNotTrusted and IsNotForReplication use nameof, so renaming either constant also renames
    /// its key string.
    /// </summary>
    public const string IsNotTrusted = nameof(IsNotTrusted);
    public const string IsNotForReplication = nameof(IsNotForReplication);
}

/// <summary>
/// [Flags] with one bit per action: Select | Update is 5 and prints as "Select, Update"; Execute is
/// 16, the highest bit. None is 0.
/// </summary>
[Flags]
public enum PermissionFlags
{
    None = 0,
    Select = 1,
    Insert = 2,
    Update = 4,
    Delete = 8,
    Execute = 16
}

/// <summary>
/// Stopped is 0 and so is the default.
/// </summary>
public enum ExecutionState
{
    Stopped = 0,
    Running = 1,
    Paused = 2
}

/// <summary>
/// No member is 0, so a default-initialized field holds 0, which matches neither Enabled nor
/// Disabled; Enum.IsDefined returns false for it.
/// </summary>
public enum EncryptionMode
{
    Enabled = 1,
    Disabled = 2
}

/// <summary>
/// Database keys, grouped as scalar settings first, then child collections for schema objects,
/// storage, security and routines.
/// </summary>
public static class DatabaseNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    /// <summary>
    /// Each Options key names a group of settings rather than a single value.
    /// </summary>
    public const string SqlOptions = "SqlOptions";
    public const string AutoOptions = "AutoOptions";
    public const string CursorOptions = "CursorOptions";
    public const string PageVerifyOptions = "PageVerifyOptions";
    public const string ExternalAccessOptions = "ExternalAccessOptions";
    public const string RecoveryModel = "RecoveryModel";
    public const string UserAccess = "UserAccess";
    public const string CollationName = "CollationName";

    /// <summary>
    /// State keys for isolation, read-only mode, compatibility level, broker, encryption and
    /// replication. The texts are matched exactly as written, including "ReadCommitedShapshot"
    /// below.
    /// </summary>
    public const string SnapshotIsolationState = "SnapshotIsolationState";
    public const string IsReadOnly = "IsReadOnly";
    public const string CompatibilityLevel = "CompatibilityLevel";
    public const string State = "State";
    public const string ParameterizationMode = "ParameterizationMode";
    public const string IsFulltextEnabled = "IsFulltextEnabled";
    public const string ReadCommitedShapshot = "ReadCommitedShapshot";
    public const string IsDateCorrelationOn = "IsDateCorrelationOn";
    public const string IsEncrypted = "IsEncrypted";
    public const string ServiceBrokerId = "ServiceBrokerId";
    public const string IsBrokerEnabled = "IsBrokerEnabled";
    public const string HonorBrokerPriority = "HonorBrokerPriority";
    /// <summary>
    /// Values use upper-case suffixes ("OwnerSID", "FamilyGUID") while the member names use Pascal
    /// case.
    /// </summary>
    public const string OwnerSid = "OwnerSID";
    public const string FamilyGuid = "FamilyGUID";
    public const string IsSnapshot = "IsSnapshot";
    public const string IsMasterKeyEncryptedByServer = "IsMasterKeyEncryptedByServer";
    public const string IsPublished = "IsPublished";
    public const string IsSubscribed = "IsSubscribed";
    public const string IsMergePublished = "IsMergePublished";
    public const string IsDistributor = "IsDistributor";
    public const string IsSyncWithBackup = "IsSyncWithBackup";
    public const string MaxSize = "MaxSize";
    public const string Edition = "Edition";

    /// <summary>
    /// Child collection keys; Tables, Views and Types have the same text as in other classes, so a
    /// collection key does not by itself identify its owner.
    /// </summary>
    public const string Tables = "Tables";
    public const string Views = "Views";
    public const string Schemas = "Schemas";
    public const string Users = "Users";
    public const string Assemblies = "Assemblies";
    public const string Triggers = "Triggers";
    public const string Types = "Types";

    public const string XmlSchemaCollections = "XmlSchemaCollections";

    /// <summary>
    /// Storage collections: file groups, partition functions, partition schemes and partitions.
    /// </summary>
    public const string FileGroups = "FileGroups";
    public const string PartitionFunctions = "PartitionFunctions";
    public const string PartitionSchemes = "PartitionSchemes";
    public const string Partitions = "Partitions";

    public const string ExtendedProperties = "ExtendedProperties";

    /// <summary>
    /// Security collections sit next to Sequences; Permissions has the same text as in
    /// SystemObjectNames.
    /// </summary>
    public const string Sequences = "Sequences";
    public const string DatabaseRoles = "DatabaseRoles";
    public const string ApplicationRoles = "ApplicationRoles";
    public const string Permissions = "Permissions";

    public const string Functions = "Functions";
    /// <summary>
    /// The value "Proceures" is compared as written; a key spelled "Procedures" would not match it.
    /// </summary>
    public const string Proceures = "Proceures";
    public const string Synonyms = "Synonyms";
}

/// <summary>
/// A single key whose text, "Parent", is the same as every Parent constant in the other classes.
/// </summary>
public static class ParentNames
{
    public const string Parent = "Parent";
}

/// <summary>
/// Same names and values as ObjectCodeLetters, so a cast between the two keeps the name.
/// GroupObject is also 71 in ConstraintCode.
/// </summary>
public enum ObjectTypeCode
{
    SystemTable = 83,
    UserTable = 85,
    GroupObject = 71,
    CheckConstraint = 67,
    KeyConstraint = 75
}

/// <summary>
/// File-group keys: default and read-only flags, whether the group holds FILESTREAM data, and its
/// Guid.
/// </summary>
public static class FileGroupNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string IsDefault = "IsDefault";
    public const string IsReadOnly = "IsReadOnly";
    public const string IsFilestreamGroup = "IsFilestreamGroup";
    public const string Guid = "Guid";
}

/// <summary>
/// GroupObject shares 71 with ObjectTypeCode and ObjectCodeLetters. No member is 0, so the default
/// value matches no name.
/// </summary>
public enum ConstraintCode
{
    DefaultObject = 68,
    GroupObject = 71,
    WriteObject = 87,
    RuleObject = 82
}

/// <summary>
/// Column keys: type and size, collation, identity, computed-column, storage and replication flags.
/// </summary>
public static class ColumnNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string DataType = "DataType";
    public const string BaseDataType = "BaseDataType";
    public const string IsNullable = "IsNullable";
    public const string MaxLength = "MaxLength";
    public const string Precision = "Precision";
    public const string Scale = "Scale";
    public const string CollationName = "CollationName";
    /// <summary>
    /// The value is "IsRowGUID" with upper-case GUID, not the member name IsRowGuid.
    /// </summary>
    public const string IsRowGuid = "IsRowGUID";
    public const string IsIdentity = "IsIdentity";
    /// <summary>
    /// Identity keys come as a group: seed, increment and the current value.
    /// </summary>
    public const string IdentitySeed = "IdentitySeed";
    public const string IdentityIncrement = "IdentityIncrement";
    public const string IdentityValue = "IdentityValue";
    /// <summary>
    /// IsComputed, IsPersisted and Expression describe a computed column; Expression has the same
    /// text as in ConstraintNames and ExpressionNames.
    /// </summary>
    public const string IsComputed = "IsComputed";
    public const string IsPersisted = nameof(IsPersisted);
    public const string Expression = "Expression";
    public const string IsFileStream = nameof(IsFileStream);
    public const string IsSparse = "IsSparse";
    public const string IsXmlDocument = nameof(IsXmlDocument);
    public const string IsColumnSet = nameof(IsColumnSet);
    public const string UsesDatabaseCollation = nameof(UsesDatabaseCollation);
    public const string IsAnsiPadded = nameof(IsAnsiPadded);
    /// <summary>
    /// Replication flags; IsMergePublished and IsNotForReplication have the same text as in
    /// DatabaseNames and ConstraintNames.
    /// </summary>
    public const string IsReplicated = "IsReplicated";
    public const string IsNonSqlSubscribed = "IsNonSqlSubscribed";
    public const string IsMergePublished = "IsMergePublished";
    public const string IsDtsReplicated = "IsDtsReplicated";
    public const string IsNotForReplication = "IsNotForReplication";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Covers both text triggers (Definition, SET options, encryption) and CLR triggers (assembly,
/// class, method). Events, FirstEvents and LastEvents are three separate keys.
/// </summary>
public static class TriggerNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string ExtendedProperties = "ExtendedProperties";
    public const string ClrAssembly = "ClrAssembly";
    public const string AssemblyClass = "AssemblyClass";
    public const string AssemblyMethod = "AssemblyMethod";
    public const string Kind = "Kind";
    public const string Events = "Events";
    public const string FirstEvents = "FirstEvents";
    public const string LastEvents = "LastEvents";
    public const string UsesAnsiNulls = "UsesAnsiNulls";
    public const string UsesQuotedIdentifier = "UsesQuotedIdentifier";
    public const string IsEnabled = "IsEnabled";
    public const string IsEncrypted = "IsEncrypted";
    public const string Definition = "Definition";
    public const string ExecuteAsPrincipalRef = "ExecuteAsPrincipalRef";
    public const string IsSchemaBound = "IsSchemaBound";
}

/// <summary>
/// Identical to ExpressionObjectNames in names and values.
/// </summary>
public static class ExpressionNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Expression = "Expression";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// No [Flags], though Both is 3, equal to Key | Value, and Primitive, Clr and Table2 are single
/// bits (4, 8, 16). A value such as Key | Clr is 9, which has no name and prints as "9". 0 has no
/// name.
/// </summary>
public enum ColumnRole
{
    Key = 1,
    Value = 2,
    Both = 3,
    Primitive = 4,
    Clr = 8,
    Table2 = 16
}

/// <summary>
/// Key-constraint keys: identity, system-naming flag and Columns.
/// </summary>
public static class KeyNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string IsSystemNamed = "IsSystemNamed";
    public const string Columns = "Columns";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Login keys: authentication material (Password, PasswordHash, SID, Credential, AsymmetricKey,
/// Certificate), defaults and policy flags.
/// </summary>
public static class LoginNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string LoginType = "LoginType";
    public const string Password = "Password";
    public const string PasswordHash = "PasswordHash";
    /// <summary>
    /// The value is "SID", upper case; DatabaseUserNames.Sid has the same text.
    /// </summary>
    public const string Sid = "SID";
    public const string Credential = "Credential";
    public const string AsymmetricKey = "AsymmetricKey";
    public const string Certificate = "Certificate";
    public const string DefaultDatabase = "DefaultDatabase";
    public const string DefaultLanguage = "DefaultLanguage";
    public const string CheckExpiration = "CheckExpiration";
    public const string CheckPolicy = "CheckPolicy";
    public const string IsEnabled = "IsEnabled";
}

/// <summary>
/// No ID or Parent key: a permission is described by its object class, action, state and the
/// grantee, grantor and entity references.
/// </summary>
public static class PermissionNames
{
    public const string Name = "Name";
    public const string ClassOfObject = "ClassOfObject";
    public const string Action = "Action";
    public const string State = "State";
    public const string GranteeRef = "GranteeRef";
    public const string GrantorRef = "GrantorRef";
    public const string EntityRef = "EntityRef";
}

/// <summary>
/// Type keys: base type data shared with scalar types, plus CLR type keys (full and qualified name,
/// binary ordering, fixed length, max length).
/// </summary>
public static class UserTypeNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";

    public const string DataType = "DataType";

    public const string BaseDataType = "BaseDataType";
    public const string IsUserDefined = "IsUserDefined";

    public const string TypeFullName = nameof(TypeFullName);

    public const string TypeQualifiedName = nameof(TypeQualifiedName);

    public const string IsBinaryOrdered = nameof(IsBinaryOrdered);

    /// <summary>
    /// The value is "ProgID", not the member name ProgId.
    /// </summary>
    public const string ProgId = "ProgID";

    public const string IsFixedLength = nameof(IsFixedLength);

    public const string MaxLength = "MaxLength";

    public const string ExtendedProperties = nameof(ExtendedProperties);
}

/// <summary>
/// Duplicates ObjectTypeCode exactly in names and values.
/// </summary>
public enum ObjectCodeLetters
{
    SystemTable = 83,
    UserTable = 85,
    GroupObject = 71,
    CheckConstraint = 67,
    KeyConstraint = 75
}

/// <summary>
/// Names of entity kinds. Every value except ClrType comes from nameof, so it equals its member
/// name.
/// </summary>
public static class ObjectTypeNames
{
    public const string Server = nameof(Server);
    public const string Login = nameof(Login);
    public const string Database = nameof(Database);

    public const string User = nameof(User);
    public const string Schema = nameof(Schema);
    public const string Table = nameof(Table);
    public const string View = nameof(View);
    public const string Column = nameof(Column);
    public const string IndexColumn = nameof(IndexColumn);
    public const string ForeignKeyColumn = nameof(ForeignKeyColumn);

    public const string ExtendedProperty = nameof(ExtendedProperty);

    public const string Assembly = nameof(Assembly);

    public const string Default = nameof(Default);

    public const string PrimaryKey = nameof(PrimaryKey);
    public const string UniqueKey = nameof(UniqueKey);
    public const string ForeignKey = nameof(ForeignKey);
    public const string CheckConstraint = nameof(CheckConstraint);
    public const string DefaultConstraint = nameof(DefaultConstraint);

    public const string Index = nameof(Index);
    public const string ColumnStoreIndex = nameof(ColumnStoreIndex);
    public const string XmlIndex = nameof(XmlIndex);
    public const string SpatialIndex = nameof(SpatialIndex);
    public const string FullTextIndex = nameof(FullTextIndex);
    public const string FullTextIndexColumn = nameof(FullTextIndexColumn);

    public const string Rule = nameof(Rule);
    public const string Statistics = nameof(Statistics);
    public const string Synonym = nameof(Synonym);
    public const string XmlSchemaCollection = nameof(XmlSchemaCollection);

    public const string Function = nameof(Function);
    public const string Procedure = nameof(Procedure);
    public const string NumberedProcedure = nameof(NumberedProcedure);

    public const string FileGroup = nameof(FileGroup);
    public const string PartitionFunction = nameof(PartitionFunction);
    public const string PartitionScheme = nameof(PartitionScheme);
    public const string Partition = nameof(Partition);

    public const string AsymmetricKey = nameof(AsymmetricKey);
    public const string Certificate = nameof(Certificate);

    public const string Privilege = nameof(Privilege);
    public const string DatabaseRole = nameof(DatabaseRole);
    public const string ApplicationRole = nameof(ApplicationRole);

    public const string SymmetricKey = nameof(SymmetricKey);

    public const string BrokerPriority = nameof(BrokerPriority);
    public const string Contract = nameof(Contract);
    public const string EventNotification = nameof(EventNotification);
    public const string MessageType = nameof(MessageType);
    public const string Queue = nameof(Queue);
    public const string RemoteServiceBinding = nameof(RemoteServiceBinding);
    public const string Route = nameof(Route);
    public const string Service = nameof(Service);

    public const string LogonTrigger = nameof(LogonTrigger);
    public const string DdlTrigger = nameof(DdlTrigger);
    public const string DmlTrigger = nameof(DmlTrigger);
    public const string ServerTrigger = nameof(ServerTrigger);

    public const string PrimitiveType = nameof(PrimitiveType);
    public const string TableType = nameof(TableType);
    /// <summary>
    /// A literal, not nameof: the value is "CLRType", while nameof(ClrType) would give "ClrType",
    /// and renaming the constant leaves this text unchanged.
    /// </summary>
    public const string ClrType = "CLRType";

    public const string Sequence = nameof(Sequence);

    public const string Permission = nameof(Permission);

    public const string Parameter = nameof(Parameter);
}

/// <summary>
/// Database-user keys; DefaultSchema and DefaultSchemaRef are separate keys, as are LoginRef and
/// SID.
/// </summary>
public static class DatabaseUserNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string ExtendedProperties = "ExtendedProperties";

    public const string UserType = "UserType";
    public const string DefaultSchema = "DefaultSchema";
    public const string DefaultSchemaRef = "DefaultSchemaRef";
    public const string Certificate = "Certificate";
    public const string AsymmetricKey = "AsymmetricKey";
    public const string Tables = "Tables";
    public const string Views = "Views";
    public const string LoginRef = "LoginRef";
    public const string Sid = "SID";
}

/// <summary>
/// Keys for an entity that refers to another: EntityName and EntityRef next to the usual identity
/// keys.
/// </summary>
public static class EntityNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string EntityName = "EntityName";
    public const string EntityRef = "EntityRef";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Server keys: instance description, hardware and feature flags, then the Databases, Types,
/// Assemblies and Logins collections.
/// </summary>
public static class ServerInfoNames
{
    public const string Name = "Name";
    public const string MachineName = "MachineName";
    public const string InstanceName = "InstanceName";
    public const string EngineEdition = "EngineEdition";
    public const string Edition = "Edition";
    public const string ProductVersion = "ProductVersion";
    public const string ProductLevel = "ProductLevel";
    /// <summary>
    /// The values "CLRVersion", "CollationID", "ProcessID" and "ComputerNamePhysicalNetBIOS" use
    /// upper-case suffixes unlike their member names.
    /// </summary>
    public const string ClrVersion = "CLRVersion";
    public const string CollationName = "CollationName";
    public const string CollationId = "CollationID";
    public const string ComparisonStyle = "ComparisonStyle";
    public const string ComputerNamePhysicalNetBios = "ComputerNamePhysicalNetBIOS";

    public const string ProcessId = "ProcessID";
    public const string ProcessorCount = "ProcessorCount";
    public const string PhysicalMemory = "PhysicalMemory";
    public const string IsClustered = "IsClustered";
    public const string IsFullTextInstalled = "IsFullTextInstalled";
    public const string IsIntegratedSecurityOnly = "IsIntegratedSecurityOnly";
    public const string IsSingleUser = "IsSingleUser";

    public const string Databases = "Databases";
    public const string Types = "Types";
    public const string Assemblies = "Assemblies";
    public const string Logins = "Logins";

    /// <summary>
    /// Internal, so these two keys are visible only inside this assembly while the rest of the
    /// class is public.
    /// </summary>
    internal const string BackupDirectory = "BackupDirectory";
    internal const string SupportedCollations = "SupportedCollations";
}

/// <summary>
/// Foreign-key keys: enabled, system-naming, replication and trust flags, the delete and update
/// actions, and Columns.
/// </summary>
public static class ForeignKeyNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string IsEnabled = "IsEnabled";
    public const string IsSystemNamed = "IsSystemNamed";
    public const string IsNotForReplication = "IsNotForReplication";
    public const string IsNotTrusted = "IsNotTrusted";
    public const string DeleteAction = "DeleteAction";
    public const string UpdateAction = "UpdateAction";
    public const string Columns = "Columns";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Keys for one numbered procedure: ProcNumber takes the place of an ID key, and
/// ProcedureDefinitionNames.NumberedProcedures names the collection that holds them.
/// </summary>
public static class ProcedureNames
{
    public const string ProcNumber = "ProcNumber";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Definition = "Definition";
    public const string IsEncrypted = "IsEncrypted";
    public const string ExecuteAsPrincipalRef = "ExecuteAsPrincipalRef";
}

/// <summary>
/// Default is 0 and so is the value of an unset field.
/// </summary>
public enum ScriptMode
{
    Default = 0,
    Create = 1,
    Alter = 2,
    Drop = 3,
    Grant = 4
}

/// <summary>
/// Keys for an expression bound to a column through ColumnRef.
/// </summary>
public static class ComputedColumnNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Expression = "Expression";
    public const string IsSystemNamed = "IsSystemNamed";
    public const string ExtendedProperties = "ExtendedProperties";
    public const string ColumnRef = "ColumnRef";
}

/// <summary>
/// Internal class, so its public constants are visible only inside this assembly.
/// </summary>
internal static class SystemObjectNames
{
    public const string ServerInfo = "ServerInfo";
    public const string IsMsShipped = "IsMsShipped";
    public const string CreateDate = "CreateDate";
    public const string ModifyDate = "ModifyDate";
    public const string IsSystemNamed = nameof(IsSystemNamed);
    public const string IsUserDefined = "IsUserDefined";
    public const string IsEnabled = "IsEnabled";
    public const string DataType = "DataType";
    public const string BaseDataType = "BaseDataType";
    public const string IsFixedLength = "IsFixedLength";
    public const string MaxLength = nameof(MaxLength);
    public const string UsesDatabaseCollation = "UsesDatabaseCollation";
    public const string UsesQuotedIdentifier = "UsesQuotedIdentifier";
    public const string UsesAnsiNulls = "UsesAnsiNulls";
    public const string IsNotForReplication = "IsNotForReplication";
    public const string IsPublished = "IsPublished";
    public const string IsSchemaPublished = "IsSchemaPublished";
    public const string IsNotTrusted = "IsNotTrusted";
    public const string IsSchemaBound = "IsSchemaBound";
    public const string IsEncrypted = "IsEncrypted";
    public const string ExtendedProperties = "ExtendedProperties";
    public const string Assemblies = "Assemblies";
    public const string Types = "Types";
    public const string Owner = nameof(Owner);
    public const string Password = nameof(Password);
    public const string ExecuteAsPrincipalRef = nameof(ExecuteAsPrincipalRef);
    public const string SchemaRef = "SchemaRef";
    public const string SchemaName = nameof(SchemaName);
    public const string TypeRef = nameof(TypeRef);
    public const string Parameters = nameof(Parameters);
    public const string Permissions = "Permissions";
}

/// <summary>
/// Keys for one partition's storage: Ordinal and DataCompression.
/// </summary>
public static class PartitionStorageNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Ordinal = "Ordinal";
    public const string DataCompression = "DataCompression";
}

/// <summary>
/// Same shape as ToggleState and BoolState: 0 and 1.
/// </summary>
public enum ToggleMode
{
    Off = 0,
    On = 1
}

/// <summary>
/// Single-bit values without [Flags]: Flag1 | Flag4 is 5, which has no name and prints as "5". None
/// is 0.
/// </summary>
public enum ObjectAttributes
{
    None = 0,
    Flag1 = 1,
    Flag2 = 2,
    Flag4 = 4,
    Flag8 = 8,
    Flag16 = 16,
    Flag32 = 32,
    Flag64 = 64,
    Flag128 = 128,
    Flag256 = 256
}

/// <summary>
/// Keys for a module that may be CLR-based (assembly, class, method) or text-based (Definition).
/// </summary>
public static class ClrModuleNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string ExtendedProperties = "ExtendedProperties";

    public const string ClrAssembly = "ClrAssembly";
    public const string AssemblyClass = "AssemblyClass";
    public const string AssemblyMethod = "AssemblyMethod";
    public const string Kind = "Kind";
    public const string UsesAnsiNulls = "UsesAnsiNulls";
    public const string UsesQuotedIdentifier = "UsesQuotedIdentifier";
    public const string IsEnabled = "IsEnabled";
    public const string IsEncrypted = "IsEncrypted";
    public const string Definition = "Definition";
}

/// <summary>
/// Owner keys: default schema by name and by reference, a Password key and extended properties.
/// </summary>
public static class OwnerNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string DefaultSchema = "DefaultSchema";
    public const string DefaultSchemaRef = "DefaultSchemaRef";
    public const string Password = "Password";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// None is 0 and the default; the other values 1 to 3 are plain codes, not bits.
/// </summary>
public enum ServerRole
{
    None = 0,
    Admin = 1,
    User = 2,
    Guest = 3
}

/// <summary>
/// CLR assembly keys: ClrName, visibility and PermissionSet.
/// </summary>
public static class ClrTypeNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string ExtendedProperties = "ExtendedProperties";
    public const string ClrName = "ClrName";
    public const string IsVisible = "IsVisible";
    public const string PermissionSet = "PermissionSet";
}

/// <summary>
/// The RoutineNames keys without OutputTableRef and Type, plus NumberedProcedures.
/// </summary>
public static class ProcedureDefinitionNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Definition = "Definition";
    public const string IsEncrypted = "IsEncrypted";
    public const string UsesAnsiNulls = "UsesAnsiNulls";
    public const string UsesQuotedIdentifier = "UsesQuotedIdentifier";
    public const string NumberedProcedures = "NumberedProcedures";
    public const string ExtendedProperties = "ExtendedProperties";
    public const string ExecuteAsPrincipalRef = "ExecuteAsPrincipalRef";
    public const string IsSchemaBound = nameof(IsSchemaBound);
    public const string SchemaRef = nameof(SchemaRef);
    public const string Parameters = nameof(Parameters);
}

/// <summary>
/// Parameter keys: type reference, size, XML schema binding, direction, cursor and read-only flags,
/// and DefaultValue.
/// </summary>
public static class ParameterNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string TypeRef = "TypeRef";
    public const string XmlSchemaCollectionRef = "XmlSchemaCollectionRef";
    public const string MaxLength = "MaxLength";
    public const string Precision = "Precision";
    public const string Scale = "Scale";
    public const string IsXmlDocument = "IsXmlDocument";
    public const string IsOutput = "IsOutput";
    public const string IsCursorRef = "IsCursorRef";
    public const string IsReadOnly = "IsReadOnly";
    public const string DefaultValue = "DefaultValue";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// The ClrModuleNames keys plus IsNotForReplication.
/// </summary>
public static class ClrProcedureNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string ExtendedProperties = "ExtendedProperties";
    public const string ClrAssembly = "ClrAssembly";
    public const string AssemblyClass = "AssemblyClass";
    public const string AssemblyMethod = "AssemblyMethod";
    public const string Kind = "Kind";
    public const string UsesAnsiNulls = "UsesAnsiNulls";
    public const string UsesQuotedIdentifier = "UsesQuotedIdentifier";
    public const string IsEnabled = "IsEnabled";
    public const string IsEncrypted = "IsEncrypted";
    public const string Definition = "Definition";
    public const string IsNotForReplication = "IsNotForReplication";
}

/// <summary>
/// No member is 0, so the default matches no name. Admin is 3, equal to Read | Write numerically,
/// but the enum has no [Flags].
/// </summary>
public enum AccessLevel
{
    Read = 1,
    Write = 2,
    Admin = 3
}

/// <summary>
/// Sequence keys: start, increment, bounds, current value, cycling and caching, precision and
/// whether it is exhausted.
/// </summary>
public static class SequenceNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string StartValue = "StartValue";
    public const string Increment = "Increment";
    public const string MinValue = "MinValue";
    public const string MaxValue = "MaxValue";
    public const string CurValue = "CurValue";
    public const string IsCycling = "IsCycling";
    public const string IsCached = "IsCached";
    public const string CacheSize = "CacheSize";
    public const string Precision = "Precision";
    public const string IsExhausted = "IsExhausted";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Keys for an enumerated set: Owner, IsFixed and its Members.
/// </summary>
public static class EnumNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Owner = "Owner";
    public const string IsFixed = "IsFixed";
    public const string Members = "Members";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Table keys: origin and date flags, replication state, storage options, lock settings, CDC
/// tracking and every child collection.
/// </summary>
public static class TableFeatureNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string UsesAnsiNulls = "UsesAnsiNulls";
    public const string IsMsShipped = "IsMsShipped";
    public const string CreateDate = "CreateDate";
    public const string ModifyDate = "ModifyDate";
    public const string IsPublished = "IsPublished";
    public const string IsSchemaPublished = "IsSchemaPublished";
    public const string IsMergePublished = "IsMergePublished";
    public const string IsReplicated = "IsReplicated";
    public const string HasReplicationFilter = "HasReplicationFilter";
    public const string IsSyncTranSubscribed = "IsSyncTranSubscribed";
    public const string HasUncheckedAssemblyData = "HasUncheckedAssemblyData";
    public const string TextInRowLimit = "TextInRowLimit";
    public const string LargeValueTypesOutOfRow = "LargeValueTypesOutOfRow";
    public const string LockOnBulkLoad = "LockOnBulkLoad";
    /// <summary>
    /// The value is "IsTrackedByCDC"; ViewNames.IsTrackedByCdc has the same text.
    /// </summary>
    public const string IsTrackedByCdc = "IsTrackedByCDC";
    public const string LockEscalation = "LockEscalation";
    public const string Columns = "Columns";
    public const string UniqueKeys = "UniqueKeys";
    public const string ForeignKeys = "ForeignKeys";
    public const string CheckConstraints = "CheckConstraints";
    public const string DefaultConstraints = "DefaultConstraints";
    public const string Indexes = "Indexes";
    public const string Statistics = "Statistics";
    public const string Triggers = "Triggers";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Contiguous values 0 to 6; Tables is 0 and the default.
/// </summary>
public enum CollectionKind
{
    Tables = 0,
    Views = 1,
    Procedures = 2,
    Functions = 3,
    Triggers = 4,
    Indexes = 5,
    Constraints = 6
}

/// <summary>
/// None is 0, so an unset value means no replication.
/// </summary>
public enum ReplicationMode
{
    None = 0,
    Snapshot = 1,
    Transactional = 2,
    Merge = 3
}

/// <summary>
/// An enum, not bool: there is no implicit conversion, so (BoolState)1 gives True and any other
/// number but 0 has no name.
/// </summary>
public enum BoolState
{
    False = 0,
    True = 1
}

/// <summary>
/// Same names and values as AccessFlags: Read | Write is 3 and prints as "Read, Write".
/// </summary>
[Flags]
public enum ExecutionFlags
{
    None = 0,
    Read = 1,
    Write = 2
}

/// <summary>
/// Scalar type keys: base type, size, precision and scale, collation, nullability and the
/// user-defined flag.
/// </summary>
public static class ScalarTypeNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string DataType = "DataType";
    public const string BaseDataType = "BaseDataType";
    public const string MaxLength = "MaxLength";
    public const string Precision = "Precision";
    public const string Scale = "Scale";
    public const string CollationName = "CollationName";
    public const string IsNullable = "IsNullable";
    public const string IsUserDefined = "IsUserDefined";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// View keys: collections, definition and its options, origin and date flags, replication and CDC
/// state.
/// </summary>
public static class ViewNames
{
    public const string Id = "ID";
    public const string Name = "Name";
    public const string Parent = "Parent";
    public const string Columns = "Columns";
    public const string Indexes = "Indexes";
    public const string Statistics = "Statistics";
    public const string Triggers = "Triggers";
    public const string Definition = "Definition";
    public const string HasOpaqueMetadata = "HasOpaqueMetadata";
    public const string WithCheckOption = "WithCheckOption";
    public const string IsEncrypted = "IsEncrypted";
    public const string IsSchemaBound = "IsSchemaBound";
    public const string UsesAnsiNulls = "UsesAnsiNulls";
    public const string UsesQuotedIdentifier = "UsesQuotedIdentifier";
    public const string UsesDatabaseCollation = "UsesDatabaseCollation";
    public const string HasUncheckedAssemblyData = "HasUncheckedAssemblyData";
    public const string IsMsShipped = "IsMsShipped";
    public const string CreateDate = "CreateDate";
    public const string ModifyDate = "ModifyDate";
    public const string IsPublished = "IsPublished";
    public const string IsSchemaPublished = "IsSchemaPublished";
    public const string IsReplicated = "IsReplicated";
    public const string HasReplicationFilter = "HasReplicationFilter";
    public const string IsDateCorrelationView = "IsDateCorrelationView";
    public const string IsTrackedByCdc = "IsTrackedByCDC";
    public const string ExtendedProperties = "ExtendedProperties";
}

/// <summary>
/// Internal is 0 and the default.
/// </summary>
public enum SourceOrigin
{
    Internal = 0,
    External = 1,
    Generated = 2
}

/// <summary>
/// Primary is 0 and the default.
/// </summary>
public enum SourceRole
{
    Primary = 0,
    Secondary = 1,
    Tertiary = 2
}

/// <summary>
/// Local is 0 and the default.
/// </summary>
public enum TargetKind
{
    Local = 0,
    Remote = 1,
    Cloud = 2
}

namespace Devart.DbEntities.SQLServer
{
    #region ExtendedProperty

    /// <summary>
    /// Numbers follow declaration order, so ordinal comparisons rank Snapshot (3) below
    /// Serializable (4). ReadUncommitted is 0 and the default.
    /// </summary>
    public enum SqlTransactionIsolationLevel
    {
        ReadUncommitted = 0,
        ReadCommitted = 1,
        RepeatableRead = 2,
        Snapshot = 3,
        Serializable = 4
    }

    /// <summary>
    /// Type codes with Unknown = 0 as the default. Lookup by number is not always one-to-one: two
    /// names share 189, and Table is the highest value below SysName.
    /// </summary>
    public enum SqlDataType
    {
        Unknown = 0,
        Bit = 104,
        TinyInt = 48,
        SmallInt = 52,
        Integer = 56,
        BigInt = 127,
        Decimal = 106,
        Numeric = 108,
        Real = 59,
        Float = 62,
        SmallMoney = 122,
        Money = 60,
        Time = 41,
        Date = 40,
        SmallDateTime = 58,
        DateTime = 61,
        DateTime2 = 42,
        DateTimeOffset = 43,
        TimeStamp = 189,
        /// <summary>
        /// RowVersion repeats TimeStamp's 189. Parsing either name gives 189, but ToString of 189
        /// returns only one of the two names, so do not rely on which one round-trips.
        /// </summary>
        RowVersion = 189,
        UniqueIdentifier = 36,
        Char = 175,
        NChar = 239,
        VarChar = 167,
        NVarChar = 231,
        /// <summary>
        /// 256 does not fit in a byte: (byte)SqlDataType.SysName is 0, which reads back as Unknown.
        /// </summary>
        SysName = 256,
        Text = 35,
        NText = 99,
        XML = 241,
        Binary = 173,
        VarBinary = 165,
        Image = 34,
        Variant = 98,
        //geospatial types
        Geometry = 129,
        Geography = 130,
        HierarchyID = 128,
        /// <summary>
        /// CLR and Table are the last codes; HierarchyID, Geometry and Geography sit at 128 to 130
        /// next to them.
        /// </summary>
        CLR = 240,
        Table = 243
    }

    /// <summary>
    /// Internal, so only types in this assembly can expose Permissions through it. SetPermissions
    /// lets the collection be replaced as a whole.
    /// </summary>
    internal interface IHasPermissions : IDbEntity
    {
        IDbEntityCollection Permissions { get; }
        void SetPermissions(IDbEntityCollection value);
    }

    /// <summary>
    /// A principal: a login, a database user or a database or application role.
    /// </summary>
    public interface IPrincipal : IDbEntity
    {
    }

    /// <summary>
    /// Unlike the other interfaces here it does not extend IDbEntity, so it can be implemented by a
    /// type outside the entity hierarchy.
    /// </summary>
    public interface INumberedProcedure
    {
        int ProcNumber { get; }
    }

    /// <summary>
    /// The collection has a getter only; unlike IHasPermissions there is no setter, so through this
    /// interface it cannot be replaced.
    /// </summary>
    public interface ISupportExtendedProperties : IDbEntity
    {
        IDbEntityCollection ExtendedProperties { get;}
    }
    #endregion

    /// <summary>
    /// Unknown is 0 and the default; the other editions run 1 to 14 without gaps.
    /// </summary>
    public enum SqlServerEditions
    {
        Unknown=0,
        Desktop = 1,
        Personal = 2,
        Express=3,
        ExpressAdvanced=4,
        Developer=5,
        Standard=6,
        EnterpriseEvaluation=7,
        Enterprise=8,
        DataCenter=9,
        Workgroup=10,
        WindowsEmbeddedSQL = 11,
        SmallBussiness=12,
        Web=13,
        Azure=14
    }

    /// <summary>
    /// Online is 0, so a default-initialized field of this type reads Online, not an unknown state.
    /// </summary>
    public enum SqlDatabaseStates
    {
        Online = 0,
        Restoring = 1,
        Recovering = 2,
        RecoveryPending = 3,
        Suspect = 4,
        Emergency = 5,
        Offline = 6,
        Copying = 7
    }
}
