using System;
using Devart.DbEntities.SQLServer;
/// <summary>
/// Represents strongly typed wrapper over SQL Server server triggers.
/// </summary>
public sealed class ServerTrigger : SqlModule {

    /// <summary>
    /// Gets the value identifying a type of the entity.
    /// </summary>
    /// <returns> A String saving the value of the <see cref="Devart.DbEntities.IDbEntity.EntityType"/>
    /// property.</returns>
    public override string EntityType {
        get { return "ServerTrigger"; }
    }

    /// <summary>
    /// Gets the minimum SQL Server version that supports server triggers.
    /// </summary>
    /// <value>The <see cref="System.Version"/> value which represents the required SQL Server version.</value>
    protected override System.Version GetMinServerVersion() {
        // Server triggers require SQL Server 2005; the rest of the behavior is inherited from
        // SqlModule.
        return SqlServerVersions.Sql2005Start;
    }

}
