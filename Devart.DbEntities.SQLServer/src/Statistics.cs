using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents strongly typed wrapper over SQL Server statistics entity.
/// </summary>
public sealed class Statistics : ServerEntity {

    /// <summary>
    /// Gets the value identifying a type of the entity.
    /// </summary>
    /// <returns> A String saving the value of the <see cref="Devart.DbEntities.IDbEntity.EntityType"/>
    /// property.</returns>
    public override string EntityType {
        get { return "Statistics"; }
    }

    /// <summary>
    /// Defaults to 100 and is never null, so SampleValue and SampleKind always count as available
    /// without a load.
    /// </summary>
    private long _sampleValue = 100L;

    /// <summary>
    /// Gets the number of rows uptake of the current statistics object.
    /// </summary>
    /// <returns>An Int64 value specifying the number of rows sampled.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Int64 SampleValue {
        get { return _sampleValue; }
        internal set {
            // Negative samples are refused; 0 is accepted.
            if (value < 0)
                throw new System.ArgumentException("The sample value must not be negative.");
            _sampleValue = value;
        }
    }

    private ActivationMode _sampleKind;

    /// <summary>
    /// Gets the type of the uptake of the current statistics object.
    /// </summary>
    /// <returns>A <see cref="ActivationMode"/> object specifying the kind of the sample.</returns>
    /// <remarks><para>The property can be used in queries as an underlined compound attribute.</para></remarks>
    public ActivationMode SampleKind {
        get { return _sampleKind; }
        internal set { _sampleKind = value; }
    }

    private Boolean? _noRecompute;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether SQL Server should automatically recompute statistics.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Boolean NoRecompute {
        get { return GetPartValue(ref _noRecompute, "NoRecompute"); }
        internal set { _noRecompute = value; }
    }

    private Boolean? _hasFilter;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether the query optimizer has applied a predicate to
    /// the current index to perform a filtered index scan.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute
    /// available for SQL Server 2008 and higher.</para></remarks>
    public Boolean HasFilter {
        get { return GetPartValue(ref _hasFilter, "HasFilter"); }
        internal set { _hasFilter = value; }
    }

    private String _filter;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A String value containing the predicate that defines which rows were included in the filtered index.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute
    /// available for SQL Server 2008 and higher.</para></remarks>
    public String Filter {
        get { return GetPartValue(_filter, "Filter"); }
        internal set { _filter = value; }
    }

    private IDbEntityCollection _columns;

    /// <summary>
    /// Gets a collection of columns that are sampled.
    /// </summary>
    /// <returns>A reference to the <see cref="IDbEntityCollection"/> object.</returns>
    /// <remarks><para>The property can be used in queries as a recursive navigational attribute.</para></remarks>
    public IDbEntityCollection Columns {
        get { return GetPartValue(_columns, "Columns"); }
        internal set { _columns = value; }
    }

    /// <summary>
    /// Indicates whether a specified property is available in the current SQL Server database version.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string propertyName) {
        // HasFilter and Filter need SQL Server 2008 or later; the other parts are supported on
        // every version.
        switch (propertyName) {
            case "SampleValue":
            case "SampleKind":
            case "NoRecompute":
            case "Columns":
                return true;
            case "HasFilter":
            case "Filter":
                return SqlServerVersions.IsSql2008OrLater(this.GetServerInfo().Version);
            default:
                return base.OverrideIsPartSupported(propertyName);
        }
    }

    /// <summary>
    /// Determines whether a specified property is not empty.
    /// </summary>
    protected internal override bool OverrideIsPartAvailable(string propertyName) {
        switch (propertyName) {
            case "SampleValue":
                return true;
            case "SampleKind":
                return true;
            case "NoRecompute":
                return _noRecompute != null;
            case "HasFilter":
                return _hasFilter != null;
            case "Filter":
                return _filter != null;
            case "Columns":
                return _columns != null;
            default:
                return base.OverrideIsPartAvailable(propertyName);
        }
    }
    /// <summary>
    /// The Boolean casts throw when the nullable fields are unset, so OverrideIsPartAvailable must be
    /// checked first; Columns still goes through GetPartValue.
    /// </summary>
    protected internal override object OverrideGetPart(string propertyName) {
        switch (propertyName) {
            case "SampleValue": return (Int64)_sampleValue;
            case "SampleKind": return (ActivationMode)_sampleKind;
            case "NoRecompute": return (Boolean)_noRecompute;
            case "HasFilter": return (Boolean)_hasFilter;
            case "Filter": return _filter;
            case "Columns": return (IDbEntityCollection)GetPartValue(_columns, "Columns");
            default:
                return base.OverrideGetPart(propertyName);
        }
    }
}
