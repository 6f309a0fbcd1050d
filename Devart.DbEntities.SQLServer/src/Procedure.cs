using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents strongly typed wrapper over SQL Server stored procedures.
/// </summary>
sealed public class Procedure : SchemaObject, INumberedProcedure {
    /// <summary>
    /// Gets the value identifying a type of the entity.
    /// </summary>
    /// <returns> A String saving the value of the <see cref="IDbEntity.EntityType"/>
    /// property.</returns>
    public override string EntityType {
        get { return "Procedure"; }
    }

    /// <summary>
    /// The field is stored here but exposed through ExecuteAsPrincipal; the part name used for
    /// lookups is "ExecuteAsPrincipalRef", not the property name.
    /// </summary>
    private IPrincipal _executeAsPrincipalRef;

    /// <summary>
    /// Gets a reference to the principal, under the context of which the procedure is executed.
    /// </summary>
    /// <returns>A reference to the <see cref="IPrincipal"/> object.</returns>
    /// <remarks><para>The property can be used in queries as a navigational attribute available for SQL Server 2005 and higher.</para></remarks>
    public IPrincipal ExecuteAsPrincipal {
        get { return GetPartValue(_executeAsPrincipalRef, "ExecuteAsPrincipalRef"); }
        internal set { _executeAsPrincipalRef = value; }
    }

    private IDbEntityCollection _parameters;

    /// <summary>
    /// Gets a collection of recursively related parameter entities.
    /// </summary>
    /// <returns>A reference to the <see cref="IDbEntityCollection"/> object.</returns>
    /// <remarks><para>The property can be used in queries as a recursive navigational attribute.</para></remarks>
    public IDbEntityCollection Parameters {
        get { return GetPartValue(_parameters, "Parameters"); }
        internal set { _parameters = value; }
    }

    /// <summary>
    /// Held as object rather than string, so availability is judged by IsPartValueAvailable instead
    /// of a plain null test, and Definition casts on read.
    /// </summary>
    internal Object definition;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A String value containing the source definition of the procedure
    /// or a NULL value, if the procedure is encrypted.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute that is little or not at all
    /// sensitive when used in a query.</para></remarks>
    public String Definition {
        get { return (String)GetPartValue(definition, "Definition"); }
        internal set { definition = value; }
    }

    private Boolean? _isEncrypted;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether the procedure is encrypted.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Boolean IsEncrypted {
        get { return GetPartValue(ref _isEncrypted, "IsEncrypted"); }
        internal set { _isEncrypted = value; }
    }

    private Boolean? _usesAnsiNulls;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether the procedure was created with the ANSI NULLS procedure option set to ON.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Boolean UsesAnsiNulls {
        get { return GetPartValue(ref _usesAnsiNulls, "UsesAnsiNulls"); }
        internal set { _usesAnsiNulls = value; }
    }

    private Boolean? _usesQuotedIdentifier;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether the procedure was created with the QUOTED_IDENTIFIER procedure option set to ON.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public Boolean UsesQuotedIdentifier {
        get { return GetPartValue(ref _usesQuotedIdentifier, "UsesQuotedIdentifier"); }
        internal set { _usesQuotedIdentifier = value; }
    }

    private Boolean? _isSchemaBound;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A Boolean value specifying whether the procedure is schema-bound.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute available for SQL Server 2005 and higher.</para></remarks>
    public Boolean IsSchemaBound {
        get { return GetPartValue(ref _isSchemaBound, "IsSchemaBound"); }
        internal set { _isSchemaBound = value; }
    }

    private IDbEntityCollection _numberedProcedures;

    /// <summary>
    /// Gets the collection of numbered procedures.
    /// </summary>
    /// <returns>A reference to the <see cref="IDbEntityCollection"/> object.</returns>
    /// <remarks><para>The property can be used in queries as a navigational attribute.</para></remarks>
    public IDbEntityCollection NumberedProcedures {
        get { return GetPartValue(_numberedProcedures, "NumberedProcedures"); }
        internal set { _numberedProcedures = value; }
    }

    /// <summary>
    /// -1 means no sequence number has been assigned; ProcNumber reads and writes this field.
    /// </summary>
    private Int32 _sequenceNumber = -1;

    public Int32 ProcNumber {
        get { return _sequenceNumber; }
        internal set { _sequenceNumber = value; }
    }

    /// <summary>
    /// ProcedureId is a plain field outside the part mechanism, so it reads as 0 until set and is
    /// never checked for availability.
    /// </summary>
    private Int32 _procedureId;

    /// <summary>
    /// Gets the identifier of the procedure.
    /// </summary>
    public Int32 ProcedureId {
        get { return _procedureId; }
        internal set { _procedureId = value; }
    }

    /// <summary>
    /// Indicates whether a specified property is available in the current SQL Server database version.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string propertyName) {
        // IsSchemaBound and ExecuteAsPrincipalRef require SQL Server 2005 or later; every other
        // part listed here is supported on all versions.
        switch(propertyName) {
            case "Definition":
            case "IsEncrypted":
            case "UsesAnsiNulls":
            case "UsesQuotedIdentifier":
            case "NumberedProcedures":
            case "Parameters":
                return true;
            case "IsSchemaBound":
            case "ExecuteAsPrincipalRef":
                return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);
            default:
                return base.OverrideIsPartSupported(propertyName);
        }
    }

    /// <summary>
    /// Determines whether a specified property is not empty.
    /// </summary>
    protected internal override bool OverrideIsPartAvailable(string propertyName) {
        switch (propertyName) {
            case "ExecuteAsPrincipalRef":
                return _executeAsPrincipalRef != null;
            case "Definition":
                return (this.IsPartValueAvailable(definition, propertyName));
            case "IsEncrypted":
                return _isEncrypted != null;
            case "UsesAnsiNulls":
                return _usesAnsiNulls != null;
            case "UsesQuotedIdentifier":
                return _usesQuotedIdentifier != null;
            case "NumberedProcedures":
                return _numberedProcedures != null;
            case "IsSchemaBound":
                return _isSchemaBound != null;
            case "Parameters":
                return _parameters != null;
            default:
                return base.OverrideIsPartAvailable(propertyName);
        }
    }
    /// <summary>
    /// Definition goes through the property, so it is subject to the same GetPartValue check as a
    /// normal read; the nullable Boolean parts throw if read while unset.
    /// </summary>
    protected internal override object OverrideGetPart(string propertyName) {
        switch(propertyName) {
            case "ExecuteAsPrincipalRef" : return _executeAsPrincipalRef;
            case "Definition" : return this.Definition;
            case "IsEncrypted" : return _isEncrypted.Value;
            case "UsesAnsiNulls" : return _usesAnsiNulls.Value;
            case "UsesQuotedIdentifier" : return _usesQuotedIdentifier.Value;
            case "NumberedProcedures" : return _numberedProcedures;
            case "IsSchemaBound" : return _isSchemaBound.Value;
            case "Parameters" : return _parameters;
            default:
                return base.OverrideGetPart(propertyName);
        }
    }

}
