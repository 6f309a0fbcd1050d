using System.ComponentModel;
using System.Windows;

namespace Devart.Wpf.Docking
{
    /// <summary>
    /// Provides data for an operation with the <see cref="DockControl.Show(ShowAction)"/> method.
    /// </summary>
    public abstract class ShowAction
    {
        #region Fields

        /// <summary>
        /// Starts at the enum default, which is the default that the ShowMethod attribute declares.
        /// </summary>
        private DockContentShowMethod m_ShowMethod;
        /// <summary>
        /// -1 means no content has been picked yet; Show indexes DockContents with this value, so
        /// it must be set to a valid index first.
        /// </summary>
        private int m_Source;

        #endregion

        #region .+Constructors

        #region -ShowAction()

        internal ShowAction()
        {
            m_Source = -1;
        }

        #endregion

        #region -ShowAction(int, DockContentShowMethod)

        internal ShowAction(int source, DockContentShowMethod showMethod)
        {
            // Overwritten at once by the argument; only the parameterless constructor keeps -1.
            m_Source = -1;

            m_Source = source;
            m_ShowMethod = showMethod;
        }

        #endregion

        #endregion


        #region .Methods

        #region -GetDockPosition(DockControl)

        /// <summary>
        /// A Hide request always maps to Hidden, whatever target the subclass describes; otherwise
        /// the position comes from the subclass's tree position and auto-hide flag.
        /// </summary>
        internal DockPosition GetDockPosition(DockControl dockControl)
        {
            if (ShowMethod == DockContentShowMethod.Hide)
                return DockPosition.Hidden;
            else
                return DockPositionHelper.GetDockPosition(GetNewDockTreePosition(dockControl), GetNewIsAutoHide(dockControl));
        }

        #endregion

        #region -GetNewDockTreePosition(DockControl)

        /// <summary>
        /// Subclasses give the tree position the content will take, without moving anything;
        /// GetDockPosition uses it to predict the result in advance.
        /// </summary>
        internal abstract DockTreePosition? GetNewDockTreePosition(DockControl dockControl);

        #endregion

        #region -GetNewIsAutoHide(DockControl)

        internal abstract bool GetNewIsAutoHide(DockControl dockControl);

        #endregion

        #region -OwnShow(DockContent, DockControl)

        internal abstract void OwnShow(DockContent dc, DockControl dockControl);

        #endregion

        #region -Show(DockControl)

        /// <summary>
        /// Resolves Source against the live DockContents, so the same action can be stored, for
        /// example in XAML, and replayed on a control; an out-of-range index fails here, before
        /// OwnShow runs.
        /// </summary>
        internal void Show(DockControl dockControl)
        {
            DockContent dc = dockControl.DockContents[Source];
            OwnShow(dc, dockControl);
        }

        #endregion

        #endregion


        #region .Properties

        #region -ShowMethod

        /// <summary>
        /// Gets or sets the method used to show a docking content.
        /// </summary>
        /// <value>
        /// One of the <seealso cref="DockContentShowMethod"/> values. The default is <seealso cref="DockContentShowMethod.Activates"/>.
        /// </value>
        [DefaultValue(default(DockContentShowMethod))]
        public DockContentShowMethod ShowMethod
        {
            get { return m_ShowMethod; }
            set { m_ShowMethod = value; }
        }


        #endregion

        #region -Source

        /// <summary>
        /// Gets or sets an index of a docking content that shoud be shown.
        /// </summary>
        /// <value>
        /// The index of a docking content that shoud be shown.
        /// </value>
        [DefaultValue(-1)]
        public int Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }


        #endregion

