/*
 * Resolves application services by contract id and builds plain-text error reports. ServiceManager
 * takes registrations from two sources: factory delegates passed to RegisterService, and plugin
 * owners read from a data tree by LoadServices. GetService looks up the contract id declared on
 * the requested interface, creates the instance from its factory or from the owning plugin's
 * IServiceProvider, caches it by interface type, and raises ServiceCreated; Shutdown later
 * disposes the cached instances and blocks further creation. DefaultErrorInfoProvider classifies
 * exceptions and assembles product, exception, assembly, hardware, OS and process details into a
 * report, while DefaultExceptionHandler handles nothing itself and answers display or send
 * requests with an ActionException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Devart.AppCore.Contracts;
using Devart.Foundation;
using IServiceProvider = System.IServiceProvider;

/// <summary>
/// Plain record pairing a plugin's descriptor with its loaded assembly and plugin object; IsEnabled
/// starts as true for each new entry.
/// </summary>
internal sealed class PluginEntry
{
  internal PluginDescriptor Descriptor;
  internal Assembly Assembly;
  internal IPlugin Plugin;
  internal bool IsEnabled = true;
}

/// <summary>
/// Plain record of a plugin's registration data: its name, where its assembly and class are found,
/// and two flags for loading at startup and being the default.
/// </summary>
internal sealed class PluginDescriptor
{
  internal string Name;
  internal string AssemblyName;
  internal string CodeBase;
  internal string ClassName;
  internal bool LoadAtStartup;
  internal bool IsDefault;
}

internal sealed class ServiceManager : IServiceManager
{
  #region Fields

  private ITracer tracer;
  private IPluginManager pluginManager;
  /// <summary>
  /// Cache of created service instances, keyed by the interface type the caller asked for, not by
  /// contract id, so each distinct T gets its own entry.
  /// </summary>
  private Dictionary<Type, object> loadedServices;
  /// <summary>
  /// Keyed by contract id; each value is either a ServiceFactory from RegisterService or the item
  /// Owner stored by LoadServices, and GetService branches on which it is.
  /// </summary>
  private Dictionary<string, object> registeredServices;
  /// <summary>
  /// Guards the service cache and the whole GetService creation path, so two threads asking for the
  /// same uncached service create it only once.
  /// </summary>
  private object syncRoot;
  /// <summary>
  /// Set once by Shutdown; CheckDisposed turns it into ObjectDisposedException for creation
  /// requests and for a second Shutdown.
  /// </summary>
  private bool isDisposed;

  #endregion Fields

  #region Events

  public event ServiceCreatedHandler ServiceCreated;

  #endregion Events

  #region Constructors

  /// <summary>
  /// The tracer may be null, because every logging site checks it first; the plugin manager is
  /// required, because GetService and the plugin lookups load plugins through it.
  /// </summary>
  internal ServiceManager(ITracer tracer, IPluginManager pluginManager)
  {
    if (pluginManager == null)
      throw new ArgumentNullException("pluginManager");

    this.tracer = tracer;
    this.pluginManager = pluginManager;
    this.loadedServices = new Dictionary<Type, object>();
    this.registeredServices = new Dictionary<string, object>();
    this.syncRoot = new object();

    if (tracer != null &&
      tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
      tracer.LogVerbose("Service manager created.");
  }

  #endregion Constructors

  #region Methods

  /// <summary>
  /// Adds a factory under the contract id declared on T. It runs without syncRoot, and a duplicate
  /// id throws whether the earlier entry came from here or from LoadServices.
  /// </summary>
  public void RegisterService<T>(ServiceFactory createDelegate)
    where T : class
  {
    if (createDelegate == null)
      throw new ArgumentNullException("createDelegate");

    string key = this.GetServiceId(typeof(T));

    if (string.IsNullOrEmpty(key))
      throw new ArgumentException(string.Format(
        "The interface '{0}' must have ServiceId attribute declared on it.", typeof(T).Name), "T");

    if (this.registeredServices.ContainsKey(key))
      throw new InvalidOperationException(string.Format(
        "The service '{0}' is already registered.", key));

    registeredServices.Add(key, createDelegate);
  }

  /// <summary>
  /// True when T is already cached or its contract id has any registration. An interface with no id
  /// gives false here rather than an exception, though GetServiceId still logs a warning.
  /// </summary>
  public bool IsServiceRegistered<T>() where T : class
  {
    lock (this.syncRoot)
    {
      if (loadedServices.ContainsKey(typeof(T)))
        return true;

      string key = this.GetServiceId(typeof(T));

      if (!string.IsNullOrEmpty(key))
        return registeredServices.ContainsKey(key);

      return false;
    }
  }

  public bool IsServiceLoaded<T>() where T : class
  {
    lock (this.syncRoot)
    {
      return loadedServices.ContainsKey(typeof(T));
    }
  }

  /// <summary>
  /// Creates or returns the single cached instance for T. For example, GetService&lt;IFoo&gt;,
  /// where IFoo carries id "x" and LoadServices mapped "x" to owner "p", loads plugin "p", asks its
  /// IServiceProvider for typeof(IFoo), caches the result under IFoo, raises ServiceCreated("x",
  /// result) and returns it.
  /// </summary>
  public T GetService<T>() where T : class
  {
    lock (this.syncRoot)
    {
      Type type = typeof(T);
      object service;

      // A cache hit returns before CheckDisposed, but Shutdown empties the cache, so after
      // shutdown every call reaches that check and throws.
      if (this.loadedServices.TryGetValue(type, out service))
        return (T)service;

      this.CheckDisposed();
      string serviceId = this.GetServiceId(type);

      if (string.IsNullOrEmpty(serviceId))
        throw new ArgumentException(string.Format(
          "The interface '{0}' has no ServiceId attribute defined.", type.FullName));
      object serviceCallback;

      if (!this.registeredServices.TryGetValue(serviceId, out serviceCallback))
      {
        if (this.tracer != null &&
          this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
          this.tracer.LogWarningFormat("The required service '{0}' is not registered.", serviceId);

        throw new ArgumentException(string.Format(
          "The required service '{0}' is not registered.", serviceId));
      }

      // Registrations that are not a ServiceFactory came from LoadServices, so the value is taken
      // as the plugin id to load.
      ServiceFactory delegateService = serviceCallback as ServiceFactory;

      if (delegateService != null)
        service = (T)delegateService(serviceId);
      else
      {
        string pluginID = (string)serviceCallback;
        IServiceProvider serviceProvider = this.pluginManager.Load(pluginID) as IServiceProvider;

        if (serviceProvider == null)
        {
          if (this.tracer != null &&
            this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
            this.tracer.LogWarningFormat("The '{0}' plugin's object does not implement IServiceProvider interface.", pluginID);

          throw new InvalidOperationException(string.Format(
            "The '{0}' plugin's object does not implement IServiceProvider interface.",
            pluginID));
        }
        service = serviceProvider.GetService(type);

        if (service == null)
        {
          if (this.tracer != null &&
            this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
            this.tracer.LogWarningFormat("Unkwonow service type '{0}'.", type.FullName);

          throw new ArgumentException(string.Format(
            "Unkwonow service type '{0}'.", type.FullName));
        }
        service = (T)service;
      }

      // Caching happens before ServiceCreated is raised, so an exception from a handler still
      // leaves the instance cached and returned on later calls.
      loadedServices.Add(type, service);

      // ServiceCreated is raised while syncRoot is still held. A handler that blocks, or waits on
      // another thread that needs this lock, stalls every service lookup.
      if (ServiceCreated != null)
        ServiceCreated(serviceId, service);
      return (T)service;
    }
  }

  /// <summary>
  /// Reads only the cache and never creates a service, so it returns false for a registered service
  /// that nobody has requested through GetService yet.
  /// </summary>
  public bool TryGetService<T>(out T service)
    where T : class
  {
    lock (this.syncRoot)
    {
      object serviceValue;

      if (this.loadedServices.TryGetValue(typeof(T), out serviceValue))
      {
        service = (T)serviceValue;
        return true;
      }
      service = null;

      return false;
    }
  }

  /// <summary>
  /// Asks a specific plugin directly, bypassing the id registry, the cache and syncRoot; each call
  /// goes back to the plugin manager. A plugin object that itself implements T is returned as is.
  /// </summary>
  public T GetPluginService<T>(string pluginID)
    where T : class
  {
    if (string.IsNullOrEmpty(pluginID))
      throw new ArgumentNullException("pluginID");

    if (this.tracer != null &&
      this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
      this.tracer.LogVerboseFormat("Request the service '{0}' from the plugin '{1}'.", typeof(T).FullName, pluginID);

    // After Shutdown the plugin manager is set to null, so this path raises
    // InvalidOperationException instead of reaching a null reference.
    if (this.pluginManager == null)
    {
      if (this.tracer != null &&
        this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
        this.tracer.LogErrorFormat("Failed to get service '{0}' from the plugin '{1}', because the plugin manager is not available.",
          typeof(T).FullName, pluginID);

      throw new InvalidOperationException("The plugin manager is not available.");
    }
    IPlugin plugin = this.pluginManager.Load(pluginID);
    T service = plugin as T;

    if (service != null)
      return service;
    IServiceProvider serviceProvider = plugin as IServiceProvider;

    if (serviceProvider == null)
    {
      if (this.tracer != null &&
        this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
        this.tracer.LogErrorFormat("The '{0}' plugin's object does not implement IServiceProvider interface.", pluginID);

      throw new NotImplementedException(string.Format(
        "The '{0}' plugin's object does not implement IServiceProvider interface.",
        pluginID));
    }
    object serviceObject = serviceProvider.GetService(typeof(T));

    if (serviceObject == null &&
      this.tracer != null &&
      this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
        this.tracer.LogWarningFormat("The plugin '{0}' returned an empty instance of a service '{1}'.", pluginID, typeof(T).FullName);
    // A null result from the provider is only logged as a warning and returned to the caller as
    // null.
    return (T)serviceObject;
  }

  /// <summary>
  /// Non-throwing variant that checks, in order, the id, the plugin manager, registration, enabled
  /// state and loaded state, and returns false at the first failure. A plugin that is not yet
  /// loaded is loaded only when forceLoadPlugin is true.
  /// </summary>
  public bool TryGetPluginService<T>(string pluginID, bool forceLoadPlugin, out T service)
    where T : class
  {
    try
    {
      // Assigned first so the out parameter holds null on every early false return.
      service = null;

      if (string.IsNullOrEmpty(pluginID))
        return false;

      if (this.tracer != null &&
        this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
        this.tracer.LogVerboseFormat("Safely request the service '{0}' from the plugin '{1}'.",
          typeof(T).FullName, pluginID);

      if (this.pluginManager == null)
      {
        if (this.tracer != null &&
          this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
          this.tracer.LogErrorFormat("Failed to get service '{0}' from the plugin '{1}', because the plugin manager is not available.",
            typeof(T).FullName, pluginID);

        return false;
      }

      if (!this.pluginManager.IsRegistered(pluginID))
      {
        if (this.tracer != null &&
          this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
          this.tracer.LogErrorFormat("Failed to get service '{0}' from the plugin '{1}', because the plugin is not registered.",
            typeof(T).FullName, pluginID);

        return false;
      }

      if (!this.pluginManager.IsEnabled(pluginID))
      {
        if (this.tracer != null &&
          this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
          this.tracer.LogErrorFormat("Failed to get service '{0}' from the plugin '{1}', because the plugin is disabled.",
            typeof(T).FullName, pluginID);

        return false;
      }

      if (!this.pluginManager.IsLoaded(pluginID) && !forceLoadPlugin)
      {
        if (this.tracer != null &&
          this.tracer.Level >= Devart.Foundation.TraceLevel.Information)
          this.tracer.LogVerboseFormat("The requested service '{0}' will not be returned, because the plugin '{1}' is not loaded and the caller didn't force its loading.",
            typeof(T).FullName, pluginID);

        return false;
      }
      IPlugin plugin = null;

      // A failure inside Load becomes a plain false with nothing logged; exceptions from later
      // steps reach the outer catch, are logged and rethrown.
      try
      {
        plugin = this.pluginManager.Load(pluginID);
      }
      catch
      {
        return false;
      }
      service = plugin as T;

      if (service != null)
        return true;
      IServiceProvider serviceProvider = plugin as IServiceProvider;

      if (serviceProvider == null)
      {
        if (this.tracer != null &&
          this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
          this.tracer.LogErrorFormat("The '{0}' plugin's object does not implement IServiceProvider interface.", pluginID);
        return false;
      }
      object serviceObject = serviceProvider.GetService(typeof(T));

      if (serviceObject == null)
      {
        if (this.tracer != null &&
          this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
          this.tracer.LogWarningFormat("The plugin '{0}' returned an empty instance of a service '{1}'.", pluginID, typeof(T).FullName);
      }
      else
      {
        // An object of the wrong type leaves service null, so the method returns false and logs
        // the actual type it received.
        service = serviceObject as T;

        if (service == null &&
          this.tracer != null &&
          this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
          this.tracer.LogErrorFormat("The requested service '{0}' from the plugin '{1}' does not implement its interface. (service object type = {2})",
            typeof(T).FullName, pluginID, serviceObject.GetType().FullName);
      }
      return service != null;
    }
    catch (Exception exception)
    {
      if (this.tracer != null &&
        this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
        this.tracer.LogErrorFormat("An unexpected exception occurred in TryGetPluginService when trying to get service '{0}' from the plugin '{1}': {2} ({3})",
          typeof(T).FullName, pluginID, exception.Message, exception.GetType().FullName);
      throw;
    }
  }

  /// <summary>
  /// This reads the "service" items under /Services and maps each id to its item's Owner, which
  /// GetService later passes to the plugin manager as the plugin id. The first registration of an
  /// id wins.
  /// </summary>
  internal void LoadServices(IDataTree tree)
  {
    // Runs without syncRoot. Ids already added by RegisterService win over the tree in the same
    // way, since both share one dictionary.
    if (tree == null)
      throw new ArgumentNullException("tree");

    if (this.tracer != null &&
      this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
      this.tracer.LogVerbose("Service manager initialization started.");
    IDataNode servicesNode;

    if (!tree.TryGetNode(null, "/Services", out servicesNode) ||
      servicesNode.Items.Count == 0)
    {
      if (this.tracer != null &&
        this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
        this.tracer.LogWarning("Registration of services is absent.");
    }
    else
    {
      foreach (IDataItem item in servicesNode.Items)
      {
        // The item name is compared case-insensitively, so "Service" and "SERVICE" also register;
        // any other item is logged and skipped.
        if (!string.Equals(item.Name, "service", StringComparison.OrdinalIgnoreCase))
        {
          if (this.tracer != null &&
            this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
            this.tracer.LogWarningFormat("Unknow data item '{0}'.",
              item.Name);
        }
        else
        {
          string serviceId;

          if (!item.TryGetValue("id", out serviceId))
          {
            if (this.tracer != null &&
              this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
              this.tracer.LogWarningFormat("Invalid service data item. 'ID' attribute is not found. Owner: '{0}'.",
                item.Owner);
          }
          else
          {
            object storedOwner;

            // On a duplicate id the warning names the stored owner and the rejected owner, and the
            // first stays in place.
            if (this.registeredServices.TryGetValue(serviceId, out storedOwner))
            {
              if (this.tracer != null &&
                this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                this.tracer.LogWarningFormat("The service '{0}' is already registered by '{1}'. Owner: '{2}'.",
                  serviceId, storedOwner, item.Owner);
            }
            else
            {
              this.registeredServices.Add(serviceId, item.Owner);

              if (this.tracer != null &&
                this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                this.tracer.LogVerboseFormat("The service '{0}' was successfully registered.",
                  serviceId);
            }
          }
        }
      }
    }

    if (this.tracer != null &&
      this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
      this.tracer.LogVerbose("Service manager initialization finished.");
  }

  /// <summary>
  /// Disposes the cached services that implement IDisposable in reverse of their enumeration order
  /// in a snapshot, so the cache is not changed while it is being enumerated.
  /// </summary>
  internal void Shutdown()
  {
    lock (this.syncRoot)
    {
      // Checked before the flag is set, so calling Shutdown twice throws ObjectDisposedException
      // on the second call.
      this.CheckDisposed();
      this.isDisposed = true;
      List<KeyValuePair<Type, object>> list = new List<KeyValuePair<Type, object>>(this.loadedServices);

      for (int i = list.Count; --i >= 0; )
      {
        KeyValuePair<Type, object> pair = list[i];
        IDisposable disposable = pair.Value as IDisposable;

        if (disposable != null)
        {
          try
          {
            // Each Dispose runs in its own try, so one failing service is logged and the rest are
            // still disposed and removed.
            disposable.Dispose();
          }
          catch (Exception exception)
          {
            if (this.tracer != null &&
              this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
              this.tracer.LogErrorFormat("The service '{0}' failed to dispose. '{1}'",
                disposable.GetType().FullName, exception.Message);
          }
        }
        this.loadedServices.Remove(pair.Key);
      }
      list.Clear();

      this.loadedServices.Clear();
      // Dropping the tracer and plugin manager means later CheckDisposed failures are not logged,
      // and plugin lookups report that the manager is missing.
      this.tracer = null;
      this.pluginManager = null;
    }
  }

  private void CheckDisposed()
  {
    if (this.isDisposed)
    {
      string message = "Service Manager is disposed.";

      if (this.tracer != null &&
        this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
        this.tracer.LogError(message);

      throw new ObjectDisposedException("ServiceManager", message);
    }
  }

  /// <summary>
  /// Only the first ContractIdAttribute declared directly on the type is used, because inherited
  /// attributes are excluded. When there is none, an empty string is returned and callers treat it
  /// as "no id".
  /// </summary>
  private string GetServiceId(Type serviceType)
  {
    if (serviceType == null)
      throw new ArgumentNullException("serviceType");
    object[] attributes = serviceType.GetCustomAttributes(typeof(ContractIdAttribute), false);

    if (attributes.Length == 0)
    {
      if (this.tracer != null &&
        this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
        this.tracer.LogWarningFormat("The interface '{0}' has no ServiceId attribute defined.",
          serviceType.FullName);

      return string.Empty;
    }
    // The id comes from the attribute's Id() method; an empty result is handled by callers just
    // like a missing attribute.
    return ((ContractIdAttribute)attributes[0]).Id();
  }

  #endregion Methods
}

/// <summary>
/// Default error-information provider; the service provider is only consulted for product info and
/// may be null.
/// </summary>
internal sealed class DefaultErrorInfoProvider : IErrorInfoProvider
{
  #region Fields

  private IServiceProvider serviceProvider;

  #endregion Fields

  #region Constructors

  public DefaultErrorInfoProvider(IServiceProvider serviceProvider)
  {
    this.serviceProvider = serviceProvider;
  }

  #endregion Constructors

  #region Methods

  /// <summary>
  /// Cancellation and thread aborts map to Cancel, warning exceptions map to Notify, and everything
  /// else, including subclasses of none of these, maps to Unknown.
  /// </summary>
  public ErrorResolution GetErrorKind(Exception exception, object context)
  {
    if (exception is OperationCanceledException)
      return ErrorResolution.Cancel;

    if (exception is System.Threading.ThreadAbortException)
      return ErrorResolution.Cancel;

    if (exception is System.ComponentModel.WarningException)
      return ErrorResolution.Notify;
    return ErrorResolution.Unknown;
  }

  /// <summary>
  /// Unwraps nested TargetInvocationException layers down to the deepest one that has an inner
  /// exception and returns that inner exception's message. For TIE(TIE(IOException)), the first
  /// step moves to the inner TIE, and the next returns the IOException message; a non-TIE input or
  /// a TIE without an inner exception gives null.
  /// </summary>
  public string GetInnerMessage(Exception exception, object context)
  {
    for (TargetInvocationException tie = exception as TargetInvocationException; tie != null && tie.InnerException != null; )
    {
      TargetInvocationException t2 = tie.InnerException as TargetInvocationException;
      if (t2 == null || t2.InnerException == null)
      {
        return tie.InnerException.Message;
      }
      tie = t2;
    }
    return null;
  }

  public IProductInfo GetProductInfo(Exception exception, object context)
  {
    if (this.serviceProvider == null)
      return null;

    // Without a service provider no product info is available, and the report section must then
    // cope with a null product.
    return ServiceProviderExtensions.GetService<IProductInfo>(this.serviceProvider, false);
  }

  /// <summary>
  /// Only ProductInformation and ExceptionDetails produce text; any other kind returns null.
  /// </summary>
  public string BuildReport(ErrorReportKind kind, Exception exception, object context, IProductInfo product)
  {
    if (kind == ErrorReportKind.ProductInformation)
    {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append("Vendor: ");
      // Each product getter has its own try, so one failing getter writes "<threw TypeName>" in
      // its place and the other lines still appear. A null product makes every field read "<threw
      // System.NullReferenceException>".
      try
      {
        stringBuilder.Append(product.GetCompany() ?? string.Empty);
      }
      catch (Exception exception1)
      {
        stringBuilder.Append(string.Format("<threw {0}>", exception1.GetType().FullName));
      }
      stringBuilder.AppendLine();
      stringBuilder.Append("Product: ");
      try
      {
        stringBuilder.Append(product.GetTitle() ?? string.Empty);
      }
      catch (Exception exception1)
      {
        stringBuilder.Append(string.Format("<threw {0}>", exception1.GetType().FullName));
      }
      stringBuilder.AppendLine();
      stringBuilder.Append("Version: ");
      try
      {
        stringBuilder.Append(product.GetVersion().ToString());
      }
      catch (Exception exception1)
      {
        stringBuilder.Append(string.Format("<threw {0}>", exception1.GetType().FullName));
      }
      // The level name goes on the version line after a space; RTM maps to an empty string, so a
      // release version ends in a trailing space.
      try
      {
        stringBuilder.Append(' ');
        stringBuilder.Append(DefaultErrorInfoProvider.GetLevelName(product.GetLevel()));
      }
      catch (Exception exception1)
      {
        stringBuilder.Append(string.Format("<threw {0}>", exception1.GetType().FullName));
      }
      stringBuilder.AppendLine();
      return stringBuilder.ToString();
    }

    if (kind == ErrorReportKind.ExceptionDetails)
    {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      DefaultErrorInfoProvider.AppendFullReport(stringBuilder, context, exception);
      return stringBuilder.ToString();
    }
    return null;
  }

  /// <summary>
  /// Named levels get readable text, and any value outside the switch falls back to the enum's own
  /// name.
  /// </summary>
  private static string GetLevelName(ProductLevel level)
  {
    switch (level)
    {
      case ProductLevel.Alpha: return "Alpha";
      case ProductLevel.CTP: return "Community Preview";
      case ProductLevel.Beta: return "Beta";
      case ProductLevel.RC: return "Release Candidate";
      case ProductLevel.RTM: return string.Empty;
      case ProductLevel.SP1: return "SP1";
      case ProductLevel.SP2: return "SP2";
      case ProductLevel.SP3: return "SP3";
    }
    return level.ToString();
  }

  /// <summary>
  /// Sections are written in a fixed order: assembly, exception chain, loaded assemblies, system,
  /// then process. The context must be non-null, because the assembly section calls
  /// context.GetType().
  /// </summary>
  public static void AppendFullReport(System.Text.StringBuilder builder, object context, Exception exception)
  {
    DefaultErrorInfoProvider.AppendAssemblyInfo(builder, context);
    DefaultErrorInfoProvider.AppendExceptionInfo(builder, context, exception, 0);
    DefaultErrorInfoProvider.AppendLoadedAssemblies(builder);
    DefaultErrorInfoProvider.AppendSystemInfo(builder);
    DefaultErrorInfoProvider.AppendProcessInfo(builder);
  }

  private static void AppendAssemblyInfo(System.Text.StringBuilder builder, object context)
  {
    // Reports the assembly that declares the context object's type, not the assembly running this
    // code.
    Assembly executingAssembly = context.GetType().Assembly;
    builder.Append("Assembly: ");
    builder.Append(executingAssembly.FullName);
    builder.Append(Environment.NewLine);
    builder.Append(executingAssembly.Location);
    builder.Append("Global cache: ");
    builder.Append(executingAssembly.GlobalAssemblyCache.ToString());
    builder.Append(Environment.NewLine);
    builder.Append("Framework: ");
    builder.Append(Environment.Version);
  }

  /// <summary>
  /// Recurses through InnerException with depth increasing by one each time; only depth 0 writes
  /// the section header, and a null exception ends the chain.
  /// </summary>
  private static void AppendExceptionInfo(System.Text.StringBuilder builder, object context, Exception exception, int depth)
  {
    if (exception == null)
      return;

    if (depth == 0)
      builder.AppendFormat("{0}{1}Exception Information{2}", Environment.NewLine, DefaultErrorInfoProvider.SectionHeader, DefaultErrorInfoProvider.Divider);
    builder.Append(System.Environment.NewLine);
    builder.Append("Message: ");
    builder.Append(exception.Message);
    builder.Append(Environment.NewLine);

    builder.Append("Source: ");
    builder.Append(exception.Source);
    builder.Append(Environment.NewLine);

    builder.Append("TargetSite: ");
    builder.Append(exception.TargetSite);
    builder.Append(Environment.NewLine);

    builder.Append("HelpLink: ");
    builder.Append(exception.HelpLink);
    builder.Append(Environment.NewLine);

    builder.Append("Type: ");
    builder.Append(exception.GetType().ToString());
    builder.Append(Environment.NewLine);

    string stack = exception.StackTrace;

    // Two fixed substrings are rewritten in stack frames before the stack is written, and a null
    // or empty stack is written as is.
    if (!string.IsNullOrEmpty(stack))
    {
      stack = stack.Replace("DevExpress", "Controls");
      stack = stack.Replace("Xtra", "");
    }
    builder.Append("Stack:");
    builder.Append(Environment.NewLine);
    builder.Append(stack);
    builder.Append(Environment.NewLine);
    DefaultErrorInfoProvider.AppendExceptionInfo(builder, context, exception.InnerException, depth + 1);
  }

  private static void AppendLoadedAssemblies(System.Text.StringBuilder builder)
  {
    builder.AppendFormat("{1}Loaded Assemblies{2}{0}", Environment.NewLine, DefaultErrorInfoProvider.SectionHeader, DefaultErrorInfoProvider.Divider);
    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
    {
      AssemblyName an = assembly.GetName();
      builder.AppendFormat("{0} {1} {2} {3}",
        an.FullName,
        an.Version,
        (an.CodeBase ?? string.Empty).Replace("file:///", string.Empty),
        Environment.NewLine);
    }
  }

  private static void AppendSystemInfo(System.Text.StringBuilder builder)
  {
    builder.AppendFormat("{1}System Information{2}{0}", Environment.NewLine, DefaultErrorInfoProvider.SectionHeader, DefaultErrorInfoProvider.Divider);

    DefaultErrorInfoProvider.AppendHardwareInfo(builder);
    builder.Append(Environment.NewLine);

    Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
    if (reg != null)
    {
      builder.Append("Operating System Name: " + reg.GetValue("ProductName") + Environment.NewLine);
      reg.Close();
    }

    builder.Append("Operating System Version: " + Environment.OSVersion + Environment.NewLine);

    // UAC is reported only when the OS major version is 6 or higher. A missing key or value gives
    // "Disabled/Unknown", "0" gives Disabled, "1" gives Enabled, and any other value gives
    // Unknown.
    if (Environment.OSVersion.Version.Major >= 6)
    {
      string uac = "Disabled/Unknown";
      reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System");
      if (reg != null)
      {
        object uacValue = reg.GetValue("EnableLUA");
        if (uacValue != null)
        {
          if (uacValue.ToString() == "0")
            uac = "Disabled";
          else if (uacValue.ToString() == "1")
            uac = "Enabled";
          else
            uac = "Unknown";
        }
        reg.Close();
      }
      builder.Append("UAC: " + uac + Environment.NewLine);
    }
  }

  private static void AppendHardwareInfo(System.Text.StringBuilder builder)
  {
    Version version = Environment.OSVersion.Version;
    Devart.Common.NativeMethods.SYSTEMINFO systemInfo = new Devart.Common.NativeMethods.SYSTEMINFO();

    // Starts as "OS version 5.1 or later"; IsWow64Process then overwrites it with whether this
    // process runs under WOW64, and in that case native system info is read so the real
    // architecture is reported.
    bool wow64 = version.Major > 5 || (version.Major == 5 && version.Minor >= 1);
    if (wow64)
    {
      if (Devart.Common.UnsafeNativeMethods.IsWow64Process(System.Diagnostics.Process.GetCurrentProcess().Handle, ref wow64))
      {
        if (wow64)
        {
          builder.Append("Wow64 detected." + Environment.NewLine);
          Devart.Common.UnsafeNativeMethods.GetNativeSystemInfo(ref systemInfo);
        }
      }
    }

    if (wow64 == false)
    {
      Devart.Common.UnsafeNativeMethods.GetSystemInfo(ref systemInfo);
    }

    string[] architectures = new string[] {
      "intel",
      "mips",
      "alpha",
      "ppc",
      "shx",
      "arm", 
      "ia64", 
      "alpha64", 
      "msil", 
      "amd64", 
      "ia32_on_win64"
    };

    builder.Append("Processor architecture: ");

    // The architecture code indexes the name table, so 9 prints "amd64"; 0xffff prints "unknown",
    // and any other out-of-range code is printed as its number.
    if (systemInfo.wProcessorArchitecture >= 0 && systemInfo.wProcessorArchitecture < architectures.Length)
    {
      builder.Append(architectures[systemInfo.wProcessorArchitecture]);
    }
    else if (systemInfo.wProcessorArchitecture == 0xffff)
    {
      builder.Append("unknown");
    }
    else
    {
      builder.Append(systemInfo.wProcessorArchitecture);
    }

    // Argument 1 is the newline, so the processor count gets a line of its own, with a line break
    // before and after it.
    builder.AppendFormat("{1}Processor quantity: {0}{1}", systemInfo.dwNumberOfProcessors, Environment.NewLine);

    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor");
    if (key != null)
    {
      int i = 0;

      // Processor subkeys are named "0", "1" and so on; the loop opens them in order and stops at
      // the first missing number.
      while (true)
      {
        Microsoft.Win32.RegistryKey processor = key.OpenSubKey(i.ToString());
        if (processor == null) break;

        builder.AppendFormat("{0}  {1}{2}",
          processor.GetValue("ProcessorNameString"),
          processor.GetValue("Identifier"),
          Environment.NewLine);

        processor.Close();

        i++;
      }
      key.Close();
    }

    builder.Append(Environment.NewLine);

    ulong ullTotalPhys = 0;
    ulong ullAvailPageFile = 0;
    if (version.Major >= 5)
    {
      var state = new Devart.Common.NativeMethods.MEMORYSTATUSEX();
      // The extended memory query needs dwLength set to the structure size before the call; if the
      // call fails, both totals stay 0.
      state.dwLength = (uint)System.Runtime.InteropServices.Marshal.SizeOf(state);

      if (Devart.Common.UnsafeNativeMethods.GlobalMemoryStatusEx(ref state))
      {
        ullTotalPhys = state.ullTotalPhys;
        ullAvailPageFile = state.ullAvailPageFile;
      }
    }
    else
    {
      var state = new Devart.Common.NativeMethods.MEMORYSTATUS();
      Devart.Common.UnsafeNativeMethods.GlobalMemoryStatus(ref state);
      ullTotalPhys = state.dwTotalPhys;
      ullAvailPageFile = state.dwAvailPageFile;
    }

    // Shifting by 20 turns bytes into mebibytes: 8589934592 >> 20 = 8192.
    builder.AppendFormat("Total physical memory: {0}Mb", ullTotalPhys >> 20);
    builder.Append(Environment.NewLine);

    builder.AppendFormat("Available virtual memory: {0}Mb", ullAvailPageFile >> 20);
    builder.Append(Environment.NewLine);
  }

  private static void AppendProcessInfo(System.Text.StringBuilder builder)
  {
    int instances = 0;
    // A null list or a count of 0 is both reported as "Instances: Unknown".
    System.Collections.Generic.IList<System.Diagnostics.Process> processes = Devart.Shell.Utils.MiscUtils.GetCurrentProcessInstances();

    if (processes != null)
      instances = processes.Count;

    builder.Append(Environment.NewLine);

    if (instances != 0)
      builder.Append("Instances: " + instances);
    else
      builder.Append("Instances: Unknown");

    builder.Append(Environment.NewLine);
    builder.Append("Culture: " + CultureInfo.CurrentCulture.EnglishName);

    builder.Append(Environment.NewLine);
    builder.Append("Process started at ");

    try
    {
      System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
      // Reading StartTime can throw InvalidOperationException, which is written as "[forbidden]";
      // both timestamps use the invariant culture's date format.
      builder.Append(process.StartTime.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat));
    }
    catch (InvalidOperationException)
    {
      builder.Append("[forbidden]");
    }
    builder.Append(Environment.NewLine);

    builder.Append("Report created at ");
    builder.Append(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat));
  }

  /// <summary>
  /// Divider is a newline followed by 25 '=' characters. It must stay declared above SectionHeader,
  /// because static initializers run in textual order and SectionHeader reads Divider.
  /// </summary>
  protected static readonly string Divider = Environment.NewLine + ("").PadRight(25, '=');
  /// <summary>
  /// A section title written after SectionHeader and followed by Divider ends up framed by two '='
  /// rules, with the title on its own line and indented by one space.
  /// </summary>
  protected static readonly string SectionHeader = Divider + Environment.NewLine + " ";

  #endregion Methods
}

/// <summary>
/// Exception handler whose HandleException does nothing; the display and send actions throw
/// ActionException instead, with the original exception as its inner exception.
/// </summary>
internal sealed class DefaultExceptionHandler : IExceptionHandler
{
  #region Methods

  public void HandleException(Exception exception, object context)
  {
  }

  public void ShowMessage(string action, Exception exception, object context)
  {
    throw new DefaultExceptionHandler.ActionException("Show Message", exception);
  }

  public void SendReport(string action, Exception exception, object context, IProductInfo product, IList<IErrorInfoProvider> providers)
  {
    throw new DefaultExceptionHandler.ActionException("Send Report", exception);
  }

  #endregion

  #region Nested Types

  /// <summary>
  /// Its message names the action that was not performed and repeats the original exception's
  /// message on the next line.
  /// </summary>
  private class ActionException : Exception
  {
    #region Constructors

    public ActionException(string action, Exception exception)
      : base(BuildMessage(action, exception), exception)
    {
    }

    #endregion Constructors

    #region Methods

    private static string BuildMessage(string action, Exception exception)
    {
      return string.Format("The action '{0}' was not performed for the unexpected exception:{1}{2}",
        action, Environment.NewLine, exception.Message);
    }

    #endregion Methods
  }

  #endregion Nested Types
}
