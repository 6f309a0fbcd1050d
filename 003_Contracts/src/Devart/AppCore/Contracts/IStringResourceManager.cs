namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Strings are registered per plugin and platform and then looked up by resource id.
  /// </summary>
  public interface IStringResourceManager
  {
    void RegisterString(string pluginID, string platform, string resourcePath);


    string GetString(string pluginID, string resourceID);


    string GetString(string resourceID);


    string GetStringWithDefault(string resourceID, string pluginID, string platform);
  }
}
