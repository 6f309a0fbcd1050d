/*
 * Models SQL Server objects that belong to a schema, and data types built on them. Each property
 * is exposed both through typed Get/Set methods and through string-named parts, which the
 * OverrideIsPartSupported, OverrideIsPartAvailable and OverrideGetPart switches answer.
 * SchemaObject keeps a schema id, a schema name and a cached schema reference; setters that change
 * the id or name drop the cached reference, so the next GetSchema resolves it again from the
 * parent. DataTypeBase adds a system type id that is resolved lazily against the database's Types
 * collection, and reads the type's own ID as a SqlDataType. Static tables, built once under a
 * lock, list the built-in types each server generation supports and the system type each maps to.
 */
#region Imports

using System;
using System.Collections.Generic;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

#endregion

/// <summary>
/// Base for objects owned by a schema. The schema can be given by id, by name or by a direct
/// reference, and GetSchema turns whichever is set into a DatabaseSchema and caches it.
/// </summary>
public abstract class SchemaObject : SqlObjectBase
{
    #region Methods

    protected SchemaObject() { }
    #endregion

    #region Fields

    /// <summary>
    /// Cached result of GetSchema, where null means not yet resolved. SetSchemaId and SetSchemaName
    /// reset it to null so an old reference is not returned after the key changes.
    /// </summary>
    private DatabaseSchema _schemaRef;
    private string _schemaName;

    #endregion

    #region Properties

    internal int GetSchemaId()
    {
        return _schemaID;
    }

    /// <summary>
    /// Leaves _schemaName as it is. GetSchema searches by name whenever a name is set, so a new id
    /// alone does not change which schema is found if a name was stored earlier.
    /// </summary>
    internal void SetSchemaId(int value)
    {
        _schemaID = value;
        _schemaRef = null;
    }

    /// <summary>
    /// -1 marks no schema id; GetSchema treats any negative value as unset.
    /// </summary>
    private int _schemaID = -1;

    /// <summary>
    /// Falls back to resolving the schema when no name was stored, so this can throw whatever
    /// GetSchema throws, including PartNotSupportedException on servers before 2005.
    /// </summary>
    public string GetSchemaName()
    {
        if (_schemaName == null)
            return GetSchema().Name;
        return _schemaName;
    }

    internal void SetSchemaName(string value)
    {
        _schemaName = value;
        _schemaRef = null;
    }

    /// <summary>
    /// The steps run in a fixed order: the version gate comes first, so even a cached reference is
    /// not returned on a pre-2005 server. Then come the cache, the check that an id or name exists,
    /// and finally resolution through the parent.
    /// </summary>
    public DatabaseSchema GetSchema()
    {
        if (!SqlServerVersions.IsSql2005OrLater(GetServerInfo().Version))
            throw new PartNotSupportedException("SchemaRef", this);

        if (_schemaRef != null)
            return _schemaRef;

        if (_schemaID < 0 && _schemaName == null)
            throw new PartNotAvailableException("SchemaRef", this);

        // A parent that is itself a DatabaseSchema is taken as the schema without comparing its id
        // or name.
        _schemaRef = Parent as DatabaseSchema;
        if (_schemaRef == null)
        {
            SqlDatabase db = Parent as SqlDatabase;
            if (db == null)
                throw new PartNotAvailableException("Parent", this);

            // Name wins over id when both are set. Example: with _schemaName "sales" and _schemaID
            // 7, the loop takes the first schema whose loaded Name is "sales" and never consults
            // 7. Schemas without a loaded Name part are skipped instead of throwing.
            if (_schemaName != null)
            {
                foreach (DatabaseSchema schema in db.Schemas)
                    if (schema.IsPartAvailable("Name") && schema.Name == _schemaName)
                    {
                        _schemaRef = schema;
                        break;
                    }
            }
            else
                _schemaRef = db.Schemas.GetEntityByID(_schemaID) as DatabaseSchema;
        }
        // Reached when neither the name search nor the id lookup found a match.
        if (_schemaRef == null)
            throw new DbEntityNotFoundException(_schemaID, string.Format(SqlEntitiesSR.EntityNotFoundByID, "Schema", _schemaID));
        return _schemaRef;
    }

