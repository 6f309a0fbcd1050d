namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// String sets are registered by set id (assembly and resource base name) and then looked up by
  /// set id and name, or by the key "setID.name".
  /// </summary>
  public interface IStringResourceManager
  {
    void RegisterSet(string setID, string assembly, string baseName);
    string Get(string setID, string name);
    string GetByKey(string fullName);
    string GetOrDefault(string setID, string name, string defaultString);
  }
}
