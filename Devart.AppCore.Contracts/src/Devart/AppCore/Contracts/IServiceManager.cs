using System;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that creates, manages, and closes services.
  /// </summary>
  public interface IServiceManager
  {
    /// <summary>
    /// Registers the plugin's service creator.
    /// </summary>
    /// <param name="createDelegate">The delegate that creates the service.</param>
    void RegisterService<T>(ServiceFactory createDelegate) where T : class;


    /// <summary>
    /// Determines if the service with the specified type is registered.
    /// </summary>
    /// <typeparam name="T">The type of the requested service.</typeparam>
    /// <returns><see langword="true"/> if service is registered; otherwise, <see langword="false"/>.</returns>
    bool IsServiceRegistered<T>() where T : class;


    /// <summary>
    /// Determines if the service with the specified type is loaded.
    /// </summary>
    /// <typeparam name="T">The type of the requested service.</typeparam>
    /// <returns><see langword="true"/> if service is loaded; otherwise, <see langword="false"/>.</returns>
    bool IsServiceLoaded<T>() where T : class;


    /// <summary>
    /// Returns a registered service for the specified type.
    /// </summary>
    /// <typeparam name="T">The type of the requested service.</typeparam>
    /// <returns>A registered service or <see langword="null"/> if the service is not registered.</returns>
    T GetService<T>() where T : class;


    /// <summary>
    /// Gets a registered service for the specified type and returns a value indicating whether the service is registered.
    /// </summary>
    /// <typeparam name="T">The type of the requested service.</typeparam>
    /// <param name="service">An output parameter that will contain a registered service instance, if this method returns <see langword="true"/>. The value of this parameter is undefined if the method returns <see langword="false"/>.</param>
    /// <returns><see langword="true"/> if the service is registered; otherwise, <see langword="false"/>.</returns>
    bool TryGetService<T>(out T service) where T : class;


    /// <summary>
    /// Returns a service for the specified type from a plugin with the specified identifier.
    /// </summary>
    /// <typeparam name="T">The type of the requested service.</typeparam>
    /// <param name="pluginID">The identifier of a plugin that registered the service.</param>
    /// <returns>
    /// A service from a plugin.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="pluginID"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="pluginID"/> is an empty string ("").</exception>
    /// <exception cref="PluginNotLoadedException">The plugin is not loaded.</exception>
    T GetPluginService<T>(string pluginID) where T : class;


    /// <summary>
    /// Returns a service for the specified type from a plugin with the specified identifier and returns a value indicating whether the service is registered.
    /// </summary>
    /// <typeparam name="T">The type of the requested service.</typeparam>
    /// <param name="pluginID">The identifier of a plugin that registered the service.</param>
    /// <param name="forceLoadPlugin">Indicates whether the service should get the plugin if it is not loaded.</param>
    /// <param name="service">An output parameter that will contain the service instance, if this method returns <see langword="true"/>. The value of this parameter is undefined if the method returns <see langword="false"/>.</param>
    /// <returns><see langword="true"/> if the service is registered; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="pluginID"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="pluginID"/> is an empty string ("").</exception>
    /// <exception cref="PluginNotLoadedException">The plugin is not loaded.</exception>
    bool TryGetPluginService<T>(string pluginID, bool forceLoadPlugin, out T service) where T : class;


    /// <summary>
    /// Occurs when a service has been successfully created.
    /// </summary>
    event ServiceCreatedHandler ServiceCreated;
  }
}
