/*
 * Public mutable fields hold the UI startup options, with no validation. WindowManager reads the
 * docking flags and the two default-layout fields. MainWindow is created together with its owner,
 * so it is non-null unless it is replaced.
 */
namespace Devart.AppCore.Wpf
{
    /// <summary>
    /// UseDocking and HideDocumentTabs are copied to static DockManager settings when WindowManager
    /// is initialized.
    /// </summary>
    public sealed class UISettings
    {
        public bool UseDocking;
        public bool HideDocumentTabs = false;
        /// <summary>
        /// This is the manifest resource name inside DefaultLayoutAssembly. If either value is null
        /// or empty, no default layout is loaded.
        /// </summary>
        public string DefaultLayoutPath;
        public string DefaultLayoutAssembly;
        public bool CustomStartup;
        public bool ShowSplashScreen;
        public MainWindowsSettings MainWindow = new MainWindowsSettings();
    }

    public sealed class MainWindowsSettings
    {
        public string Title;
        public string ImagePath;
        public int DefaultWidth = 800;
        public int DefaultHeight = 600;
        public int MinWidth;
        public int MinHeight;
        public bool CenterOnScreen = true;
        public bool ShowMaximized;
        public bool ResizeMode = true;
    }

}
