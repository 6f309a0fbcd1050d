using System;
using System.Collections.Generic;
using System.Reflection;
using Devart.AppCore.Contracts;
using Devart.Foundation;

/// <summary>
/// Represents an object that loads and manages plugins.
/// </summary>
/// <seealso cref="IPluginManager"/>
internal sealed class PluginManager : IPluginManager, IDisposable
{
    internal const string PluginsNodeName = "plugins";

    private bool _disposed;
    private IServiceProvider _serviceProvider;
    private ITracer _tracer;
    private PluginLoadingHandler _pluginLoading;
    private PluginLoadedHandler _pluginLoaded;
    private PluginLoadFailedHandler _pluginLoadFailed;
    private PluginUnloadingHandler _pluginUnloading;
    private PluginUnloadedHandler _pluginUnloaded;
    private PluginUnloadErrorHandler _pluginUnloadError;
    private Dictionary<string, PluginEntry> _plugins = new Dictionary<string, PluginEntry>();
    private List<PluginEntry> _loadedPlugins = new List<PluginEntry>();
    private object _pluginsLock = new object();

    /// <summary>
    /// Creates a new instance of the Plugin Manager and initializes it by the specified service provider.
    /// </summary>
    /// <param name="serviceProvider">A service container.</param>
    /// <exception cref="ArgumentNullException"><paramref name="serviceProvider"/> is a <B>null</B> reference (<B>Nothing</B> in Visual Basic).</exception>
    public PluginManager(IServiceProvider serviceProvider)
    {
        if (serviceProvider == null)
            throw new ArgumentNullException("serrviceProvider");

        _serviceProvider = serviceProvider;

        // The tracer is optional. Every trace call in this class checks it for null, and Terminate
        // clears it at the end.
        _tracer = ServiceProviderExtensions.GetService<ITracer>(serviceProvider);
        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            _tracer.LogVerbose("Plugin manager created.");
    }

    /// <summary>
    /// Releases all resources used by this object.
    /// </summary>
    public void Dispose()
    {
        Terminate();
    }

    /// <summary>
    /// Registers every valid plugin node below the "plugins" node of the tree. Invalid nodes are
    /// traced and skipped, and nothing is loaded here; loading happens in AutoLoadPlugins or on
    /// request.
    /// </summary>
    internal void Initialize(IDataTree tree)
    {
        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            _tracer.LogVerbose("Initialization of plugin manager started.");

        if (tree == null)
            throw new ArgumentNullException("tree");

        IDataNode pluginsRoot;

        // get the collection node with plugins in the tree
        if (tree.TryGetNode(null, PluginsNodeName, out pluginsRoot) && pluginsRoot.Nodes != null)
        {
            // walk around all plugin nodes
            for (int i = 0; i < pluginsRoot.Nodes.Count; i++)
            {
                PluginDescriptor pluginData = ParsePluginNode(_tracer, pluginsRoot.Nodes[i]);

                // The entry is skipped only when both AssemblyName and CodeBase (a file path given
                // to Assembly.LoadFrom) are empty. Either one alone is enough to load.
                if (String.IsNullOrEmpty(pluginData.AssemblyName) && String.IsNullOrEmpty(pluginData.CodeBase))
                {
                    // no assembly or code base to load
                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                        _tracer.LogErrorFormat("A plugin '{0}' has no assembly defined in the tree.", pluginData.Name);
                    continue;
                }
                // ClassName holds the type name passed to Assembly.GetType, so an entry without it
                // can never be instantiated.
                if (String.IsNullOrEmpty(pluginData.ClassName))
                {
                    // no class to create plugin object
                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                        _tracer.LogErrorFormat("A plugin '{0}' doesn't have a class name in the tree.", pluginData.Name);
                    continue;
                }

                PluginEntry plugin = new PluginEntry();
                plugin.Descriptor = pluginData;
                // a plugin that is disabled by default cannot be loaded
                plugin.IsEnabled = !pluginData.IsDefault;
                // Keys are lower-cased with the invariant culture, so IDs that differ only in case
                // name the same plugin, and a later node replaces an earlier one with the same
                // lowered name. Every lookup must lower its key the same way.
                _plugins[pluginData.Name.ToLowerInvariant()] = plugin;

                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                    _tracer.LogVerboseFormat("The plugin '{0}' was successfully registered.", pluginData.Name);
            }
        }
        else
        {
            // A tree without a "plugins" node is not an error: the manager just starts with no
            // registered plugins.
            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                _tracer.LogWarningFormat("A data tree doesn't contain '{0}' node.", PluginsNodeName);
        }

        InitializeCore();

        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            _tracer.LogVerbose("Initialization of plugin manager finished.");
    }

