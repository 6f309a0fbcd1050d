namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that provides image resources to controls.
  /// </summary>
  /// <remarks>
  /// The GUI client provides the main window and relieves a plugin of providing its own GUI framework version of the main window. Image resources can be interface dependent, therefore image resources of various GUI platforms should be separated. The GUI client will create an image resource manager and register it in a service manager.
  /// </remarks>
  public interface IImageResourceManager
  {
    /// <summary>
    /// Registers resource location for the specified plugin.
    /// </summary>
    /// <param name="pluginID">The plugin ID.</param>
    /// <param name="uiPlatform">The UI platform denoted as string, e.g., "Forms", "WPF", etc.</param>
    /// <param name="resourcePath">
    /// Path to an external file with image resources or a namespace inside assembly that contain embedded resources. This can be one of the following:
    /// <para>1) Path to image resources inside an external file, e.g., "C:\Dev\MyProject\Plugins\PluginImages.dll";</para>
    /// <para>2) Namespace inside an assembly that contain the plugin implementation class, e.g., "MyNamespace.Plugin.Images"; all images will be extracted from the specified namespace, or one level below;</para>
    /// <para>3) Namespace inside any other assembly using the assembly pattern, e.g., "MyAssembly::MyNamespace.Plugin.Images"; all images will be extracted from the specified namespace, or one level below;</para>
    /// </param>
    void RegisterSet(string setID, string assembly, string baseName);


    /// <summary>
    /// Gets an image resource.
    /// </summary>
    /// <param name="resourceId">The resource id.</param>
    /// <param name="prefferedUIPlatform">The preferred UI platform denoted as string, e.g., "Forms", "WPF", etc.</param>
    /// <returns>
    /// A resource image.
    /// </returns>
    object GetImage(string resourceId, string culture);


    /// <summary>
    /// Gets an image resource.
    /// </summary>
    /// <param name="resourceId">The resource id.</param>
    /// <returns>
    /// A resource image.
    /// </returns>
    object GetImage(string resourceId);


    /// <summary>
    /// Gets a scaled image resource.
    /// </summary>
    /// <param name="resourceId">The resource id.</param>
    /// <param name="scaleFactor">A scale factor value, updated if the requested image doesn't correspond to the current scale.</param>
    /// <returns>
    /// A resource image.
    /// </returns>
    object GetImage(string resourceId, ref double scaleFactor);


    /// <summary>
    /// Gets an image resource variant.
    /// </summary>
    /// <param name="resourceId">The resource id.</param>
    /// <param name="prefferedUIPlatform">The preferred UI platform denoted as string, e.g., "Forms", "WPF", etc.</param>
    /// <returns>
    /// A resource image.
    /// </returns>
    object GetRawImage(string resourceId, string culture);
  }
}
