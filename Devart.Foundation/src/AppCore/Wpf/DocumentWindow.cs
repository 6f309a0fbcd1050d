/*
 * Adapts a document's content to a tab in the docking control. Each content update copies the
 * title, tab text and icon, plus the modified flag and tooltip when the content is a document
 * content. Closing the tab removes it rather than hiding it.
 */
namespace Devart.AppCore.Wpf
{
    using System;

    using Devart.AppCore.Contracts;
    using Devart.Wpf.Docking;

    internal sealed class DocumentWindow : WindowBase, IDisposable
    {
        internal DocumentWindow(DockControl dockControl, IServiceProvider serviceProvider)
            : base(dockControl, serviceProvider)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Runs the base update first, so Title is set before the document-specific fields. Both
        /// the tab text and the title come from the same Title resource key.
        /// </summary>
        protected override void UpdateDockContent(IWindowContent content, DockContent dockContent)
        {
            base.UpdateDockContent(content, dockContent);

            dockContent.TabText = base.GetText(content.Title);
            dockContent.Icon = ((IDocumentWindowContent)content).Icon;

            IDocumentWindowContent documentContent = content as IDocumentWindowContent;
            if (documentContent != null)
            {
                dockContent.IsModified = documentContent.IsModified;

                dockContent.Description = base.GetText(documentContent.ToolTip);
            }
        }

        /// <summary>
        /// The new dock content may only dock in the document area and starts there.
        /// </summary>
        protected override DockContent CreateDockContent()
        {
            return new DockContent()
            {
                HideOnPerformClose = false,
                AllowedDockPositions = AllowedDockPositions.Document,
                DefaultDockPosition= DockPosition.Document,
            };
        }
    }
}