    /// <summary>
    /// Requires the schema to have both ID and Name loaded, so the stored id and name match the
    /// reference. Passing null clears only the cached reference and keeps the id and name, so a
    /// later GetSchema resolves again from them.
    /// </summary>
    internal void SetSchema(DatabaseSchema value)
    {
        if (value != null)
        {
            if (!value.IsPartAvailable("ID"))
                throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
            if (!value.IsPartAvailable("Name"))
                throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveName, value.EntityType));

            _schemaID = (int)value.ID;
            _schemaName = value.Name;
        }
        _schemaRef = value;
    }

    #endregion

    #region Support Methods

    /// <summary>
    /// Both schema parts are supported at this level on every server; the version check for
    /// SchemaRef happens only inside GetSchema.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string name)
    {
        switch (name)
        {
            case "SchemaName":
            case "SchemaRef":
                return true;
        }
        return base.OverrideIsPartSupported(name);
    }

    /// <summary>
    /// Availability reflects only what is already stored. SchemaName is false when the name would
    /// have to come from GetSchema, and SchemaRef is false until GetSchema or SetSchema fills the
    /// cache.
    /// </summary>
    protected internal override bool OverrideIsPartAvailable(string name)
    {
        switch (name)
        {
            case "SchemaName":
                return _schemaName != null;

            case "SchemaRef":
                return _schemaRef != null;
        }
        return base.OverrideIsPartAvailable(name);
    }

    /// <summary>
    /// Returns the raw fields without resolving, so either part comes back null if its field was
    /// never filled.
    /// </summary>
    protected internal override object OverrideGetPart(string name)
    {
        switch (name)
        {
            case "SchemaName":
                return _schemaName;

            case "SchemaRef":
                return _schemaRef;
        }
        return base.OverrideGetPart(name);
    }
    #endregion
}

/// <summary>
/// Base for data types: adds the user-defined flag and a system type id, and reads the entity's own
/// ID as a SqlDataType value.
/// </summary>
public abstract class DataTypeBase : SchemaObject
{
    #region Fields

    private bool? _isUserDefined;
    private PrimitiveType _systemType;
    /// <summary>
    /// Keys are the built-in types valid on a server generation; values are the system type each
    /// maps to. The tables are nested: the 2005 table copies the base one and adds entries, and the
    /// 2008 table copies the 2005 one.
    /// </summary>
    private static Dictionary<SqlDataType, SqlDataType> validStandartBuiltInTypes = null;
    private static Dictionary<SqlDataType, SqlDataType> validStandartBuiltInTypesSqlServer2005;
    private static Dictionary<SqlDataType, SqlDataType> validStandartBuiltInTypesSqlServer2008;
    private static object syncRoot = new object();
    /// <summary>
    /// Set to true only after all three tables are filled, so a thread that sees true can read them
    /// without taking the lock.
    /// </summary>
    private static volatile bool builtInTypesLoaded;

    #endregion

    #region Properties

    public abstract ColumnRole GetTypeCategory();

    #region IsUserDefined

    /// <summary>
    /// Passes the nullable backing field and part name "IsUserDefined" to GetPartValue; the field
    /// stays null until SetIsUserDefined runs.
    /// </summary>
    public bool GetIsUserDefined()
    {
        return this.GetPartValue<bool>(ref _isUserDefined, "IsUserDefined");
    }

    internal void SetIsUserDefined(bool value)
    {
        _isUserDefined = value;
    }

    #endregion

    #region SystemTypeRef

