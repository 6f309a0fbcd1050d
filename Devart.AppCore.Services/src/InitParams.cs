using Devart.AppCore.Contracts;

/// <summary>
/// Settings handed to ApplicationCoreLoader.Initialize; ProductFolder also names the cache
/// directory.
/// </summary>
public sealed class InitParams
{
   public IProductInfo ProductInfo;
   public IExceptionHandler ExceptionHandler;
   public string ProductFolder;
   public string SettingsFolder;
   public string LanguageCode;
   /// <summary>
   /// The registry key under HKEY_CURRENT_USER where the main window keeps its state.
   /// </summary>
   public string StartupData;
}
