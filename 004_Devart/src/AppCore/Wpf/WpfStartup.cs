using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Devart.AppCore.Contracts;
using Devart.AppCore.Services;
using Devart.Wpf.Docking;
using Devart.Foundation;

#pragma warning disable 67

namespace Devart.AppCore.Wpf
{
  public sealed class WpfStartup : IDisposable
  {
    private UISettings settings;
    private InitParams initParams;
    private LoadParams loadParams;

    private ServiceBus serviceBus;
    private ServiceContainer serviceContainer;

    /// <summary>
    /// Runs the message loop on the calling thread and returns only after the application exits. A
    /// failure during setup is reported, and the method returns without showing a window.
    /// </summary>
    public void Start(UISettings settings, InitParams initParams, LoadParams loadParams)
    {
      this.settings = settings;
      this.initParams = initParams;
      this.loadParams = loadParams;

      try
      {
        if (settings == null)
          throw new ArgumentNullException(@"uiSettings");
        if (initParams == null)
          throw new ArgumentNullException(@"initParams");
        if (loadParams == null)
          throw new ArgumentNullException(@"loadParams");

        serviceBus = new ServiceBus();
        serviceContainer = new ServiceContainer(serviceBus);

        // Installed on the current dispatcher before any service is built, so exceptions raised by
        // later setup steps reach it.
        WpfExceptionHandler exceptionHandler = new WpfExceptionHandler(serviceContainer);
        exceptionHandler.SetupDispatcher(Dispatcher.CurrentDispatcher);
        initParams.ExceptionHandler = exceptionHandler;

        // Environment services come from both parameter objects; initParams is registered first.
        ServiceContainerImpl container = new ServiceContainerImpl(serviceContainer);
        container.RegisterEnvironmentServices(initParams);
        container.RegisterEnvironmentServices(loadParams);
        
        serviceContainer.RegisterInstance<IProductUpdateService>
          (new ProductUpdateService());
        serviceContainer.RegisterInstance<IProductNewsService>
          (new ProductNewsService());

        // The message service is registered before the managers. The shell is set up last and
        // receives the container that holds every manager registered above.
        SetupMessageService();

        SetupImageResourceManager();
        SetupCommandManager();
        SetupMenuManager();
        SetupToolbarManager();
        SetupWindowManager();
        SetupDocumentManager();
        SetupDocumentEditorManager();

        SetupShell();
      }
      catch (Exception exception)
      {
        // serviceBus is null only if an argument check failed. In that case nothing can report the
        // error, and the exception is dropped.
        if (this.serviceBus != null)
        {
          IExceptionService exceptionService =
            this.serviceBus.GetService<IExceptionService>(false);

          if (exceptionService != null)
          {
            // Marks the failure as fatal for the handler, because startup stops here.
            exception.Data[@"IsTerminating"] = true;
            exceptionService.HandleException(exception, this);
          }
        }
        // Returning here skips the second block, so its cleanup never runs on a half-built
        // container.
        return;
      }

      try
      {
        CoreApplication application = new CoreApplication();
        MainWindow mainWnd = new MainWindow(serviceContainer, initParams.StartupData);
        ((WindowManager) serviceContainer.Windows).MainWindow = mainWnd;
        
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        // The resource name is "Devart." plus the entry assembly name plus ".Properties.App.ico";
        // for an assembly named App1 that is "Devart.App1.Properties.App.ico".
        using (Stream iconStream = entryAssembly.GetManifestResourceStream(@"Devart." + entryAssembly.GetName().Name + @".Properties.App.ico"))
        {
          BitmapFrame frame = BitmapFrame.Create(iconStream);
          mainWnd.Icon = frame;
        }

        mainWnd.Title = settings.General.ApplicationName;
        mainWnd.MinWidth = settings.General.MinWidth;
        mainWnd.MinHeight = settings.General.MinHeight;

        // When the ResizeMode setting is false, the window cannot be resized; otherwise WPF's
        // default applies.
        if (!settings.General.ResizeMode)
          mainWnd.ResizeMode = ResizeMode.NoResize;

        application.Run(mainWnd);
      }
      finally
      {
        // Runs even if Run throws. Resources are saved before any service is disposed, and the
        // resource manager itself is disposed last.
        if (serviceBus.ResourceManager != null)
          serviceBus.ResourceManager.Save(null);

        // UI updates are shut down before the services they might touch are disposed.
        UIUpdateService.Current.Shutdown();

        DisposeService(serviceContainer.CommandManager);
        DisposeService(serviceContainer.Windows);
        DisposeService(serviceContainer.Shell);
        DisposeService(serviceContainer.Documents);
        DisposeService(serviceContainer.DocumentEditors);
        DisposeService(serviceContainer.Menus);
        DisposeService(serviceBus.ResourceManager);

        // Unloads the environment after every service has been disposed.
        new EnvironmentUnloadOperation().Execute(serviceBus, null);
      }
    }

