/*
 * Provides the common part-based base for SQL Server entities, plus three partition-related
 * entities. SqlObjectBase holds a shipped flag, dates, owner, extended properties, permissions and
 * an entity id; value types are kept as nullables and references as possibly-null fields, and the
 * three Override switches answer support, availability and value for each part name.
 * TablePartition adds an ordinal, a compression setting and id/reference pairs for its table and
 * index: setting an id drops the cached reference, and setting a reference copies its ID.
 * PartitionFunction and PartitionScheme raise the minimum server version to 2005, and
 * PartitionScheme keeps a function id under the same cache-clearing rule.
 */
#region Imports

using System;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

#endregion

public abstract class SqlObjectBase : ServerEntity, ISupportExtendedProperties, IHasPermissions
{
    #region Fields

    /// <summary>
    /// Nullable so that "not loaded" differs from false; OverrideIsPartAvailable reports HasValue for this
    /// part.
    /// </summary>
    private bool? _isSystemObject;
    private DateTime? _createDate;
    private DateTime? _modifyDate;
    /// <summary>
    /// Reference-type parts use null as not loaded, so availability of Owner, ExtendedProperties
    /// and Permissions is a null test.
    /// </summary>
    private IPrincipal _owner;
    private IDbEntityCollection _extendedProperties;
    private IDbEntityCollection _permissions;

    #endregion

    #region Properties

    #region IsMsShipped

    public bool GetIsMsShipped()
    {
        // The part name must match the case labels in IsPartSupported, OverrideIsPartAvailable and
        // GetPart, or the lookup falls through to the base class.
        return this.GetPartValue<bool>(ref _isSystemObject, "IsMsShipped");
    }

    internal void SetIsMsShipped(bool value)
    {
        _isSystemObject = value;
    }

    #endregion

    #region CreateDate

    public DateTime GetCreateDate()
    {
        return this.GetPartValue<DateTime>(ref _createDate, "CreateDate");
    }

    internal void SetCreateDate(DateTime value)
    {
        _createDate = value;
    }

    #endregion

    #region ModifyDate

    public DateTime GetModifyDate()
    {
        return this.GetPartValue<DateTime>(ref _modifyDate, "ModifyDate");
    }

    internal void SetModifyDate(DateTime value)
    {
        _modifyDate = value;
    }

    #endregion

    #region Owner

    /// <summary>
    /// Uses the GetPartValue overload that takes the field by value rather than by ref, since a
    /// reference field needs no nullable wrapper.
    /// </summary>
    public IPrincipal GetOwner()
    {
        return this.GetPartValue<IPrincipal>(_owner, "Owner");
    }

    internal void SetOwner(IPrincipal value)
    {
        _owner = value;
    }

    #endregion

    #region ExtendedProperties

    public IDbEntityCollection GetExtendedProperties()
    {
        return this.GetPartValue<IDbEntityCollection>(_extendedProperties, "ExtendedProperties");
    }

    /// <summary>
    /// Explicit interface member that routes to GetExtendedProperties, so callers through the
    /// interface get the same part handling.
    /// </summary>
    IDbEntityCollection ISupportExtendedProperties.ExtendedProperties
    {
        get { return GetExtendedProperties(); }
    }

    internal void SetExtendedProperties(IDbEntityCollection value)
    {
        _extendedProperties = value;
    }

    #endregion

    #region Permissions

    public IDbEntityCollection GetPermissions()
    {
        return this.GetPartValue<IDbEntityCollection>(_permissions, "Permissions");
    }

    IDbEntityCollection IHasPermissions.Permissions
    {
        get { return GetPermissions(); }
    }

    /// <summary>
    /// Public unlike the other setters so it implements IHasPermissions.SetPermissions and outside
    /// callers can assign permissions.
    /// </summary>
    public void SetPermissions(IDbEntityCollection value)
    {
        _permissions = value;
    }


    #endregion

    #region Owner

    /// <summary>
    /// Virtual so subclasses can turn off the Owner part: OverrideIsPartSupported returns this
    /// value for "Owner".
    /// </summary>
    public virtual bool IsScriptable
    {
        get { return true; }
    }

    #endregion

    internal int GetEntityId()
    {
        return _entityId;
    }

    internal void SetEntityId(int value)
    {
        _entityId = value;
    }

    /// <summary>
    /// -1 until SetEntityId runs.
    /// </summary>
    private int _entityId = -1;

    #endregion

    #region Support Methods

    /// <summary>
    /// Owner is the only part here whose support depends on the instance; the other listed parts
    /// are always supported, and unknown names go to the base class.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string name)
    {
        switch (name)
        {
            case "IsMsShipped":
            case "CreateDate":
            case "ModifyDate":
            case "ExtendedProperties":
            case "Permissions":
                return true;

            case "Owner":
                return IsScriptable;

            default:
                return base.OverrideIsPartSupported(name);
        }
    }

    protected internal override bool OverrideIsPartAvailable(string name)
    {
        switch (name)
        {
            case "IsMsShipped":
                return _isSystemObject.HasValue;

            case "CreateDate":
                return _createDate.HasValue;

            case "ModifyDate":
                return _modifyDate.HasValue;

            case "ExtendedProperties":
                return _extendedProperties != null;

            case "Permissions":
                return _permissions != null;

            case "Owner":
                return _owner != null;
        }
        return base.OverrideIsPartAvailable(name);
    }

