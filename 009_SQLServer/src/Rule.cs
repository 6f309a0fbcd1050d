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
    public override string EntityTypeName {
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
    protected internal override bool IsPartSupported(string propertyName) {
        switch (propertyName) {
            case "Expression":
                return true;
            default:
                return base.IsPartSupported(propertyName);
        }
    }
    protected internal override bool IsPartAvailable2(string propertyName) {
        switch (propertyName) {
            case "Expression":
                return _expression != null;
            default:
                return base.IsPartAvailable2(propertyName);
        }
    }
    /// <summary>
    /// Returns the string as stored, null included; availability is decided separately from
    /// _expression being non-null.
    /// </summary>
    protected internal override object GetPart(string propertyName) {
        switch(propertyName) {
            case "Expression" : return _expression;
            default:
                return base.GetPart(propertyName);
        }
    }
}
