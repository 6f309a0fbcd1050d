using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents Assembly metadata.
/// </summary>
public sealed class AssemblyEntity : SqlObjectBase
{
    
    private Nullable<bool> isVisible;
    
    private string clrName;
    
    private Nullable<ContainerKind> permissionSet;
    /// <summary>
    /// Gets a value specifying the type of the DbEntity.
    /// </summary>
    /// <value>A string value specifying the entity type.</value>
    public override string EntityType
    {
        get
        {
            return "Assembly";
        }
    }

    /// <summary>
    /// Gets required version of the server to support the current entity.
    /// </summary>
    /// <value>Version of the server.</value>
    protected override System.Version GetMinServerVersion()
    {
            return SqlServerVersions.Sql2005Start;
    }

    /// <summary>
    /// Gets Assembly CLR Name.
    /// </summary>
    public string ClrName
    {
        get
        {
            return this.GetPartValue<string>(this.clrName, "ClrName");
        }
        set
        {
            this.clrName = value;
        }
    }

    /// <summary>
    /// Determines whether is visible.
    /// </summary>
    public bool IsVisible
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.isVisible, "IsVisible");
        }
        set
        {
            this.isVisible = value;
        }
    }

    /// <summary>
    /// Gets permission set of Assembly.
    /// </summary>
    public ContainerKind PermissionSet
    {
        get
        {
            return this.GetPartValue<ContainerKind>(ref this.permissionSet, "PermissionSet");
        }
        set
        {
            this.permissionSet = value;
        }
    }

    protected internal override bool OverrideIsPartSupported(string partName)
    {
        switch (partName)
        {
            case "ClrName":
            case "IsVisible":
            case "PermissionSet":
                return true;
            default:
                return base.OverrideIsPartSupported(partName);
        }
    }

    protected internal override bool OverrideIsPartAvailable(string partName)
    {
        switch (partName)
        {
            case "ClrName":
                // A null name means not loaded, so an empty string still counts as available.
                return this.clrName != null;
            case "IsVisible":
                return this.isVisible.HasValue;
            case "PermissionSet":
                return this.permissionSet.HasValue;
            default:
                return base.OverrideIsPartAvailable(partName);
        }
    }

    protected internal override object OverrideGetPart(string partName)
    {
        switch (partName)
        {
            case "ClrName":
                return this.clrName;
            case "IsVisible":
                // Throws InvalidOperationException if IsVisible was not loaded; the same holds for
                // PermissionSet.
                return this.isVisible.Value;
            case "PermissionSet":
                return this.permissionSet.Value;
            default:
                return base.OverrideGetPart(partName);
        }
    }

}
