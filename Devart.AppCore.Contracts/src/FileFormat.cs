/// <summary>
/// Describes a document file format.
/// </summary>
public struct FileFormat
{
  /// <summary>
  /// As a struct, a default FileFormat has all three strings null.
  /// </summary>
  public string Name;
  public string Extension;
  public string Description;
}
