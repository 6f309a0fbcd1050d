/*
 * Holds the core application services as plain fields and hands them out through typed getters or
 * through IServiceProvider.GetService. The constructor and setters are internal, so only this
 * assembly creates and fills the provider, and until a setter runs the matching getter returns
 * null. The file system is the exception: GetFileSystem throws while it is unset, so HasFileSystem
 * lets internal code check first. ShellServiceProvider wraps an instance and falls back to it for
 * types it does not map itself.
 */
using System;
using Devart.Foundation;
using Devart.AppCore.Contracts;

public sealed class CoreServiceProvider : IServiceProvider
{
  private IProductInfo productInfo;
  private IFileSystem fileSystem;
  private ITracer tracer;
  private IExceptionService exceptionService;
  private IDataTree dataTree;
  private IPluginManager pluginManager;
  private IServiceManager serviceManager;
  private IOptionManager optionManager;
  private IStringResourceManager stringResourceManager;


  internal CoreServiceProvider()
  {
  }


  /// <summary>
  /// Lets callers test for a file system without hitting the InvalidOperationException that
  /// GetFileSystem throws when none was set.
  /// </summary>
  internal bool HasFileSystem()
  {
    return this.fileSystem != null;
  }


  public IProductInfo GetProductInfo()
  {
    return this.productInfo;
  }


  internal void SetProductInfo(IProductInfo productInfo)
  {
    this.productInfo = productInfo;
  }


  public IFileSystem GetFileSystem()
  {
    if (this.fileSystem == null)
    {
      throw new InvalidOperationException("The file system is not defined.");
    }

    return this.fileSystem;
  }


  internal void SetFileSystem(IFileSystem fileSystem)
  {
    this.fileSystem = fileSystem;
  }


  public ITracer GetTracer()
  {
    return this.tracer;
  }


  internal void SetTracer(ITracer tracer)
  {
    this.tracer = tracer;
  }


  public IExceptionService GetExceptionService()
  {
    return this.exceptionService;
  }


  internal void SetExceptionService(IExceptionService exceptionService)
  {
    this.exceptionService = exceptionService;
  }


  public IDataTree GetDataTree()
  {
    return this.dataTree;
  }


  internal void SetDataTree(IDataTree dataTree)
  {
    this.dataTree = dataTree;
  }


  public IPluginManager GetPluginManager()
  {
    return this.pluginManager;
  }


  internal void SetPluginManager(IPluginManager pluginManager)
  {
    this.pluginManager = pluginManager;
  }


  public IServiceManager GetServiceManager()
  {
    return this.serviceManager;
  }


  internal void SetServiceManager(IServiceManager serviceManager)
  {
    this.serviceManager = serviceManager;
  }


  public IOptionManager GetOptionManager()
  {
    return this.optionManager;
  }


  internal void SetOptionManager(IOptionManager optionManager)
  {
    this.optionManager = optionManager;
  }


  public IStringResourceManager GetStringResourceManager()
  {
    return this.stringResourceManager;
  }


  internal void SetStringResourceManager(IStringResourceManager stringResourceManager)
  {
    this.stringResourceManager = stringResourceManager;
  }


  /// <summary>
  /// Matches serviceType by exact type equality, so asking for a base or derived type of a stored
  /// service returns null, as does any unmapped type. Asking for CoreServiceProvider returns this
  /// instance.
  /// </summary>
  public object GetService(Type serviceType)
  {
    if (serviceType == null)
      return null;

    if (serviceType == typeof(CoreServiceProvider))
      return this;

    // Unlike GetFileSystem, this path returns null rather than throwing when no file system was
    // set.
    if (serviceType == typeof(IFileSystem))
      return this.fileSystem;

    if (serviceType == typeof(ITracer))
      return this.tracer;

    if (serviceType == typeof(IDataTree))
      return this.dataTree;

    if (serviceType == typeof(IPluginManager))
      return this.pluginManager;

    if (serviceType == typeof(IServiceManager))
      return this.serviceManager;

    if (serviceType == typeof(IOptionManager))
      return this.optionManager;

    if (serviceType == typeof(IStringResourceManager))
      return this.stringResourceManager;

    if (serviceType == typeof(IExceptionService))
      return this.exceptionService;

    if (serviceType == typeof(IProductInfo))
      return this.productInfo;

    return null;
  }
}