    /// <summary>
    /// Resolves the base system type lazily and caches it. It returns null when the type's own ID
    /// equals its system type id, that is, when the type is its own system type.
    /// </summary>
    public PrimitiveType GetSystemType()
    {
        if (_systemType != null)
            return _systemType;

        if (_systemTypeID < 0)
            throw new PartNotAvailableException("SystemTypeRef", this);

        if ((int)ID == GetSystemTypeId())
            return null;

        IDbEntityCollection parentCollection;
        // User-defined types sit under a schema, so the database is two parents up; other types
        // sit directly under the database. Both paths read the same "Types" part.
        if (GetIsUserDefined())
        {
            IDbEntity schemaRef = Parent;
            IDbEntity db = schemaRef.Parent;
            parentCollection = (IDbEntityCollection)db.GetPart("Types");
        }
        else
        {
            IDbEntity db = Parent;
            parentCollection = (IDbEntityCollection)db.GetPart("Types");
        }

        IDbEntity type = parentCollection.GetEntityByID(_systemTypeID);
        if (type == null)
            throw new DbEntityNotFoundException(_systemTypeID, string.Format(SqlEntitiesSR.EntityNotFoundByID, "PrimitiveType", _systemTypeID));

        // Cached so later calls skip the collection lookup; SetSystemTypeId clears it.
        _systemType = (PrimitiveType)type;
        return _systemType;
    }

    /// <summary>
    /// Requires ID to be loaded so _systemTypeID matches the reference; passing null clears only
    /// the cache and keeps the id.
    /// </summary>
    internal void SetSystemType(PrimitiveType value)
    {
        if (value != null)
        {
            if (!value.IsPartAvailable("ID"))
                throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));

