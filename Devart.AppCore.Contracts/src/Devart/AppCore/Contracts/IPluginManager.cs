namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that manages plugins.
  /// </summary>
  public interface IPluginManager
  {
    /// <summary>
    /// Checks if the plugin is loaded.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    /// <returns>
    /// <see langword="true"/>, if the plugin is loaded; otherwise, <see langword="false"/>.
    /// </returns>
    bool IsLoaded(string pluginID);


    /// <summary>
    /// Checks if the plugin is registered.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    /// <returns>
    /// <see langword="true"/>, if the plugin is registered; otherwise, <see langword="false"/>.
    /// </returns>
    bool IsRegistered(string pluginID);


    /// <summary>
    /// Checks if the plugin is known and turned on.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    /// <returns>
    /// <see langword="true"/>, if the plugin is enabled; otherwise, <see langword="false"/>.
    /// </returns>
    bool IsEnabled(string pluginID);


    /// <summary>
    /// Loads the plugin if needed and returns its instance.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    /// <returns>
    /// The plugin instance.
    /// </returns>
    IPlugin Load(string pluginID);


    /// <summary>
    /// Unloads the plugin.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    void Unload(string pluginID);


    /// <summary>
    /// Registers a plugin without its initialization and places it into the loaded plugins collection.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    /// <param name="plugin">The plugin instance.</param>
    void RegisterPlugin(string pluginID, IPlugin plugin);


    /// <summary>
    /// Occurs when a plugin is loading.
    /// </summary>
    event PluginLoadingHandler PluginLoading;


    /// <summary>
    /// Occurs a plugin was successfully loaded.
    /// </summary>
    event PluginLoadedHandler PluginLoaded;


    /// <summary>
    /// Occurs when a plugin failed to load.
    /// </summary>
    event PluginLoadFailedHandler PluginLoadFailed;


    /// <summary>
    /// Occurs when a plugin is unloading.
    /// </summary>
    event PluginUnloadingHandler PluginUnloading;


    /// <summary>
    /// Occurs a plugin was successfully unloaded.
    /// </summary>
    event PluginUnloadedHandler PluginUnloaded;


    /// <summary>
    /// Occurs when a plugin failed to unload.
    /// </summary>
    event PluginUnloadErrorHandler PluginUnloadError;
  }
}
