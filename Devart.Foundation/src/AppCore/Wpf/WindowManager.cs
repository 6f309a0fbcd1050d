/*
 * Manages the docking UI's tool windows and document windows. LoadToolWindows fills
 * toolWindowsInfo from data-tree registrations keyed by ID. Initialize turns each registration
 * into a ToolWindow, attaches any matching toolbar and hooks the dock control. The dock control's
 * first Loaded event then applies a default layout or falls back to per-window positions. Tool
 * window content comes from a plugin factory the first time a window becomes visible in a tool
 * position, and any failure is shown as red text inside that window. Document windows are added by
 * OpenDocument and removed and disposed when their tab closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Devart.AppCore.Contracts;
using Devart.Foundation;
using Devart.Wpf.Docking;

namespace Devart.AppCore.Wpf
{
    /// <summary>
    /// Owns tool windows, which are created once in Initialize from registrations read by
    /// LoadToolWindows, and open document windows. The order is LoadToolWindows, then Initialize,
    /// then the dock control's Loaded event.
    /// </summary>
    internal sealed class WindowManager : IWindowManager, IDisposable
    {
        /// <summary>
        /// This path serves both as the registration node for tool windows and as the prefix for
        /// their toolbar IDs, for example "/UI/Toolwindows/Output/ToolBar".
        /// </summary>
        private const string defaultToolWindowToolBarIDPrefix = "/UI/Toolwindows";

        /// <summary>
        /// Kept for lazy service lookups and handed to every window this class creates, so each
        /// window resolves its own resource manager and tracer.
        /// </summary>
        private IServiceProvider serviceProvider;
        /// <summary>
        /// May be null. Each log call checks it and the level first. Dispose nulls it, so nothing
        /// is logged afterwards.
        /// </summary>
        private ITracer tracer;
        /// <summary>
        /// Resolved on first use through Services, which only happens when tool window content is
        /// first created.
        /// </summary>
        private IServiceManager services;
        private IDataTree tree;
        private UISettings uiSettings;
        private DockControl dockControl;
        /// <summary>
        /// Registrations keyed by tool window ID. LoadToolWindows fills this, Initialize reads it,
        /// and the state-changed handler reads it when creating content.
        /// </summary>
        private Dictionary<string, ToolWindowInfo> toolWindowsInfo;
        /// <summary>
        /// Holds the same keys as toolWindowsInfo once Initialize has run, and every value is a
        /// ToolWindow. The casts elsewhere in this class rely on that.
        /// </summary>
        private Dictionary<string, IToolWindow> toolWindows;
        /// <summary>
        /// Holds document windows only, in the order they were opened. Tool windows are never added
        /// here.
        /// </summary>
        private List<IWindow> documentWindows;
        /// <summary>
        /// A read-only wrapper over documentWindows rather than a copy, so callers see opens and
        /// closes as they happen but cannot change the list.
        /// </summary>
        private ReadOnlyCollection<IWindow> documentWindowsProxy;
        /// <summary>
        /// Only stored and returned here, through the internal setter and the getters.
        /// </summary>
        private IWindow mainWindow;
        private ToolbarManager toolbarManager;

        internal WindowManager(UISettings uiSettings, IServiceProvider serviceProvider)
        {
            // Only the service provider is checked. Initialize and GetDefaultDockLayout read
            // uiSettings without a check, so a non-null value is a precondition.
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            this.serviceProvider = serviceProvider;
            this.tracer = serviceProvider.GetService<ITracer>();
            this.uiSettings = uiSettings;
            this.toolWindowsInfo = new Dictionary<string, ToolWindowInfo>();
            this.toolWindows = new Dictionary<string, IToolWindow>();
            this.documentWindows = new List<IWindow>();
            // Created once. Because it wraps the list, it never needs rebuilding.
            this.documentWindowsProxy = new ReadOnlyCollection<IWindow>(this.documentWindows);

            if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            {
                this.tracer.LogVerbose("Window manager created.");
            }
        }

        #region IDisposable Members

        /// <summary>
        /// This assumes Initialize has run, because dockControl is used below without a null check.
        /// </summary>
        public void Dispose()
        {
            // The layout is saved first, while the dock control and tool windows still exist.
            this.SaveDockLayout();
            // The tracer is cleared before the tool windows are disposed, so this manager logs
            // nothing during teardown.
            this.tracer = null;

            this.uiSettings = null;

            // Clearing toolWindowsInfo means a state change raised after this point would fail its
            // dictionary lookup. Unhooking the event below prevents that.
            this.toolWindowsInfo.Clear();
            this.toolWindowsInfo = null;

            // Entries are cast to ToolWindow, which holds because Initialize adds only ToolWindow
            // instances.
            foreach (ToolWindow toolWindow in this.toolWindows.Values)
            {
                toolWindow.Dispose();
            }
            this.toolWindows.Clear();
            this.toolWindows = null;

            // The Loaded handler is not removed here, because it removes itself the first time the
            // control loads.
            this.dockControl.DockContentStateChanged -= this.DockControl_DockContentStateChanged;
            this.dockControl = null;
        }
        #endregion

        #region Internal members
        /// <summary>
        /// The tree is resolved on first access and cached, so the data tree is only required once
        /// LoadToolWindows runs.
        /// </summary>
        private IDataTree Tree
        {
            get
            {
                if (this.tree == null)
                {
                    this.tree = this.serviceProvider.GetService<IDataTree>(true);
                }

                return this.tree;
            }
        }

        private IServiceManager Services
        {
            get
            {
                if (this.services == null)
                {
                    this.services = this.serviceProvider.GetService<IServiceManager>(true);
                }

                return this.services;
            }
        }

        /// <summary>
        /// The cast to the concrete ToolbarManager means the registered IToolbarManager must be
        /// that class, or FindToolbar cannot be reached.
        /// </summary>
        private ToolbarManager Toolbars
        {
            get
            {
                if (this.toolbarManager == null)
                {
                    this.toolbarManager = (ToolbarManager)this.serviceProvider.GetService<IToolbarManager>(true);
                }

                return this.toolbarManager;
            }
        }

        /// <summary>
        /// Nothing in this class assigns this except the internal setter.
        /// </summary>
        public IWindow MainWindow { get { return this.mainWindow; } internal set { this.mainWindow = value; } }
        IWindow IWindowManager.GetMainWindow()
        {
            return this.MainWindow;
        }

        /// <summary>
        /// The active dock item is mapped back through its Tag. The result is null when nothing is
        /// active or the Tag is not an IWindow. This needs Initialize to have set dockControl.
        /// </summary>
        public IWindow ActiveWindow { get { return GetWindow(this.dockControl.ActiveItem); } }
        IWindow IWindowManager.GetActiveWindow()
        {
            return this.ActiveWindow;
        }

        /// <summary>
        /// Same mapping as ActiveWindow, but for the active item in the document area.
        /// </summary>
        public IWindow ActiveDocumentWindow { get { return GetWindow(this.dockControl.ActiveDocument); } }
        IWindow IWindowManager.GetActiveDocumentWindow()
        {
            return this.ActiveDocumentWindow;
        }

        /// <summary>
        /// Only document windows appear here. Tool windows are reached through GetToolWindow.
        /// </summary>
        public IList<IWindow> OpenedWindows { get { return this.documentWindowsProxy; } }
        IList<IWindow> IWindowManager.GetOpenedWindows()
        {
            return this.OpenedWindows;
        }

        /// <summary>
        /// show=true shows the tool window and selects it; show=false hides it.
        /// </summary>
        public void ShowToolWindow(string id, bool show)
        {
            // An unknown or empty ID throws here, before anything is shown or hidden.
            IToolWindow toolWindow = this.GetToolWindow(id);
            // Hiding leaves the dock content's Content in place, so a later show reuses the
            // existing content rather than asking the factory again.
            if (show)
            {
                ((IWindow)toolWindow).Show();
            }
            else
            {
                ((ToolWindow)toolWindow).DockContent.ShowDockContent(this.dockControl, DockContentShowMethod.Hide);
            }
        }

        /// <summary>
        /// Lookup uses the dictionary's default, case-sensitive comparer. For example, "Output" and
        /// "output" are different IDs.
        /// </summary>
        public IToolWindow GetToolWindow(string id)
        {
            // An empty id is rejected with ArgumentNullException as well as a null one.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            IToolWindow result;
            if (!this.toolWindows.TryGetValue(id, out result))
            {
                // Before Initialize the dictionary is empty, so every ID ends up here.
                throw new ArgumentException(string.Format("Tool window '{0}' is not found.", id));
            }

            return result;
        }

        public IWindow OpenDocument(IDocumentWindowContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            // The window is created and tracked but not shown. Callers call Show on the returned
            // window. This needs Initialize to have set dockControl.
            DocumentWindow documentWindow = new DocumentWindow(this.dockControl, this.serviceProvider);
            // SetContent runs before the window is added or hooked, so if it throws, the manager
            // keeps no reference to the window.
            documentWindow.SetContent(content);
            this.documentWindows.Add(documentWindow);
            // The closing and close handlers are unhooked in DockContent_DockContentClose, which
            // also removes the window from the list and disposes it.
            documentWindow.DockContent.DockContentClosing += this.DockContent_DockContentClosing;
            documentWindow.DockContent.DockContentClose += this.DockContent_DockContentClose;

            if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            {
                this.tracer.LogVerboseFormat("A document window with content of type '{0}' is created.", content.GetType().FullName);
            }

            return documentWindow;
        }

        private void DockContent_DockContentClosing(object sender, CancelEventArgs e)
        {
            // Only document dock contents subscribe to this handler, so Tag is always the
            // DocumentWindow that WindowBase stored at construction.
            DockContent dockContent = (DockContent)sender;
            DocumentWindow documentWindow = (DocumentWindow)dockContent.Tag;
            IDocumentWindowContent content = documentWindow.Content as IDocumentWindowContent;
            if (content != null)
            {
                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                {
                    this.tracer.LogVerboseFormat("Closing a document window with content of type '{0}'...", content.GetType().FullName);
                }

                // The content may veto the close. Returning false from Close keeps the tab open.
                e.Cancel = !content.OnClosing();

                if (e.Cancel && this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                {
                    this.tracer.LogVerboseFormat("A document window closing with content of type '{0}' was canceled.", content.GetType().FullName);
                }
            }
        }

        private void DockContent_DockContentClose(object sender, EventArgs e)
        {
            DockContent dockContent = (DockContent)sender;
            // Unhooking first means a second close notification for the same content would not
            // reach this manager again.
            dockContent.DockContentClosing -= this.DockContent_DockContentClosing;
            dockContent.DockContentClose -= this.DockContent_DockContentClose;
            DocumentWindow documentWindow = (DocumentWindow)dockContent.Tag;
            // The window is removed from the list before disposal, so OpenedWindows never exposes
            // a disposed window.
            this.documentWindows.Remove(documentWindow);

            if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            {
                // This must run before Dispose, which sets Content to null.
                this.tracer.LogVerboseFormat("A document window with content of type '{0}' is closed.", documentWindow.Content.GetType().FullName);
            }

            // Dispose disposes the content and clears the dock content's icon and references. The
            // handlers were already detached above.
            documentWindow.Dispose();
        }

        /// <summary>
        /// Only registrations already loaded by LoadToolWindows get windows. Calling Initialize
        /// again would throw on the duplicate keys in toolWindows.
        /// </summary>
        internal void Initialize(DockControl dockControl)
        {
            this.dockControl = dockControl;
            // These are static DockManager settings, so they apply to every dock control in the
            // process.
            DockManager.AllowDocking = this.uiSettings.UseDocking;
            DockManager.HideDocumentTabs = this.uiSettings.HideDocumentTabs;
            AutoHide.SetAutoHideShowingAnimation(dockControl, AutoHideAnimation.Fade);
            foreach (ToolWindowInfo info in this.toolWindowsInfo.Values)
            {
                ToolWindow toolWindow = new ToolWindow(info, dockControl, this.serviceProvider);

                // Dictionary.Add cannot hit duplicates here because LoadToolWindows skips repeated
                // IDs.
                this.toolWindows.Add(info.ID, toolWindow);

                ToolBar toolBar;
                // For a registration with ID "Explorer", the toolbar looked up is
                // "/UI/Toolwindows/Explorer/ToolBar". Tool windows without such a toolbar get
                // none.
                if (this.Toolbars.FindToolbar(defaultToolWindowToolBarIDPrefix + "/" + info.ID + "/" + "ToolBar", out toolBar))
                {
                    // Application.Current is null when no WPF Application exists. In that case,
                    // and when the resource key is missing, the style left on the toolbar is not
                    // taken from ToolWindowToolBarStyle.
                    if (Application.Current != null)
                    {
                        toolBar.Style = Application.Current.Resources["ToolWindowToolBarStyle"] as Style;
                    }
                    toolWindow.SetToolBar(toolBar);
                }
            }

            // Initialize must run before the control loads, or this handler never fires and no
            // layout or default positions are applied.
            this.dockControl.Loaded += new RoutedEventHandler(DockControl_Loaded);
            this.dockControl.DockContentStateChanged += new EventHandler<DockContentStateEventArgs>(DockControl_DockContentStateChanged);
        }

        /// <summary>
        /// Content is created lazily, the first time a tool window is shown in a tool position with
        /// a visible show method. Content that already exists is not recreated.
        /// </summary>
        private void DockControl_DockContentStateChanged(object sender, DockContentStateEventArgs e)
        {
            // Only visible showings in a tool position go on. A move into the document area, a
            // hide or a deselect creates nothing.
            if (!DockPositionHelper.IsTool(e.NewDockPosition) || !e.ShowMethod.HasValue || e.ShowMethod.Value == DockContentShowMethod.Deselect || e.ShowMethod.Value == DockContentShowMethod.Hide)
            {
                return;
            }

            ToolWindowDockContent dockContent = e.DockContent as ToolWindowDockContent;
            // Document dock contents fail the cast. Any non-null Content, including an earlier
            // error TextBlock from SetError, stops creation, so a failed window is not retried.
            if (dockContent == null || dockContent.Content != null)
            {
                return;
            }

            // The indexer throws if the ID has no registration, but every ToolWindowDockContent
            // gets its ID from a registered info.
            ToolWindowInfo windowInfo = this.toolWindowsInfo[dockContent.ID];

            IToolWindowContentFactory factory;
            // The factory is looked up from the plugin named in the registration. If it is absent,
            // the window shows the message instead of content.
            if (!this.Services.TryGetPluginService<IToolWindowContentFactory>(windowInfo.PluginID, true, out factory))
            {
                string message = string.Format("Can't create toolwindow content. Plugin service 'IToolWindowContentFactory' is not loaded. Plugin ID: '{0}', toolwindow ID: '{1}'",
                    windowInfo.PluginID, windowInfo.ID);

                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
                {
                    this.tracer.LogError(message);
                }

                ((ToolWindow)this.toolWindows[windowInfo.ID]).SetError(message);
                return;
            }

            IToolWindowContent content = null;
            string errorMessage = null;
            // Only the exception message is kept here, and the null check below turns it into the
            // window's error text.
            try
            {
                content = factory.CreateContent(dockContent.ID);
            }
            catch (Exception x)
            {
                errorMessage = "Error creating tool window content:\r\n" + x.Message;
            }

            if (content == null)
            {
                // A factory that returns null without throwing gets its own message, so the shown
                // text always says why there is no content.
                if (errorMessage == null)
                {
                    errorMessage = string.Format("Content, returned by plugin service 'IToolWindowContentFactory' is 'null'. Plugin ID: '{0}', toolwindow ID: '{1}'",
                        windowInfo.PluginID, windowInfo.ID);
                }

                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
                {
                    this.tracer.LogError(errorMessage);
                }

                ((ToolWindow)this.toolWindows[windowInfo.ID]).SetError(errorMessage);
                return;
            }

            // SetContent can throw, for example when reading the content's View, after it has
            // already stored the content. The error text then replaces the dock content.
            try
            {
                ((ToolWindow)this.toolWindows[windowInfo.ID]).SetContent(content);
            }
            catch (Exception x)
            {
                // Unlike the factory case, the stack trace is included here, both in the log and
                // in the window.
                errorMessage = x.Message + Environment.NewLine + x.StackTrace;

                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
                {
                    this.tracer.LogError(errorMessage);
                }

                ((ToolWindow)this.toolWindows[windowInfo.ID]).SetError(errorMessage);
            }
        }

        /// <summary>
        /// This is a one-shot handler. It unsubscribes so that reloading the control does not
        /// reapply the default layout.
        /// </summary>
        private void DockControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.dockControl.Loaded -= this.DockControl_Loaded;

            // GetDefaultDockLayout catches its own failures and returns null, so a bad layout
            // resource falls through to the default positions.
            DockLayoutInfo defaultLayout = this.GetDefaultDockLayout();
            if (defaultLayout != null)
            {
                // FindPane maps each saved pane ID back to a tool window's dock content. Panes it
                // cannot match come back as null.
                this.dockControl.LoadLayout(defaultLayout, this.FindPane);
            }
            else
            {
                // Without a default layout, every registered tool window is opened at its own
                // default position.
                foreach (ToolWindow toolWindow in this.toolWindows.Values)
                {
                    toolWindow.ShowInDefaultPosition();
                }
            }
        }

        /// <summary>
        /// Save failures are logged and swallowed, so Dispose always goes on to tear down the tool
        /// windows.
        /// </summary>
        private void SaveDockLayout()
        {
            try
            {
                this.dockControl.Save();
            }
            catch (Exception x)
            {
                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Error)
                {
                    this.tracer.LogError("Layout saving failed:");
                    this.tracer.LogError(x.Message);
                }
            }
        }

        private DockLayoutInfo GetDefaultDockLayout()
        {
            // A default layout needs both an assembly and a resource path. If either is missing,
            // the fallback positions are used.
            if (string.IsNullOrEmpty(this.uiSettings.DefaultLayoutPath) || string.IsNullOrEmpty(this.uiSettings.DefaultLayoutAssembly))
            {
                return null;
            }

            try
            {
                // The assembly is loaded by name on each call. A name that cannot be resolved
                // throws and is handled by the catch below.
                Assembly assembly = Assembly.Load(this.uiSettings.DefaultLayoutAssembly);
                using (Stream resourceStream = assembly.GetManifestResourceStream(this.uiSettings.DefaultLayoutPath))
                {
                    // Failures here are logged as warnings and yield null. A null resource stream
                    // or a non-DockLayoutInfo root also gives null.
                    return XamlReader.Load(resourceStream) as DockLayoutInfo;
                }
            }
            catch (Exception x)
            {
                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                {
                    this.tracer.LogWarning("Default layout is not loaded.");
                    this.tracer.LogWarning(x.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Resolves layout entries back to tool windows by the ID that GetSerializationID returns.
        /// Unknown IDs give null.
        /// </summary>
        private DockContent FindPane(object serialization)
        {
            IToolWindow window;

            // Anything that is not a non-empty string, or is not a known ID, gives null.
            string id = serialization as string;
            if (!string.IsNullOrEmpty(id) && this.toolWindows.TryGetValue(id, out window))
            {
                return ((ToolWindow)window).DockContent;
            }

            return null;
        }

        /// <summary>
        /// Can be called more than once. IDs already loaded by an earlier call are logged as
        /// duplicates and keep their first registration.
        /// </summary>
        internal void LoadToolWindows()
        {
            if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            {
                this.tracer.LogVerbose("Window manager initialization started.");
            }

            IDataNode toolWindowsRegistration;
            // A missing or empty registration node leaves no tool windows, and Initialize then
            // creates none.
            if (!this.Tree.TryGetNode(null, defaultToolWindowToolBarIDPrefix, out toolWindowsRegistration) || toolWindowsRegistration.Items.Count == 0)
            {
                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                {
                    this.tracer.LogWarningFormat("Registration of toolwindows '{0}' is absent.", defaultToolWindowToolBarIDPrefix);
                }

                return;
            }

            // Items are processed in registration order, which decides which duplicate ID wins.
            foreach (IDataItem item in toolWindowsRegistration.Items)
            {
                ToolWindowInfo windowInfo;
                if (!this.TryCreateToolWindowInfo(item, out windowInfo))
                {
                    continue;
                }

                // The first registration of an ID wins, and later ones are only logged.
                if (this.toolWindowsInfo.ContainsKey(windowInfo.ID))
                {
                    if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                    {
                        this.tracer.LogWarningFormat("Duplicate toolwindow id '{0}'.", windowInfo.ID);
                    }
                }
                else
                {
                    this.toolWindowsInfo.Add(windowInfo.ID, windowInfo);
                }
            }

            if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
            {
                this.tracer.LogVerbose("Window manager initialization finished.");
            }
        }

        /// <summary>
        /// Returns false only when the id is missing or empty. Every other problem is logged, and a
        /// ToolWindowInfo is still built.
        /// </summary>
        private bool TryCreateToolWindowInfo(IDataItem dataItem, out ToolWindowInfo windowInfo)
        {
            // Only an id is required. Missing title, tabtext or icon are logged, and the value
            // stays null.
            windowInfo = null;

            string id;
            if (!dataItem.TryGetValue("id", out id) || string.IsNullOrEmpty(id))
            {
                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                {
                    this.tracer.LogWarningFormat("Invalid toolwindow item (owner '{0}'): 'id' attribute is missing or empty.", dataItem.Owner);
                }

                return false;
            }

            string title;
            if (!dataItem.TryGetValue("title", out title) || string.IsNullOrEmpty(title))
            {
                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                {
                    this.tracer.LogWarningFormat("Invalid toolwindow item (owner '{0}'): 'title' attribute is missing or empty.", dataItem.Owner);
                }
            }

            string tabText;
            if (!dataItem.TryGetValue("tabtext", out tabText) || string.IsNullOrEmpty(tabText))
            {
                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                {
                    this.tracer.LogWarningFormat("Invalid toolwindow item (owner '{0}'): 'tabtext' attribute is missing or empty.", dataItem.Owner);
                }
            }

            string iconPath;
            if (!dataItem.TryGetValue("icon", out iconPath) || string.IsNullOrEmpty(iconPath))
            {
                if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                {
                    this.tracer.LogWarningFormat("Invalid toolwindow item (owner '{0}'): 'icon' attribute is missing or empty.", dataItem.Owner);
                }
            }

            // This variable is reused below for the closebutton attribute.
            string positionString;
            // Position defaults to Left, and an unparsable value is logged and keeps Left.
            // Enum.Parse also accepts numeric strings that are not defined members.
            DockPosition position = DockPosition.Left;
            if (dataItem.TryGetValue("position", out positionString) && !string.IsNullOrEmpty(positionString))
            {
                try
                {
                    // Parsing ignores case, so "left" and "LEFT" both give DockPosition.Left.
                    position = (DockPosition)Enum.Parse(typeof(DockPosition), positionString, true);
                }
                catch (ArgumentException x)
                {
                    if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                    {
                        this.tracer.LogWarningFormat("Invalid toolwindow item (owner '{0}'): 'defaultposition' attribute value is invalid ('{1}').", dataItem.Owner, positionString);
                        this.tracer.LogWarning(x.Message);
                    }
                }
            }

            // The close button defaults to shown, and any value other than "true" or "false", in
            // any case, keeps it shown.
            bool showCloseButton = true;
            if (dataItem.TryGetValue("closebutton", out positionString) && !string.IsNullOrEmpty(positionString))
            {
                // bool.TryParse sets its output to false on failure. Without the reset, a value
                // such as "yes" would hide the close button.
                if (!bool.TryParse(positionString, out showCloseButton))
                {
                    showCloseButton = true;
                }
            }

            // title, tabText and iconPath may be null here when their attributes were missing.
            windowInfo = new ToolWindowInfo(dataItem.Owner, id, title, tabText, iconPath, position, showCloseButton);
            return true;
        }

        private static IWindow GetWindow(DockContent dockContent)
        {
            if (dockContent == null)
            {
                return null;
            }

            // A dock content whose Tag is not an IWindow also gives null.
            return dockContent.Tag as IWindow;
        }
        #endregion
    }
}
