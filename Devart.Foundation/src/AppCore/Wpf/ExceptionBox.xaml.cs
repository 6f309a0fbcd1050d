using System;
using System.Media;
using System.Security.Permissions;

using System.Windows;
using System.Windows.Markup;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf {
    /// <summary>
    /// Provides a message box for exceptions.
    /// </summary>
    public partial class ExceptionBox : Window, IComponentConnector {
        #region Dependency properties

        private static readonly DependencyProperty RestartAppProperty;
        private static readonly DependencyProperty CanRestartAppProperty;
        private static readonly DependencyProperty AppNameProperty;
        private static readonly DependencyProperty ErrorMessageProperty;
        private static readonly DependencyProperty UserCommentsProperty;

        static ExceptionBox() {
            RestartAppProperty = DependencyProperty.Register("RestartApp", typeof(bool), typeof(ExceptionBox));
            CanRestartAppProperty = DependencyProperty.Register("CanRestartApp", typeof(bool), typeof(ExceptionBox));
            AppNameProperty = DependencyProperty.Register("AppName", typeof(string), typeof(ExceptionBox));
            ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(ExceptionBox));
            UserCommentsProperty = DependencyProperty.Register("UserComments", typeof(string), typeof(ExceptionBox));
        }

        #endregion

        #region Fields

        private IProductInfo _appInfo;
        private string _errorReportText;
        private DateTime _timestamp;

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionBox"/> class.
        /// </summary>
        /// <param name="product">The application info.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="errorReportText">The error report.</param>
        /// <param name="canRestartApp">The initial value of the restart option.</param>
        /// <param name="timestamp">A time stamp.</param>
        public ExceptionBox(IProductInfo product, string errorMessage, string errorReportText, bool canRestartApp, DateTime timestamp) {
            // These are set before InitializeComponent, so the values are in place when the
            // bindings first evaluate.
            this.ProductInfo = product;
            this.ErrorReportText = errorReportText;
            this.Timestamp = timestamp;
            this.InitializeComponent();
            InitializeUI(product, errorMessage, canRestartApp);
            // Focus goes to the comment box, so the user can start typing right away.
            this.commentBox.Focus();
            SystemSounds.Hand.Play();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a restart operation.
        /// </summary>
        /// <value><see langword="true"/> if restart is required, otherwise is <see langword="false"/>.</value>
        public bool RestartApp {
            // Read after the dialog closes. The value is written back by the two-way checkbox
            // binding.
            get { return (bool)GetValue(RestartAppProperty); }
        }

        /// <summary>
        /// Gets a user comments.
        /// </summary>
        /// <value>A string that represents the user comments.</value>
        public string UserComments {
            get { return (string)GetValue(UserCommentsProperty); }
        }

        /// <summary>
        /// Gets information about an application.
        /// </summary>
        /// <value>An <see cref="IProductInfo"/> interface.</value>
        public IProductInfo ProductInfo {
            get { return _appInfo; }
            private set { _appInfo = value; }
        }

        /// <summary>
        /// Gets an error report.
        /// </summary>
        /// <value>A string that represents an error report.</value>
        public string ErrorReportText {
            get { return _errorReportText; }
            private set { _errorReportText = value; }
        }

        /// <summary>
        /// Gets a time stamp when exception is occurred.
        /// </summary>
        /// <value>A <see cref="DateTime"/> structure.</value>
        public DateTime Timestamp {
            get { return _timestamp; }
            private set { _timestamp = value; }
        }

        #endregion

        #region Methods

        private void InitializeUI(IProductInfo appInfo, string errorMessage, bool canRestartApp) {
            DataContext = this;
            SetValue(AppNameProperty, appInfo.GetTitle());
            SetValue(ErrorMessageProperty, errorMessage ?? string.Empty);
            // CanRestartApp is the inverse of canRestartApp, which the constructor documents as
            // the initial value of the restart option. It drives the checkbox's IsEnabled, so the
            // checkbox is enabled only when that initial value is false.
            SetValue(CanRestartAppProperty, !canRestartApp);
            SetValue(RestartAppProperty, canRestartApp);
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the modal window, and ShowDialog returns true.
            this.DialogResult = true;
        }

        #endregion

        private void Hyperlink_Click(object sender, RoutedEventArgs e) {
            // The details window is owned by this dialog, so it is centred over it and stays on
            // top of it.
            ReportDetailsDialog window = new ReportDetailsDialog(this.ErrorReportText);
            window.Owner = this;
            window.ShowDialog();
        }
    }
}
