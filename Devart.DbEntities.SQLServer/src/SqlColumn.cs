/*
 * Represents one SQL Server column as an entity whose attributes, called parts, load lazily: each
 * attribute sits in a nullable or sentinel field that stays empty until an internal setter fills
 * it. Public getters read these fields through the base class's part helpers. The string-keyed
 * overrides answer three questions by name: whether a part is supported on the server, whether it
 * is loaded, and what its value is. Data type, XML schema collection, default and rule are stored
 * as integer ids, with -1 meaning not loaded. Resolved entity references are cached next to the
 * ids, and every id setter clears the matching cache so the next lookup re-resolves.
 */
using Devart.DbEntities;

using System;
using Devart.DbEntities.SQLServer;
using System.Data.SqlTypes;

/// <summary>
/// Column entity; its parts are filled by internal setters and read through the public getters or
/// through OverrideGetPart by name.
/// </summary>
public sealed class SqlColumn : SqlObjectBase
{
  /// <summary>
  /// Entity kind name reported for columns.
  /// </summary>
  public override string EntityType
  {
    get { return "Column"; }
  }

  /// <summary>
  /// Columns report false here, so they are not scripted on their own.
  /// </summary>
  public override bool IsScriptable
  {
    get { return false; }
  }

  public bool IsNullable
  {
    // The nullable backing field goes to GetPartValue by reference together with the part name,
    // which must match the string used in the three Override methods below.
    get { return GetPartValue(ref isNullable, "IsNullable"); }
    internal set { isNullable = value; }
  }

  /// <summary>
  /// Null means the part has not been loaded; OverrideIsPartAvailable tests HasValue on this and
  /// every other nullable field below.
  /// </summary>
  private bool? isNullable;

  public long MaxLength
  {
    get { return GetPartValue(ref maxLength, "MaxLength"); }
    internal set { maxLength = value; }
  }

  private long? maxLength;

  public int Precision
  {
    get { return GetPartValue(ref precision, "Precision"); }
    internal set { precision = value; }
  }

  private int? precision;

  public int Scale
  {
    get { return GetPartValue(ref scale, "Scale"); }
    internal set { scale = value; }
  }

  private int? scale;

  public string CollationName
  {
    // String parts are passed by value; a null string counts as "not loaded", as in
    // OverrideIsPartAvailable.
    get { return GetPartValue(collationName, "CollationName"); }
    internal set { collationName = value; }
  }

  private string collationName;

  public bool IsRowGuid
  {
    // The part name here is "IsRowGUID", not the property's spelling, and it matches the keys in
    // the switch statements.
    get { return GetPartValue(ref isRowGuid, "IsRowGUID"); }
    internal set { isRowGuid = value; }
  }

  private bool? isRowGuid;

  public bool IsIdentity
  {
    get { return GetPartValue(ref isIdentity, "IsIdentity"); }
    internal set { isIdentity = value; }
  }

  private bool? isIdentity;

  public SqlDecimal IdentitySeed
  {
    // SqlDecimal is used for the identity seed, increment and current value, so large decimal
    // identity values fit without narrowing.
    get { return GetPartValue(ref identitySeed, "IdentitySeed"); }
    internal set { identitySeed = value; }
  }

  private SqlDecimal? identitySeed;

  public SqlDecimal IdentityIncrement
  {
    get { return GetPartValue(ref identityIncrement, "IdentityIncrement"); }
    internal set { identityIncrement = value; }
  }

  private SqlDecimal? identityIncrement;

  public SqlDecimal IdentityValue
  {
    get { return GetPartValue(ref identityValue, "IdentityValue"); }
    internal set { identityValue = value; }
  }

  private SqlDecimal? identityValue;

  public bool IsComputed
  {
    get { return GetPartValue(ref isComputed, "IsComputed"); }
    internal set { isComputed = value; }
  }

  private bool? isComputed;

  public bool IsPersisted
  {
    get { return GetPartValue(ref isPersisted, "IsPersisted"); }
    internal set { isPersisted = value; }
  }

  private bool? isPersisted;

  public string Expression
  {
    get { return GetPartValue(expression, "Expression"); }
    internal set { expression = value; }
  }

  private string expression;

