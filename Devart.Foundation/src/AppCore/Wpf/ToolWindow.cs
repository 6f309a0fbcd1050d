/*
 * Wraps a tool window's dock content, applying the title, tab text, icon, close button and ID from
 * a ToolWindowInfo. Show selects the pane wherever it is now docked, while ShowInDefaultPosition
 * puts it back at the position recorded in the info. Content updates also refresh the tab text
 * from the tool window content.
 */
namespace Devart.AppCore.Wpf
{
    using System;
    using System.Windows.Controls;

    using Devart.AppCore.Contracts;
    using Devart.Wpf.Docking;

    internal sealed class ToolWindow : WindowBase, IToolWindow
    {
        private readonly DockPosition defaultPosition;

        internal ToolWindow(ToolWindowInfo info, DockControl dockControl, IServiceProvider serviceProvider)
            : base(dockControl, serviceProvider)
        {
            this.defaultPosition = info.DockPosition;

            ((ToolWindowDockContent)this.DockContent).ID = info.ID;
            this.DockContent.ShowCloseButton = info.ShowCloseButton;
            this.DockContent.Title = this.GetText(info.Title);
            this.DockContent.TabText = this.GetText(info.TabText);
            this.DockContent.Icon = info.Icon;
        }
        #region IToolWindow members
        public void Show()
        {
            this.DockContent.ShowDockContent(this.DockControl, DockContentShowMethod.Select);
        }

        /// <summary>
        /// The explicit implementation forwards to the public Show, so both call paths behave the
        /// same.
        /// </summary>
        void IToolWindow.Show()
        {
            this.Show();
        }
        #endregion

        internal void ShowInDefaultPosition()
        {
            this.DockContent.ShowDockContent(this.DockControl, this.defaultPosition, DockContentShowMethod.Select);
        }

        internal void SetToolBar(ToolBar toolBar)
        {
            ((ToolWindowDockContent)this.DockContent).SetToolBar(toolBar);
        }

        /// <summary>
        /// The content must be an IToolWindowContent, since the cast throws for any other type.
        /// </summary>
        protected override void UpdateDockContent(IWindowContent content, DockContent dockContent)
        {
            base.UpdateDockContent(content, dockContent);

            dockContent.TabText = this.GetText(((IToolWindowContent)content).TabText);
        }

        protected override DockContent CreateDockContent()
        {
            return new ToolWindowDockContent();
        }
    }
}
