using System;
using System.Windows;

namespace Devart.Wpf.Docking
{
    /// <summary>
    /// Provides data for DockContentStateChanged event.
    /// </summary>
    public abstract class DockContentStateEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Set only by the constructor and never changed afterward, so every reader of one event
        /// sees the same content.
        /// </summary>
        private DockContent m_DockContent;

        #endregion

        #region .+Constructors

        #region -DockContentStateEventArgs(DockContent)

        /// <summary>
        /// Internal, so only the library can build these args; subclasses supply the old and new
        /// state through the abstract members.
        /// </summary>
        internal DockContentStateEventArgs(DockContent dockContent)
        {
            m_DockContent = dockContent;
        }

        #endregion

        #endregion


        #region .Properties

        #region -DockContent

        /// <summary>
        /// Gets the docking content whose state is changing.
        /// </summary>
        /// <value>
        /// Тhe docking content whose state is changing.
        /// </value>
        public DockContent DockContent
        {
            get { return m_DockContent; }
        }


        #endregion

        #region -DockControl

        /// <summary>
        /// Gets the <see cref="DockControl"/> that owns the hosted content.
        /// </summary>
        /// <value>
        /// The <see cref="DockControl"/> that owns the hosted content.
        /// </value>
        public abstract DockControl DockControl { get; }


        #endregion

        #region -OldDockTreePosition

        /// <summary>
        /// Gets the position of the DockTreeNode containing the hosted content before.
        /// </summary>
        /// <value>
        /// Тhe position of the DockTreeNode containing the hosted content before.
        /// </value>
        /// <seealso cref="DockTreePosition"/>
        public abstract DockTreePosition? OldDockTreePosition { get; }


        #endregion

        #region -NewDockTreePosition

        /// <summary>
        /// Gets the position of the DockTreeNode containint the hosted content.
        /// </summary>
        /// <value>
        /// Тhe position of the DockTreeNode containint the hosted content.
        /// </value>
        /// <seealso cref="DockTreePosition"/>
        public abstract DockTreePosition? NewDockTreePosition { get; }

        #endregion

        #region -OldDockPosition

        /// <summary>
        /// Gets the hosted content position before.
        /// </summary>
        /// <value>
        /// The hosted content's position before.
        /// </value>
        public abstract DockPosition OldDockPosition { get; }


        #endregion

        #region -NewDockPosition

        /// <summary>
        /// Gets the hosted content's position.
        /// </summary>
        /// <value>
        /// Тhe hosted content's position.
        /// </value>
        /// <remarks>
        /// The property returns <see cref="DockPosition.Hidden"/> if the control's <see cref="DockContent.Visibility"/> property is set to  <see cref="Visibility.Collapsed"/> or <see cref="Visibility.Hidden"/> respectively.
        /// </remarks>
        public abstract DockPosition NewDockPosition { get; }


        #endregion

        #region -OldIsAutoHide

        /// <summary>
        /// Gets whether the hosted content automatically hides its container pane when the pointer is accidentally left the hosted content before.
        /// </summary>
        /// <value>
        /// <c>true</c> if the hosted content automatically hides its container pane when the pointer is accidentally left the content before; otherwise, <c>false</c>.
        /// </value>
        public abstract bool OldIsAutoHide { get; }


        #endregion

        #region -NewIsAutoHide

        /// <summary>
        /// Gets whether the hosted content automatically hides its container pane when the pointer is accidentally left the content.
        /// </summary>
        /// <value>
        /// <c>true</c> if the hosted content automatically hides its container pane when the pointer is accidentally left the content; otherwise, <c>false</c>.
        /// </value>
        public abstract bool NewIsAutoHide { get; }


        #endregion

        #region -StateChangeMethod

        /// <summary>
        /// Gets the method that invokes the state change.
        /// </summary>
        /// <value>
        /// The method that invokes the state change.
        /// </value>
        public abstract DockContentStateChangeMethod StateChangeMethod { get; }

        #endregion

        #region -ShowAction

        /// <summary>
        /// Gets the parameters of the state change when the change occurred as the result of the <see cref="DockContent.Show(ShowAction)"/> method call.
        /// </summary>
        /// <value>
        /// The parameters of the state change.
        /// </value>
        public abstract ShowAction ShowAction { get; }


        #endregion

        #region -ShowMethod

        /// <summary>
        /// Gets the method that invokes the state change.
        /// </summary>
        /// <value>
        /// The method that invokes the state change.
        /// </value>
        public abstract DockContentShowMethod? ShowMethod { get; }

        #endregion

        #endregion
    }
}