  public bool IsFileStream
  {
    get { return GetPartValue(ref isFileStream, "IsFileStream"); }
    internal set { isFileStream = value; }
  }

  private bool? isFileStream;

  /// <summary>
  /// Supported only on SQL Server 2008 or later (see OverrideIsPartSupported); on older servers
  /// this field is expected to stay null.
  /// </summary>
  public bool IsSparse
  {
    get { return GetPartValue(ref isSparse, "IsSparse"); }
    internal set { isSparse = value; }
  }

  private bool? isSparse;

  public bool IsXmlDocument
  {
    get { return GetPartValue(ref isXmlDocument, "IsXmlDocument"); }
    internal set { isXmlDocument = value; }
  }

  private bool? isXmlDocument;

  public bool IsColumnSet
  {
    get { return GetPartValue(ref isColumnSet, "IsColumnSet"); }
    internal set { isColumnSet = value; }
  }

  private bool? isColumnSet;

  public bool UsesDatabaseCollation
  {
    get { return GetPartValue(ref usesDatabaseCollation, "UsesDatabaseCollation"); }
    internal set { usesDatabaseCollation = value; }
  }

  private bool? usesDatabaseCollation;

  public bool IsAnsiPadded
  {
    get { return GetPartValue(ref isAnsiPadded, "IsAnsiPadded"); }
    internal set { isAnsiPadded = value; }
  }

  private bool? isAnsiPadded;

  public bool IsReplicated
  {
    get { return GetPartValue(ref isReplicated, "IsReplicated"); }
    internal set { isReplicated = value; }
  }

  private bool? isReplicated;

  public bool IsNonSqlSubscribed
  {
    get { return GetPartValue(ref isNonSqlSubscribed, "IsNonSqlSubscribed"); }
    internal set { isNonSqlSubscribed = value; }
  }

  private bool? isNonSqlSubscribed;

  public bool IsMergePublished
  {
    get { return GetPartValue(ref isMergePublished, "IsMergePublished"); }
    internal set { isMergePublished = value; }
  }

  private bool? isMergePublished;

  public bool IsDtsReplicated
  {
    get { return GetPartValue(ref isDtsReplicated, "IsDtsReplicated"); }
    internal set { isDtsReplicated = value; }
  }

  private bool? isDtsReplicated;

  public bool IsNotForReplication
  {
    get { return GetPartValue(ref isNotForReplication, "IsNotForReplication"); }
    internal set { isNotForReplication = value; }
  }

  private bool? isNotForReplication;

  public SqlDataType DataType
  {
    get
    {
      // Only the -1 sentinel (or any negative id) throws here; the cast below does not check that
      // the id is a defined enum member.
      if (dataTypeId < 0)
        throw new PartNotAvailableException("DataType", this);
      SqlDataType result = (SqlDataType) dataTypeId;
      // An id the current server version does not support maps to SqlDataType.Unknown instead of
      // failing, so callers can still read columns of unfamiliar types.
      if (!DataTypeBase.IsDataTypeSupported(result, GetServerInfo()))
        result = SqlDataType.Unknown;
      return result;
    }
    internal set
    {
      dataTypeId = (int) value;
      // Clearing the cached TypeRef forces the next TypeRef read to look the type up again by the
      // new id.
      typeRef = null;
    }
  }

  public SqlDataType BaseDataType
  {
    get
    {
      if (baseDataTypeId < 0)
        throw new PartNotAvailableException("BaseDataType", this);
      SqlDataType result = (SqlDataType) baseDataTypeId;
      // Unlike DataType, an unsupported base type is an error here, reported with the raw id and
      // the server version.
      if (!DataTypeBase.IsDataTypeSupported(result, GetServerInfo()))
        throw new InvalidOperationException(string.Format(SqlEntitiesSR.NotSupportedBuiltinType, baseDataTypeId, GetServerInfo().Version.ToString()));
      return result;
    }
    internal set
    {
      baseDataTypeId = (int) value;
      typeRef = null;
    }
  }

