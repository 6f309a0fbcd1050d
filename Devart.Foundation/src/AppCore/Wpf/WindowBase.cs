/*
 * Base for document and tool windows, pairing a window content with the dock content that displays
 * it. The constructor builds the dock content through the derived factory. SetContent then
 * attaches the content's view and keeps the dock content's captions in sync whenever the content
 * raises TitleChanged. Dispose releases the content and drops the dock references, so the window
 * is not usable afterwards.
 */
namespace Devart.AppCore.Wpf
{
    using System;
    using System.Windows.Controls;

    using Devart.AppCore.Contracts;
    using Devart.Foundation;
    using Devart.Wpf.Docking;

    internal abstract class WindowBase : IWindow, IDisposable
    {
        private IStringResourceManager resourceManager;
        private DockContent dockContent;
        private DockControl dockControl;
        private IWindowContent content;
        private ITracer tracer;

        protected WindowBase(DockControl dockControl, IServiceProvider serviceProvider)
        {
            // The tracer is optional; the code checks for null before logging.
            this.resourceManager = serviceProvider.GetService<IStringResourceManager>(true);
            this.tracer = serviceProvider.GetService<ITracer>();

            this.dockControl = dockControl;
            // CreateDockContent is virtual and runs before the derived constructor body, so an
            // override must not depend on state that body sets.
            this.dockContent = this.CreateDockContent();
            // Tag links the dock content back to this window, so handlers that only see the dock
            // content can find it.
            this.dockContent.Tag = this;
        }

        #region IWindow members
        public IWindowContent Content
        {
            get
            {
                return this.content;
            }
        }

        IWindowContent IWindow.GetContent()
        {
            return this.Content;
        }

        public void Show()
        {
            this.dockContent.ShowDockContent(this.dockControl);
        }

        public bool Close()
        {
            return this.dockContent.Close();
        }

        bool IWindow.Close()
        {
            return this.Close();
        }
        #endregion

        /// <summary>
        /// Dispose unhooks TitleChanged before disposing the content so that no title updates
        /// reach a window being torn down. Exceptions from the content's Dispose are swallowed so
        /// that teardown always finishes.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.content != null)
            {
                this.content.TitleChanged -= this.content_ContentChanged;

                IDisposable disposable = this.content as IDisposable;
                if (disposable != null)
                {
                    try
                    {
                        disposable.Dispose();
                    }
                    catch
                    {
                    }
                }
                else if (this.tracer != null && this.tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                {
                    this.tracer.LogWarningFormat("The window content of type '{0}' doesn't implement IDisposable.", this.content.GetType().FullName);
                }

                this.content = null;
            }

            // Dock references are cleared after the content is released; any later Show, Close or
            // content update then throws a NullReferenceException.
            this.dockContent.Icon = null;
            this.dockContent = null;
            this.dockControl = null;
        }

        #region internal and protected members
        internal DockContent DockContent
        {
            get
            {
                return this.dockContent;
            }
        }

        protected DockControl DockControl
        {
            get
            {
                return this.dockControl;
            }
        }

        /// <summary>
        /// The view is assigned before subscribing and before the first UpdateDockContent. A
        /// content whose View throws is therefore left stored but not subscribed.
        /// </summary>
        internal void SetContent(IWindowContent content)
        {
            this.content = content;
            this.dockContent.Content = content.View;
            content.TitleChanged += this.content_ContentChanged;
            this.UpdateDockContent(content, this.dockContent);
        }

        /// <summary>
        /// Replaces the displayed view with red wrapped text but leaves the stored content and its
        /// subscription unchanged.
        /// </summary>
        internal void SetError(string message)
        {
            TextBlock messageBlock = new TextBlock();
            messageBlock.TextWrapping = System.Windows.TextWrapping.Wrap;
            messageBlock.Text = message;
            messageBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            this.dockContent.Content = messageBlock;
        }

        /// <summary>
        /// With no resource manager, the key itself is shown, and a null key becomes an empty
        /// string.
        /// </summary>
        protected string GetText(string stringResourceID)
        {
            if (this.resourceManager == null)
            {
                return stringResourceID ?? string.Empty;
            }

            return this.resourceManager.GetByKey(stringResourceID);
        }

        /// <summary>
        /// Derived overrides call this first and then add their own fields, such as tab text and
        /// icon.
        /// </summary>
        protected virtual void UpdateDockContent(IWindowContent content, DockContent dockContent)
        {
            dockContent.Title = this.GetText(content.Title);
        }

        protected abstract DockContent CreateDockContent();
        #endregion

        /// <summary>
        /// Wired to TitleChanged; it reruns the virtual update, so derived classes also refresh
        /// their tab text and other fields on every title change.
        /// </summary>
        private void content_ContentChanged(object sender, EventArgs e)
        {
            this.UpdateDockContent(this.content, this.dockContent);
        }
    }
}
