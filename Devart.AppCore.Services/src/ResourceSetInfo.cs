/// <summary>
/// Holds the set ID, resource base name and assembly name registered for one resource set.
/// </summary>
internal sealed class ResourceSetInfo
{
  #region Construction

  public ResourceSetInfo(string setID, string baseName, string assemblyName)
  {
    this.SetId = setID;
    this.BaseName = baseName;
    this.AssemblyName = assemblyName;
  }

  #endregion

  internal readonly string SetId;
  internal readonly string BaseName;
  internal readonly string AssemblyName;
}
