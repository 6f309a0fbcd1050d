/*
 * Extends the core service set with shell services such as windows, commands, menus, documents and
 * messages, and answers IServiceProvider requests for both. It requires a CoreServiceProvider at
 * construction and delegates every unmapped type to it, so a request for a core service also works
 * here. Most services arrive through internal setters; the document manager, document editor
 * manager and message service are instead looked up from the core's service manager on first
 * request and cached.
 */
using System;
using Devart.AppCore.Contracts;

public sealed class ShellServiceProvider : IServiceProvider
{
  /// <summary>
  /// Never null after construction; GetService falls back to it, and the lazy getters read its
  /// service manager.
  /// </summary>
  private CoreServiceProvider core;
  private IImageResourceManager imageResourceMgr;
  private ICommandManager commandMgr;
  private IMenuManager menuMgr;
  private IToolbarManager toolbarMgr;
  private IWindowManager windowMgr;
  private IDocumentManager documentMgr;
  private IDocumentEditorManager documentEditorMgr;
  private IShell shell;
  private IMessageService messageService;
  private IProductUpdateService productUpdateService;
  private IProductNewsService productNewsService;


  internal ShellServiceProvider(CoreServiceProvider core)
  {
    if (core == null)
      throw new ArgumentNullException("core");

    this.core = core;
  }


  public IImageResourceManager GetImageResourceManager()
  {
    return this.imageResourceMgr;
  }


  internal void SetImageResourceManager(IImageResourceManager imageResourceMgr)
  {
    this.imageResourceMgr = imageResourceMgr;
  }


  public ICommandManager GetCommandManager()
  {
    return this.commandMgr;
  }


  internal void SetCommandManager(ICommandManager commandMgr)
  {
    this.commandMgr = commandMgr;
  }


  public IMenuManager GetMenuManager()
  {
    return this.menuMgr;
  }


  internal void SetMenuManager(IMenuManager menuMgr)
  {
    this.menuMgr = menuMgr;
  }


  public IToolbarManager GetToolbarManager()
  {
    return this.toolbarMgr;
  }


  internal void SetToolbarManager(IToolbarManager toolbarMgr)
  {
    this.toolbarMgr = toolbarMgr;
  }


  public IWindowManager GetWindowManager()
  {
    return this.windowMgr;
  }


  internal void SetWindowManager(IWindowManager windowMgr)
  {
    this.windowMgr = windowMgr;
  }


  /// <summary>
  /// Only a non-null lookup result is cached, so while the core's service manager is unset or
  /// yields no document manager, each call repeats the lookup and returns null. A value given to
  /// SetDocumentManager is returned without any lookup.
  /// </summary>
  public IDocumentManager GetDocumentManager()
  {
    if (this.documentMgr == null)
    {
      if (this.core.GetServiceManager() != null)
      {
        this.documentMgr = this.core.GetServiceManager().GetService<IDocumentManager>();
      }
    }
    return this.documentMgr;
  }


  internal void SetDocumentManager(IDocumentManager documentMgr)
  {
    this.documentMgr = documentMgr;
  }


  /// <summary>
  /// Same lazy lookup as GetDocumentManager, retried on every call while the result is null, for
  /// the editor manager.
  /// </summary>
  public IDocumentEditorManager GetDocumentEditorManager()
  {
    if (this.documentEditorMgr == null)
    {
      if (this.core.GetServiceManager() != null)
      {
        this.documentEditorMgr = this.core.GetServiceManager().GetService<IDocumentEditorManager>();
      }
    }
    return this.documentEditorMgr;
  }


  internal void SetDocumentEditorManager(IDocumentEditorManager documentEditorMgr)
  {
    this.documentEditorMgr = documentEditorMgr;
  }


  public IShell GetShell()
  {
    return this.shell;
  }


  internal void SetShell(IShell shell)
  {
    this.shell = shell;
  }


  /// <summary>
  /// There is no setter for the message service; it comes only from the core's service manager,
  /// looked up lazily like the document manager.
  /// </summary>
  public IMessageService GetMessageService()
  {
    if (this.messageService == null)
    {
      if (this.core.GetServiceManager() != null)
      {
        this.messageService = this.core.GetServiceManager().GetService<IMessageService>();
      }
    }
    return this.messageService;
  }


  public IProductUpdateService GetProductUpdateService()
  {
    return this.productUpdateService;
  }


  internal void SetProductUpdateService(IProductUpdateService updateService)
  {
    this.productUpdateService = updateService;
  }


  public IProductNewsService GetProductNewsService()
  {
    return this.productNewsService;
  }


  internal void SetProductNewsService(IProductNewsService newsService)
  {
    this.productNewsService = newsService;
  }


  /// <summary>
  /// Exact type matches only. The three lazily resolved services go through their getters, so a
  /// GetService call can trigger and cache their lookup; any other type goes to core.GetService,
  /// which returns null for types it does not map either.
  /// </summary>
  public object GetService(Type serviceType)
  {
    if (serviceType == null)
      return null;

    if (serviceType == typeof(ShellServiceProvider))
      return this;

    // Asking for CoreServiceProvider returns the wrapped core, not this instance.
    if (serviceType == typeof(CoreServiceProvider))
      return this.core;

    if (serviceType == typeof(IImageResourceManager))
      return this.imageResourceMgr;

    if (serviceType == typeof(ICommandManager))
      return this.commandMgr;

    if (serviceType == typeof(IMenuManager))
      return this.menuMgr;

    if (serviceType == typeof(IToolbarManager))
      return this.toolbarMgr;

    if (serviceType == typeof(IWindowManager))
      return this.windowMgr;

    if (serviceType == typeof(IDocumentManager))
      return this.GetDocumentManager();

    if (serviceType == typeof(IDocumentEditorManager))
      return this.GetDocumentEditorManager();

    if (serviceType == typeof(IShell))
      return this.shell;

    if (serviceType == typeof(IMessageService))
      return this.GetMessageService();

    if (serviceType == typeof(IProductUpdateService))
      return this.productUpdateService;

    if (serviceType == typeof(IProductNewsService))
      return this.productNewsService;

    return this.core.GetService(serviceType);
  }
}
