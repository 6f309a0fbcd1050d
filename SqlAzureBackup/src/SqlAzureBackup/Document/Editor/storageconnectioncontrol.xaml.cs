/*
 * User control that edits the Azure storage account, access key, container and package name for
 * cloud backup targets, with an optional service name field. Assigning Wizard binds the control to
 * the wizard's settings, pre-fills them from the first entry of the recent storage connections
 * list and copies them into the fields. After that, change handlers write each edit back into the
 * settings, and ValidateInput checks those settings rather than the controls. The storage name box
 * shows a grey placeholder while empty, and its focus and text handlers keep that placeholder out
 * of the settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using Devart;
using Devart.AppCore.Contracts;
using Devart.AppCore.Wpf;
using Devart.DataCompareSql.Document.Editor;
using Devart.Forms;
using Microsoft.WindowsAzure.StorageClient;
using Devart.SQLServer;
using System.Windows.Input;
using System.Diagnostics;
using Microsoft.Win32;

namespace Devart.SqlAzureBackup.Document.Editor
{
    /// <summary>
    /// Interaction logic for StorageConnectionControl.xaml
    /// </summary>
    public partial class StorageConnectionControl : UserControl
    {
        /// <summary>
        /// Placeholder text; compared by value in the focus and text handlers to tell it apart from
        /// a typed name.
        /// </summary>
        private static string storageNameTemplate = ".blob.core.windows.net will be appended";

        private AzureBackupWizard wizard;
        private BackupWizardSettings settings;
        private IServiceProvider site;

        public StorageConnectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter reports true only for Visible; the setter shows or collapses the label, box
        /// and info icon together.
        /// </summary>
        public bool ServiceControlVisible
        {
            get { return edServiceName.Visibility == Visibility.Visible; }
            set
            {
                if (value)
                {
                    lbServiceName.Visibility = Visibility.Visible;
                    edServiceName.Visibility = Visibility.Visible;
                    imInfo.Visibility = Visibility.Visible;
                }
                else
                {
                    lbServiceName.Visibility = Visibility.Collapsed;
                    edServiceName.Visibility = Visibility.Collapsed;
                    imInfo.Visibility = Visibility.Collapsed;
                }
            }
        }

        public AzureBackupWizard Wizard
        {
            get { return wizard; }
            set
            {
                wizard = value;
                settings = wizard.Settings;
                site = wizard.Site;

                // Controls bound in XAML read the storage settings, while edServiceName is bound
                // to the wizard settings object itself.
                DataContext = settings.StorageSettings;
                storagesPopup.SetSite(site);

                // Runs before the fields are filled, so they show the recalled account when one
                // exists.
                LoadRecentConnection();

                edServiceName.DataContext = settings;
                // Storage name and access key are pushed into the controls in code, and their
                // change handlers write edits back to the settings.
                edStorageName.Text = settings.StorageSettings.StorageName;
                edAccessKey.Password = settings.StorageSettings.AccessKey;
                // Index 0 means the primary access key; any other index means it is not primary.
                cbKeyType.SelectedIndex = settings.StorageSettings.IsPrimaryAccessKey ? 0 : 1;
                // Writing the placeholder raises TextChanged, which ignores it, so the stored name
                // stays empty.
                if(string.IsNullOrEmpty(edStorageName.Text))
                {
                    edStorageName.Foreground = new SolidColorBrush(Colors.Gray);
                    edStorageName.Text = storageNameTemplate;
                }
            }
        }

        public bool ValidateInput()
        {
            if (edServiceName.Visibility == Visibility.Hidden)
            {
                edServiceName.Text = string.Empty;
            }

            // Checks run in a fixed order; the first empty value shows its warning, focuses its
            // field and returns false, so each attempt shows at most one warning.
            if (edServiceName.Visibility == Visibility.Visible && string.IsNullOrEmpty(settings.ServiceName))
            {
                ShowWarning(EditorStrings.EmptyServiceName);
                edServiceName.Focus();
                return false;
            }

            if(string.IsNullOrEmpty(settings.StorageSettings.AccessKey))
            {
                ShowWarning(EditorStrings.EmptyAccessKey);
                edAccessKey.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(settings.StorageSettings.StorageName))
            {
                ShowWarning(EditorStrings.EmptyStorageName);
                edStorageName.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(settings.StorageSettings.StorageContainer))
            {
                ShowWarning(EditorStrings.EmptyStorageContainer);
                cbStorage.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(settings.StorageSettings.BacpacName))
            {
                ShowWarning(EditorStrings.EmptyBacpacName);
                edFileName.Focus();
                return false;
            }

            return true;
        }

        private void LoadRecentConnection()
        {
            // Only the first list entry is used; a null or empty list leaves the settings
            // untouched.
            IList<string> recentConnections = RecentConnections.GetList(site, RecentConnections.StorageConnectionsMRU);
            if (recentConnections == null || recentConnections.Count == 0)
                return;
            // The entry is read as a SQL connection string: InitialCatalog holds the container,
            // DataSource the storage name, PersistSecurityInfo the key type and Password the
            // encrypted access key.
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder(recentConnections[0]);

            settings.StorageSettings.StorageContainer = connStrBuilder.InitialCatalog;
            // An empty password keeps whatever access key the settings already hold.
            if(!string.IsNullOrEmpty(connStrBuilder.Password))
            {
                settings.StorageSettings.AccessKey = StringCipher.Decrypt(connStrBuilder.Password);
            }
            settings.StorageSettings.IsPrimaryAccessKey = connStrBuilder.PersistSecurityInfo;
            settings.StorageSettings.StorageName = connStrBuilder.DataSource;
        }

        private void ShowWarning(string message)
        {
            var serverWindowManager = ServiceProviderExtensions.GetService<IMessageService>(site);
            serverWindowManager.ShowWarning(message);
        }

        private void edStorageName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus removes the placeholder so the user types into an empty black box; LostFocus
            // restores it if nothing was typed.
            if(edStorageName.Text == storageNameTemplate)
            {
                edStorageName.Foreground = new SolidColorBrush(Colors.Black);
                edStorageName.Text = string.Empty;
            }
        }

        private void edStorageName_LostFocus(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(edStorageName.Text))
            {
                edStorageName.Foreground = new SolidColorBrush(Colors.Gray);
                edStorageName.Text = storageNameTemplate;
            }
        }

        private void edStorageName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(edStorageName.Text != storageNameTemplate)
            {
                // Every real edit, including clearing the box, updates the settings at once.
                settings.StorageSettings.StorageName = edStorageName.Text;
            }
        }

        private void cbKeyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // settings is null until Wizard is assigned, so a selection change raised before that
            // is ignored.
            if (settings != null)
            {
                settings.StorageSettings.IsPrimaryAccessKey = cbKeyType.SelectedIndex == 0;
            }
        }

        private void edAccessKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            settings.StorageSettings.AccessKey = edAccessKey.Password;
        }

        private void imInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the help page through the shell; any failure to launch it is ignored.
            try
            {
                Process.Start(new ProcessStartInfo("http://vendor.example/sql/sqlazurebackup/documentation/how-to-create-hosted-service.html") { UseShellExecute = true });
            }
            catch
            {
            }
        }
    }
}