            _systemTypeID = (int)value.ID;
        }
        _systemType = value;
    }

    #endregion

    #region DataType

    /// <summary>
    /// Casts the entity's ID to SqlDataType and turns it into Unknown if that type is not in the
    /// table for the server generation; for example, Date on a 2005 server becomes Unknown. A
    /// PartNotAvailableException is rethrown under part name "DataType" with the original as inner
    /// exception.
    /// </summary>
    public SqlDataType GetDataType()
    {
        try
        {
            SqlDataType _enumValue = (SqlDataType)ID;

            if (!IsDataTypeSupported(_enumValue, GetServerInfo()))
                _enumValue = SqlDataType.Unknown;

            return _enumValue;
        }
        catch (PartNotAvailableException e)
        {
            throw new PartNotAvailableException("DataType", this, string.Empty, e);
        }
    }

    #endregion

    #region BaseDataType

    /// <summary>
    /// Unlike GetDataType, an unsupported base type throws InvalidOperationException rather than
    /// returning Unknown, and the message includes the id and the server version.
    /// </summary>
    public SqlDataType GetBaseDataType()
    {
        if (_systemTypeID < 0)
            throw new PartNotAvailableException("BaseDataType", this);

        SqlDataType _baseType = (SqlDataType)GetSystemTypeId();

        if (!IsDataTypeSupported(_baseType, GetServerInfo()))
            throw new InvalidOperationException(string.Format(SqlEntitiesSR.NotSupportedBuiltinType, GetSystemTypeId(), GetServerInfo().Version.ToString()));

        return _baseType;
    }

    internal int GetSystemTypeId()
    {
        return _systemTypeID;
    }

    internal void SetSystemTypeId(int value)
    {
        _systemTypeID = value;
        _systemType = null;
    }

    /// <summary>
    /// -1 means unset; GetSystemType and GetBaseDataType throw PartNotAvailableException while it
    /// is negative.
    /// </summary>
    private int _systemTypeID = -1;

    #endregion

    #endregion

    #region Support Methods

    protected internal override bool OverrideIsPartSupported(string name)
    {
        switch (name)
        {
            case "IsUserDefined":
            case "DataType":
            case "BaseDataType":
                return true;
        }
        return base.OverrideIsPartSupported(name);
    }

    /// <summary>
    /// DataType follows the availability of the ID part, and BaseDataType counts as available only
    /// for an id above zero.
    /// </summary>
    protected internal override bool OverrideIsPartAvailable(string name)
    {
        switch (name)
        {
            case "IsUserDefined":
                return _isUserDefined.HasValue;

            case "DataType":
                return IsPartAvailable("ID");

            case "BaseDataType":
                return _systemTypeID > 0;
        }
        return base.OverrideIsPartAvailable(name);
    }

    protected internal override object OverrideGetPart(string name)
    {
        switch (name)
        {
            case "IsUserDefined":
                return _isUserDefined.Value;

            case "DataType":
                return GetDataType();

            case "BaseDataType":
                return GetBaseDataType();
        }
        return base.OverrideGetPart(name);
    }
    #endregion

    #region  Internal
    /// <summary>
    /// Builds the three lookup tables once per process; IsDataTypeSupported and MapDataType both
    /// call it before reading them.
    /// </summary>
    private static void CreatevalidStandartBuiltInTypes()
    {
        // Double-checked lock: the outer test skips the lock once the last table is filled, and the
        // inner test stops a second thread from building them again.
        if (!builtInTypesLoaded)
            lock (syncRoot)
            {
                if (validStandartBuiltInTypes == null)
                {
                    validStandartBuiltInTypes = new Dictionary<SqlDataType, SqlDataType>();

                    validStandartBuiltInTypes.Add(SqlDataType.Bit, SqlDataType.Bit);
                    validStandartBuiltInTypes.Add(SqlDataType.TinyInt, SqlDataType.TinyInt);
                    validStandartBuiltInTypes.Add(SqlDataType.SmallInt, SqlDataType.SmallInt);
                    validStandartBuiltInTypes.Add(SqlDataType.Integer, SqlDataType.Integer);
                    validStandartBuiltInTypes.Add(SqlDataType.BigInt, SqlDataType.BigInt);
                    validStandartBuiltInTypes.Add(SqlDataType.Decimal, SqlDataType.Decimal);
                    validStandartBuiltInTypes.Add(SqlDataType.Numeric, SqlDataType.Numeric);
                    validStandartBuiltInTypes.Add(SqlDataType.Real, SqlDataType.Real);
                    validStandartBuiltInTypes.Add(SqlDataType.Float, SqlDataType.Float);
                    validStandartBuiltInTypes.Add(SqlDataType.SmallMoney, SqlDataType.SmallMoney);
                    validStandartBuiltInTypes.Add(SqlDataType.Money, SqlDataType.Money);
                    validStandartBuiltInTypes.Add(SqlDataType.SmallDateTime, SqlDataType.SmallDateTime);
                    validStandartBuiltInTypes.Add(SqlDataType.DateTime, SqlDataType.DateTime);
                    validStandartBuiltInTypes.Add(SqlDataType.TimeStamp, SqlDataType.TimeStamp);
                    validStandartBuiltInTypes.Add(SqlDataType.UniqueIdentifier, SqlDataType.UniqueIdentifier);
                    validStandartBuiltInTypes.Add(SqlDataType.Char, SqlDataType.Char);
                    validStandartBuiltInTypes.Add(SqlDataType.NChar, SqlDataType.NChar);
                    validStandartBuiltInTypes.Add(SqlDataType.VarChar, SqlDataType.VarChar);
                    validStandartBuiltInTypes.Add(SqlDataType.NVarChar, SqlDataType.NVarChar);
                    // SysName is accepted as its own key but maps to NVarChar, so MapDataType
                    // returns NVarChar for it.
                    validStandartBuiltInTypes.Add(SqlDataType.SysName, SqlDataType.NVarChar);
                    validStandartBuiltInTypes.Add(SqlDataType.Text, SqlDataType.Text);
                    validStandartBuiltInTypes.Add(SqlDataType.NText, SqlDataType.NText);
                    validStandartBuiltInTypes.Add(SqlDataType.Binary, SqlDataType.Binary);
                    validStandartBuiltInTypes.Add(SqlDataType.VarBinary, SqlDataType.VarBinary);
                    validStandartBuiltInTypes.Add(SqlDataType.Image, SqlDataType.Image);
                    validStandartBuiltInTypes.Add(SqlDataType.Variant, SqlDataType.Variant);
                    validStandartBuiltInTypes.Add(SqlDataType.Table, SqlDataType.Table);

                    validStandartBuiltInTypesSqlServer2005 = new Dictionary<SqlDataType, SqlDataType>(validStandartBuiltInTypes);

                    validStandartBuiltInTypesSqlServer2005.Add(SqlDataType.XML, SqlDataType.XML);
                    validStandartBuiltInTypesSqlServer2005.Add(SqlDataType.CLR, SqlDataType.CLR);

                    validStandartBuiltInTypesSqlServer2008 = new Dictionary<SqlDataType, SqlDataType>(validStandartBuiltInTypesSqlServer2005);

                    validStandartBuiltInTypesSqlServer2008.Add(SqlDataType.Time, SqlDataType.Time);
                    validStandartBuiltInTypesSqlServer2008.Add(SqlDataType.Date, SqlDataType.Date);
                    validStandartBuiltInTypesSqlServer2008.Add(SqlDataType.DateTime2, SqlDataType.DateTime2);
                    validStandartBuiltInTypesSqlServer2008.Add(SqlDataType.DateTimeOffset, SqlDataType.DateTimeOffset);
                    // These three types are listed only from 2008 on and map to CLR. Example:
                    // Geometry gives CLR on a 2008 server and Unknown on a 2005 one, where the key
                    // is absent.
                    validStandartBuiltInTypesSqlServer2008.Add(SqlDataType.HierarchyID, SqlDataType.CLR);
                    validStandartBuiltInTypesSqlServer2008.Add(SqlDataType.Geometry, SqlDataType.CLR);
                    validStandartBuiltInTypesSqlServer2008.Add(SqlDataType.Geography, SqlDataType.CLR);
                    builtInTypesLoaded = true;
                }
            }
    }

    /// <summary>
    /// Accepts versions from Sql2000Start through Sql2012End inclusive and throws
    /// NotSupportedException outside that range; a null serverInfo throws ArgumentNullException.
    /// The checks run from 2008 down, so the newest matching generation's table decides.
    /// </summary>
    public static bool IsDataTypeSupported(SqlDataType type, SqlServerVersionInfo serverInfo)
    {
        if (serverInfo == null)
            throw new ArgumentNullException("serverInfo");

        if (serverInfo.Version < SqlServerVersions.Sql2000Start || SqlServerVersions.Sql2012End < serverInfo.Version)
            throw new NotSupportedException(string.Format(SqlEntitiesSR.ServerVersionNotSupported, serverInfo.Version));

        CreatevalidStandartBuiltInTypes();

        if (serverInfo.Version >= SqlServerVersions.Sql2008Start)
            return validStandartBuiltInTypesSqlServer2008.ContainsKey(type);

        if (serverInfo.Version >= SqlServerVersions.Sql2005Start)
            return validStandartBuiltInTypesSqlServer2005.ContainsKey(type);

        return validStandartBuiltInTypes.ContainsKey(type);
    }

    /// <summary>
    /// Uses the same version gate and table choice as IsDataTypeSupported, but returns the mapped
    /// system type, or Unknown when the type is not listed. Example: SysName gives NVarChar on any
    /// supported version, while XML on a 2000 server gives Unknown.
    /// </summary>
    public static SqlDataType MapDataType(SqlDataType type, SqlServerVersionInfo serverInfo)
    {
        if (serverInfo == null)
            throw new ArgumentNullException("serverInfo");

        if (serverInfo.Version < SqlServerVersions.Sql2000Start || SqlServerVersions.Sql2012End < serverInfo.Version)
            throw new NotSupportedException(string.Format(SqlEntitiesSR.ServerVersionNotSupported, serverInfo.Version));

        CreatevalidStandartBuiltInTypes();

        SqlDataType systemType;
        if (serverInfo.Version >= SqlServerVersions.Sql2008Start)
        {
            if (!validStandartBuiltInTypesSqlServer2008.TryGetValue(type, out systemType))
                systemType = SqlDataType.Unknown;
        }
        else if (serverInfo.Version >= SqlServerVersions.Sql2005Start)
        {
            if (!validStandartBuiltInTypesSqlServer2005.TryGetValue(type, out systemType))
                systemType = SqlDataType.Unknown;
        }
        else
        {
            if (!validStandartBuiltInTypes.TryGetValue(type, out systemType))
                systemType = SqlDataType.Unknown;
        }
        return systemType;
    }
    #endregion
}
