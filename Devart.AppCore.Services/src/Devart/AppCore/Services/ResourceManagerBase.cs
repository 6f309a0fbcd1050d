/*
 * Resolves named resources of type T from resource sets, where each set is an ID, a base name and
 * an assembly name. Sets are registered either from items under a data-tree node in Initialize or
 * directly through RegisterSet. On the first request for a set, GetResource loads its assembly,
 * builds a ResourceManager for it and asks the subclass's LoadValue for the value under the
 * current UI culture. Managers and non-null values are cached per set ID, so later lookups skip
 * that loading. Dispose releases both caches, and the instance must not be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using Devart.AppCore.Contracts;
using Devart.Foundation;

namespace Devart.AppCore.Services
{
  /// <summary>
  /// T is restricted to reference types so that a null from LoadValue can mean "not found" and
  /// default(T) is null.
  /// </summary>
  public abstract class ResourceManagerBase<T> : IDisposable
    where T : class
  {
    #region Construction

    /// <summary>
    /// The tracer may be null, and every log call checks it first. name only appears in trace
    /// messages, itemType selects which data items Initialize accepts, and treePath is the node it
    /// reads.
    /// </summary>
    public ResourceManagerBase(ITracer tracer, string name, string itemType, string treePath)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");
      if (string.IsNullOrEmpty(itemType))
        throw new ArgumentNullException("itemType");
      if (string.IsNullOrEmpty(treePath))
        throw new ArgumentNullException("treePath");

      this.tracer= tracer;
      this.name = name;
      this.itemType = itemType;
      this.treePath = treePath;
      this.resourceSets = new Dictionary<string, ResourceSetInfo>();
      this.resources = new Dictionary<string, ResourceManager>();
      this.itemCache = new Dictionary<string, Dictionary<string, T>>();

      if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Verbose))
        tracer.LogVerboseFormat("'{0}' created.", name);
    }

    #endregion

    #region Initialization and Disposal

    /// <summary>
    /// Can be called more than once, and sets accumulate with those already registered. A set ID
    /// seen before is skipped with a warning, so the first registration wins.
    /// </summary>
    public void Initialize(IDataTree tree)
    {
      if (null == tree)
        throw new ArgumentNullException("tree");

      if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Verbose))
        tracer.LogVerboseFormat("'{0}' initialization started.", this.name);

      IDataNode node;
      // A missing node and a node with no items are treated the same way: a warning is logged, no
      // sets are registered, and no error is raised.
      if (tree.TryGetNode(null, treePath, out node) == false || node.Items.Count == 0)
      {
        if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Warning))
          tracer.LogWarningFormat("Node '{0}' is empty.", treePath);
      }
      else
      {
        foreach (IDataItem item in node.Items)
        {
          // Item names are compared ignoring case, so 'stringset' matches 'StringSet'; any other
          // item is logged and skipped.
          if (string.Equals(item.Name, itemType, StringComparison.OrdinalIgnoreCase) == false)
          {
            if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Warning))
              tracer.LogWarningFormat("Unknow data item '{0}'.", item.Name);
            continue;
          }

          string setID;
          // All three attributes (id, basename and assembly) must be present. An item missing any
          // of them is skipped without affecting sets already registered from earlier items.
          if (item.TryGetValue("id", out setID) == false)
          {
            if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Warning))
              tracer.LogWarningFormat("Invalid '{0}' data item. 'ID' attribute is not found. Owner: '{1}'.", item.Name, item.Owner);
            continue;
          }

          string baseName;
          if (item.TryGetValue("basename", out baseName) == false)
          {
            if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Warning))
              tracer.LogWarningFormat("Invalid '{0}' data item. 'BaseName' attribute is not found. Owner: '{1}'.", item.Name, item.Owner);
            continue;
          }

          string assembly;
          if (item.TryGetValue("assembly", out assembly) == false)
          {
            if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Warning))
              tracer.LogWarningFormat("Invalid '{0}' data item. 'Assembly' attribute is not found. Owner: '{1}'.", item.Name, item.Owner);
            continue;
          }

          // Unlike RegisterSet, a duplicate here is only a warning, so one repeated item does not
          // stop the remaining items from loading.
          if (resourceSets.ContainsKey(setID))
          {
            if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Warning))
              tracer.LogWarningFormat("The resource set '{0}' is already registered.", setID);
            continue;
          }

          resourceSets.Add(setID, new ResourceSetInfo(setID, baseName, assembly));

          if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Verbose))
            tracer.LogVerboseFormat("The resource set '{0}' was successfully registered.", setID);
        }
      }

      if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Verbose))
        tracer.LogVerboseFormat("'{0}' initialization finished.", this.name);
    }

    /// <summary>
    /// Disposes each cached value that implements IDisposable, calls ReleaseAllResources on every
    /// cached ResourceManager, and then sets all dictionaries to null, so the instance must not be
    /// used afterwards.
    /// </summary>
    public void Dispose()
    {
      foreach (Dictionary<string, T> item in itemCache.Values)
      {
        foreach (T obj in item.Values)
        {
          IDisposable disp = obj as IDisposable;
          if (disp != null)
            disp.Dispose();
        }
      }

      foreach (ResourceManager manager in resources.Values)
        manager.ReleaseAllResources();

      itemCache.Clear();
      itemCache = null;
      resources.Clear();
      resources = null;
      resourceSets.Clear();
      resourceSets = null;
      tracer = null;
    }

    #endregion

    #region Public Members

    /// <summary>
    /// The parameter order (setID, assembly, baseName) differs from the ResourceSetInfo
    /// constructor's (setID, baseName, assembly). A set ID that is already registered, whether by
    /// Initialize or here, throws instead of being skipped.
    /// </summary>
    public void RegisterSet(string setID, string assembly, string baseName)
    {
      if (resourceSets.ContainsKey(setID))
        throw new ArgumentException(string.Format("The resource set '{0}' is already registered.", setID), "setID");

      resourceSets.Add(setID, new ResourceSetInfo(setID, baseName, assembly));

      if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Verbose))
        tracer.LogVerboseFormat("The resource set '{0}' was successfully registered at runtime.", setID);
    }

    #endregion

    #region Protected Members

    /// <summary>
    /// Splits at the last dot, so the set ID may itself contain dots: 'App.Errors.Title' gives set
    /// 'App.Errors' and name 'Title'. Returns false for null, empty, no dot, or a trailing dot as
    /// in 'Title.'.
    /// </summary>
    protected static bool TrySplitKey(string fullName, out string setID, out string name)
    {
      setID = null;
      name = null;

      if (string.IsNullOrEmpty(fullName))
        return false;

      int pos = fullName.LastIndexOf('.');

      if (pos < 0 || pos >= (fullName.Length - 1))
        return false;

      setID = fullName.Substring(0, pos);
      name = fullName.Substring(pos + 1);

      return true;
    }

    /// <summary>
    /// Inverse of TrySplitKey: ('App.Errors', 'Title') gives 'App.Errors.Title', which splits back
    /// into the same pair as long as the name contains no dot.
    /// </summary>
    protected static string MakeKey(string setID, string name)
    {
      if (string.IsNullOrEmpty(setID))
        throw new ArgumentNullException("setID");
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");

      return string.Concat(setID, '.', name);
    }

    /// <summary>
    /// A key that cannot be split returns null. The lookup runs with throwOnError false, so a
    /// missing set or resource also yields null.
    /// </summary>
    protected T GetByKey(string fullName)
    {
      string setID, name;
      if (TrySplitKey(fullName, out setID, out name) == false)
        return default(T);

      return GetResource(setID, name, false);
    }

    /// <summary>
    /// An empty set ID or name throws regardless of throwOnError. Values are cached by set ID and
    /// name only, not by culture, so a value loaded once is returned on later calls even if the UI
    /// culture has changed.
    /// </summary>
    protected T GetResource(string setID, string name, bool throwOnError)
    {
      if (string.IsNullOrEmpty(setID))
        throw new ArgumentNullException("setID");
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");

      Dictionary<string, T> setCache;
      // The per-set dictionary is created before the set is checked, so even an unregistered set
      // ID gets an empty cache entry.
      if (itemCache.TryGetValue(setID, out setCache) == false)
      {
        setCache = new Dictionary<string, T>();
        itemCache.Add(setID, setCache);
      }

      T obj;
      if (setCache.TryGetValue(name, out obj) == false)
      {
        // For an unregistered set or an assembly that fails to load, this throws or returns null
        // depending on throwOnError.
        ResourceManager resManager = GetManager(setID, throwOnError);

        if (resManager == null)
          return default(T);

        try
        {
          obj = LoadValue(resManager, name, GetCulture());
          // Null means the resource was not found. It is not cached, so the next request calls
          // LoadValue again.
          if (obj == null)
          {
            if (throwOnError)
              throw new ArgumentException(string.Format("The resource '{0}' in the set '{1}' is not found.", name, setID));
            return default(T);
          }
          setCache.Add(name, obj);
        }
        catch (Exception ex)
        {
          // This also catches the not-found ArgumentException thrown just above, so with
          // throwOnError set that exception is logged here before being rethrown.
          if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Error))
            tracer.LogErrorFormat("Failed to load the resource '{0}' from set '{1}': {2} ({3})", new object[]
            {
              name,
              setID,
              ex.Message,
              ex.GetType().Name,
            });

          if (throwOnError)
            throw;

          return default(T);
        }
      }

      return obj;
    }

    /// <summary>
    /// Overridable so a subclass can load values for a fixed culture instead of the calling
    /// thread's UI culture.
    /// </summary>
    protected virtual CultureInfo GetCulture()
    {
      return System.Threading.Thread.CurrentThread.CurrentUICulture;
    }

    /// <summary>
    /// Returns the value for name, or null when the set has no such resource. Any exception it
    /// throws is logged by GetResource and rethrown only when throwOnError is set.
    /// </summary>
    protected abstract T LoadValue(ResourceManager resources, string name, CultureInfo culture);

    #endregion

    #region Private Members

    /// <summary>
    /// Returns the cached manager for the set, or creates one on first use from the registered base
    /// name and assembly. A failed assembly load is not cached, so it is retried on the next
    /// request.
    /// </summary>
    protected ResourceManager GetManager(string setID, bool throwOnError)
    {
      if (string.IsNullOrEmpty(setID))
        throw new ArgumentNullException("setID");

      ResourceManager resManager;
      if (this.resources.TryGetValue(setID, out resManager))
        return resManager;

      ResourceSetInfo resSetInfo;
      if (resourceSets.TryGetValue(setID, out resSetInfo) == false)
      {
        if (throwOnError)
          throw new ArgumentException(string.Format("The resource set '{0}' is not registered.", setID));
        return null;
      }

      Assembly resAssembly = LoadAssembly(resSetInfo.AssemblyName, throwOnError);

      if (resAssembly == null)
        return null;

      resManager = new ResourceManager(resSetInfo.BaseName, resAssembly);
      this.resources.Add(setID, resManager);

      return resManager;
    }

    /// <summary>
    /// Any failure from Assembly.Load is logged, then either rethrown or turned into null according
    /// to throwOnError.
    /// </summary>
    private Assembly LoadAssembly(string assemblyName, bool throwOnError)
    {
      try
      {
        return Assembly.Load(assemblyName);
      }
      catch (Exception ex)
      {
        if ((tracer != null) && (tracer.Level >= Devart.Foundation.TraceLevel.Error))
          tracer.LogErrorFormat("Failed to load the resource assembly '{0}': {1} ({2})", new object[]
          {
            assemblyName,
            ex.Message,
            ex.GetType().Name,
          });

        if (throwOnError)
          throw;

        return null;
      }
    }

    #endregion

    #region Private Data Members

    private ITracer tracer;
    private string name;
    private string itemType;
    private string treePath;
    /// <summary>
    /// Registered set descriptions keyed by set ID, filled by Initialize and RegisterSet. Keys use
    /// the default case-sensitive string comparer.
    /// </summary>
    private Dictionary<string, ResourceSetInfo> resourceSets;
    /// <summary>
    /// ResourceManager instances created lazily by GetManager, one per set ID.
    /// </summary>
    private Dictionary<string, ResourceManager> resources;
    /// <summary>
    /// Loaded values, mapped from set ID to resource name to value; only non-null values are
    /// stored.
    /// </summary>
    private Dictionary<string, Dictionary<string, T>> itemCache;

    #endregion
  }
}
