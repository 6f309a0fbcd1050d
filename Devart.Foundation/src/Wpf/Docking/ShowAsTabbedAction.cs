using System;
using System.ComponentModel;

namespace Devart.Wpf.Docking
{
    /// <summary>
    /// Provides data for an operation with the <see cref="DockControl.Show(ShowAction)"/> method that shows content in the dock tree as a tab.
    /// </summary>
    public sealed class ShowAsTabbedAction : ShowInDockTreeAction
    {
        #region Fields

        /// <summary>
        /// -1 appends after the last tab; any other value is an insert position in the target's tab
        /// list.
        /// </summary>
        private int m_Index;

        #endregion

        #region .+Constructors

        #region -ShowAsTabbedAction()
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ShowAsTabbedAction"/> class with default parameters.
        /// </summary>
        public ShowAsTabbedAction()
            : base()
        {
            // operation mode
            m_Index = -1;
        }

        #endregion

        #region -ShowAsTabbedAction(int, int, bool, int, DockContentShowMethod)
        
        internal ShowAsTabbedAction(int source, int target, bool targetIsAutoHide, int index, DockContentShowMethod showMethod)
            : base(source, target, targetIsAutoHide, showMethod)
        {
            // operation mode
            m_Index = -1;

            m_Index = index;
        }

        #endregion

        #endregion


        #region .Methods

        /// <summary>
        /// A new tab shares its pane, so it takes that pane's current auto-hide state instead of
        /// storing its own.
        /// </summary>
        internal override bool GetNewIsAutoHide(DockControl dockControl)
        {
            DockPane targetDockPane = GetTargetAncestorDockPane(dockControl);
            return targetDockPane.IsAutoHide;
        }

        internal sealed override void OwnShow(DockContent dc, DockPane targetAncestorDockPane)
        {
            // The index is passed through unchecked; its range depends on the target pane's tab
            // count.
            dc.Show(targetAncestorDockPane, Index, ShowMethod);
        }

        #endregion


        #region .Properties

        #region -Index

        /// <summary>
        /// Gets or sets the position of a new content in the tab collection.
        /// </summary>
        /// <value>
        /// The position of a new content. -1 means the last tab.
        /// </value>
        [DefaultValue(-1)]


        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }


        #endregion

        #endregion
    }
}