    /// <summary>
    /// Call only after OverrideIsPartAvailable returns true: .Value on an unset nullable throws
    /// InvalidOperationException.
    /// </summary>
    protected internal override object OverrideGetPart(string name)
    {
        switch (name)
        {
            case "IsMsShipped":
                return _isSystemObject.Value;

            case "CreateDate":
                return _createDate.Value;

            case "ModifyDate":
                return _modifyDate.Value;

            case "ExtendedProperties":
                return _extendedProperties;

            case "Owner":
                return _owner;

            case "Permissions":
                return _permissions;
        }
        return base.OverrideGetPart(name);
    }

    #endregion
}

public sealed class TablePartition : SqlObjectBase
{
    #region Fields

    /// <summary>
    /// Cached table and index references, each paired with an id field; the Set…Id setters clear
    /// the matching reference so it cannot disagree with the new id.
    /// </summary>
    private IDbTableEntity _objectRef;
    private SqlIndex _indexRef;
    private int? _ordinal;
    private SourceRole? _dataCompression;

    #endregion

    #region Methods

    public override string EntityType
    {
        get { return "Partition"; }
    }

    /// <summary>
    /// Partitions need SQL Server 2005 or later; the DataCompression part further requires 2008.
    /// </summary>
    protected override Version GetMinServerVersion()
    {
        return SqlServerVersions.Sql2005Start;
    }
    #endregion

    #region Properties

    public int GetOrdinal()
    {
        return this.GetPartValue<int>(ref _ordinal, "Ordinal");
    }

    internal void SetOrdinal(int value)
    {
        _ordinal = value;
    }

    public SourceRole GetDataCompression()
    {
        return this.GetPartValue<SourceRole>(ref _dataCompression, "DataCompression");
    }

    internal void SetDataCompression(SourceRole value)
    {
        _dataCompression = value;
    }

    #region ObjectRef

    public IDbTableEntity GetTable()
    {
        if (_objectRef != null)
            return _objectRef;

        if (_tableID < 0)
            throw new PartNotAvailableException("ObjectRef", this);

        throw new NotImplementedException("Table/View search is not implemented.");
    }

    /// <summary>
    /// Requires the table's ID part to be loaded and copies that ID into _tableID. Passing null
    /// clears the reference but keeps the stored id.
    /// </summary>
    internal void SetTable(IDbTableEntity value)
    {
        if (value != null)
        {
            if (!((IDbEntity)value).IsPartAvailable("ID"))
                throw new InvalidOperationException(
                    string.Format(SqlEntitiesSR.EntityMustHaveID, ((IDbEntity)value).EntityType));

            _tableID = (int)((IDbEntity)value).ID;
        }

        _objectRef = value;
    }

    internal int GetTableId()
    {
        return _tableID;
    }

    internal void SetTableId(int value)
    {
        _tableID = value;
        _objectRef = null;
    }

    private int _tableID = -1;

    #endregion

    #region IndexRef

    public SqlIndex GetIndex()
    {
        if (_indexRef != null)
            return _indexRef;

        if (_indexID < 0)
            throw new PartNotAvailableException("IndexRef", this);

        throw new NotImplementedException("Index search is not implemented.");
    }

    /// <summary>
    /// Follows the same rule as SetTable: the ID must be loaded, and passing null keeps _indexID.
    /// </summary>
    internal void SetIndex(SqlIndex value)
    {
        if (value != null)
        {
            if (!((IDbEntity)value).IsPartAvailable("ID"))
                throw new InvalidOperationException(
                    string.Format(SqlEntitiesSR.EntityMustHaveID, ((IDbEntity)value).EntityType));

            _indexID = (int)((IDbEntity)value).ID;
        }

        _indexRef = value;
    }

    internal int GetIndexId()
    {
        return _indexID;
    }

    internal void SetIndexId(int value)
    {
        _indexID = value;
        _indexRef = null;
    }

    private int _indexID = -1;

    #endregion

    #endregion

    #region Support Methods

    /// <summary>
    /// Ordinal is always supported; DataCompression is supported only when GetServerInfo reports
    /// 2008 or later.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string name)
    {
        switch (name)
        {
            case "Ordinal":
                return true;

            case "DataCompression":
                return SqlServerVersions.IsSql2008OrLater(GetServerInfo().Version);
        }
        return base.OverrideIsPartSupported(name);
    }

    protected internal override bool OverrideIsPartAvailable(string name)
    {
        switch (name)
        {
            case "Ordinal":
                return _ordinal.HasValue;

            case "DataCompression":
                return _dataCompression.HasValue;
        }
        return base.OverrideIsPartAvailable(name);
    }

    protected internal override object OverrideGetPart(string name)
    {
        switch (name)
        {
            case "Ordinal":
                return _ordinal.Value;

            case "DataCompression":
                return _dataCompression.Value;
        }
        return base.OverrideGetPart(name);
    }

    #endregion
}

public sealed class PartitionFunction : SqlObjectBase
{
    #region Methods

    public override string EntityType
    {
        get { return "PartitionFunction"; }
    }

    protected override Version GetMinServerVersion()
    {
        return SqlServerVersions.Sql2005Start;
    }
    #endregion
}

public sealed class PartitionScheme : SqlContainedObject
{
    #region Methods

    public override string EntityType
    {
        get { return "PartitionScheme"; }
    }

    protected override Version GetMinServerVersion()
    {
        return SqlServerVersions.Sql2005Start;
    }
    #endregion

    #region Fields

    private PartitionFunction _partitionFunction = null;

    #endregion

    #region Properties

    internal int GetFunctionId()
    {
        return _partitionFunctionID;
    }

    /// <summary>
    /// Clears the cached function so it cannot disagree with the new id; -1 in _partitionFunctionID
    /// means no function.
    /// </summary>
    internal void SetFunctionId(int value)
    {
        _partitionFunctionID = value;
        _partitionFunction = null;
    }

    private int _partitionFunctionID = -1;

    #endregion
}