  public DataTypeBase TypeRef
  {
    get
    {
      // A cached reference is returned first, so it stays valid until an id setter clears it.
      if (typeRef != null)
        return typeRef;
      if (baseDataTypeId < 0 || dataTypeId < 0)
        throw new PartNotAvailableException("TypeRef", this);
      // Equal ids mean the column uses a system type directly, so the database's own Types
      // collection is skipped. Example: dataTypeId 300 with baseDataTypeId 40 searches the
      // database first, while 40 and 40 goes straight to the database's parent.
      bool checkStandardTypes = baseDataTypeId == dataTypeId;
      SqlDatabase database = this.FindParent<SqlDatabase>("Database");
      IDbEntity parent;
      IDbEntity result;
      // The database's Types collection is searched only when it is already loaded; if it is not,
      // or if the id is not found there, the search falls through to the parent.
      if (!checkStandardTypes && database.IsPartAvailable("Types"))
      {
        IDbEntityCollection types = (IDbEntityCollection) database.GetPart("Types");
        result = types.GetEntityByID(dataTypeId);
        if (result != null)
        {
          typeRef = (DataTypeBase) result;
          return typeRef;
        }
      }
      // The database's parent is searched as the second place, which covers types defined outside
      // the database.
      parent = database.Parent;
      if (parent.IsPartAvailable("Types"))
      {
        IDbEntityCollection types = (IDbEntityCollection) parent.GetPart("Types");
        result = types.GetEntityByID(dataTypeId);
        if (result != null)
        {
          typeRef = (DataTypeBase) result;
          return typeRef;
        }
      }
      // An id found in neither collection throws instead of returning null, so callers never get a
      // null TypeRef from this getter.
      throw new DbEntityNotFoundException(dataTypeId, string.Format(SqlEntitiesSR.EntityNotFoundByID, "DataType", dataTypeId));
    }
    internal set
    {
      if (value != null)
      {
        // A non-null type must carry a loaded, non-negative ID and a non-negative system type id,
        // because both ids are copied from it.
        if (!value.IsPartAvailable("ID"))
          throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
        if (value.ID < 0)
          throw new InvalidOperationException(string.Format(SqlEntitiesSR.TypeIDMustBeGreaterZero, value.ID));
        if (value.GetSystemTypeId() < 0)
          throw new InvalidOperationException(string.Format(SqlEntitiesSR.TypeIDMustBeGreaterZero, value.GetSystemTypeId()));
        dataTypeId = (int) value.ID;
        baseDataTypeId = value.GetSystemTypeId();
      }
      // Assigning null clears only the cache and leaves both ids unchanged, so the getter will
      // look the type up again by those ids.
      typeRef = value;
    }
  }

  /// <summary>
  /// Raw id setters used while loading; each one invalidates the cached TypeRef.
  /// </summary>
  internal int BaseDataTypeId
  {
    get { return baseDataTypeId; }
    set
    {
      baseDataTypeId = value;
      typeRef = null;
    }
  }

  internal int DataTypeId
  {
    get { return dataTypeId; }
    set
    {
      dataTypeId = value;
      typeRef = null;
    }
  }

  public bool HasXmlSchema
  {
    get
    {
      // The id has three states: -1 means not loaded and throws, 0 means no schema collection, and
      // a positive value means one is bound.
      if (xmlSchemaCollectionId < 0)
        throw new PartNotAvailableException("HasXmlSchema", this);
      return xmlSchemaCollectionId > 0;
    }
  }

  internal int XmlSchemaCollectionId
  {
    get { return xmlSchemaCollectionId; }
    set
    {
      xmlSchemaCollectionId = value;
      // Changing the id drops the cached reference so that it cannot point to a different
      // collection than the id.
      xmlSchemaCollectionRef = null;
    }
  }

