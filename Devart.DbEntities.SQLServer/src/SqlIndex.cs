using Devart.DbEntities;

/// <summary>
/// Represents the base of index entities.
/// </summary>
public abstract class SqlIndex : SqlObjectBase
{
  // dbEntityCollection
  private IDbEntityCollection columns;

  // bool
  private bool? isEnabled;

  protected SqlIndex()
  {
  }

  /// <summary>Gets the Columns property value.</summary>
  /// <value>The Columns property value.</value>
  public IDbEntityCollection Columns
  {
    get
    {
      // Columns is read through the lazy part loader, so an unloaded collection is fetched on
      // first access rather than returned as null.
      return this.GetPartValue(this.columns, "Columns");
    }
  }

  /// <summary>Sets the "Columns" property value.</summary>
  /// <param name="columns">The "Columns" property value.</param>
  internal void SetColumns(IDbEntityCollection columns)
  {
    this.columns = columns;
  }

  /// <summary>Gets a value indicating whether the entity can be scripted.</summary>
  public override bool IsScriptable
  {
    get
    {
      // Index entities are never scripted on their own.
      return false;
    }
  }

  /// <summary>Gets the IsEnabled property value.</summary>
  /// <value>The IsEnabled property value.</value>
  public bool IsEnabled
  {
    get
    {
      // The nullable field tells "not loaded yet" apart from a loaded false, so the loader runs
      // only while it has no value.
      return this.GetPartValue(ref this.isEnabled, "IsEnabled");
    }
  }

  /// <summary>Sets the "IsEnabled" property value.</summary>
  /// <param name="isEnabled">The "IsEnabled" property value.</param>
  internal void SetIsEnabled(bool isEnabled)
  {
    this.isEnabled = isEnabled;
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
      case "Columns":
      case "IsEnabled": return true;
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
      // A part counts as available once its setter has run; an empty collection still counts, only
      // null does not.
      case "Columns": return this.columns != null;
      case "IsEnabled": return this.isEnabled.HasValue;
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
      // This goes through the loader, unlike IsEnabled below, so asking for Columns here can
      // trigger a load.
      case "Columns": return this.GetPartValue(this.columns, "Columns");
      // Callers check OverrideIsPartAvailable first; reading Value on an unset field throws.
      case "IsEnabled": return this.isEnabled.Value;
      default: return base.OverrideGetPart(partName);
    }
  }
}
