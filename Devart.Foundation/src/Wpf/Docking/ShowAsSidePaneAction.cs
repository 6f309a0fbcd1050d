using System.ComponentModel;
using System.Windows.Controls;
using Devart.Wpf.Controls;

namespace Devart.Wpf.Docking
{
    /// <summary>
    /// Provides data for an operation with the <see cref="DockControl.Show(ShowAction)"/> method that shows content in the dock tree as a side pane.
    /// </summary>
    public sealed class ShowAsSidePaneAction : ShowInDockTreeAction
    {
        #region Fields

        /// <summary>
        /// How many parents to climb from the target pane before docking beside it; 0 docks next to
        /// the target itself.
        /// </summary>
        private int m_AncestorLevel;
        private bool m_IsAutoHide;
        private bool m_IsSizeForTarget;
        private Dock m_Side;
        /// <summary>
        /// The default is one star unit, a proportional share of the split, not a pixel size.
        /// </summary>
        private SplitterDistance m_Size;

        #endregion

        #region .+Constructors

        #region -ShowAsSidePaneAction()
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ShowAsSidePaneAction"/> class with default parameters.
        /// </summary>
        public ShowAsSidePaneAction()
            : base()
        {
            // operation mode
            m_Size = new SplitterDistance(1, SplitterUnitType.Star);
        }

        #endregion

        #region -ShowAsSidePaneAction(int, int, bool, int, bool, Dock, SplitterDistance, bool, DockContentShowMethod)
        
        internal ShowAsSidePaneAction(int source, int target, bool targetIsAutoHide, int ancestorLevel, bool isAutoHide, Dock side, SplitterDistance size, bool isSizeForTarget, DockContentShowMethod showMethod)
            : base(source, target, targetIsAutoHide, showMethod)
        {
            // operation mode
            m_Size = new SplitterDistance(1, SplitterUnitType.Star);
            
            m_AncestorLevel = ancestorLevel;
            m_IsAutoHide = isAutoHide;
            m_Side = side;
            m_Size = size;
            m_IsSizeForTarget = isSizeForTarget;
        }

        #endregion

        #endregion


        #region .Methods

        internal override bool GetNewIsAutoHide(DockControl dockControl)
        {
            return m_IsAutoHide;
        }

        /// <summary>
        /// Each loop pass moves one level up with Parent; with AncestorLevel 2 the new pane is
        /// placed beside the target's grandparent. Too large a level runs past the root, and the
        /// next step reads Parent on the null that results.
        /// </summary>
        internal sealed override void OwnShow(DockContent dc, DockPane targetAncestorDockPane)
        {
            DockPaneNode newDockPane = targetAncestorDockPane;
            for (int i = 0; i < AncestorLevel; i++)
                newDockPane = newDockPane.Parent;
            
            // The source pane gets Size unless IsSizeForTarget is set, in which case Size applies
            // to the target pane.
            dc.Show(newDockPane, IsAutoHide, Side, Size, IsSizeForTarget, ShowMethod);
        }

        #endregion


        #region .Properties

        #region -AncestorLevel

        /// <summary>
        /// Gets or sets the number of additional levels of ancestors of the target pane.
        /// </summary>
        /// <value>
        /// The number of additional levels of ancestors.
        /// </value>
        [DefaultValue(default(int))]
        public int AncestorLevel
        {
            get { return m_AncestorLevel; }
            set { m_AncestorLevel = value; }
        }


        #endregion

        #region -IsAutoHide

        /// <summary>
        /// Gets or sets a value indicating whether the side pane automatically hides its container pane when the pointer is accidentally left the side pane.
        /// </summary>
        /// <value>
        /// <c>true</c> if the side pane automatically hides its container pane when the pointer is accidentally left the side pane; otherwise, <c>false</c>. The default is <c>false</c>.
        /// </value>
        [DefaultValue(default(bool))]
        public bool IsAutoHide
        {
            get { return m_IsAutoHide; }
            set { m_IsAutoHide = value; }
        }


        #endregion

        #region -IsSizeForTarget

        /// <summary>
        /// Gets or sets a value indicating whether to use 'Size' property values for the target pane or for the source pane.
        /// </summary>
        /// <value>
        /// <c>true</c> if the 'Size' property should be applied for the target pane; 
        /// <c>false</c> if the 'Size' property should be applied for the source pane. The default is <c>false</c>. 
        /// </value>
        [DefaultValue(default(bool))]
        public bool IsSizeForTarget
        {
            get { return m_IsSizeForTarget; }
            set { m_IsSizeForTarget = value; }
        }


        #endregion

        #region -Side

        /// <summary>
        /// Gets or sets the side of the target pane to create new pane.
        /// </summary>
        /// <value>
        /// One of the <see cref="Dock"/> values.
        /// </value>
        public Dock Side
        {
            get { return m_Side; }
            set { m_Side = value; }
        }


        #endregion

        #region -Size

        /// <summary>
        /// Gets or sets the size of the panes.
        /// </summary>
        /// <value>
        /// The size of the panes.
        /// </value>
        /// <remarks>
        /// To apply the size value to the target pane instead of the source pane,
        /// use the <see cref="IsSizeForTarget"/> property.
        /// </remarks>
        public SplitterDistance Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }


        #endregion

        #endregion
    }
}
