/*
 * Edits the local SQL Server connection held in the wizard settings, as one of the destination
 * controls on the cloud connection page. Nothing works until Wizard is set: the setter binds the
 * control to the settings, fills and syncs the authentication combo, copies the password in and
 * loads the first remembered server. The password box and the model are kept in step both ways,
 * pw_Changed writing to the model and the model's PasswordChanged event calling UpdatePasswordBox.
 * While a connection string is loaded, suppressServerChangedEvent stops the server combo from
 * loading again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SC = System.ComponentModel;
using Devart.DataCompareSql.Document.Editor;
using System.Data.SqlClient;

namespace Devart.SqlAzureBackup.Document.Editor
{
    /// <summary>
    /// Interaction logic for SqlServerConnectionControl.xaml
    /// </summary>
    public partial class SqlServerConnectionControl : UserControl
    {
        /// <summary>
        /// Null until Wizard is set; settings and site stay null with it, and the handlers below
        /// use settings without a check.
        /// </summary>
        private AzureBackupWizard wizard;
        private BackupWizardSettings settings;
        private IServiceProvider site;
        private bool suppressServerChangedEvent = false;

        public SqlServerConnectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting the wizard moves the password-changed handler from the old settings to the new
        /// ones, binds the control to the settings, and loads the most recent local server. Setting
        /// it to null throws.
        /// </summary>
        public AzureBackupWizard Wizard
        {
            get { return this.wizard; }
            set
            {
                // The handler is taken off the previous wizard's settings, so those settings stop
                // pushing their password into this box.
                if (this.wizard != null)
                    this.settings.LocalConnection.PasswordChanged -= connectionModel_PasswordChanged;
                this.wizard = value;
                this.settings = wizard.Settings;
                this.settings.LocalConnection.PasswordChanged += connectionModel_PasswordChanged;
                this.site = wizard.Site;
                this.DataContext = settings;
                InitializeAuthenticationCombo();
                SyncAuthenticationCombo();
                // Runs after the settings are bound, so the box shows the model's password before
                // any recent connection replaces it.
                UpdatePasswordBox();

                this.serverPopup.SetSite(site);
                this.dbPopup.SetSite(site);

                // Runs last, so a remembered connection overrides the values already in the
                // settings.
                LoadRecentConnection();
            }
        }

        /// <summary>
        /// Stops at the first failure and focuses that field. A user name is required only for SQL
        /// authentication, and the password is never checked.
        /// </summary>
        public bool ValidateInput()
        {
            if (String.IsNullOrEmpty(settings.LocalConnection.ServerName))
            {
                ShowWarning(EditorStrings.EnterValidServerName);
                this.serverCombo.Focus();
                return false;
            }
            else if (!settings.LocalConnection.IntegratedSecurity && String.IsNullOrEmpty(settings.LocalConnection.UserName))
            {
                ShowWarning(EditorStrings.EnterValidUserName);
                this.userTextBox.Focus();
                return false;
            }
            else if (String.IsNullOrEmpty(settings.LocalConnection.Database))
            {
                ShowWarning(EditorStrings.EnterValidDatabseName);
                this.databasesCombo.Focus();
                return false;
            }
            return true;
        }
        
        
        private void ShowWarning(string message)
        {
            IMessageService messageBox = ServiceProviderExtensions.GetService<IMessageService>(this.site);
            messageBox.ShowWarning(message);
        }

        private void InitializeAuthenticationCombo()
        {
            // Item order matters: index 0 means Windows authentication and index 1 means SQL
            // authentication, as used by SyncAuthenticationCombo and
            // authenticationCombo_SelectionChanged.
            authenticationCombo.Items.Add(EditorStrings.Authentication_Windows);
            authenticationCombo.Items.Add(EditorStrings.Authentication_SQL);
        }

        private void SyncAuthenticationCombo()
        {
            // For example, IntegratedSecurity true selects index 0 and disables the user and
            // password boxes; false selects index 1 and enables them.
            this.authenticationCombo.SelectedIndex = this.settings.LocalConnection.IntegratedSecurity ? 0 : 1;
            this.userTextBox.IsEnabled = !this.settings.LocalConnection.IntegratedSecurity;
            this.pwb.IsEnabled = !this.settings.LocalConnection.IntegratedSecurity;
        }

        private void LoadRecentConnection()
        {
            // With no remembered servers, the fields keep what the settings already hold.
            if (this.serverPopup.Servers.Count > 0)
            {
                ServerItem server = this.serverPopup.Servers[0];
                LoadFromConnectionString(server.ConnectionString);
            }
        }

        /// <summary>
        /// Unlike the cloud page, a password that fails to decrypt is kept as stored rather than
        /// skipping the entry, and keepPassword stays true.
        /// </summary>
        private void LoadFromConnectionString(string connectionString)
        {
            suppressServerChangedEvent = true;
            try
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(connectionString);
                bool keepPassword = false;
                if (!String.IsNullOrEmpty(sb.Password))
                {
                    try
                    {
                        keepPassword = true;
                        sb.Password = StringCipher.Decrypt(sb.Password);
                    }
                    catch { }
                }
                settings.LocalConnection.LoadFromConnectionString(sb.ToString());
                settings.LocalConnection.SavePassword = keepPassword;
                // If the loaded string changes IntegratedSecurity, setting the combo index raises
                // authenticationCombo_SelectionChanged, which writes the same value back to the
                // model.
                SyncAuthenticationCombo();
            }
            finally 
            { 
                suppressServerChangedEvent = false; 
            }
        }

        private void UpdatePasswordBox()
        {
            if (this.pwb != null && this.settings.LocalConnection != null)
            {
                // The comparison stops the assignment from raising pw_Changed, which would write
                // the same value back to the model and raise PasswordChanged again.
                if (this.pwb.Password != this.settings.LocalConnection.Password)
                    this.pwb.Password = this.settings.LocalConnection.Password;
            }
        }

        private void authenticationCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only index 0 means Windows authentication; any other index, including -1 with
            // nothing selected, turns it off.
            settings.LocalConnection.IntegratedSecurity = this.authenticationCombo.SelectedIndex == 0;
            SyncAuthenticationCombo();
        }

        private void ServerCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressServerChangedEvent)
                return;

            ServerItem item = ((ComboBox)sender).SelectedItem as ServerItem;
            if (item != null && item.ConnectionString != null)
            {
                LoadFromConnectionString(item.ConnectionString);
                SyncAuthenticationCombo();
            }
        }

        private void pw_Changed(object sender, RoutedEventArgs e)
        {
            // If the model raises PasswordChanged here, UpdatePasswordBox finds the values equal
            // and does not assign again, which ends the round trip.
            settings.LocalConnection.Password = this.pwb.Password;
            e.Handled = true;
        }

        private void connectionModel_PasswordChanged(object sender, EventArgs e)
        {
            // Handles model-side changes, such as a password set by loading a connection string,
            // so the box is refreshed by hand.
            UpdatePasswordBox();
        }


        
    }
}
