using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents the ApplicationRole entity.
/// </summary>
public sealed class ApplicationRole : SqlObjectBase, IPrincipal
{
  // String
  private string defaultSchema;

  // Schema
  private DatabaseSchema defaultSchemaRef;

  // String
  private string password;

  /// <summary>Gets the entity type name.</summary>
  public override string EntityType
  {
    get
    {
      return "ApplicationRole";
    }
  }

  /// <summary>Gets a value indicating whether the entity can be scripted.</summary>
  public override bool IsScriptable
  {
    get
    {
      // Application roles are never scripted on their own.
      return false;
    }
  }

  /// <summary>Gets the DefaultSchema property value.</summary>
  /// <value>The DefaultSchema property value.</value>
  public string DefaultSchema
  {
    get
    {
      return this.GetPartValue(this.defaultSchema, "DefaultSchema");
    }
  }

  /// <summary>Sets the "DefaultSchema" property value.</summary>
  /// <param name="defaultSchema">The "DefaultSchema" property value.</param>
  internal void SetDefaultSchema(string defaultSchema)
  {
    this.defaultSchema = defaultSchema;
  }

  /// <summary>Gets the Password property value.</summary>
  /// <value>The Password property value.</value>
  public string Password
  {
    get
    {
      // The password goes through the part loader like any other string part; null means not
      // loaded.
      return this.GetPartValue(this.password, "Password");
    }
  }

  /// <summary>Sets the "Password" property value.</summary>
  /// <param name="password">The "Password" property value.</param>
  internal void SetPassword(string password)
  {
    this.password = password;
  }

  /// <summary>Gets the DefaultSchemaRef property value.</summary>
  /// <value>The DefaultSchemaRef property value.</value>
  public DatabaseSchema DefaultSchemaRef
  {
    get
    {
      return this.GetPartValue(this.defaultSchemaRef, "DefaultSchemaRef");
    }
  }

  /// <summary>Sets the "DefaultSchemaRef" property value.</summary>
  /// <param name="defaultSchemaRef">The "DefaultSchemaRef" property value.</param>
  internal void SetDefaultSchemaRef(DatabaseSchema defaultSchemaRef)
  {
    this.defaultSchemaRef = defaultSchemaRef;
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
      case "DefaultSchema":
      case "DefaultSchemaRef":
        // Default schemas exist only from SQL Server 2005 on, so on older servers both the name
        // part and the reference part are reported as unsupported.
        return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);

      // Password is supported on every server version, unlike the default schema parts above.
      case "Password": return true;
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
      // An empty string counts as available; only null means the part is not loaded.
      case "DefaultSchema": return this.defaultSchema != null;
      case "Password": return this.password != null;
      // The name and the reference are tracked apart, so either one can be loaded without the
      // other.
      case "DefaultSchemaRef": return this.defaultSchemaRef != null;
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
      // String and reference parts come back as stored and may be null; callers check availability
      // first.
      case "DefaultSchema": return this.defaultSchema;
      case "Password": return this.password;
      case "DefaultSchemaRef": return this.defaultSchemaRef;
      default: return base.OverrideGetPart(partName);
    }
  }
}
