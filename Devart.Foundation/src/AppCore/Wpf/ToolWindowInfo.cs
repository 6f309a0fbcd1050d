/*
 * An immutable description of a tool window, read by ToolWindow's constructor to set up its pane.
 */
namespace Devart.AppCore.Wpf
{
    using Devart.Wpf.Docking;

    internal sealed class ToolWindowInfo
    {
        /// <summary>
        /// Title and TabText hold resource keys that ToolWindow resolves through GetText, not
        /// display text.
        /// </summary>
        internal readonly string PluginID;
        internal readonly string ID;
        internal readonly string Title;
        internal readonly string TabText;
        internal readonly string Icon;
        internal readonly DockPosition DockPosition;
        internal readonly bool ShowCloseButton;

        /// <summary>
        /// The defaultPosition argument is stored as DockPosition and used by
        /// ShowInDefaultPosition.
        /// </summary>
        internal ToolWindowInfo(string pluginID, string id, string title, string tabText, string icon, DockPosition defaultPosition, bool showCloseButton)
        {
            this.PluginID = pluginID;
            this.ID = id;
            this.Title = title;
            this.TabText = tabText;
            this.Icon = icon;
            this.DockPosition = defaultPosition;
            this.ShowCloseButton = showCloseButton;
        }
    }
}