    private BitmapFrame CreateBitmapFrame(string url)
    {
      Uri uri = new Uri(@"pack://application:,,,/Properties/" + url, UriKind.RelativeOrAbsolute);
      BitmapFrame result = BitmapFrame.Create(uri);

      return result;
    }

    private void SetupImageResourceManager()
    {
      ImageResourceManager imageResourceManager =
        new ImageResourceManager(serviceBus.WorkingPath);
      imageResourceManager.SetupDispatcher(serviceBus.Dispatcher);
      serviceContainer.RegisterInstance<IImageResourceManager>
        (imageResourceManager);

      ImageProviderMediator.Instance.RegisterResourceManager(imageResourceManager);
    }

    private void SetupCommandManager()
    {
      CommandManager commandManager = new CommandManager(serviceBus.WorkingPath, serviceBus.StringResources, serviceBus.SessionState);
      commandManager.SetupDispatcher(serviceBus.Dispatcher);

      serviceContainer.RegisterInstance<ICommandManager>
        (commandManager);
    }

    private void SetupMenuManager()
    {
      MenuManager menuManager = new MenuManager(serviceContainer);
      serviceContainer.RegisterInstance<IMenuManager>
        (menuManager);
    }

    private void SetupToolbarManager()
    {
      ToolbarManager toolbarManager = new ToolbarManager(serviceContainer);
      serviceContainer.RegisterInstance<IToolbarManager>
        (toolbarManager);
    }

    private void SetupWindowManager()
    {
      WindowManager windowManager = new WindowManager(settings, serviceContainer);
      windowManager.LoadDockFactories();
      serviceContainer.RegisterInstance<IWindowManager>
        (windowManager);
    }

    private void SetupDocumentManager()
    {
      // Registered as a factory method rather than a built instance; the key argument is not used.
      serviceBus.Services.RegisterService<IDocumentManager>(CreateDocumentManager);
    }

    private void SetupDocumentEditorManager()
    {
      serviceBus.Services.RegisterService<IDocumentEditorManager>(CreateDocumentEditorManager);
    }

    private void SetupShell()
    {
      Shell shell = new Shell();
      shell.Setup(serviceBus.Dispatcher, serviceContainer);

      serviceContainer.RegisterInstance<IShell>(shell);
    }

    private void SetupMessageService()
    {
      serviceBus.Services.RegisterService<IMessageService>(CreateMessageService);
    }

    /// <summary>
    /// Null or non-disposable services are skipped, so each call is safe for any registered object.
    /// </summary>
    private void DisposeService(object obj)
    {
      IDisposable disposable = obj as IDisposable;
      if (disposable != null)
        disposable.Dispose();
    }

    public void Dispose()
    {
    }

    private object CreateDocumentManager(string key)
    {
      DocumentManager documentManager =
        new DocumentManager(serviceBus.WorkingPath, serviceBus.Services);
      documentManager.SetupDispatcher(serviceBus.Dispatcher);

      return documentManager;
    }

    private object CreateDocumentEditorManager(string key)
    {
      DocumentEditorManager documentEditorManager =
        new DocumentEditorManager(serviceContainer);
      documentEditorManager.SetupDispatcher(serviceBus.Dispatcher);

      return documentEditorManager;
    }

    private object CreateMessageService(string key)
    {
      return new MessageService(serviceBus, serviceBus.StringResources, settings.General.ApplicationName);
    }
  }
}
