/*
 * Hosts the application's main window. Construction first applies an optional layout scale from
 * the app config, then restores size, position and window state from a registry key, then hands
 * its named controls to the menu, toolbar, docking, UI-update, product-update and news services.
 * Window lifecycle events are forwarded to the shell: loaded, activated, deactivated, closing and
 * closed. The placement is captured while closing and written back to the registry after closing.
 * Several services are cast to concrete classes, so the provider must return those exact types.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Devart.AppCore.Contracts;
using Devart.Foundation;
using Devart.Wpf.Docking;
using Microsoft.Win32;

namespace Devart.AppCore.Wpf {
  public partial class MainWindow : Window, IServiceProvider, IWindow {
    /// <summary>
    /// A subkey path under HKEY_CURRENT_USER; a null or empty key turns off saving and restoring of
    /// placement.
    /// </summary>
    private readonly string key;
    private readonly IServiceProvider serviceProvider;
    /// <summary>
    /// Set in Window_Closing in device pixels and read by SaveState after the window has closed.
    /// </summary>
    private Point location;

    /// <summary>
    /// InitializeComponent must run first, because LoadScale and InitServices use named controls.
    /// LoadState runs before the window is shown, so a Manual startup location still takes effect.
    /// </summary>
    public MainWindow(IServiceProvider serviceProvider, string key) {
      if (serviceProvider == null) {
        throw new ArgumentNullException("serviceProvider");
      }
      this.serviceProvider = serviceProvider;
      this.key = key;
      InitializeComponent();
      LoadScale();
      LoadState();
      InitServices();
    }

    #region Private Methods

    internal void InitServices() {
      this.layoutManager.SetValue(DocumentTab.EnableDocumentTabsProperty, true);
      this.Loaded += new RoutedEventHandler(Window_Loaded);
      Closing += new CancelEventHandler(Window_Closing);
      Closed += new EventHandler(Window_Closed);
      // These direct casts throw InvalidCastException if the provider returns a different
      // implementation of the interface.
      MenuManager menuManager = (MenuManager)serviceProvider.GetService(typeof(IMenuManager));
      menuManager.BuildMainMenu(this.menu);
      ToolbarManager toolbarManager = (ToolbarManager)serviceProvider.GetService(typeof(IToolbarManager));
      toolbarManager.Init(this.toolBarTray);
      WindowManager windowManager = (WindowManager)serviceProvider.GetService(typeof(IWindowManager));
      windowManager.Initialize(this.layoutManager);
      // The as-casts pass null to Init when a service is missing or of another type.
      UIUpdateService.Current.Init(this, serviceProvider.GetService(typeof(ICommandManager)) as ICommandManager, serviceProvider.GetService(typeof(IWindowManager)) as IWindowManager);
      ProductUpdateService productUpdateService = (ProductUpdateService)serviceProvider.GetService<IProductUpdateService>();
      productUpdateService.Init(this.productUpdater);
      ProductNewsService productNewsService = (ProductNewsService)serviceProvider.GetService<IProductNewsService>();
      productNewsService.Initialize(this.productNews);
    }

    public object GetService(Type serviceType) {
      return serviceProvider.GetService(serviceType);
    }

    private void SaveState() {
      // An empty key skips persistence entirely.
      if (!string.IsNullOrEmpty(key)) {
        RegistryKey state = null;
        try {
          state = Registry.CurrentUser.CreateSubKey(key);
          // When maximized, only the state is written, so the previous normal rectangle and
          // location remain for the next restore. When minimized, the rectangle and location are
          // written but not the state, so the last stored state survives.
          if (this.WindowState == WindowState.Maximized) {
            state.SetValue("MainWindowState", this.WindowState.ToString());
          } else {
            if (this.WindowState == WindowState.Normal) {
              state.SetValue("MainWindowState", this.WindowState.ToString());
            }
            // Written with invariant culture so that LoadState's Rect.Parse and Point.Parse read
            // it back regardless of the user's locale.
            state.SetValue("MainWindowRect", new Rect(Left, Top, Width, Height).ToString(CultureInfo.InvariantCulture));
            state.SetValue("MainWindowLocation", location.ToString(CultureInfo.InvariantCulture));
          }
        } catch (Exception exception) {
          // Registry failures are logged, not rethrown, so closing the window is never interrupted
          // by them.
          ITracer tracer = serviceProvider.GetService<ITracer>();
          if (tracer.Level >= Devart.Foundation.TraceLevel.Error) {
            tracer.LogError(String.Format("Unable to write the state of main window to registry: " + exception.Message));
          }
        } finally {
          if (state != null) {
            state.Close();
          }
        }
      }
    }
    private void LoadState() {
      if (!string.IsNullOrEmpty(key)) {
        RegistryKey state = null;
        try {
          state = Registry.CurrentUser.OpenSubKey(key, false);
          // With no saved key, which is the normal case on the first run, the window is centered.
          if (state == null) {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return;
          }
          string rect = state.GetValue("MainWindowRect") as string;
          string pt = state.GetValue("MainWindowLocation") as string;
          if (!string.IsNullOrEmpty(rect) && !string.IsNullOrEmpty(pt)) {
            try {
              Rect r = Rect.Parse(rect);
              Point p = Point.Parse(pt);
              bool contains = false;
              // The saved point must lie on a currently attached screen, or the window is
              // centered. For example, a location saved on a monitor that has since been removed
              // falls back to centering.
              foreach (WpfScreen screen in WpfScreen.AllScreens) {
                if (screen.Bounds.Contains(new System.Drawing.Point((int)p.X, (int)p.Y))) {
                  contains = true;
                }
              }
              if (contains) {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Width = r.Width;
                Height = r.Height;
                Left = r.Left;
                Top = r.Top;
              } else {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
              }
            } catch {
            }
          } else {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
          }
          // Reuses the rect variable for the stored state name, such as "Maximized", which
          // Enum.Parse turns back into a WindowState.
          rect = state.GetValue("MainWindowState") as string;
          if (!string.IsNullOrEmpty(rect)) {
            try {
              WindowState = (WindowState)Enum.Parse(typeof(WindowState), rect);
            } catch {
            }
          }
        } catch (Exception exception) {
          ITracer tracer = serviceProvider.GetService<ITracer>();
          if (tracer.Level >= Devart.Foundation.TraceLevel.Error) {
            tracer.LogError(String.Format("Unable to read the state of main window from registry: " + exception.Message));
          }
        } finally {
          if (state != null) {
            state.Close();
          }
        }
      }
    }

    private void LoadScale() {
      ITracer tracer = serviceProvider.GetService<ITracer>();
      // The MasterScale setting is parsed with invariant culture and clamped to 0.5–4: "0.25"
      // becomes 0.5, "6" becomes 4, "1.5" is used as is.
      string scale = ConfigurationManager.AppSettings.Get("MasterScale");
      if (!string.IsNullOrEmpty(scale)) {
        DoubleConverter conv = new DoubleConverter();
        try {
          double value = (double)conv.ConvertFrom(null, CultureInfo.InvariantCulture, scale);
          if (value < 0.5)
            value = 0.5;
          if (value > 4)
            value = 4;
          Grid mainGrid = (Grid)FindName("mainGrid");
          // Scaling the main grid's layout transform makes its content re-measure at the new size.
          mainGrid.LayoutTransform = new ScaleTransform(value, value);
          if (tracer != null && tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            tracer.LogVerboseFormat("The master scale set to {0}.", value);
        } catch (Exception ex) {
          if (tracer != null && tracer.Level >= Devart.Foundation.TraceLevel.Warning)
            tracer.LogWarningFormat("The value '{0}' cannot designate the master scale: {1} ({2})", scale, ex.Message, ex.GetType().Name);
        }
      }
    }

    #endregion

    #region Event Subscribes

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      // Unsubscribes itself so this runs once. Activation handlers are attached only now, so the
      // shell receives OnLoaded before any OnActivate.
      this.Loaded -= Window_Loaded;
      Activated += new EventHandler(Window_Activated);
      Deactivated += new EventHandler(Window_Deactivated);
      Shell shell = serviceProvider.GetService(typeof(IShell)) as Shell;
      if (shell != null) {
        shell.OnLoaded();
        // Activation that happened before this point went unhandled, so an already active window
        // is reported to the shell here.
        if (IsActive) {
          shell.OnActivate();
        }
      }
    }

    private void Window_Activated(object sender, EventArgs e) {
      Shell shell = serviceProvider.GetService(typeof(IShell)) as Shell;
      if (shell != null) {
        shell.OnActivate();
      }
    }
    private void Window_Deactivated(object sender, EventArgs e) {
      Shell shell = serviceProvider.GetService(typeof(IShell)) as Shell;
      if (shell != null) {
        shell.OnDeactivate();
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e) {
      // Captured while the window still has a presentation source. TransformToDevice converts
      // device-independent units to device pixels, so Left 100 at 150% scaling becomes 150.
      location = GetMainControlLocation(this, new Point(Left, Top));
      Shell shell = serviceProvider.GetService(typeof(IShell)) as Shell;
      if (shell != null) {
        // The shell receives the CancelEventArgs and can cancel the close.
        shell.OnClosing(e);
      }
    }

    private static Point GetMainControlLocation(Window window, Point location) {
      PresentationSource source = PresentationSource.FromVisual(window);
      return source.CompositionTarget.TransformToDevice.Transform(location);
    }

    private void Window_Closed(object sender, EventArgs e) {
      // Saving happens only after the close is final. Removing a new delegate instance works
      // because delegates compare equal by target and method.
      SaveState();
      Activated -= new EventHandler(Window_Activated);
      Deactivated -= new EventHandler(Window_Deactivated);
      Shell shell = serviceProvider.GetService(typeof(IShell)) as Shell;
      if (shell != null) {
        shell.OnClosed();
      }
    }

    #endregion

    #region IWindow Members

    public IWindowContent Content {
      // The main window exposes no window content.
      get { return null; }
    }

    IWindowContent IWindow.GetContent() {
      return this.Content;
    }

    /// <summary>
    /// Returns true even if a Closing handler cancelled the close.
    /// </summary>
    public bool CloseWindow() {
      Close();
      return true;
    }

    bool IWindow.Close() {
      return this.CloseWindow();
    }

    void IWindow.Show() {
      Show();
    }

    #endregion
  }
}