        #endregion
    }

    /// <summary>
    /// Provides data for an operation with the <see cref="DockControl.Show(ShowAction)"/> method that shows content as a DockPosition.
    /// </summary>
    public sealed class ShowAsDockPositionAction : ShowAction
    {
        #region Fields

        /// <summary>
        /// Stays at the enum default unless it is set, which the DockPosition property documents as
        /// Floating.
        /// </summary>
        private DockPosition m_DockPosition;

        #endregion

        #region .+Constructors

        #region -ShowAsDockPositionAction()
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ShowAsDockPositionAction"/> with default parameters.
        /// </summary>
        public ShowAsDockPositionAction()
            : base()
        {
        }


        #endregion

        #region -ShowAsDockPositionAction(int, DockPosition, DockContentShowMethod)
        
        internal ShowAsDockPositionAction(int source, DockPosition dockPosition, DockContentShowMethod showMethod)
            : base(source, showMethod)
        {
            // operation mode
            m_DockPosition = dockPosition;
        }

        #endregion

        #endregion


        #region .Methods

        /// <summary>
        /// Derived only from the stored position, so the dockControl argument is not used.
        /// </summary>
        internal override DockTreePosition? GetNewDockTreePosition(DockControl dockControl)
        {
            return DockPositionHelper.GetDockTreePosition(m_DockPosition);
        }

        internal override bool GetNewIsAutoHide(DockControl dockControl)
        {
            return DockPositionHelper.GetIsAutoHide(m_DockPosition);
        }

        /// <summary>
        /// Passes the public property rather than the field; both hold the same value.
        /// </summary>
        internal sealed override void OwnShow(DockContent dc, DockControl dockControl)
        {
            dc.Show(dockControl, DockPosition, ShowMethod);
        }

        #endregion


        #region .Properties

        #region -DockPosition

        /// <summary>
        /// Gets or sets the content's position.
        /// </summary>
        /// <value>
        /// One of the <see cref="DockPosition"/> values. The default is <see cref="DockPosition.Floating"/>.
        /// </value>
        [DefaultValue(default(DockPosition))]
        public DockPosition DockPosition
        {
            get { return m_DockPosition; }
            set { m_DockPosition = value; }
        }


        #endregion

        #endregion
    }

    /// <summary>
    /// Provides data for an operation with the <see cref="DockControl.Show(ShowAction)"/> method that shows content in a floating window.
    /// </summary>
    public sealed class ShowAsFloatingAction : ShowAction
    {
        #region Fields

        /// <summary>
        /// NaN in any bound means the value is not given; the full set is passed as a Rect to
        /// DockContent.Show.
        /// </summary>
        private double m_Height;
        private double m_Left;
        private double m_Top;
        private double m_Width;

        #endregion

        #region .+Constructors

        #region -ShowAsFloatingAction()
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ShowAsFloatingAction"/> class with default parameters.
        /// </summary>
        public ShowAsFloatingAction()
            : base()
        {
            // bounds
            m_Top = double.NaN;
            // All four bounds default to NaN, matching the DefaultValue attributes, so a default
            // action sets no explicit size or place.
            m_Left = double.NaN;
            m_Width = double.NaN;
            m_Height = double.NaN;
        }


        #endregion

        #region -ShowAsFloatingAction(int, Rect, DockContentShowMethod)
        
        internal ShowAsFloatingAction(int source, Rect floatingBounds, DockContentShowMethod showMethod)
            : base(source, showMethod)
        {
            // bounds
            m_Top = double.NaN;
            m_Left = double.NaN;
            m_Width = double.NaN;
            m_Height = double.NaN;
            
            // operation mode
            m_Left = floatingBounds.Left;
            // A Rect built from separate values keeps NaN, so unset parts of the bounds still
            // reach DockContent.Show unchanged.
            m_Top = floatingBounds.Top;
            m_Width = floatingBounds.Width;
            m_Height = floatingBounds.Height;
        }

        #endregion

        #endregion


        #region .Methods

        internal override DockTreePosition? GetNewDockTreePosition(DockControl dockControl)
        {
            return DockTreePosition.Floating;
        }

        /// <summary>
        /// A floating window has no auto-hide state, so this is always false.
        /// </summary>
        internal override bool GetNewIsAutoHide(DockControl dockControl)
        {
            // ignored
            return false;
        }

        internal sealed override void OwnShow(DockContent dc, DockControl dockControl)
        {
            // Rebuilt from the current properties on every call, so edits made after construction
            // take effect.
            dc.Show(dockControl, new Rect(Left, Top, Width, Height), ShowMethod);
        }

        #endregion


        #region .Properties

        #region -Height

        /// <summary>
        /// Gets or sets the height of the floating window upon creation.
        /// </summary>
        /// <value>
        /// The height of the floating window upon creation, in device-independent pixels.
        /// </value>
        [TypeConverter(typeof(LengthConverter))]
        [DefaultValue(double.NaN)]
        public double Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }


        #endregion

        #region -Left

        /// <summary>
        /// Gets or sets the left position of the floating window upon creation.
        /// </summary>
        /// <value>
        /// The left position of the floating window upon creation, in device-independent pixels.
        /// </value>
        [TypeConverter(typeof(LengthConverter))]
        [DefaultValue(double.NaN)]
        public double Left
        {
            get { return m_Left; }
            set { m_Left = value; }
        }


        #endregion

        #region -Top

        /// <summary>
        /// Gets or sets the top position of the floating window upon creation. 
        /// </summary>
        /// <value>
        /// A double that represents the top position of the floating window upon creation, in device-independent pixels.
        /// </value>
        [TypeConverter(typeof(LengthConverter))]
        [DefaultValue(double.NaN)]
        public double Top
        {
            get { return m_Top; }
            set { m_Top = value; }
        }


        #endregion

        #region -Width

        /// <summary>
        /// Gets or sets the width of the floating window upon creation.
        /// </summary>
        /// <value>
        /// The width of the floating window upon creation, in device-independent pixels.
        /// </value>
        [TypeConverter(typeof(LengthConverter))]
        [DefaultValue(double.NaN)]
        public double Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }


        #endregion

        #endregion
    }
}
