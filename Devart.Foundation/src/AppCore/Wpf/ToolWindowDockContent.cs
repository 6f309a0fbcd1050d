namespace Devart.AppCore.Wpf
{
    using System.Windows;
    using System.Windows.Controls;

    using Devart.Wpf.Docking;

    /// <summary>
    /// A tool-window pane that carries an ID for layout serialization and hosts an optional toolbar
    /// in a template slot. A toolbar set before the template exists is kept and inserted when
    /// OnApplyTemplate finds the placeholder. The pane is marked to hide on close rather than be
    /// removed.
    /// </summary>
    internal sealed class ToolWindowDockContent : DockContent
    {
        private string windowID;
        private ToolBar toolBar;
        private ContentControl toolBarPlaceholder;

        public ToolWindowDockContent()
        {
            this.HideOnPerformClose = true;
        }

        internal string ID
        {
            get
            {
                return this.windowID;
            }
            set
            {
                this.windowID = value;
            }
        }

        /// <summary>
        /// Before the template is applied the placeholder is null, so the toolbar is only stored
        /// and OnApplyTemplate attaches it later.
        /// </summary>
        internal void SetToolBar(ToolBar toolBar)
        {
            if (this.toolBarPlaceholder != null)
            {
                this.toolBarPlaceholder.Content = toolBar;
                this.toolBar = toolBar;
            }
            else
            {
                this.toolBar = toolBar;
            }
        }

        /// <summary>
        /// Layout serialization keys this pane by its ID, so IDs must be unique and stable across
        /// sessions to restore a layout.
        /// </summary>
        protected internal override object GetSerializationID()
        {
            return this.windowID;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The placeholder is looked up by its template part name on every template
            // application.
            this.toolBarPlaceholder = this.GetTemplateChild("toolbarPlaceholder") as ContentControl;

            if (this.toolBar != null)
            {
                this.toolBarPlaceholder.Content = this.toolBar;
            }
        }
    }
}