    internal void AutoLoadPlugins()
    {
        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            _tracer.LogVerbose("Auto loading plugins...");

        foreach (KeyValuePair<string, PluginEntry> keyValuePair in _plugins)
        {
            string pluginID = keyValuePair.Key;
            PluginEntry plugin = keyValuePair.Value;
            // Only plugins with LoadAtStartup=true that are not disabled by default are loaded
            // here. The others stay registered and can be loaded later on request.
            if (plugin.Descriptor.LoadAtStartup && keyValuePair.Value.IsEnabled)
            {
                // A failure of one plugin must not stop the rest from loading. The cause was
                // already traced and reported through PluginLoadFailed inside LoadPlugin, so only
                // an information line is added here.
                try
                {
                    // the instance of the plugin will be created and its SetSite method will be called
                    LoadPlugin(pluginID);
                }
                catch
                {
                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Information)
                        _tracer.LogInfoFormat("The plugin '{0}' did not load at startup.", pluginID);
                }
            }
        }
    }

    /// <summary>
    /// Can run only once. Later calls, including through Dispose, do nothing.
    /// </summary>
    internal void Terminate()
    {
        // Terminate may not be called from .NET finalizer 
        if (!_disposed)
        {
            // The flag is set before any plugin is unloaded, so UnloadPlugin ignores a cancel
            // request from PluginUnloading handlers during termination, and LoadPlugin refuses new
            // loads from here on.
            _disposed = true;

            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                _tracer.LogVerbose("Plugin Manager termination started.");

            TerminateCore();

            // unload plugins
            while (_loadedPlugins.Count > 0)
            {
                // Plugins are unloaded from the most recently loaded back to the first, so a
                // plugin loaded later is disposed before any it was loaded after. Each
                // UnloadPlugin call removes the entry from _loadedPlugins, which is what lets this
                // loop end.
                PluginEntry pluginHandle = _loadedPlugins[_loadedPlugins.Count - 1];
                UnloadPlugin(pluginHandle.Descriptor.Name);
            }

            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                _tracer.LogVerbose("Plugin Manager termination finished.");

            // References are dropped only after every plugin has been unloaded, because unloading
            // still traces through _tracer.
            _serviceProvider = null;
            _tracer = null;
        }
    }

    internal static PluginDescriptor ParsePluginNode(ITracer tracer, IDataNode pluginNode)
    {
        // The descriptor name is taken from the node name, and that name later becomes the
        // registration key.
        PluginDescriptor pluginData = new PluginDescriptor();
        pluginData.Name = pluginNode.Name;

        for (int i = 0; i < pluginNode.Items.Count; i++)
        {
            IDataItem item = pluginNode.Items[i];
            // Item names match case-insensitively. TryGetValue leaves an option it cannot find at its
            // default, which Initialize then treats as an empty string.
            if (String.Equals(item.Name, "Source", StringComparison.InvariantCultureIgnoreCase))
            {
                item.TryGetValue("ClassName", out pluginData.ClassName);
                item.TryGetValue("Assembly", out pluginData.AssemblyName);
                item.TryGetValue("CodeBase", out pluginData.CodeBase);
            }
            else if (String.Equals(item.Name, "Behavior", StringComparison.InvariantCultureIgnoreCase))
            {
                String str;
                // A missing option leaves the field at false. An unparsable value produces a
                // warning, and Boolean.TryParse sets the field to false in that case.
                if (item.TryGetValue("LoadAtStartup", out str) && !Boolean.TryParse(str, out pluginData.LoadAtStartup))
                {
                    if (tracer != null && tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                        tracer.LogWarningFormat("A plugin '{0}' has invalid value for 'LoadAtStartup' option in the tree.", pluginData.Name);
                }
                if (item.TryGetValue("DefaultDisabled", out str) && !Boolean.TryParse(str, out pluginData.IsDefault))
                {
                    if (tracer != null && tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                        tracer.LogWarningFormat("A plugin '{0}' has invalid value for 'DefaultDisabled' option in the tree.", pluginData.Name);
                }
            }
            else
            {
                if (tracer != null && tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                    tracer.LogWarningFormat("A plugin '{0}' has an unknwon item '{1}' in the tree.", pluginData.Name, item.Name);
            }
        }

        return pluginData;
    }

    void InitializeCore()
    {
    }

    void TerminateCore()
    {
    }

    void LoadAssembly(PluginEntry handle)
    {
        if (handle == null)
            throw new ArgumentNullException("handle");

        // Both loading and instance creation return early when already done, so a retry after a
        // later step failed reuses the assembly that is already loaded.
        if (handle.Assembly != null)
            return;     // already loaded

        try
        {
            // A non-empty Version takes precedence: the assembly is loaded from that file.
            // Otherwise Path is treated as an assembly name for Assembly.Load.
            if (!String.IsNullOrEmpty(handle.Descriptor.CodeBase))
            {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                    _tracer.LogVerboseFormat("Loading assembly for plugin '{0}' from file '{1}'...", handle.Descriptor.Name, handle.Descriptor.CodeBase);

                handle.Assembly = Assembly.LoadFrom(handle.Descriptor.CodeBase);
            }
            else
            {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                    _tracer.LogVerboseFormat("Loading assembly '{1}' for plugin '{0}'...", handle.Descriptor.Name, handle.Descriptor.AssemblyName);

                handle.Assembly = Assembly.Load(handle.Descriptor.AssemblyName);
            }

            InstantiateDefaultMemberTypes(handle.Assembly);
        }
        catch (Exception ex)
        {
            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                _tracer.LogErrorFormat("Failed to load the assembly '{0}' for plugin '{1}': {2} ({3})",
                    !String.IsNullOrEmpty(handle.Descriptor.CodeBase) ? handle.Descriptor.CodeBase : handle.Descriptor.AssemblyName,
                    handle.Descriptor.Name, ex.Message, ex.GetType().Name);

            if (_pluginLoadFailed != null)
            {
                _pluginLoadFailed(handle.Descriptor.Name, PluginLoadFailureReason.AssemblyLoadFail, ex);
            }

            // The failure is rethrown after notifying handlers, so LoadPlugin stops before
            // creating an instance and the plugin is never added to _loadedPlugins.
            throw;
        }

        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            _tracer.LogVerboseFormat("The assembly for plugin '{0}' successfully loaded.", handle.Descriptor.Name);
    }

    void CreatePluginInstance(PluginEntry handle)
    {
        if (handle == null)
            throw new ArgumentNullException("handle");

        if (handle.Plugin != null)
            return;     // already loaded

        // Requires LoadAssembly to have succeeded first. LoadPlugin keeps this order.
        if (handle.Assembly == null)
            throw new InvalidOperationException(String.Format("An instance of the plugin '{0}' cannot be created until it's assembly is not loaded.", handle.Descriptor.Name));

        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            _tracer.LogVerboseFormat("Searching for type '{0}' in assembly '{1}' to create plugin '{2}'...", handle.Descriptor.ClassName, handle.Assembly.FullName, handle.Descriptor.Name);

        // Assembly.GetType returns null instead of throwing for an unknown name. That null is
        // turned into a TypeLoadException here, so callers see a single failure path.
        Type type = handle.Assembly.GetType(handle.Descriptor.ClassName);
        if (type == null)
        {
            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                _tracer.LogErrorFormat("The type '{0}' was not found in assembly '{1}' to create plugin '{2}'...", handle.Descriptor.ClassName, handle.Assembly.FullName, handle.Descriptor.Name);

            Exception ex = new TypeLoadException(String.Format("The type '{0}' could not be found in the assemly '{1}'.", handle.Descriptor.ClassName, handle.Assembly.FullName));

            if (_pluginLoadFailed != null)
            {
                _pluginLoadFailed(handle.Descriptor.Name, PluginLoadFailureReason.TypeNotFound, ex);
            }

            throw ex;
        }

        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            _tracer.LogVerboseFormat("Creating an object instance of type '{0}'...", type.FullName);

        object obj;
        try
        {
            obj = Activator.CreateInstance(type);
        }
        catch (Exception ex)
        {
            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                _tracer.LogErrorFormat("Failed to create an instance of the plugin '{0}' (type='{1}'): {2} ({3})", handle.Descriptor.Name, type.FullName, ex.Message, ex.GetType().Name);

            if (_pluginLoadFailed != null)
            {
                _pluginLoadFailed(handle.Descriptor.Name, PluginLoadFailureReason.InstanceCreationFail, ex);
            }

            throw;
        }

        try
        {
            // The cast sits in its own try so that an object which does not implement IPlugin is
            // reported with InterfaceNotImplemented rather than as a creation failure.
            handle.Plugin = (IPlugin)obj;
        }
        catch (InvalidCastException ex)
        {
            // plugin class doesn't implement IPlugin interface
            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                _tracer.LogErrorFormat("The '{0}' plugin's object '{1}' doesn't implement required IPlugin interface.", handle.Descriptor.Name, type.FullName);

            if (_pluginLoadFailed != null)
            {
                _pluginLoadFailed(handle.Descriptor.Name, PluginLoadFailureReason.InterfaceNotImplemented, ex);
            }

            throw;
        }

        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            _tracer.LogVerboseFormat("The '{0}' plugin instance was successfully created.", handle.Descriptor.Name);
    }

    void SetPluginSite(PluginEntry handle)
    {
        try
        {
            // Plugins receive the manager's own service provider. If Initialize throws, handle.Plugin
            // stays set but the entry is never added to _loadedPlugins, so IsLoaded reports true
            // while Terminate will not unload it.
            handle.Plugin.Initialize(_serviceProvider);
        }
        catch (Exception ex)
        {
            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                _tracer.LogErrorFormat("An unexpected error occurred when called SetSite on an instance of the plugin '{0}' (type='{1}'): {2} ({3})",
                    handle.Descriptor.Name, handle.Plugin.GetType().FullName, ex.Message, ex.GetType().Name);

            if (_pluginLoadFailed != null)
            {
                _pluginLoadFailed(handle.Descriptor.Name, PluginLoadFailureReason.InterfaceFail, ex);
            }

            throw;
        }
    }

    private void InstantiateDefaultMemberTypes(Assembly assembly)
    {
        // Create and dispose an instance of each non-abstract type that carries a default member attribute without a member name
        try
        {
            foreach (var type in assembly.GetTypes())
            {
                if ((type.Attributes & TypeAttributes.Abstract) == TypeAttributes.Abstract)
                   continue;

                var defaultMembers = type.GetCustomAttributes(typeof(DefaultMemberAttribute), true);
                if (defaultMembers == null || defaultMembers.Length != 1)
                    continue;

                if (((DefaultMemberAttribute)defaultMembers[0]).MemberName != null)
                    continue;
                
                var cInfo = type.GetConstructor(new Type[0]);
                if (cInfo != null)
                {
                    var disposable = cInfo.Invoke(null) as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
            }
        }
        catch
        { }
    }

    #region IPluginManager Members

    #region IsRegistered

    /// <summary>
    /// Returns a value indicating whether the plugin has been registered in the Plugin Manager.
    /// </summary>
    /// <param name="pluginID">An identifier of the plugin to check whether it's registered in the Plugin Manager.</param>
    /// <returns>Returns a value indicating whether the plugin has been registered in the Plugin Manager.</returns>
    /// <exception cref="ArgumentNullException">The <paramref name="pluginID"/> is a <B>null</B> reference (<B>Nothing</B> in Visual Basic)
    /// or an empty string (<B>String.Empty</B>).</exception>
    public bool IsRegistered(string pluginID)
    {
        if (String.IsNullOrEmpty(pluginID))
            throw new ArgumentNullException("pluginID");

        lock (_pluginsLock)
        {
            // An empty or null ID throws instead of returning false.
            return _plugins.ContainsKey(pluginID.ToLowerInvariant());
        }
    }

    bool IPluginManager.IsRegistered(string pluginID)
    {
        return IsRegistered(pluginID);
    }

    #endregion

    #region ContainsPlugin

    /// <summary>
    /// Returns a value indicating whether the Plugin Manager contains the plugin.
    /// </summary>
    /// <param name="pluginID">An identifier of the plugin to look for.</param>
    /// <returns>Returns <B>true</B> if the plugin is known to the Plugin Manager; otherwise <B>false</B>.</returns>
    /// <exception cref="ArgumentNullException">The <paramref name="pluginID"/> is a <B>null</B> reference (<B>Nothing</B> in Visual Basic)
    /// or an empty string (<B>String.Empty</B>).</exception>
    public bool ContainsPlugin(string pluginID)
    {
        if (String.IsNullOrEmpty(pluginID))
            throw new ArgumentNullException("pluginID");

        lock (_pluginsLock)
        {
            return _plugins.ContainsKey(pluginID.ToLowerInvariant());
        }
    }

    bool IPluginManager.IsEnabled(string pluginID)
    {
        lock (_pluginsLock)
        {
            return ContainsPlugin(pluginID) && _plugins[pluginID.ToLowerInvariant()].IsEnabled;
        }
    }

    #endregion

    #region IsLoaded

    /// <summary>
    /// Returns a value indicating whether the plugin has been loaded.
    /// </summary>
    /// <param name="pluginID">An identifier of the plugin to check whether it's loaded.</param>
    /// <returns>Returns <B>true</B> if the plugin has been loaded; otherwise <B>false</B>.</returns>
    /// <exception cref="ArgumentNullException">The <paramref name="pluginID"/> is a <B>null</B> reference (<B>Nothing</B> in Visual Basic)
    /// or an empty string (<B>String.Empty</B>).</exception>
    public bool IsLoaded(string pluginID)
    {
        if (String.IsNullOrEmpty(pluginID))
            throw new ArgumentNullException("pluginID");

        PluginEntry handle;
        lock (_pluginsLock)
        {
            // Loaded means an instance exists. An entry whose instance was cleared by UnloadPlugin
            // reports false.
            return _plugins.TryGetValue(pluginID.ToLowerInvariant(), out handle) &&
                handle.Plugin != null;
        }
    }

    bool IPluginManager.IsLoaded(string pluginID)
    {
        return IsLoaded(pluginID);
    }

    #endregion

    #region LoadPlugin

    /// <summary>
    /// Activates the specified plugin object.
    /// </summary>
    /// <param name="pluginID">An identifier of the plugin to activate.</param>
    /// <exception cref="ArgumentNullException"><paramref name="pluginID"/> is a <B>null</B> reference (<B>Nothing</B> in Visual Basic).</exception>
    /// <exception cref="ArgumentException">Plugin is not registered. See <see cref="IsRegistered"/>.</exception>
    /// <exception cref="OperationCanceledException">Operation was canceled.</exception>
    /// <exception cref="TypeLoadException">The plugin's class name doesn't have a match name.</exception>
    /// <exception cref="InvalidOperationException">Plugin is disabled.<br/>
    /// <B>-OR-</B><br/>
    /// Plugin Manager has been already disposed.</exception>
    /// <returns>Returns an instance of a plugin.</returns>
    public IPlugin LoadPlugin(string pluginID)
    {
        if (String.IsNullOrEmpty(pluginID))
            throw new ArgumentNullException("pluginID");

        // Loading runs entirely under the lock, including the event handlers, so a handler that
        // waits for another thread which also loads or unloads can deadlock.
        lock (_pluginsLock)
        {
            PluginEntry handle;
            if (!_plugins.TryGetValue(pluginID.ToLowerInvariant(), out handle))
            {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                    _tracer.LogErrorFormat("An attempt to load plugin '{0}' failed, because it's not registered.", pluginID);
                Exception ex1 = new ArgumentException(String.Format("A plugin '{0}' is not registered", pluginID), "pluginID");
                if (_pluginLoadFailed != null)
                {
                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                        _tracer.LogVerboseFormat("Start raise 'PluginLoadFailed' event for plugin '{0}'.", pluginID);
                    _pluginLoadFailed(pluginID, PluginLoadFailureReason.PluginNotRegistered, ex1);
                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                        _tracer.LogVerboseFormat("Finish raise 'PluginLoadFailed' event for plugin '{0}'.", pluginID);
                }
                // Every refusal follows the same pattern: trace the error, notify PluginLoadFailed
                // with a reason, then throw the same exception object the handlers received.
                throw ex1;
            }
            else
            {
                if (!handle.IsEnabled)
                {
                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                        _tracer.LogErrorFormat("An attempt to load plugin '{0}' failed, because it's disabled for loading.", pluginID);
                    Exception ex1 = new InvalidOperationException(String.Format("The plugin '{0}' is disabled for loading.", pluginID));
                    if (_pluginLoadFailed != null)
                    {
                        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                            _tracer.LogVerboseFormat("Start raise 'PluginLoadFailed' event for plugin '{0}'.", pluginID);
                        _pluginLoadFailed(pluginID, PluginLoadFailureReason.PluginIsDisabled, ex1);
                        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                            _tracer.LogVerboseFormat("Finish raise 'PluginLoadFailed' event for plugin '{0}'.", pluginID);
                    }
                    throw ex1;
                }
                else
                {
                    // A plugin that is already loaded is returned as is, without raising
                    // PluginLoading or PluginLoaded again.
                    if (handle.Plugin == null)
                    {
                        // The disposed check is reached only when a new instance would be created.
                        // A plugin loaded earlier is still returned after termination if its entry
                        // survived.
                        if (_disposed)
                        {
                            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                                _tracer.LogErrorFormat("An attempt to load plugin '{0}' failed, because Plugin Manager is disposed.", pluginID);
                            Exception ex1 = new InvalidOperationException(String.Format("The plugin '{0}' cannot be loaded, because Plugin Manager is already disposed.", pluginID));
                            if (_pluginLoadFailed != null)
                            {
                                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                                    _tracer.LogVerboseFormat("Start raise 'PluginLoadFailed' event for plugin '{0}'.", pluginID);
                                _pluginLoadFailed(pluginID, PluginLoadFailureReason.PluginManagerIsDisposed, ex1);
                                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                                    _tracer.LogVerboseFormat("Finish raise 'PluginLoadFailed' event for plugin '{0}'.", pluginID);
                            }
                            throw ex1;
                        }

                        if (_pluginLoading != null)
                        {
                            bool cancel = false;

                            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                                _tracer.LogVerboseFormat("Start raise 'PluginLoading' event for plugin '{0}'.", pluginID);
                            // Handlers may set cancel to veto the load. The veto becomes an
                            // OperationCanceledException and is reported as LoadingCancelled.
                            _pluginLoading(pluginID, ref cancel);
                            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                                _tracer.LogVerboseFormat("Finish raise 'PluginLoading' event for plugin '{0}'.", pluginID);

                            if (cancel)
                            {
                                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Information)
                                    _tracer.LogInfoFormat("The plugin '{0}' was canceled to be loaded.", pluginID);
                                Exception ex1 = new OperationCanceledException(String.Format("The plugin '{0}' was canceled to be loaded.", pluginID));
                                if (_pluginLoadFailed != null)
                                {
                                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                                        _tracer.LogVerboseFormat("Start raise 'PluginLoadFailed' event for plugin '{0}'.", pluginID);
                                    _pluginLoadFailed(pluginID, PluginLoadFailureReason.LoadingCancelled, ex1);
                                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                                        _tracer.LogVerboseFormat("Finish raise 'PluginLoadFailed' event for plugin '{0}'.", pluginID);
                                }
                                throw ex1;
                            }
                        }


                        // The order matters: the assembly must be loaded before the type can be
                        // created, and SetSite needs the created instance. The entry joins
                        // _loadedPlugins only after all three steps succeed.
                        LoadAssembly(handle);
                        CreatePluginInstance(handle);
                        SetPluginSite(handle);

                        _loadedPlugins.Add(handle);

                        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Information)
                            _tracer.LogInfoFormat("The plugin '{0}' was successfully loaded.", pluginID);

                        if (_pluginLoaded != null)
                        {
                            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                                _tracer.LogVerboseFormat("Start raise 'PluginLoaded' event for plugin '{0}'.", pluginID);
                            _pluginLoaded(pluginID, handle.Plugin);
                            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                                _tracer.LogVerboseFormat("Finish raise 'PluginLoaded' event for plugin '{0}'.", pluginID);
                        }
                    }

                    return handle.Plugin;
                }
            }
        }
    }

    IPlugin IPluginManager.Load(string pluginID)
    {
        return LoadPlugin(pluginID);
    }

    #endregion

    #region UnloadPlugin

    /// <summary>
    /// Deactivates the specified plugin.
    /// </summary>
    /// <param name="pluginID">An identifier of the plugin to unload.</param>
    /// <exception cref="ArgumentNullException">The <paramref name="pluginID"/> is a <B>null</B> reference (<B>Nothing</B> in Visual Basic)
    /// or an empty string (<B>String.Empty</B>).</exception>
    /// <exception cref="ArgumentException">Plugin is not registered. See <see cref="IsRegistered"/>.</exception>
    /// <exception cref="OperationCanceledException">Operation was canceled.</exception>
    public void UnloadPlugin(string pluginID)
    {
        if (String.IsNullOrEmpty(pluginID))
            throw new ArgumentNullException("pluginID");

        lock (_pluginsLock)
        {
            PluginEntry handle;
            if (!_plugins.TryGetValue(pluginID.ToLowerInvariant(), out handle))
            {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                    _tracer.LogErrorFormat("An attempt to unload plugin '{0}' failed, because it's not registered.", pluginID);

                throw new ArgumentException(String.Format("A plugin '{0}' is not registered", pluginID), "pluginID");
            }

            // Unloading a registered plugin that is not loaded does nothing and raises no events.
            if (handle.Plugin == null)
                return;     // plugin is not loaded, so it cannot be unloaded

            bool cancel = false;
            if (_pluginUnloading != null)
            {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                    _tracer.LogVerboseFormat("Start raise 'PluginUnloading' event for plugin '{0}'.", pluginID);
                _pluginUnloading(pluginID, handle.Plugin, ref cancel);
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                    _tracer.LogVerboseFormat("Finish raise 'PluginUnloading' event for plugin '{0}'.", pluginID);
            }

            // A cancel request is honoured only while the manager is alive. Once Terminate has set
            // _disposed, every loaded plugin is unloaded whatever the handlers answer.
            if (cancel && !_disposed)
            {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Information)
                    _tracer.LogInfoFormat("The plugin '{0}' was canceled to be unloaded.", pluginID);
                throw new OperationCanceledException(String.Format("The plugin '{0}' has been canceled to be unloaded.", pluginID));
            }

            // Plugins that do not implement IDisposable are still unloaded. Only a warning is
            // written.
            IDisposable disposable = handle.Plugin as IDisposable;
            if (disposable != null)
            {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                    _tracer.LogVerboseFormat("Dispose '{0}' plugin's object.", pluginID);

                try
                {
                    disposable.Dispose();
                }
                catch (Exception ex)
                {
                    if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
                        _tracer.LogErrorFormat("The plugin '{0}' failed to dispose (type='{1}'): {2} ({3})", pluginID, disposable.GetType().FullName, ex.Message, ex.GetType().Name);

                    if (_pluginUnloadError != null)
                    {
                        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                            _tracer.LogVerboseFormat("Start raise 'PluginUnloadError' event for plugin '{0}'.", pluginID);
                        _pluginUnloadError(pluginID, ex);
                        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                            _tracer.LogVerboseFormat("Finish raise 'PluginUnloadError' event for plugin '{0}'.", pluginID);
                    }
                }
            }
            else
            {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                    _tracer.LogWarningFormat("The '{0}' plugin's object does not implement IDisposable interface. This plugin may not free system resources.", pluginID);
            }

            // The entry is removed and its Plugin cleared even when Dispose threw. A failing
            // Dispose is reported through PluginUnloadError but still counts as an unload, so
            // PluginUnloaded is raised afterwards.
            _loadedPlugins.Remove(handle);
            handle.Plugin = null;

            if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Information)
                _tracer.LogInfoFormat("The plugin '{0}' was unloaded.", pluginID);
            if (_pluginUnloaded != null)
            {
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                    _tracer.LogVerboseFormat("Start raise 'PluginUnloaded' event for plugin '{0}'.", pluginID);
                _pluginUnloaded(pluginID);
                if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                    _tracer.LogVerboseFormat("Finish raise 'PluginUnloaded' event for plugin '{0}'.", pluginID);
            }
        }
    }

    void IPluginManager.Unload(string pluginID)
    {
        UnloadPlugin(pluginID);
    }

    #endregion

    #region RegisterPlugin

    /// <summary>
    /// Adds either registered or not plugin object to Plugin Manager.
    /// </summary>
    /// <param name="pluginID">A plugin identifier.</param>
    /// <param name="plugin">A plugin object.</param>
    /// <exception cref="ArgumentNullException">The <paramref name="pluginID"/> is a <B>null</B> reference (<B>Nothing</B> in Visual Basic)
    /// or <paramref name="plugin"/> is a <B>null</B> reference (<B>Nothing</B> in Visual Basic).</exception>
    /// <exception cref="InvalidOperationException">Plugin with the same id is already added to the Plugin Manager or registered within it.</exception>
    public void RegisterPlugin(string pluginID, IPlugin plugin)
    {
        if (String.IsNullOrEmpty(pluginID))
            throw new ArgumentNullException("pluginID");

        if (plugin == null)
            throw new ArgumentNullException("plugin");

        // A plugin added this way is treated as loaded at once: it joins _loadedPlugins, so
        // Terminate unloads and disposes it, and PluginLoaded is raised. SetSite is never called
        // for it, and its descriptor has only a name.
        string pluginIDLower = pluginID.ToLowerInvariant();
        // IDs are compared after lower-casing, so "Foo" is rejected when "foo" is already
        // registered.
        if (_plugins.ContainsKey(pluginIDLower))
            throw new InvalidOperationException(String.Format("The plugin with ID '{0}' is already registered.", pluginID));

        PluginEntry handle = new PluginEntry()
            {
                Descriptor = new PluginDescriptor() { Name = pluginID },
                Assembly = plugin.GetType().Assembly,
                IsEnabled = true,
                Plugin = plugin
            };
        _plugins.Add(pluginIDLower, handle);
        _loadedPlugins.Add(handle);

        if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            _tracer.LogVerboseFormat("The plugin '{0}' of type '{1}' successfully added at runtime.", pluginID, plugin.GetType().FullName);

        // PluginLoaded is raised for a runtime-added plugin just as for one loaded from the tree,
        // so subscribers cannot tell the two apart.
        if (_pluginLoaded != null)
            _pluginLoaded(pluginID, plugin);
    }
    #endregion

    #region Events

    #region PluginLoading

    /// <summary>
    /// Adds a handler that is called before a plugin will be loaded.
    /// </summary>
    public void AddPluginLoading(PluginLoadingHandler value)
    {
        PluginLoadingHandler handler;
        PluginLoadingHandler current = _pluginLoading;
        // The handler list is updated with a compare-and-swap loop instead of a lock. If another
        // thread changes the field between the read and the exchange, CompareExchange returns the
        // newer value and the combine is retried against it, so no concurrent add or remove is
        // lost.
        do
        {
            handler = current;
            PluginLoadingHandler newHandler = (PluginLoadingHandler)Delegate.Combine(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginLoading, newHandler, handler);
        }
        while (current != handler);
    }

    /// <summary>
    /// Removes a handler that is called before a plugin will be loaded.
    /// </summary>
    public void RemovePluginLoading(PluginLoadingHandler value)
    {
        PluginLoadingHandler handler;
        PluginLoadingHandler current = _pluginLoading;
        // Same compare-and-swap retry as in the add method. Removing a handler that was never
        // added leaves the list unchanged.
        do
        {
            handler = current;
            PluginLoadingHandler newHandler = (PluginLoadingHandler)Delegate.Remove(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginLoading, newHandler, handler);
        }
        while (current != handler);
    }

    event PluginLoadingHandler IPluginManager.PluginLoading
    {
        add { AddPluginLoading(value); }
        remove { RemovePluginLoading(value); }
    }

    #endregion

    #region PluginLoaded

    /// <summary>
    /// Adds a handler that is called when a plugin was successfully loaded.
    /// </summary>
    public void AddPluginLoaded(PluginLoadedHandler value)
    {
        PluginLoadedHandler handler;
        PluginLoadedHandler current = _pluginLoaded;
        do
        {
            handler = current;
            PluginLoadedHandler newHandler = (PluginLoadedHandler)Delegate.Combine(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginLoaded, newHandler, handler);
        }
        while (current != handler);
    }

    /// <summary>
    /// Removes a handler that is called when a plugin was successfully loaded.
    /// </summary>
    public void RemovePluginLoaded(PluginLoadedHandler value)
    {
        PluginLoadedHandler handler;
        PluginLoadedHandler current = _pluginLoaded;
        do
        {
            handler = current;
            PluginLoadedHandler newHandler = (PluginLoadedHandler)Delegate.Remove(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginLoaded, newHandler, handler);
        }
        while (current != handler);
    }

    event PluginLoadedHandler IPluginManager.PluginLoaded
    {
        add { AddPluginLoaded(value); }
        remove { RemovePluginLoaded(value); }
    }

    #endregion

    #region PluginLoadFailed

    /// <summary>
    /// Adds a handler that is called when plugin loading process failed for any reason. 
    /// See also <see cref="PluginLoadFailureReason"/>.
    /// </summary>
    public void AddPluginLoadFailed(PluginLoadFailedHandler value)
    {
        PluginLoadFailedHandler handler;
        PluginLoadFailedHandler current = _pluginLoadFailed;
        do
        {
            handler = current;
            PluginLoadFailedHandler newHandler = (PluginLoadFailedHandler)Delegate.Combine(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginLoadFailed, newHandler, handler);
        }
        while (current != handler);
    }

    /// <summary>
    /// Removes a handler that is called when plugin loading process failed for any reason.
    /// </summary>
    public void RemovePluginLoadFailed(PluginLoadFailedHandler value)
    {
        PluginLoadFailedHandler handler;
        PluginLoadFailedHandler current = _pluginLoadFailed;
        do
        {
            handler = current;
            PluginLoadFailedHandler newHandler = (PluginLoadFailedHandler)Delegate.Remove(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginLoadFailed, newHandler, handler);
        }
        while (current != handler);
    }

    event PluginLoadFailedHandler IPluginManager.PluginLoadFailed
    {
        add { AddPluginLoadFailed(value); }
        remove { RemovePluginLoadFailed(value); }
    }

    #endregion

    #region PluginUnloading

    /// <summary>
    /// Adds a handler that is called before a plugin will be unloaded.
    /// </summary>
    public void AddPluginUnloading(PluginUnloadingHandler value)
    {
        PluginUnloadingHandler handler;
        PluginUnloadingHandler current = _pluginUnloading;
        do
        {
            handler = current;
            PluginUnloadingHandler newHandler = (PluginUnloadingHandler)Delegate.Combine(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginUnloading, newHandler, handler);
        }
        while (current != handler);
    }

    /// <summary>
    /// Removes a handler that is called before a plugin will be unloaded.
    /// </summary>
    public void RemovePluginUnloading(PluginUnloadingHandler value)
    {
        PluginUnloadingHandler handler;
        PluginUnloadingHandler current = _pluginUnloading;
        do
        {
            handler = current;
            PluginUnloadingHandler newHandler = (PluginUnloadingHandler)Delegate.Remove(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginUnloading, newHandler, handler);
        }
        while (current != handler);
    }

    event PluginUnloadingHandler IPluginManager.PluginUnloading
    {
        add { AddPluginUnloading(value); }
        remove { RemovePluginUnloading(value); }
    }

    #endregion

    #region PluginUnloaded

    /// <summary>
    /// Adds a handler that is called when a plugin was successfully unloaded.
    /// </summary>
    public void AddPluginUnloaded(PluginUnloadedHandler value)
    {
        PluginUnloadedHandler handler;
        PluginUnloadedHandler current = _pluginUnloaded;
        do
        {
            handler = current;
            PluginUnloadedHandler newHandler = (PluginUnloadedHandler)Delegate.Combine(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginUnloaded, newHandler, handler);
        }
        while (current != handler);
    }

    /// <summary>
    /// Removes a handler that is called when a plugin was successfully unloaded.
    /// </summary>
    public void RemovePluginUnloaded(PluginUnloadedHandler value)
    {
        PluginUnloadedHandler handler;
        PluginUnloadedHandler current = _pluginUnloaded;
        do
        {
            handler = current;
            PluginUnloadedHandler newHandler = (PluginUnloadedHandler)Delegate.Remove(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginUnloaded, newHandler, handler);
        }
        while (current != handler);
    }

    event PluginUnloadedHandler IPluginManager.PluginUnloaded
    {
        add { AddPluginUnloaded(value); }
        remove { RemovePluginUnloaded(value); }
    }

    #endregion

    #region PluginUnloadError

    /// <summary>
    /// Adds a handler that is called when some unexpected error has been occurred when call IDisposable.Dispose method on a plugin.
    /// </summary>
    public void AddPluginUnloadError(PluginUnloadErrorHandler value)
    {
        PluginUnloadErrorHandler handler;
        PluginUnloadErrorHandler current = _pluginUnloadError;
        do
        {
            handler = current;
            PluginUnloadErrorHandler newHandler = (PluginUnloadErrorHandler)Delegate.Combine(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginUnloadError, newHandler, handler);
        }
        while (current != handler);
    }

    /// <summary>
    /// Removes a handler that is called when some unexpected error has been occurred when call IDisposable.Dispose method on a plugin.
    /// </summary>
    public void RemovePluginUnloadError(PluginUnloadErrorHandler value)
    {
        PluginUnloadErrorHandler handler;
        PluginUnloadErrorHandler current = _pluginUnloadError;
        do
        {
            handler = current;
            PluginUnloadErrorHandler newHandler = (PluginUnloadErrorHandler)Delegate.Remove(handler, value);
            current = System.Threading.Interlocked.CompareExchange(ref _pluginUnloadError, newHandler, handler);
        }
        while (current != handler);
    }

    event PluginUnloadErrorHandler IPluginManager.PluginUnloadError
    {
        add { AddPluginUnloadError(value); }
        remove { RemovePluginUnloadError(value); }
    }

    #endregion

    #endregion

    #endregion
}
