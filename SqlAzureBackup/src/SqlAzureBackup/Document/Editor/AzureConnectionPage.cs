/*
 * Wizard page that collects the Azure source connection and the backup target. On construction it
 * reads the Azure recent-connection list into the server combo and loads the first entry into
 * settings.AzureConnection, which the connection box is bound to. Choosing a server reloads the
 * connection from that item, and a suppress flag makes the selection handler ignore changes raised
 * during such a load. The target combo index is read and written as a BackupTarget and decides
 * which destination control is shown. Validation checks the required connection fields, then
 * defers to the visible destination control.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Devart.AppCore.Wpf.MarkupExtensions;
using Devart.DataCompareSql.Document.Editor;
using Devart.Common;
using Devart.DataCompare;
using Devart.DataCompare.SQLServer;
using Devart.SQLServer;
using Devart.SqlAzureBackup.Document;
using Devart.SqlAzureBackup.NavigationBar;
using System.Data.SqlClient;
namespace Devart.SqlAzureBackup.Document.Editor
{
    /// <summary>
    /// Interaction logic for AzureConnectionPage.xaml
    /// </summary>
    public partial class AzureConnectionPage : UserControl, IWizardPage
    {
        /// <summary>
        /// Items of serverCombo; LoadRecentAzureConnection applies the first item when the page
        /// opens.
        /// </summary>
        private ObservableCollection<ServerItem> recentServers = new ObservableCollection<ServerItem>();
        private BackupWizardSettings settings;
        private IServiceProvider site;
        /// <summary>
        /// True while LoadFromConnectionString runs, so ServerCombo_SelectionChanged ignores any
        /// selection change raised during that load instead of starting a nested one.
        /// </summary>
        private bool suppressServerChangedEvent = false;

        public AzureConnectionPage(AzureBackupWizard wizard)
        {
            this.settings = wizard.Settings;
            this.site = wizard.Site;
            InitializeComponent();
            this.connectionBox.DataContext = wizard.Settings.AzureConnection;
            this.serverConnectionControl.Wizard = wizard;
            this.fileDestinationControl.Wizard = wizard;
            this.serviceDestinationControl.Wizard = wizard;

            // Order matters: the list must be filled before LoadRecentAzureConnection reads its
            // first item.
            ReloadRecentServers();

            LoadRecentAzureConnection();

            this.serverCombo.ItemsSource = recentServers;
            this.dbPopup.SetSite(site);

            // The password box is filled by code after the recent connection was loaded, and
            // pw_Changed copies edits back to the settings.
            this.pwb.Password = settings.AzureConnection.Password;

        }

        #region IWizardPage interface
        /// <summary>
        /// Every validation reason gets the same checks.
        /// </summary>
        public bool Validate(ValidationReason reason)
        {
            if (!this.ValidateInput()) return false;
            return true;
        }

        /// <summary>
        /// Selects the target entry matching settings.BackupTarget (Server 0, DevartService 1,
        /// DACService 2, Script 3); any other value leaves the selection as it is.
        /// </summary>
        public void OnShow()
        {
            if (settings.BackupTarget == BackupTarget.Server)
            {
                this.cbTarget.SelectedIndex = 0;
                return;
            }

            if (settings.BackupTarget == BackupTarget.DevartService)
            {
                this.cbTarget.SelectedIndex = 1;
                return;

            }
            if (settings.BackupTarget == BackupTarget.DACService)
            {
                this.cbTarget.SelectedIndex = 2;
                return;
            }
            if (settings.BackupTarget == BackupTarget.Script)
            {
                this.cbTarget.SelectedIndex = 3;
                return;
            }
        }
               
        public void OnHide(bool closingWizard)
        {
            // The index is cast straight to the enum, so this round-trips with OnShow only while
            // those four members have the values 0 to 3.
            settings.BackupTarget = (BackupTarget)this.cbTarget.SelectedIndex;
        }
        #endregion

        /// <summary>
        /// Checks the server, user and database names, then that schema or data is chosen. It stops
        /// at the first failure, warns, and focuses the matching field. When all pass, the result
        /// comes from whichever destination control is visible. Only one can be visible after
        /// cbTarget_SelectionChanged, and the result is true when none is.
        /// </summary>
        private bool ValidateInput()
        {
            if (String.IsNullOrEmpty(settings.AzureConnection.ServerName))
            {
                ShowWarning(EditorStrings.EnterValidServerName);
                this.serverCombo.Focus();
                return false;
            }
            else if (String.IsNullOrEmpty(settings.AzureConnection.UserName))
            {
                ShowWarning(EditorStrings.EnterValidUserName);
                this.userTextBox.Focus();
                return false;
            }
            else if (String.IsNullOrEmpty(settings.AzureConnection.Database))
            {
                ShowWarning(EditorStrings.EnterValidDatabseName);
                this.databasesCombo.Focus();
                return false;
            }
            else if (!settings.BackupSchema && !settings.BackupData)
            {
                ShowWarning(EditorStrings.SelectWhatToBackupWarning);
                return false;
            }
            else if(this.serverConnectionControl.Visibility == Visibility.Visible)
            {
                return this.serverConnectionControl.ValidateInput();
            }
            else if (this.fileDestinationControl.Visibility == Visibility.Visible)
            {
                return this.fileDestinationControl.ValidateInput();
            }
            else if (this.serviceDestinationControl.Visibility == Visibility.Visible)
            {
                return this.serviceDestinationControl.ValidateInput();
            }
            return true;
        }

        private void ShowWarning(string message)
        {
            IMessageService messageBox = ServiceProviderExtensions.GetService<IMessageService>(this.site);
            messageBox.ShowWarning(message);
        }

        private void LoadRecentAzureConnection()
        {
            // With no Azure entries the current settings are left unchanged.
            if (recentServers.Count > 0)
            {
                ServerItem server = recentServers[0];
                LoadFromConnectionString(server.ConnectionString);
            }
        }

        private void ReloadRecentServers()
        {
            recentServers.Clear();
            IList<string> connections = Devart.SQLServer.RecentConnections.GetList(site, RecentConnections.AzureConnectionsMRU);
            if (connections != null)
            {
                SqlConnectionStringBuilder sb;
                foreach (string cs in connections)
                {
                    if (!String.IsNullOrEmpty(cs))
                    {
                        // Entries that fail to parse or decrypt are skipped instead of being
                        // listed.
                        try
                        {
                            sb = new SqlConnectionStringBuilder(cs);
                            if (!String.IsNullOrEmpty(sb.Password))
                                sb.Password = StringCipher.Decrypt(sb.Password);
                        }
                        catch
                        {
                            continue;
                        }
                        // Only data sources containing the Azure host suffix are listed, such as
                        // myserver.database.windows.net; any other entries are dropped.
                        if (sb.DataSource.IndexOf(RecentConnections.AzureHost, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // The item carries the decrypted connection string, which
                            // ServerCombo_SelectionChanged later applies through
                            // LoadFromConnectionString.
                            ServerItem item = new ServerItem(sb.DataSource, true, sb.ToString());
                            recentServers.Add(item);
                        }
                    }
                }
            }
        }

        private void LoadFromConnectionString(string connectionString)
        {
            // The flag is cleared in finally, so a parse failure still re-enables selection
            // handling.
            suppressServerChangedEvent = true;
            try
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(connectionString);
                // SavePassword is set afterwards and is true only when the loaded string carries a
                // password.
                bool keepPassword = !String.IsNullOrEmpty(sb.Password);
                settings.AzureConnection.LoadFromConnectionString(sb.ToString());
                settings.AzureConnection.SavePassword = keepPassword;
            }
            finally
            {
                suppressServerChangedEvent = false;
            }
        }

        private void pw_Changed(object sender, RoutedEventArgs e)
        {
            settings.AzureConnection.Password = this.pwb.Password;
            // Marked handled so that the routed event goes no further.
            e.Handled = true;
        }

        private void ServerCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressServerChangedEvent)
                return;

            ServerItem item = ((ComboBox)sender).SelectedItem as ServerItem;
            // A selection that is not a ServerItem, or one without a connection string, is
            // ignored.
            if (item != null && item.ConnectionString != null)
            {
                LoadFromConnectionString(item.ConnectionString);
            }
        }

        private void cbTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the event firing before imTarget is assigned, as can happen while the
            // XAML is still loading.
            if (this.imTarget == null) return;

            Uri uri = null;

            // Each index shows one destination control and hides the others. Indexes 1 and 2 share
            // the service control and differ only in ServiceControlVisible. Both use the storage
            // image.
            if (this.cbTarget.SelectedIndex == 0)
            {
                this.serverConnectionControl.Visibility = Visibility.Visible;
                this.serviceDestinationControl.Visibility = Visibility.Hidden;
                this.fileDestinationControl.Visibility = Visibility.Hidden;
                uri = new Uri("/SqlAzureBackup;component/Images/sqlserver.png", UriKind.Relative);
            }
            else if (this.cbTarget.SelectedIndex == 1)
            {
                this.serviceDestinationControl.Visibility = Visibility.Visible;
                this.serviceDestinationControl.ServiceControlVisible = true;
                this.serverConnectionControl.Visibility = Visibility.Hidden;
                this.fileDestinationControl.Visibility = Visibility.Hidden;
                uri = new Uri("/SqlAzureBackup;component/Images/storage.png", UriKind.Relative);
            }
            else if (this.cbTarget.SelectedIndex == 2)
            {
                this.serviceDestinationControl.Visibility = Visibility.Visible;
                this.serviceDestinationControl.ServiceControlVisible = false;
                this.serverConnectionControl.Visibility = Visibility.Hidden;
                this.fileDestinationControl.Visibility = Visibility.Hidden;
                uri = new Uri("/SqlAzureBackup;component/Images/storage.png", UriKind.Relative);
            }
            else if (this.cbTarget.SelectedIndex == 3)
            {
                this.fileDestinationControl.Visibility = Visibility.Visible;
                this.serviceDestinationControl.Visibility = Visibility.Hidden;
                this.serverConnectionControl.Visibility = Visibility.Hidden;
                uri = new Uri("/SqlAzureBackup;component/Images/file.png", UriKind.Relative);
            }
            this.imTarget.Source = new BitmapImage(uri);
        }
    }    
}
