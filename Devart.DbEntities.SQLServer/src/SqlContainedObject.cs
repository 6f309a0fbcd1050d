/*
 * Declares the base for objects held in a database outside any schema, and the file group entity
 * built on it. FileGroup stores each property in a nullable field and reads it back through
 * GetPartValue. Its part-name switches report a part as available only after its setter has run,
 * and they support the filestream flag and Guid only on 2005 and later servers.
 */
using System;

using Devart.DbEntities;

public abstract class SqlContainedObject : SqlObjectBase
{
    protected SqlContainedObject()
    {
    }
}

public sealed class FileGroup : SqlContainedObject
{
    #region Methods

    public override string EntityType
    {
        get { return "FileGroup"; }
    }
    #endregion

    #region Fields

    /// <summary>
    /// Nullable fields let "not loaded" differ from false or an empty Guid; OverrideIsPartAvailable
    /// reports HasValue for each.
    /// </summary>
    private bool? _isDefault;
    private bool? _isReadOnly;
    private bool? _isFilestreamGroup;
    private Guid? _guid;

    #endregion

    #region Properties

    public bool GetIsDefault()
    {
        return this.GetPartValue<bool>(ref _isDefault, "IsDefault");
    }

    internal void SetIsDefault(bool value)
    {
        _isDefault = value;
    }

    public bool GetIsReadOnly()
    {
        return this.GetPartValue<bool>(ref _isReadOnly, "IsReadOnly");
    }

    internal void SetIsReadOnly(bool value)
    {
        _isReadOnly = value;
    }

    public bool GetIsFilestreamGroup()
    {
        return this.GetPartValue<bool>(ref _isFilestreamGroup, "IsFilestreamGroup");
    }

    internal void SetIsFilestreamGroup(bool value)
    {
        _isFilestreamGroup = value;
    }

    public Guid GetGuid()
    {
        return this.GetPartValue<Guid>(ref _guid, "Guid");
    }

    internal void SetGuid(Guid value)
    {
        _guid = value;
    }

    #endregion

    #region Support Methods

    /// <summary>
    /// IsDefault and IsReadOnly are supported on every server, while IsFilestreamGroup and Guid
    /// depend on the version reported by GetServerInfo.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string name)
    {
        switch (name)
        {
            case "IsDefault":
            case "IsReadOnly":
                return true;

            case "IsFilestreamGroup":
            case "Guid":
                return SqlServerVersions.IsSql2005OrLater(GetServerInfo().Version);
        }
        return base.OverrideIsPartSupported(name);
    }

    protected internal override bool OverrideIsPartAvailable(string name)
    {
        switch (name)
        {
            case "IsDefault":
                return _isDefault.HasValue;

            case "IsReadOnly":
                return _isReadOnly.HasValue;

            case "IsFilestreamGroup":
                return _isFilestreamGroup.HasValue;

            case "Guid":
                return _guid.HasValue;
        }
        return base.OverrideIsPartAvailable(name);
    }

    /// <summary>
    /// Reads .Value, which throws InvalidOperationException for a part never set, so availability
    /// must be checked first.
    /// </summary>
    protected internal override object OverrideGetPart(string name)
    {
        switch (name)
        {
            case "IsDefault":
                return _isDefault.Value;

            case "IsReadOnly":
                return _isReadOnly.Value;

            case "IsFilestreamGroup":
                return _isFilestreamGroup.Value;

            case "Guid":
                return _guid.Value;
        }
        return base.OverrideGetPart(name);
    }
    #endregion
}
