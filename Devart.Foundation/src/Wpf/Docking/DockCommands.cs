using System.Windows.Input;

namespace Devart.Wpf.Docking
{
    /// <summary>
    /// Contains a list of commands supported by the dock manager.
    /// </summary>
    /// <remarks>
    /// Supported commands are:
    /// <list type="bullet">
    /// <item><term><see cref="DockCommands.Show"/></term></item> 
    /// <item><term><see cref="DockCommands.ToggleAutoHide"/></term></item>
    /// <item><term><see cref="DockCommands.ToggleFloating"/></term></item> 
    /// <item><term><see cref="DockCommands.PerformClose"/></term></item>
    /// </list>
    /// </remarks>
    public static class DockCommands
    {
        #region Fields

        private static RoutedCommand m_PerformClose;
        private static RoutedCommand m_Show;
        private static RoutedCommand m_ToggleAutoHide;
        private static RoutedCommand m_ToggleFloating;

        #endregion


        #region .Properties

        #region -PerformClose

        /// <summary>
        /// The 'perform close' command. The property is used to fire the <see cref="DockContent.PerformingClosure"/> event.
        /// </summary>
        /// <value>
        /// The 'perform close' command.
        /// </value>
        public static RoutedCommand PerformClose
        {
            get
            {
                // Created lazily on first access; this check has no lock, so the first reads from
                // two threads could build two instances.
                if (m_PerformClose == null)
                {
                    m_PerformClose = new RoutedCommand("PerformClose", typeof(DockCommands));
                    // Ctrl+F4 is attached only once, when the command is created, so the gesture
                    // is not added twice.
                    m_PerformClose.InputGestures.Add(new KeyGesture(Key.F4, ModifierKeys.Control));
                }
                return m_PerformClose;
            }
        }


        #endregion

        #region -Show

        /// <summary>
        /// The 'show' command.
        /// </summary>
        /// <value>
        /// The 'show' command.
        /// </value>
        public static RoutedCommand Show
        {
            get
            {
                if (m_Show == null)
                {
                    // Unlike PerformClose, this command gets no input gesture; a key binding must
                    // be added by the user.
                    m_Show = new RoutedCommand("Show", typeof(DockCommands));
                }
                return m_Show;
            }
        }


        #endregion

        #region -ToggleAutoHide

        /// <summary>
        /// The 'toggle auto-hide' command.
        /// </summary>
        /// <value>
        /// The 'toggle auto-hide' command.
        /// </value>
        public static RoutedCommand ToggleAutoHide
        {
            get
            {
                if (m_ToggleAutoHide == null)
                {
                    m_ToggleAutoHide = new RoutedCommand("ToggleAutoHide", typeof(DockCommands));
                }
                return m_ToggleAutoHide;
            }
        }


        #endregion

        #region -ToggleFloating

        /// <summary>
        /// The 'toggle floating' command.
        /// </summary>
        /// <value>
        /// The 'toggle floating' command.
        /// </value>
        public static RoutedCommand ToggleFloating
        {
            get
            {
                if (m_ToggleFloating == null)
                {
                    m_ToggleFloating = new RoutedCommand("ToggleFloating", typeof(DockCommands));
                }
                return m_ToggleFloating;
            }
        }


        #endregion

        #endregion
    }
}
