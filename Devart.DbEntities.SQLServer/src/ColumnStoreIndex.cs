using System;

/// <summary>
/// Represents the ColumnStoreIndex entity.
/// </summary>
public sealed class ColumnStoreIndex : SqlIndex
{
  // bool
  private bool? isClustered;

  /// <summary>Gets the entity type name.</summary>
  public override string EntityType
  {
    get
    {
      return "ColumnStoreIndex";
    }
  }

  /// <summary>Gets the minimal server version.</summary>
  protected override Version GetMinServerVersion()
  {
      // Column store indexes are not offered on servers older than this build.
      return SqlServerVersions.Sql2012Build1440;
  }

  /// <summary>Gets the clustered flag. Returns <c>true</c> if index is clustered, otherwise <c>false</c>.</summary>
  /// <value>
  ///   <c>true</c> if index is clustered, otherwise <c>false</c>. 
  /// </value>
  public bool IsClustered
  {
    get
    {
      // Stays unloaded until SetIsClustered runs or the loader fills it; a loaded false is kept as
      // a real value.
      return this.GetPartValue(ref this.isClustered, "IsClustered");
    }
  }

  /// <summary>
  /// Called while loading; after this the part counts as available.
  /// </summary>
  internal void SetIsClustered(bool isClustered)
  {
    this.isClustered = isClustered;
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
      // Supported on every server this entity allows, because the minimum version is already
      // enforced through GetMinServerVersion.
      case "IsClustered": return true;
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
      case "IsClustered": return this.isClustered.HasValue;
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
      // Throws if the value was never set, so this relies on the availability check running first.
      case "IsClustered": return this.isClustered.Value;
      default: return base.OverrideGetPart(partName);
    }
  }
}
