using System;

/// <summary>
/// Represents the DdlTrigger entity.
/// </summary>
public sealed class DdlTrigger : SqlModule
{
  /// <summary>Gets the entity type name.</summary>
  public override string EntityType
  {
    get
    {
      return "DdlTrigger";
    }
  }

  /// <summary>Gets the minimal server version.</summary>
  protected override Version GetMinServerVersion()
  {
      // DDL triggers are not offered on servers older than SQL Server 2005.
      return SqlServerVersions.Sql2005Start;
  }
}

/// <summary>
/// Represents the Default entity.
/// </summary>
public sealed class DefaultObject : SqlObjectBase
{
  // String
  private string expression;

  /// <summary>Gets the entity type name.</summary>
  public override string EntityType
  {
    get
    {
      // The type name differs from the class name: the class is DefaultObject, but its entity type
      // is "Default".
      return "Default";
    }
  }

  /// <summary>Gets the Expression property value.</summary>
  /// <value>The Expression property value.</value>
  public string Expression
  {
    get
    {
      return this.GetPartValue(this.expression, "Expression");
    }
  }

  /// <summary>Sets the "Expression" property value.</summary>
  /// <param name="expression">The "Expression" property value.</param>
  internal void SetExpression(string expression)
  {
    this.expression = expression;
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
      case "Expression": return true;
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
      // Null means the expression is not loaded yet; an empty string counts as loaded.
      case "Expression": return this.expression != null;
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
      case "Expression": return this.expression;
      default: return base.OverrideGetPart(partName);
    }
  }
}

/// <summary>
/// Represents the DmlTrigger entity.
/// </summary>
public sealed class DmlTrigger : SqlModule
{
  // Boolean
  private bool? isNotForReplication;

  /// <summary>Gets the entity type name.</summary>
  public override string EntityType
  {
    get
    {
      return "DmlTrigger";
    }
  }

  /// <summary>Gets the IsNotForReplication property value.</summary>
  /// <value>The IsNotForReplication property value.</value>
  public bool IsNotForReplication
  {
    get
    {
      return this.GetPartValue(ref this.isNotForReplication, "IsNotForReplication");
    }
  }

  /// <summary>Sets the "IsNotForReplication" property value.</summary>
  /// <param name="isNotForReplication">The "IsNotForReplication" property value.</param>
  internal void SetIsNotForReplication(bool isNotForReplication)
  {
    this.isNotForReplication = isNotForReplication;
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
      // Supported on every server version; the version-dependent parts are handled in SqlModule.
      case "IsNotForReplication": return true;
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
      case "IsNotForReplication": return this.isNotForReplication.HasValue;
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
      // Throws if the flag is unset; callers check availability first.
      case "IsNotForReplication": return this.isNotForReplication.Value;
      default: return base.OverrideGetPart(partName);
    }
  }
}
