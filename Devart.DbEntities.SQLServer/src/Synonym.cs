using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
/// <summary>
/// Represents strongly typed wrapper over SQL Server synonyms objects.
/// </summary>
public sealed class Synonym : SchemaObject {
    /// <summary>
    /// Gets the value identifying a type of the entity.
    /// </summary>
    /// <returns> A String saving the value of the <see cref="IDbEntity.EntityType"/>
    /// property.</returns>
    public override string EntityType {
        get { return "Synonym"; }
    }

    /// <summary>
    /// Null means not loaded; EntityRef is held separately and the two are not kept in step here.
    /// </summary>
    private String _entityName;

    /// <summary>
    /// Gets a business rule that states the current entity.
    /// </summary>
    /// <returns>A String value containing the four-part name of the referenced database object.</returns>
    /// <remarks><para>The property can be used in queries as an ordinary attribute that is sensitive when used in a query.</para></remarks>
    public String EntityName {
        get { return GetPartValue(_entityName, "EntityName"); }
        internal set { _entityName = value; }
    }

    private ServerEntity _entityRef;

    /// <summary>
    /// Gets a reference to the database object which is referenced by the current synonym.
    /// </summary>
    /// <returns>A reference to the <see cref="ServerEntity"/> object.</returns>
    /// <remarks><para>The property can be used in queries as a navigational attribute.</para></remarks>
    public ServerEntity EntityRef {
        get { return GetPartValue(_entityRef, "EntityRef"); }
        internal set { _entityRef = value; }
    }

    protected internal override bool OverrideIsPartSupported(string propertyName) {
        switch (propertyName) {
            case "EntityName":
            case "EntityRef":
                return true;
            default:
                return base.OverrideIsPartSupported(propertyName);
        }
    }
    protected internal override bool OverrideIsPartAvailable(string propertyName) {
        switch (propertyName) {
            case "EntityName":
                return _entityName != null;
            case "EntityRef":
                return _entityRef != null;
            default:
                return base.OverrideIsPartAvailable(propertyName);
        }
    }
    /// <summary>
    /// Both parts are returned as stored, so a null comes back as null rather than as an error.
    /// </summary>
    protected internal override object OverrideGetPart(string propertyName) {
        switch(propertyName) {
            case "EntityName" : return _entityName;
            case "EntityRef" : return _entityRef;
            default:
                return base.OverrideGetPart(propertyName);
        }
    }
}
