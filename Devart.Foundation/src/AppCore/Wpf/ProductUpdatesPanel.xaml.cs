/*
 * Shows the state of an update check in a small panel bound to its own dependency properties.
 * Display resets the panel to a checking message and subscribes to the task's completion. The
 * completion handler then picks one of three outcomes: an error message, a new-version notice with
 * a download link, or an up-to-date message. The download handler opens the stored URL only when
 * it is an absolute http or https address.
 */
namespace Devart.AppCore.Wpf
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    using Devart.Parallel;

    /// <summary>
    /// Interaction logic for ProductUpdatesPanel.xaml
    /// </summary>
    public partial class ProductUpdatesPanel : UserControl
    {
        /// <summary>
        /// The registered names must match the names the XAML bindings use, since the bindings
        /// resolve against this control through DataContext.
        /// </summary>
        private static readonly DependencyProperty ShowIconProperty = DependencyProperty.Register("ShowIcon", typeof(bool), typeof(ProductUpdatesPanel));
        private static readonly DependencyProperty ShowDownloadLinkProperty = DependencyProperty.Register("ShowDownloadLink", typeof(bool), typeof(ProductUpdatesPanel));
        private static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ProductUpdatesPanel));

        private string downloadUrl;

        public ProductUpdatesPanel()
        {
            InitializeComponent();
            // Setting DataContext to the control itself lets the XAML bind directly to ShowIcon,
            // ShowDownloadLink and Description.
            DataContext = this;
        }

        internal void Display(IAsyncTask updateTask)
        {
            SetValue(ShowIconProperty, false);
            SetValue(ShowDownloadLinkProperty, false);
            SetValue(DescriptionProperty, "Checking for updates...");
            // The handler removes itself when it runs, so each Display call receives one
            // completion notice.
            updateTask.AddCompletedHandler(this.updateTask_Completed);
            this.SetVisibility(true);
        }

        private void SetVisibility(bool isVisible)
        {
            if (isVisible)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }

        private void updateTask_Completed(object sender, EventArgs e)
        {
            // The handler is unsubscribed first, so a task that completes more than once updates
            // the panel only once.
            IAsyncTask task = (IAsyncTask)sender;
            task.RemoveCompletedHandler(this.updateTask_Completed);

            this.SetValue(ShowIconProperty, true);

            if (task.Error != null)
            {
                statusIcon.Template = (ControlTemplate)FindResource("ErrorIconTemplate");
                SetValue(DescriptionProperty, task.Error.Message);
            }
            else if (task.Result is bool && (bool)task.Result)
            {
                // The url item is stored for Download_Click; a non-string value becomes null and
                // later opens nothing.
                downloadUrl = task.Items["url"] as string;

                statusIcon.Template = (ControlTemplate)FindResource("NewIconTemplate");
                SetValue(ShowDownloadLinkProperty, true);

                SetValue(DescriptionProperty, string.Format("New version {0} is available.", task.Items["display"]));
            }
            else
            {
                statusIcon.Template = (ControlTemplate)FindResource("SuccessIconTemplate");

                SetValue(DescriptionProperty, "You are using the latest version.");
            }
        }

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            SetVisibility(false);
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            Uri uri;
            // A missing or relative URL fails TryCreate, and schemes such as ftp or file are
            // rejected, so nothing is started.
            if (Uri.TryCreate(downloadUrl, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo(downloadUrl) { UseShellExecute = true });
            }
        }
    }
}
