/*
 * Holds metadata for an XML index on top of the SqlIndex base: the index type, padding, fill
 * factor, lock options, and a link from a secondary index to its primary one. Values are filled
 * through internal setters and read through getters that pass the nullable field and part name to
 * GetPartValue. The three part-name switches at the end report support, availability and value for
 * the five parts listed and defer other names to the base class. The primary-index link is stored
 * as an ID and resolved lazily among the parent's Indexes, and the result is cached until the ID
 * changes.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents XmlIndex metadata.
/// </summary>
public sealed class XmlIndexEntity : SqlIndex
{
    
    /// <summary>
    /// Null until loaded. Its value also decides IsPrimary and IsSecondary.
    /// </summary>
    private Nullable<SourceKind> type;
    
    private Nullable<bool> isPadded;
    
    private Nullable<int> fillFactor;
    
    private Nullable<bool> allowRowLocks;
    
    private Nullable<bool> allowPageLocks;
    
    private XmlIndexEntity primaryIndex;

    /// <summary>
    /// -1 means no primary-index reference has been loaded; any other value is looked up by ID in
    /// the parent's Indexes part.
    /// </summary>
    private int primaryIndexId = -1;
    
    /// <summary>
    /// Gets a value specifying the type of the DbEntity.
    /// </summary>
    /// <value>A string value specifying the entity type.</value>
    public override string EntityType
    {
        get
        {
            return "XmlIndex";
        }
    }

    /// <summary>
    /// Gets required version of the server to support the current entity.
    /// </summary>
    /// <value>Version of the server.</value>
    protected override System.Version GetMinServerVersion()
    {
            // Requires at least 9.0.0.0.
            return SqlServerVersions.Sql2005Start;
    }

    /// <summary>
    /// Gets XML index type.
    /// </summary>
    public SourceKind Type
    {
        get
        {
            return this.GetPartValue<SourceKind>(ref this.type, "Type");
        }
        internal set
        {
            this.type = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the current index is primary.
    /// </summary>
    public bool IsPrimary
    {
        get
        {
            // An index whose Type equals SourceKind.Unknown is treated as primary. This goes
            // through the Type getter, so it depends on the Type part being loaded.
            return this.Type == SourceKind.Unknown;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the current index is secondary.
    /// </summary>
    public bool IsSecondary
    {
        get
        {
            // Always the opposite of IsPrimary.
            return this.Type != SourceKind.Unknown;
        }
    }

    /// <summary>
    /// Determines whether is padded.
    /// </summary>
    public bool IsPadded
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.isPadded, "IsPadded");
        }
        internal set
        {
            this.isPadded = value;
        }
    }

    /// <summary>
    /// Gets FillFactor.
    /// </summary>
    public int FillFactor
    {
        get
        {
            return this.GetPartValue<Int32>(ref this.fillFactor, "FillFactor");
        }
        internal set
        {
            this.fillFactor = value;
        }
    }

    /// <summary>
    /// Determines whether is AllowRowLocks.
    /// </summary>
    public bool AllowRowLocks
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.allowRowLocks, "AllowRowLocks");
        }
        internal set
        {
            this.allowRowLocks = value;
        }
    }

    /// <summary>
    /// Determines whether is AllowPageLocks.
    /// </summary>
    public bool AllowPageLocks
    {
        get
        {
            return this.GetPartValue<Boolean>(ref this.allowPageLocks, "AllowPageLocks");
        }
        internal set
        {
            this.allowPageLocks = value;
        }
    }


    /// <summary>
    /// Gets primary index for the current XML index.
    /// </summary>
    public XmlIndexEntity PrimaryIndex
    {
        get
        {
            // A primary index is its own primary, so no lookup is needed. For a secondary index, a
            // cached entity is returned next.
            if (this.IsPrimary)
                return this;
            if (this.primaryIndex != null)
                return this.primaryIndex;
            // An unloaded ID (-1) is reported under the part name PrimaryIndexRef.
            if (this.primaryIndexId < 0)
                throw new PartNotAvailableException("PrimaryIndexRef", this);
            // With primaryIndexId 2, the parent's Indexes part is searched for ID 2. No match
            // throws DbEntityNotFoundException carrying 2. A match is cast to XmlIndexEntity,
            // which throws InvalidCastException if that ID belongs to another kind of entity, and
            // is then cached.
            IDbEntity parent = this.Parent;
            IDbEntityCollection indexes = (IDbEntityCollection)parent.GetPart("Indexes");
            IDbEntity index = indexes.GetEntityByID(this.primaryIndexId);
            if (index == null)
                throw new DbEntityNotFoundException(this.primaryIndexId, string.Format(SqlEntitiesSR.EntityNotFoundByID, "Index", this.primaryIndexId));
            this.primaryIndex = (XmlIndexEntity)index;
            return this.primaryIndex;
        }
        internal set
        {
            // The assigned index must have an ID available so the reference can be resolved again
            // later. Assigning null clears only the cache and leaves primaryIndexId unchanged.
            if (value != null)
            {
                if (!value.IsPartAvailable("ID"))
                    throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
                this.primaryIndexId = (int)value.ID;
            }
            this.primaryIndex = value;
        }
    }

    internal int PrimaryIndexId
    {
        get
        {
            return this.primaryIndexId;
        }
        // Setting the ID drops any cached primary index, so the next PrimaryIndex read resolves
        // against the new ID.
        set
        {
            this.primaryIndexId = value;
            this.primaryIndex = null;
        }
    }

    protected internal override bool OverrideIsPartSupported(string partName)
    {
        switch (partName)
        {
            case "Type":
            case "IsPadded":
            case "FillFactor":
            case "AllowRowLocks":
            case "AllowPageLocks":
                return true;
            default:
                return base.OverrideIsPartSupported(partName);
        }
    }

    protected internal override bool OverrideIsPartAvailable(string partName)
    {
        switch (partName)
        {
            case "Type":
                return this.type.HasValue;
            case "IsPadded":
                return this.isPadded.HasValue;
            case "FillFactor":
                return this.fillFactor.HasValue;
            case "AllowRowLocks":
                return this.allowRowLocks.HasValue;
            case "AllowPageLocks":
                return this.allowPageLocks.HasValue;
            default:
                return base.OverrideIsPartAvailable(partName);
        }
    }

    /// <summary>
    /// Each case unwraps a nullable with .Value, which throws InvalidOperationException if the part
    /// has not been filled, so these cases rely on a prior availability check.
    /// </summary>
    protected internal override object OverrideGetPart(string partName)
    {
        switch (partName)
        {
            case "Type":
                return this.type.Value;
            case "IsPadded":
                return this.isPadded.Value;
            case "FillFactor":
                return this.fillFactor.Value;
            case "AllowRowLocks":
                return this.allowRowLocks.Value;
            case "AllowPageLocks":
                return this.allowPageLocks.Value;
            default:
                return base.OverrideGetPart(partName);
        }
    }

}