  public SqlXmlSchemaCollection XmlSchemaCollectionRef
  {
    get
    {
      if (xmlSchemaCollectionRef != null)
        return xmlSchemaCollectionRef;
      if (xmlSchemaCollectionId < 0)
        throw new PartNotAvailableException("XmlSchemaCollectionRef", this);
      // With id 0 the getter returns null, and nothing is cached in that case.
      if (xmlSchemaCollectionId == 0)
        return null;
      // The column's parent's parent is taken as the database holding the XmlSchemaCollections
      // part.
      IDbEntity parentDatabase = Parent.Parent;
      IDbEntityCollection xmlSchemaCollections = (IDbEntityCollection) parentDatabase.GetPart("XmlSchemaCollections");
      xmlSchemaCollectionRef = xmlSchemaCollections.GetEntityByID(xmlSchemaCollectionId) as SqlXmlSchemaCollection;
      // A missing collection, or an entity of another type (the as-cast then gives null), throws
      // DbEntityNotFoundException.
      if (xmlSchemaCollectionRef == null)
        throw new DbEntityNotFoundException(xmlSchemaCollectionId, string.Format(SqlEntitiesSR.EntityNotFoundByID, "XmlSchemaCollection", xmlSchemaCollectionId));
      return xmlSchemaCollectionRef;
    }
    internal set
    {
      // Setting null leaves the stored id as it was; a non-null value must have a loaded ID, which
      // replaces the id.
      if (value != null)
      {
        if (!value.IsPartAvailable("ID"))
          throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
        xmlSchemaCollectionId = (int) value.ID;
      }
      xmlSchemaCollectionRef = value;
    }
  }

  public bool HasDefault
  {
    get
    {
      // Same id convention as HasXmlSchema: negative throws, 0 means no default is bound, and
      // positive means one is.
      if (defaultId < 0)
        throw new PartNotAvailableException("HasDefault", this);
      return defaultId > 0;
    }
  }

  internal DefaultObject DefaultRef
  {
    set
    {
      if (value != null)
      {
        // The reference must have a loaded ID, because the column stores that ID alongside it.
        if (!value.IsPartAvailable("ID"))
          throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
        defaultId = (int) value.ID;
      }
      defaultRef = value;
    }
  }

  internal int DefaultId
  {
    get { return defaultId; }
    set
    {
      defaultId = value;
      // Setting the id directly drops the stored reference so that the two cannot disagree.
      defaultRef = null;
    }
  }

  public bool HasRule
  {
    get
    {
      // Negative throws, 0 means no rule is bound, positive means one is.
      if (ruleId < 0)
        throw new PartNotAvailableException("HasRule", this);
      return ruleId > 0;
    }
  }

  internal Rule RuleRef
  {
    set
    {
      if (value != null)
      {
        if (!value.IsPartAvailable("ID"))
          throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
        ruleId = (int) value.ID;
      }
      ruleRef = value;
    }
  }

  internal int RuleId
  {
    get { return ruleId; }
    set
    {
      // Replacing the id invalidates the stored rule reference, just as DefaultId does.
      ruleId = value;
      ruleRef = null;
    }
  }

  protected internal override bool OverrideIsPartSupported(string name)
  {
    // Names listed here are supported on every server version; unknown names go to the base class.
    switch (name)
    {
      case "DataType":
      case "BaseDataType":
      case "IsNullable":
      case "MaxLength":
      case "Precision":
      case "Scale":
      case "CollationName":
      case "IsRowGUID":
      case "IsIdentity":
      case "IdentitySeed":
      case "IdentityIncrement":
      case "IdentityValue":
      case "IsComputed":
      case "IsPersisted":
      case "Expression":
      case "IsFileStream":
      case "IsXmlDocument":
      case "UsesDatabaseCollation":
      case "IsAnsiPadded":
      case "IsReplicated":
      case "IsNonSqlSubscribed":
      case "IsMergePublished":
      case "IsDtsReplicated":
      case "IsNotForReplication":
        return true;
      case "IsSparse":
      case "IsColumnSet":
        // Sparse and column-set parts depend on the server version, which GetServerInfo supplies
        // on each call.
        return SqlServerVersions.IsSql2008OrLater(GetServerInfo().Version);
      default:
        return base.OverrideIsPartSupported(name);
    }
  }

