/*
 * Modal error dialog that shows a message, an error icon, optional error details and an optional
 * report button. ShowMessage fills the controls and blocks in ShowDialog. A window-wide Click
 * handler stores the clicked button's integer Tag in m_result and closes the window, and
 * ShowMessage returns that value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Devart.AppCore.Contracts;
using Devart.Wpf.Controls;

namespace Devart.AppCore.Wpf
{
    public partial class MessageWindow : Window, IDisposable
    {
        #region Fields

        private IServiceProvider m_serviceProvider;
        /// <summary>
        /// Stays -1 when the window closes by any means other than an Int32-tagged button.
        /// </summary>
        private int m_result = -1;
        private Exception m_exception;

        #endregion Fields

        public MessageWindow(IServiceProvider serviceProvider)
        {
            m_serviceProvider = serviceProvider;

            InitializeComponent();
            
            // These tags become ShowMessage's return value: -1 for cancel and 0 for report.
            // Buttons without an Int32 tag do not close the window.
            btnCancel.Tag = -1;
            btnReport.Tag = 0;

            // Registered on the window, so it catches Click events bubbling up from every button
            // inside it.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }

        #region Methods

        public int ShowMessage(Window owner, string text, string caption, Exception e, string reportActionText)
        {
            Owner = owner;
            Title = caption;
            lblText.Text = text;
            m_exception = e;

            // A 16x16 unscaled icon drawn at 32x32, with the image supplied through the shared
            // provider.
            ScaleableImage scaleableImage = new ScaleableImage();
            scaleableImage.UnscaledSize = new Size(16.0, 16.0);
            scaleableImage.Width = 32.0;
            scaleableImage.Height = 32.0;
            scaleableImage.Provider = ImageProviderMediator.Instance;
            scaleableImage.ImageID = "StandardIcons.Error";
            cContent.Content = scaleableImage;

            if (string.IsNullOrEmpty(reportActionText))
            {
                btnReport.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnReport.Visibility = Visibility.Visible;
                btnReport.Content = reportActionText;
            }

            // Cast to the concrete ExceptionService to reach BuildErrorMessage; any other
            // registered implementation throws InvalidCastException here.
            ExceptionService exceptionService = (ExceptionService)m_serviceProvider.GetService<IExceptionService>();
            string errorReport = exceptionService.BuildErrorMessage(e, null);
            if (string.IsNullOrEmpty(errorReport))
            {
                expErrorDetails.Visibility = Visibility.Collapsed;
            }
            else
            {
                expErrorDetails.Visibility = Visibility.Visible;
                tErrorDetails.Text = errorReport;
            }
            ShowDialog();

            return m_result;
        }

        protected override void OnActivated(EventArgs e)
        {
            // Caps the details expander at the grid's laid-out width, which is known once the
            // window is active.
            expErrorDetails.MaxWidth = grid.ActualWidth;
            base.OnActivated(e);
        }

        private void Report_Click(object sender, RoutedEventArgs e)
        {
            IExceptionService exceptionService = m_serviceProvider.GetService<IExceptionService>();
            // Passes the exception stored by ShowMessage to the exception service.
            exceptionService.HandleException(m_exception, null);
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Uses e.Source because the handler is attached to the window, so sender is the window
            // and not the button.
            Button button = e.Source as Button;
            if (button != null)
            {
                if (button.Tag is Int32)
                {
                    e.Handled = true;
                    m_result = (int)button.Tag;
                    this.Close();
                }
            }
        }

        #endregion Methods

        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion
    }
}
