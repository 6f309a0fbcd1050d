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
    /// Checks if the plugin can be loaded.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    /// <returns>
    /// <see langword="true"/>, if the plugin can be loaded; otherwise, <see langword="false"/>.
    /// </returns>
    bool CanLoad(string pluginID);


    /// <summary>
    /// Checks if the plugin can be unloaded.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    /// <returns>
    /// <see langword="true"/>, if the plugin can be unloaded; otherwise, <see langword="false"/>.
    /// </returns>
    bool CanUnload(string pluginID);


    /// <summary>
    /// Gets the plugin instance.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    /// <returns>
    /// The plugin instance.
    /// </returns>
    IPlugin GetPlugin(string pluginID);


    /// <summary>
    /// Unloads the plugin.
    /// </summary>
    /// <param name="pluginID">The identifier of the plugin.</param>
    void UnloadPlugin(string pluginID);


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
