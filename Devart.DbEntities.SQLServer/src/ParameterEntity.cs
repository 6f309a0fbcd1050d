using System;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents strongly typed wrapper over SQL Server parameters.
/// </summary>
public sealed class ParameterEntity : SqlObjectBase {
    /// <summary>
    /// Gets the value identifying a type of the entity.
    /// </summary>
    /// <returns> A String saving the value of the <see cref="Devart.DbEntities.IDbEntity.EntityType"/>
    /// property.</returns>
    public override string EntityType {
        get { return "Parameter"; }
    }

    /// <summary>
    /// Null means not loaded; GetPartValue decides what a read returns before a value is set, and
    /// OverrideIsPartAvailable reports availability from this being non-null.
    /// </summary>
    private Int64? _maxLength;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Long value specifying a length in bytes of the parameter.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Int64 MaxLength {
        get { return GetPartValue(ref _maxLength, "MaxLength"); }
        internal set { _maxLength = value; }
    }

    private Int32? _precision;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>An Int32 value specifying the total number of digits that comprise
    /// the maximum possible parameter value.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Int32 Precision {
        get { return GetPartValue(ref _precision, "Precision"); }
        internal set { _precision = value; }
    }

    private Int32? _scale;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>An Int32 value specifying the number of digits after the decimal
    /// point for the maximum possible parameter value.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Int32 Scale {
        get { return GetPartValue(ref _scale, "Scale"); }
        internal set { _scale = value; }
    }

    private Boolean? _isOutput;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether a parameter is the output one.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Boolean IsOutput {
        get { return GetPartValue(ref _isOutput, "IsOutput"); }
        internal set { _isOutput = value; }
    }

    private Boolean? _isCursorRef;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether a parameter type is a cursor.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute available for SQL Server 2005 and higher.</para></remarks>
    public Boolean IsCursorRef {
        get { return GetPartValue(ref _isCursorRef, "IsCursorRef"); }
        internal set { _isCursorRef = value; }
    }

    private Boolean? _isXmlDocument;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns> A Boolean value specifying whether the parameter content must be a valid XML document.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute available for SQL Server 2005 and higher.</para></remarks>
    public Boolean IsXmlDocument {
        get { return GetPartValue(ref _isXmlDocument, "IsXmlDocument"); }
        internal set { _isXmlDocument = value; }
    }

    private Boolean? _isReadOnly;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether a parameter is read-only.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute supported in SQL Server 2008 and higher.</para></remarks>
    public Boolean IsReadOnly {
        get { return GetPartValue(ref _isReadOnly, "IsReadOnly"); }
        internal set { _isReadOnly = value; }
    }

    private DataTypeBase _typeRef;

    /// <summary>
    /// Gets a reference to the data type of the current parameter.
    /// </summary>
    /// <returns>A reference to the <see cref="DataTypeBase"/> object.</returns>
    /// <remarks><para>The property can be used in queries as a navigational attribute.</para></remarks>
    public DataTypeBase TypeRef {
        get { return GetPartValue(_typeRef, "TypeRef"); }
        internal set { _typeRef = value; }
    }

    private SqlXmlSchemaCollection _xmlSchemaCollectionRef;

    /// <summary>
    /// Gets a reference to the XML schema collection which defines the current XML parameter types.
    /// </summary>
    /// <returns>A reference to the <see cref="SqlXmlSchemaCollection"/> object.</returns>
    /// <remarks><para>The property can be used in queries as a navigational attribute available for SQL Server 2005 and higher.</para></remarks>
    public SqlXmlSchemaCollection XmlSchemaCollectionRef {
        get { return GetPartValue(_xmlSchemaCollectionRef, "XmlSchemaCollectionRef"); }
        internal set { _xmlSchemaCollectionRef = value; }
    }

    /// <summary>
    /// Setting the ordinal drops any cached type reference, so a parameter moved to another
    /// position never keeps the type resolved for its old one.
    /// </summary>
    internal int Ordinal
    {
        get { return _ordinal; }
        set
        {
            this._ordinal = value;
            this._typeRef = null;
        }
    }
    /// <summary>
    /// -1 marks a parameter whose position has not been assigned.
    /// </summary>
    private int _ordinal = -1;

    /// <summary>
    /// Like Ordinal, changing the result ordinal clears the cached TypeRef.
    /// </summary>
    internal int ResultOrdinal
    {
        get { return _resultOrdinal; }
        set
        {
            this._resultOrdinal = value;
            this._typeRef = null;
        }
    }
    private int _resultOrdinal = -1;

    /// <summary>
    /// Indicates whether a specified property is available in the current SQL Server database version.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string propertyName) {
        // Parts listed here are reported as supported on any server; the cursor and XML parts need
        // SQL Server 2005 or later, IsReadOnly needs 2008 or later, and unknown names fall through
        // to the base class.
        switch(propertyName) {
            case "DefaultValue":
            case "IsOutput":
            case "MaxLength":
            case "Precision":
            case "Scale":
            case "TypeRef":
                return true;
            case "IsCursorRef":
            case "IsXmlDocument":
            case "XmlSchemaCollectionRef":
                return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);
            case "IsReadOnly":
                return SqlServerVersions.IsSql2008OrLater(this.GetServerInfo().Version);
            default:
                return base.OverrideIsPartSupported(propertyName);
        }
    }

    /// <summary>
    /// Determines whether a specified property is not empty.
    /// </summary>
    protected internal override bool OverrideIsPartAvailable(string propertyName) {
        // DefaultValue is supported yet never reported as available, since this entity keeps no
        // field for it.
        switch (propertyName) {
            case "DefaultValue":
                return false;
            case "IsOutput":
                return _isOutput != null;
            case "MaxLength":
                return _maxLength != null;
            case "Precision":
                return _precision != null;
            case "Scale":
                return _scale != null;
            case "TypeRef":
                return _typeRef != null;
            case "IsCursorRef":
                return _isCursorRef != null;
            case "IsXmlDocument":
                return _isXmlDocument != null;
            case "XmlSchemaCollectionRef":
                return _xmlSchemaCollectionRef != null;
            case "IsReadOnly":
                return _isReadOnly != null;
            default:
                return base.OverrideIsPartAvailable(propertyName);
        }
    }
    /// <summary>
    /// Callers must check OverrideIsPartAvailable first: reading .Value on an unset nullable field throws
    /// InvalidOperationException.
    /// </summary>
    protected internal override object OverrideGetPart(string propertyName) {
        switch(propertyName) {
            // DefaultValue always yields null, matching its never-available status.
            case "DefaultValue" : return null;
            case "IsOutput" : return _isOutput.Value;
            case "MaxLength" : return _maxLength.Value;
            case "Precision" : return _precision.Value;
            case "Scale" : return _scale.Value;
            case "TypeRef" : return _typeRef;
            case "IsCursorRef" : return _isCursorRef.Value;
            case "IsXmlDocument" : return _isXmlDocument.Value;
            case "XmlSchemaCollectionRef" : return _xmlSchemaCollectionRef;
            case "IsReadOnly" : return _isReadOnly.Value;
            default:
                return base.OverrideGetPart(propertyName);
        }
    }
}