  protected internal override bool OverrideIsPartAvailable(string name)
  {
    switch (name)
    {
      case "DataType":
        // The id parts count as available only when positive, so both the -1 sentinel and 0 report
        // unavailable here.
        return dataTypeId > 0;
      case "BaseDataType":
        return baseDataTypeId > 0;
      case "IsNullable":
        return isNullable.HasValue;
      case "MaxLength":
        return maxLength.HasValue;
      case "Precision":
        return precision.HasValue;
      case "Scale":
        return scale.HasValue;
      case "CollationName":
        // Reference-typed parts use null as their "not loaded" marker instead of HasValue.
        return collationName != null;
      case "IsRowGUID":
        return isRowGuid.HasValue;
      case "IsIdentity":
        return isIdentity.HasValue;
      case "IdentitySeed":
        return identitySeed.HasValue;
      case "IdentityIncrement":
        return identityIncrement.HasValue;
      case "IdentityValue":
        return identityValue.HasValue;
      case "IsComputed":
        return isComputed.HasValue;
      case "IsPersisted":
        return isPersisted.HasValue;
      case "Expression":
        return expression != null;
      case "IsFileStream":
        return isFileStream.HasValue;
      case "IsSparse":
        return isSparse.HasValue;
      case "IsXmlDocument":
        return isXmlDocument.HasValue;
      case "IsColumnSet":
        return isColumnSet.HasValue;
      case "UsesDatabaseCollation":
        return usesDatabaseCollation.HasValue;
      case "IsAnsiPadded":
        return isAnsiPadded.HasValue;
      case "IsReplicated":
        return isReplicated.HasValue;
      case "IsNonSqlSubscribed":
        return isNonSqlSubscribed.HasValue;
      case "IsMergePublished":
        return isMergePublished.HasValue;
      case "IsDtsReplicated":
        return isDtsReplicated.HasValue;
      case "IsNotForReplication":
        return isNotForReplication.HasValue;
      default:
        return base.OverrideIsPartAvailable(name);
    }
  }

  protected internal override object OverrideGetPart(string name)
  {
    switch (name)
    {
      case "DataType":
        // Routed through the property getter, so unsupported types come back as
        // SqlDataType.Unknown.
        return DataType;
      case "BaseDataType":
        // Also goes through the property, which throws for base types the server does not support.
        return BaseDataType;
      case "IsNullable":
        // Calling Value on an empty Nullable throws InvalidOperationException, so callers are
        // expected to check OverrideIsPartAvailable first.
        return isNullable.Value;
      case "MaxLength":
        return maxLength.Value;
      case "Precision":
        return precision.Value;
      case "Scale":
        return scale.Value;
      case "CollationName":
        // String parts are returned as stored, so an unloaded one yields null and does not throw.
        return collationName;
      case "IsRowGUID":
        return isRowGuid.Value;
      case "IsIdentity":
        return isIdentity.Value;
      case "IdentitySeed":
        return identitySeed.Value;
      case "IdentityIncrement":
        return identityIncrement.Value;
      case "IdentityValue":
        return identityValue.Value;
      case "IsComputed":
        return isComputed.Value;
      case "IsPersisted":
        return isPersisted.Value;
      case "Expression":
        return expression;
      case "IsFileStream":
        return isFileStream.Value;
      case "IsSparse":
        return isSparse.Value;
      case "IsXmlDocument":
        return isXmlDocument.Value;
      case "IsColumnSet":
        return isColumnSet.Value;
      case "UsesDatabaseCollation":
        return usesDatabaseCollation.Value;
      case "IsAnsiPadded":
        return isAnsiPadded.Value;
      case "IsReplicated":
        return isReplicated.Value;
      case "IsNonSqlSubscribed":
        return isNonSqlSubscribed.Value;
      case "IsMergePublished":
        return isMergePublished.Value;
      case "IsDtsReplicated":
        return isDtsReplicated.Value;
      case "IsNotForReplication":
        return isNotForReplication.Value;
      default:
        return base.OverrideGetPart(name);
    }
  }

  /// <summary>
  /// Cache filled by the TypeRef getter or setter and cleared by every data type id setter.
  /// </summary>
  private DataTypeBase typeRef;

  private SqlXmlSchemaCollection xmlSchemaCollectionRef;

  private DefaultObject defaultRef;

  private Rule ruleRef;

  /// <summary>
  /// Every id field starts at -1, which the getters treat as not loaded; 0 is a separate "none"
  /// value for the schema, default and rule ids.
  /// </summary>
  private int baseDataTypeId = -1;

  private int dataTypeId = -1;

  private int xmlSchemaCollectionId = -1;

  private int defaultId = -1;

  private int ruleId = -1;

  /// <summary>
  /// New columns start with every part unloaded until internal setters fill them.
  /// </summary>
  public SqlColumn() : base()
  {
  }
}
