using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
/// <summary>
/// Represents strongly typed wrapper over SQL Server rule objects.
/// </summary>
public sealed class Rule : SchemaObject {
    /// <summary>
    /// Gets the value identifying a type of the entity.
    /// </summary>
    /// <returns> A String saving the value of the <see cref="IDbEntity.EntityType"/>
    /// property.</returns>
    public override string EntityType {
        get { return "Rule"; }
    }

    private String _expression;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A String value containing the definition for a rule.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute.</para></remarks>
    public String Expression {
        get { return GetPartValue(_expression, "Expression"); }
        internal set { _expression = value; }
    }

    /// <summary>
    /// Expression is supported on every server version.
    /// </summary>
    protected internal override bool OverrideIsPartSupported(string propertyName) {
        switch (propertyName) {
            case "Expression":
                return true;
            default:
                return base.OverrideIsPartSupported(propertyName);
        }
    }
    protected internal override bool OverrideIsPartAvailable(string propertyName) {
        switch (propertyName) {
            case "Expression":
                return _expression != null;
            default:
                return base.OverrideIsPartAvailable(propertyName);
        }
    }
    /// <summary>
    /// Returns the string as stored, null included; availability is decided separately from
    /// _expression being non-null.
    /// </summary>
    protected internal override object OverrideGetPart(string propertyName) {
        switch(propertyName) {
            case "Expression" : return _expression;
            default:
                return base.OverrideGetPart(propertyName);
        }
    }
}
