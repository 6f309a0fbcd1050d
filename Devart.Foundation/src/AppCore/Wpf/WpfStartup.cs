/*
 * Boots the WPF shell. Start validates its three parameter objects, builds the core and shell
 * service providers, installs a dispatcher exception handler and loads the application core. It
 * then registers or creates each UI service in a fixed order ending with the shell. A failure in
 * that phase goes to the exception service, flagged as terminating, and Start returns without
 * running. Otherwise it creates the Application and main window and runs the message loop. On
 * exit, even after an error, it saves options, closes UI updates, disposes the managers and
 * unloads the core.
 */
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

    private CoreServiceProvider serviceBus;
    private ShellServiceProvider serviceContainer;

    /// <summary>
    /// Blocks until the application's message loop ends; settings, initParams and loadParams must
    /// all be non-null.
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

        serviceBus = new CoreServiceProvider();
        serviceContainer = new ShellServiceProvider(serviceBus);

        WpfExceptionHandler exceptionHandler = new WpfExceptionHandler(serviceContainer);
        // Attaches to the dispatcher of the thread calling Start, the same thread that later
        // creates and runs the Application.
        exceptionHandler.Initialize(Dispatcher.CurrentDispatcher);
        // Set before Initialize(initParams), so the loader receives the handler along with the
        // other init data.
        initParams.ExceptionHandler = exceptionHandler;

        // The application core is set up from both parameter objects; initParams comes first.
        ApplicationCoreLoader container = new ApplicationCoreLoader(serviceContainer);
        container.Initialize(initParams);
        container.Load(loadParams);
        
        serviceContainer.SetProductUpdateService
          (new ProductUpdateService());
        serviceContainer.SetProductNewsService
          (new ProductNewsService());

        // Registers a factory, not an instance; CreateMessageService builds the service when the
        // service manager calls it.
        SetupMessageService();

        // These run after the core is loaded; several pass serviceBus's data tree and tracer to
        // their managers.
        SetupImageResourceManager();
        SetupCommandManager();
        SetupMenuManager();
        SetupToolbarManager();
        SetupWindowManager();
        SetupDocumentManager();
        SetupDocumentEditorManager();

        // The shell comes last and gets serviceContainer with every manager above already set.
        SetupShell();
      }
      catch (Exception exception)
      {
        if (this.serviceBus != null)
        {
          IExceptionService exceptionService =
            this.serviceBus.GetService<IExceptionService>(false);

          if (exceptionService != null)
          {
            exception.Data[@"IsTerminating"] = true;
            exceptionService.HandleException(exception, this);
          }
        }
        // Returning here skips the second try, so the finally cleanup below does not run for setup
        // failures.
        return;
      }

      try
      {
        Application application = new Application();
        // Merged before MainWindow is constructed, so the window's resource lookups can find the
        // shell theme.
        application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Devart.Foundation;component/Themes/Shell.xaml", UriKind.Relative) });
        MainWindow mainWnd = new MainWindow(serviceContainer, initParams.StartupData);
        ((WindowManager) serviceContainer.GetWindowManager()).MainWindow = mainWnd;
        
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        // The resource name is built from the entry assembly name; for an assembly named Demo it
        // is "Devart.Demo.Properties.App.ico".
        using (Stream iconStream = entryAssembly.GetManifestResourceStream(@"Devart." + entryAssembly.GetName().Name + @".Properties.App.ico"))
        {
          BitmapFrame frame = BitmapFrame.Create(iconStream);
          mainWnd.Icon = frame;
        }

        mainWnd.Title = settings.MainWindow.Title;
        mainWnd.MinWidth = settings.MainWindow.MinWidth;
        mainWnd.MinHeight = settings.MainWindow.MinHeight;

        // Only a false flag changes the mode; otherwise the Window default is kept.
        if (!settings.MainWindow.ResizeMode)
          mainWnd.ResizeMode = ResizeMode.NoResize;

        application.Run(mainWnd);
      }
      finally
      {
        // serviceBus is non-null here because setup completed; options are saved before any
        // manager is disposed.
        if (serviceBus.GetOptionManager() != null)
          serviceBus.GetOptionManager().SaveOptions(null);

        UIUpdateService.Current.Close();

        // DisposeService passes over anything that is not IDisposable, including null, so managers
        // that were never created are skipped.
        DisposeService(serviceContainer.GetCommandManager());
        DisposeService(serviceContainer.GetWindowManager());
        DisposeService(serviceContainer.GetShell());
        DisposeService(serviceContainer.GetDocumentManager());
        DisposeService(serviceContainer.GetDocumentEditorManager());
        DisposeService(serviceContainer.GetMenuManager());
        DisposeService(serviceBus.GetOptionManager());

        // Core unload comes last, after every shell-level service is disposed.
        new CoreUnloader().Unload(serviceBus, null);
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
        new ImageResourceManager(serviceBus.GetTracer());
      imageResourceManager.Initialize(serviceBus.GetDataTree());
      serviceContainer.SetImageResourceManager
        (imageResourceManager);

      ImageProviderMediator.Instance.Initialize(imageResourceManager);
    }

    private void SetupCommandManager()
    {
      CommandManager commandManager = new CommandManager(serviceBus.GetTracer(), serviceBus.GetStringResourceManager(), serviceBus.GetPluginManager());
      commandManager.LoadCommands(serviceBus.GetDataTree());

      serviceContainer.SetCommandManager
        (commandManager);
    }

    private void SetupMenuManager()
    {
      MenuManager menuManager = new MenuManager(serviceContainer);
      serviceContainer.SetMenuManager
        (menuManager);
    }

    private void SetupToolbarManager()
    {
      ToolbarManager toolbarManager = new ToolbarManager(serviceContainer);
      serviceContainer.SetToolbarManager
        (toolbarManager);
    }

    private void SetupWindowManager()
    {
      WindowManager windowManager = new WindowManager(settings, serviceContainer);
      // Tool windows are loaded before the window manager is registered on serviceContainer.
      windowManager.LoadToolWindows();
      serviceContainer.SetWindowManager
        (windowManager);
    }

    private void SetupDocumentManager()
    {
      // Registers a factory delegate; CreateDocumentManager ignores the key it receives.
      serviceBus.GetServiceManager().RegisterService<IDocumentManager>(CreateDocumentManager);
    }

    private void SetupDocumentEditorManager()
    {
      serviceBus.GetServiceManager().RegisterService<IDocumentEditorManager>(CreateDocumentEditorManager);
    }

    private void SetupShell()
    {
      Shell shell = new Shell();
      shell.Initialize(serviceBus.GetDataTree(), serviceContainer);

      serviceContainer.SetShell(shell);
    }

    private void SetupMessageService()
    {
      serviceBus.GetServiceManager().RegisterService<IMessageService>(CreateMessageService);
    }

    private void DisposeService(object obj)
    {
      IDisposable disposable = obj as IDisposable;
      if (disposable != null)
        disposable.Dispose();
    }

    /// <summary>
    /// Releases nothing; all cleanup happens in the finally block of Start.
    /// </summary>
    public void Dispose()
    {
    }

    private object CreateDocumentManager(string key)
    {
      DocumentManager documentManager =
        new DocumentManager(serviceBus.GetTracer(), serviceBus.GetServiceManager());
      documentManager.Initialize(serviceBus.GetDataTree());

      return documentManager;
    }

    private object CreateDocumentEditorManager(string key)
    {
      DocumentEditorManager documentEditorManager =
        new DocumentEditorManager(serviceContainer);
      documentEditorManager.Initialize(serviceBus.GetDataTree());

      return documentEditorManager;
    }

    private object CreateMessageService(string key)
    {
      // The dialog caption is the main window title from settings.
      return new MessageService(serviceBus, serviceBus.GetStringResourceManager(), settings.MainWindow.Title);
    }
  }
}
