using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents the DatabaseRole entity.
/// </summary>
public sealed class DatabaseRole : SqlObjectBase, IPrincipal
{
  // bool
  private bool? isFixed;

  // dbEntitiyCollection
  private IDbEntityCollection members;

  /// <summary>Gets the entity type name.</summary>
  public override string EntityType
  {
    get
    {
      return "DatabaseRole";
    }
  }

  /// <summary>Gets the IsFixed property value.</summary>
  /// <value>The IsFixed property value.</value>
  public bool IsFixed
  {
    get
    {
      // IsFixed is a loaded part and is not computed from the role name; IsFixedRoleName is a
      // separate static check.
      return this.GetPartValue(ref this.isFixed, "IsFixed");
    }
  }

  /// <summary>Sets the "IsFixed" property value.</summary>
  /// <param name="isFixed">The "IsFixed" property value.</param>
  internal void SetIsFixed(bool isFixed)
  {
    this.isFixed = isFixed;
  }

  /// <summary>Returns members of database role as collection of IPrincipal.</summary>
  /// <returns>members of database role as collection of IPrincipal.</returns>
  public IDbEntityCollection Members
  {
    get
    {
      // The members come back through the part loader as one collection of principals.
      return this.GetPartValue(this.members, "Members");
    }
  }

  /// <summary>Sets the "Members" property value.</summary>
  /// <param name="members">The "Members" property value.</param>
  internal void SetMembers(IDbEntityCollection members)
  {
    this.members = members;
  }

  /// <summary>
  /// Determines whether the given part is available.
  /// </summary>
  /// <param name="partName">The name of the part to check.</param>
  /// <returns>
  ///   <c>true</c> if the part is available; otherwise <c>false</c>.
  /// </returns>
  protected internal override bool OverrideIsPartSupported(string partName)
  {
    switch (partName)
    {
      case "IsFixed": 
      case "Members": return true;
      default: return base.OverrideIsPartSupported(partName);
    }
  }

  /// <summary>
  /// Determines whether the given part value is specified
  /// in the current state of the entity and can be retrieved.
  /// </summary>
  /// <param name="partName">The name of the part to check.</param>
  /// <returns>
  ///   <b>true</b> if the part value is specified; otherwise <b>false</b>.
  /// </returns>
  protected internal override bool OverrideIsPartAvailable(string partName)
  {
    switch (partName)
    {
      case "IsFixed": return this.isFixed.HasValue;
      case "Members": return this.members != null;
      default: return base.OverrideIsPartAvailable(partName);
    }
  }

  /// <summary>
  /// Gets the value of the specified entity part.
  /// </summary>
  /// <param name="partName">The name of the part to get the value of.</param>
  /// <returns>The value of the specified part.</returns>
  protected internal override object OverrideGetPart(string partName)
  {
    switch (partName)
    {
      case "IsFixed": return this.isFixed.Value;
      // May hand back an empty collection; null only when the members were never set.
      case "Members": return this.members;
      default: return base.OverrideGetPart(partName);
    }
  }

  // Checks if specified name is a name of fixed database role.
  public static bool IsFixedRoleName(string name)
  {
    // Plain ordinal equality, so a name that differs in case, such as "DB_OWNER", does not match.
    return
      name == "public" ||
      name == "db_owner" ||
      name == "db_accessadmin" ||
      name == "db_securityadmin" ||
      name == "db_ddladmin" ||
      name == "db_backupoperator" ||
      name == "db_datareader" ||
      name == "db_datawriter" ||
      name == "db_denydatareader" ||
      name == "db_denydatawriter";
  }
}
