/*
 * Holds metadata for a view: its definition text, a set of option and replication flags, and four
 * child collections (columns, indexes, triggers and statistics). Loaders fill the fields through
 * internal setters. Readers use public getters, or the IDbTableEntity interface for columns and
 * indexes, and each getter passes the backing field and a part name to GetPartValue. Three
 * part-name switches answer whether a part is known for the connected server's version, whether
 * its field has been filled, and what its value is; unknown names go to the base class.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents View metadata.
/// </summary>
public sealed class ViewEntity : SchemaObject, IDbTableEntity
{
    
    /// <summary>
    /// Each nullable field stays null until loaded; HasValue is what OverrideIsPartAvailable reports as
    /// availability for the matching part.
    /// </summary>
    private Nullable<bool> hasOpaqueMetadata;
    
    private Nullable<bool> withCheckOption;
    
    private Nullable<bool> isEncrypted;
    
    private Nullable<bool> isSchemaBound;
    
    private Nullable<bool> usesAnsiNulls;
    
    private Nullable<bool> usesQuotedIdentifier;
    
    private Nullable<bool> hasUncheckedAssemblyData;
    
    private Nullable<bool> usesDatabaseCollation;
    
    private Nullable<bool> isPublished;
    
    private Nullable<bool> isSchemaPublished;
    
    private Nullable<bool> isReplicated;
    
    private Nullable<bool> hasReplicationFilter;
    
    private Nullable<bool> isTrackedByCDC;
    
    /// <summary>
    /// Unlike the other flags, this field starts as false rather than null, so
    /// OverrideIsPartAvailable reports IsDateCorrelationView as available from construction, before
    /// any loader sets it.
    /// </summary>
    private Nullable<bool> isDateCorrelationView = false;
    
    /// <summary>
    /// The four child collections are kept as IDbEntityCollection references. Their availability is
    /// judged by IsEntityCollectionAvailable rather than by a null check.
    /// </summary>
    private IDbEntityCollection columns;
    
    private IDbEntityCollection indexes;
    
    private IDbEntityCollection triggers;
    
    private IDbEntityCollection statistics;

    /// <summary>
    /// Typed as object and internal, unlike the other fields. Availability is decided by
    /// IsPartValueAvailable rather than by a plain null test.
    /// </summary>
    internal object definition;

    /// <summary>
    /// Gets a value specifying the type of the DbEntity.
    /// </summary>
    /// <value>A string value specifying the entity type.</value>
    public override string EntityType
    {
        get
        {
            return "View";
        }
    }

    /// <summary>
    /// Gets Definition.
    /// </summary>
    public string Definition
    {
        get
        {
            // Reads through GetPartValue with object as the type argument and casts the result to
            // string; the internal setter stores only strings.
            return (string)this.GetPartValue<object>(this.definition, "Definition");
        }
        internal set
        {
            this.definition = value;
        }
    }

    /// <summary>
    /// Gets HasOpaqueMetadata.
    /// </summary>
    public bool HasOpaqueMetadata
    {
        get
        {
            // Every flag getter follows this pattern: it passes the nullable field by ref with its
            // part name, and that name must match a case in all three switches below.
            return this.GetPartValue<Boolean>(ref this.hasOpaqueMetadata, "HasOpaqueMetadata");
        }
        // Internal setters are how loaders fill a part. Once a value is assigned, the matching
        // HasValue check reports the part available.
        internal set
        {
            this.hasOpaqueMetadata = value;
        }
    }

    /// <summary>
    /// Determines whether is WithCheckOption.
    /// </summary>
    public bool WithCheckOption
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.withCheckOption, "WithCheckOption");
        }
        internal set
        {
            this.withCheckOption = value;
        }
    }

    /// <summary>
    /// Determines whether is IsEncrypted.
    /// </summary>
    public bool IsEncrypted
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.isEncrypted, "IsEncrypted");
        }
        internal set
        {
            this.isEncrypted = value;
        }
    }

    /// <summary>
    /// Determines whether is IsSchemaBound.
    /// </summary>
    public bool IsSchemaBound
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.isSchemaBound, "IsSchemaBound");
        }
        internal set
        {
            this.isSchemaBound = value;
        }
    }

    /// <summary>
    /// Determines whether is UsesAnsiNulls.
    /// </summary>
    public bool UsesAnsiNulls
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.usesAnsiNulls, "UsesAnsiNulls");
        }
        internal set
        {
            this.usesAnsiNulls = value;
        }
    }

    /// <summary>
    /// Determines whether is UsesQuotedIdentifier.
    /// </summary>
    public bool UsesQuotedIdentifier
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.usesQuotedIdentifier, "UsesQuotedIdentifier");
        }
        internal set
        {
            this.usesQuotedIdentifier = value;
        }
    }

    /// <summary>
    /// Determines whether is HasUncheckedAssemblyData.
    /// </summary>
    public bool HasUncheckedAssemblyData
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.hasUncheckedAssemblyData, "HasUncheckedAssemblyData");
        }
        internal set
        {
            this.hasUncheckedAssemblyData = value;
        }
    }

    /// <summary>
    /// Determines whether is UsesDatabaseCollation.
    /// </summary>
    public bool UsesDatabaseCollation
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.usesDatabaseCollation, "UsesDatabaseCollation");
        }
        internal set
        {
            this.usesDatabaseCollation = value;
        }
    }

    /// <summary>
    /// Determines whether is IsPublished.
    /// </summary>
    public bool IsPublished
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.isPublished, "IsPublished");
        }
        internal set
        {
            this.isPublished = value;
        }
    }

    /// <summary>
    /// Determines whether is IsSchemaPublished.
    /// </summary>
    public bool IsSchemaPublished
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.isSchemaPublished, "IsSchemaPublished");
        }
        internal set
        {
            this.isSchemaPublished = value;
        }
    }

    /// <summary>
    /// Determines whether is IsReplicated.
    /// </summary>
    public bool IsReplicated
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.isReplicated, "IsReplicated");
        }
        internal set
        {
            this.isReplicated = value;
        }
    }

    /// <summary>
    /// Determines whether is HasReplicationFilter.
    /// </summary>
    public bool HasReplicationFilter
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.hasReplicationFilter, "HasReplicationFilter");
        }
        internal set
        {
            this.hasReplicationFilter = value;
        }
    }

    /// <summary>
    /// Determines whether is IsTrackedByCDC.
    /// </summary>
    public bool IsTrackedByCDC
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.isTrackedByCDC, "IsTrackedByCDC");
        }
        internal set
        {
            this.isTrackedByCDC = value;
        }
    }

    /// <summary>
    /// Determines whether is date correlation view.
    /// </summary>
    public bool IsDateCorrelationView
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.isDateCorrelationView, "IsDateCorrelationView");
        }
        internal set
        {
            this.isDateCorrelationView = value;
        }
    }

    /// <summary>
    /// Explicit interface implementation: columns can be read only through IDbTableEntity, while
    /// the internal Columns property below is write-only for loaders.
    /// </summary>
    IDbEntityCollection IDbTableEntity.Columns
    {
        get
        {
            return this.GetPartValue<IDbEntityCollection>(this.columns, "Columns");
        }
    }

    internal IDbEntityCollection Columns
    {
        set
        {
            this.columns = value;
        }
    }

    /// <summary>
    /// Same split as Columns: the interface getter reads, and the internal property below only
    /// writes.
    /// </summary>
    IDbEntityCollection IDbTableEntity.Indexes
    {
        get
        {
            return this.GetPartValue<IDbEntityCollection>(this.indexes, "Indexes");
        }
    }

    internal IDbEntityCollection Indexes
    {
        set
        {
            this.indexes = value;
        }
    }


    /// <summary>
    /// Gets Triggers.
    /// </summary>
    public IDbEntityCollection Triggers
    {
        // Unlike Columns and Indexes, Triggers and Statistics are public properties with both a
        // getter and an internal setter.
        get
        {
            return this.GetPartValue<IDbEntityCollection>(this.triggers, "Triggers");
        }
        internal set
        {
            this.triggers = value;
        }
    }


    /// <summary>
    /// Gets Statistics.
    /// </summary>
    public IDbEntityCollection Statistics
    {
        get
        {
            return this.GetPartValue<IDbEntityCollection>(this.statistics, "Statistics");
        }
        internal set
        {
            this.statistics = value;
        }
    }


    /// <summary>
    /// Answers whether a part name belongs to a view on the connected server. GetServerInfo is
    /// consulted only for the version-gated names, on each call, and any name not listed goes to
    /// the base class.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string partName)
    {
        switch (partName)
        {
            // Names are matched as exact strings, so a part name must be spelled identically here,
            // in the two switches below and in the getter that passes it.
            case "Definition":
            case "HasOpaqueMetadata":
            case "WithCheckOption":
            case "IsEncrypted":
            case "IsSchemaBound":
            case "UsesAnsiNulls":
            case "UsesDatabaseCollation":
            case "UsesQuotedIdentifier":
            case "IsPublished":
            case "IsSchemaPublished":
            case "IsReplicated":
            case "HasReplicationFilter":
            case "Columns":
            case "Indexes":
            case "Triggers":
            case "Statistics":
                return true;
            case "HasUncheckedAssemblyData":
            case "IsDateCorrelationView":
                return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);
            case "IsTrackedByCDC":
                return SqlServerVersions.IsSql2008OrLater(this.GetServerInfo().Version);
            default:
                return base.OverrideIsPartSupported(partName);
        }
    }

    /// <summary>
    /// A part counts as available once its field has been filled. Flags use HasValue, the
    /// definition uses IsPartValueAvailable, and the four collections use
    /// IsEntityCollectionAvailable. Version support is not rechecked here.
    /// </summary>
    protected internal override bool OverrideIsPartAvailable(string partName)
    {
        switch (partName)
        {
            case "Definition":
                return this.IsPartValueAvailable(this.definition, partName);
            case "HasOpaqueMetadata":
                return this.hasOpaqueMetadata.HasValue;
            case "WithCheckOption":
                return this.withCheckOption.HasValue;
            case "IsEncrypted":
                return this.isEncrypted.HasValue;
            case "IsSchemaBound":
                return this.isSchemaBound.HasValue;
            case "UsesAnsiNulls":
                return this.usesAnsiNulls.HasValue;
            case "UsesDatabaseCollation":
                return this.usesDatabaseCollation.HasValue;
            case "UsesQuotedIdentifier":
                return this.usesQuotedIdentifier.HasValue;
            case "IsPublished":
                return this.isPublished.HasValue;
            case "IsSchemaPublished":
                return this.isSchemaPublished.HasValue;
            case "IsReplicated":
                return this.isReplicated.HasValue;
            case "HasReplicationFilter":
                return this.hasReplicationFilter.HasValue;
            case "HasUncheckedAssemblyData":
                return this.hasUncheckedAssemblyData.HasValue;
            case "IsTrackedByCDC":
                return this.isTrackedByCDC.HasValue;
            case "IsDateCorrelationView":
                return this.isDateCorrelationView.HasValue;
            case "Columns":
                return this.IsEntityCollectionAvailable(this.columns);
            case "Indexes":
                return this.IsEntityCollectionAvailable(this.indexes);
            case "Statistics":
                return this.IsEntityCollectionAvailable(this.statistics);
            case "Triggers":
                return this.IsEntityCollectionAvailable(this.triggers);
            default:
                return base.OverrideIsPartAvailable(partName);
        }
    }

    /// <summary>
    /// Returns the value boxed as object. Flag cases use .Value, which throws
    /// InvalidOperationException while the field is still null, so they rely on availability having
    /// been checked first.
    /// </summary>
    protected internal override object OverrideGetPart(string partName)
    {
        switch (partName)
        {
            // Definition goes back through the public getter, which calls GetPartValue, instead of
            // returning the field directly.
            case "Definition":
                return this.Definition;
            case "HasOpaqueMetadata":
                return this.hasOpaqueMetadata.Value;
            case "WithCheckOption":
                return this.withCheckOption.Value;
            case "IsEncrypted":
                return this.isEncrypted.Value;
            case "IsSchemaBound":
                return this.isSchemaBound.Value;
            case "UsesAnsiNulls":
                return this.usesAnsiNulls.Value;
            case "UsesDatabaseCollation":
                return this.usesDatabaseCollation.Value;
            case "UsesQuotedIdentifier":
                return this.usesQuotedIdentifier.Value;
            case "IsPublished":
                return this.isPublished.Value;
            case "IsSchemaPublished":
                return this.isSchemaPublished.Value;
            case "IsReplicated":
                return this.isReplicated.Value;
            case "HasReplicationFilter":
                return this.hasReplicationFilter.Value;
            case "HasUncheckedAssemblyData":
                return this.hasUncheckedAssemblyData.Value;
            case "IsTrackedByCDC":
                return this.isTrackedByCDC.Value;
            case "IsDateCorrelationView":
                return this.isDateCorrelationView.Value;
            // Columns and Indexes return the stored fields as they are, while Statistics and
            // Triggers are returned through GetPartValue, as their public getters do.
            case "Columns":
                return this.columns;
            case "Indexes":
                return this.indexes;
            case "Statistics":
                return this.GetPartValue<IDbEntityCollection>(this.statistics, "Statistics");
            case "Triggers":
                return this.GetPartValue<IDbEntityCollection>(this.triggers, "Triggers");
            default:
                return base.OverrideGetPart(partName);
        }
    }

}
