using System;
using System.Data.SqlTypes;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
/// <summary>
/// Represents strongly typed wrapper over SQL Server sequence objects.
/// </summary>
public sealed class Sequence : SchemaObject {
    /// <summary>
    /// Gets the value identifying a type of the entity.
    /// </summary>
    /// <returns> A String saving the value of the <see cref="Devart.DbEntities.IDbEntity.EntityType"/>
    /// property.</returns>
    public override string EntityType {
        get { return "Sequence"; }
    }

    /// <summary>
    /// Gets the minimum SQL Server version that supports sequences.
    /// </summary>
    /// <value>The <see cref="System.Version"/> value which represents the required SQL Server version.</value>
    protected override System.Version GetMinServerVersion() {
        // Sequences exist only from SQL Server 2012, so the entity as a whole is limited to that
        // version and later.
        return SqlServerVersions.Sql2012Start;
    }

    /// <summary>
    /// SqlDecimal is used because sequence bounds and values can exceed the range of Int64 when the
    /// sequence is declared as decimal or numeric.
    /// </summary>
    private SqlDecimal? _startValue;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>The first value returned by the sequence object.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public SqlDecimal StartValue {
        get { return GetPartValue(ref _startValue, "StartValue"); }
        set { _startValue = value; }
    }

    private SqlDecimal? _increment;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>The incremental value that the sequence object is to increment by.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public SqlDecimal Increment {
        get { return GetPartValue(ref _increment, "Increment"); }
        set { _increment = value; }
    }

    private SqlDecimal? _minValue;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>Minimum value the sequence object can generate.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public SqlDecimal MinValue {
        get { return GetPartValue(ref _minValue, "MinValue"); }
        set { _minValue = value; }
    }

    private SqlDecimal? _maxValue;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>Maximum value the sequence object can generate.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public SqlDecimal MaxValue {
        get { return GetPartValue(ref _maxValue, "MaxValue"); }
        set { _maxValue = value; }
    }

    private SqlDecimal? _curValue;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>Next value the sequence object can generate.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public SqlDecimal CurValue {
        get { return GetPartValue(ref _curValue, "CurValue"); }
        set { _curValue = value; }
    }

