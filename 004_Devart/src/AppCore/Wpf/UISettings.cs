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
        public string DefaultLayoutPath;
        public string DefaultLayoutAssembly;
        public MainWindowsSettings MainWindows = new MainWindowsSettings();
    }

    public sealed class MainWindowsSettings
    {
        public string ImagePath;
        public int DefaultWidth = 800;
        public int DefaultHeight = 600;
        public bool CenterOnScreen = true;
    }

}