    private bool? _isCycling;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether the sequence object should continue to generate
    /// values after reaching either the maximum or minimum value.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Boolean IsCycling {
        get { return GetPartValue(ref _isCycling, "IsCycling"); }
        set { _isCycling = value; }
    }

    private bool? _isCached;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether values will be cached for performance.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Boolean IsCached {
        get { return GetPartValue(ref _isCached, "IsCached"); }
        set { _isCached = value; }
    }

    private int? _cacheSize;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>An Int32 value specifying the number of sequence values that will be cached at a time.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Int32 CacheSize {
        get { return GetPartValue(ref _cacheSize, "CacheSize"); }
        set { _cacheSize = value; }
    }

    private int? _precision;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>An Int32 value specifying the number of digital places that might result from the sequence operation.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Int32 Precision {
        get { return GetPartValue(ref _precision, "Precision"); }
        set { _precision = value; }
    }

    private bool? _isExhausted;

    /// <summary>
    /// Gets or sets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether a sequence object has returned a value
    /// defined by its maximum or minimum constant.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Boolean IsExhausted {
        get { return GetPartValue(ref _isExhausted, "IsExhausted"); }
        set { _isExhausted = value; }
    }

    /// <summary>
    /// Both IDs start at -1, meaning unknown; TypeRef cannot be resolved until both are
    /// non-negative.
    /// </summary>
    private int _referencingTypeID = -1;
    private int _backingTypeID = -1;
    private DataTypeBase _typeRef;
    /// <summary>
    /// Gets a reference to the data type of the current sequence object.
    /// </summary>
    /// <returns>A reference to the <see cref="DataTypeBase"/> object.</returns>
    /// <remarks><para>The property can be used in queries as a navigational attribute.</para></remarks>
    public DataTypeBase TypeRef {
        get {
            if (_typeRef != null)
                return _typeRef;
            // Without both IDs there is nothing to look the type up by, so this is reported as a
            // missing part rather than a missing type.
            if (_backingTypeID < 0 || _referencingTypeID < 0)
                throw new PartNotAvailableException("TypeRef", this);
            // Equal IDs mean the sequence uses a built-in scalar type, so the database's own type
            // list is skipped and only the parent's list is searched.
            bool isScalar = _backingTypeID == _referencingTypeID;
            SqlDatabase database = this.FindParent<SqlDatabase>("Database");
            IDbEntity typeEntity;
            IDbEntity parent;
            // For a user-defined type, the database's Types collection is tried first and the
            // result is cached on success.
            if (!isScalar && database.IsPartAvailable("Types")) {
                IDbEntityCollection databaseTypes = (IDbEntityCollection)database.GetPart("Types");
                typeEntity = databaseTypes.GetEntityByID(_referencingTypeID);
                if (typeEntity != null) {
                    _typeRef = (DataTypeBase)typeEntity;
                    return _typeRef;
                }
            }

            // Fallback: the database's parent is searched with the same referencing ID, which also
            // covers scalar types.
            parent = database.Parent;
            if (parent.IsPartAvailable("Types")) {
                IDbEntityCollection databaseTypes = (IDbEntityCollection)parent.GetPart("Types");
                typeEntity = databaseTypes.GetEntityByID(_referencingTypeID);
                if (typeEntity != null) {
                    _typeRef = (DataTypeBase)typeEntity;
                    return _typeRef;
                }
            }

            // Reached only when neither collection was loaded or neither held the ID.
            throw new DbEntityNotFoundException(_referencingTypeID, String.Format(SqlEntitiesSR.EntityNotFoundByID, "DataType", _referencingTypeID));
        }
        internal set {
            // A non-null type must carry a loaded, non-negative ID and system type ID so the pair
            // can be stored; passing null only clears the cache and leaves both IDs unchanged.
            if (value != null) {
                if (!value.IsPartAvailable("ID")) {
                    throw new InvalidOperationException(String.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
                }
                if (value.ID < 0) {
                    throw new InvalidOperationException(
                        String.Format(SqlEntitiesSR.TypeIDMustBeGreaterZero, value.ID));
                }
                if (value.GetSystemTypeId() < 0) {
                    throw new InvalidOperationException(
                        String.Format(SqlEntitiesSR.TypeIDMustBeGreaterZero, value.GetSystemTypeId()));
                }

                // The IDs are saved before caching so the type can be resolved again once the
                // cache is cleared by TypeCode or TypeId.
                _referencingTypeID = (int)value.ID;
                _backingTypeID = value.GetSystemTypeId();

            }
            _typeRef = value;
        }
    }

    /// <summary>
    /// Specifies an internal value of an entity ID of a scalar type used as a backing-value,
    /// while this entity is reference data type.
    /// </summary>
    internal int TypeCode
    {
        get { return _backingTypeID; }
        set
        {
            this._backingTypeID = value;
            this._typeRef = null;
        }
    }

    /// <summary>
    /// Specifies an internal value of an entity ID of the reference type,
    /// while this entity is reference data type.
    /// </summary>
    internal int TypeId
    {
        get { return _referencingTypeID; }
        set
        {
            this._referencingTypeID = value;
            this._typeRef = null;
        }
    }

    /// <summary>
    /// All sequence parts are supported without a version check, because GetMinServerVersion
    /// already limits the entity to 2012 and later.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string propertyName) {
        switch (propertyName) {
            case "StartValue":
            case "Increment":
            case "MinValue":
            case "MaxValue":
            case "CurValue":
            case "IsCycling":
            case "IsCached":
            case "CacheSize":
            case "Precision":
            case "IsExhausted":
                return true;
            default:
                return base.OverrideIsPartSupported(propertyName);
        }
    }
    protected internal override bool OverrideIsPartAvailable(string propertyName) {
        switch (propertyName) {
            case "StartValue":
                return _startValue != null;
            case "Increment":
                return _increment != null;
            case "MinValue":
                return _minValue != null;
            case "MaxValue":
                return _maxValue != null;
            case "CurValue":
                return _curValue != null;
            case "IsCycling":
                return _isCycling != null;
            case "IsCached":
                return _isCached != null;
            case "CacheSize":
                return _cacheSize != null;
            case "Precision":
                return _precision != null;
            case "IsExhausted":
                return _isExhausted != null;
            default:
                return base.OverrideIsPartAvailable(propertyName);
        }
    }
    /// <summary>
    /// Every part is nullable, so reading one that OverrideIsPartAvailable reports as unset throws.
    /// </summary>
    protected internal override object OverrideGetPart(string propertyName) {
        switch(propertyName) {
            case "StartValue" : return _startValue.Value;
            case "Increment" : return _increment.Value;
            case "MinValue" : return _minValue.Value;
            case "MaxValue" : return _maxValue.Value;
            case "CurValue" : return _curValue.Value;
            case "IsCycling" : return _isCycling.Value;
            case "IsCached" : return _isCached.Value;
            case "CacheSize" : return _cacheSize.Value;
            case "Precision" : return _precision.Value;
            case "IsExhausted" : return _isExhausted.Value;
            default:
                return base.OverrideGetPart(propertyName);
        }
    }
}
