/*
 * Wizard page that binds the backup options panel to the wizard's settings and decides which
 * checkboxes the user may change for the chosen backup target. The wizard calls OnShow each time
 * the page appears, so the locks are worked out again after the target is changed on an earlier
 * page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Devart.CommonControls.Wpf;
using Devart.Forms;
using Devart.DataCompareSql.Document.Editor;
using Devart.DataCompareSql.Document.Editor.Wizard;

namespace Devart.SqlAzureBackup.Document.Editor
{
    /// <summary>
    /// Interaction logic for OptionsPage.xaml
    /// </summary>
    public partial class OptionsPage : UserControl, IWizardPage
    {
        private AzureBackupWizard wizard;
        private BackupWizardSettings settings;
        private IServiceProvider site;

        public OptionsPage(AzureBackupWizard wizard)
        {
            this.wizard = wizard;
            this.settings = wizard.Settings;
            this.site = wizard.Site;

            this.InitializeComponent();
            // optionsBox exists only after InitializeComponent, so the binding source is set
            // afterwards; its bindings read and write the settings object taken from the wizard.
            this.optionsBox.DataContext = settings;
        }

        #region IWizardPage members

        public bool Validate(ValidationReason reason)
        {
            // Going back skips the input checks; any other reason needs ValidateInput to pass.
            if (reason != ValidationReason.GoBack && !ValidateInput())
                return false;

            return true;
        }

        public void OnShow()
        {
            // A DACService backup takes schema and data together, so both boxes are forced on and
            // locked; other targets unlock them but keep the user's last choice.
            if (settings.BackupTarget == BackupTarget.DACService)
            {
                chkBackupData.IsEnabled = false;
                chkBackupData.IsChecked = true;
                chkBackupSchema.IsEnabled = false;
                chkBackupSchema.IsChecked = true;
            }
            else
            {
                chkBackupData.IsEnabled = true;
                chkBackupSchema.IsEnabled = true;
            }

            // The Script target forces the transaction option off and locks it; other targets
            // unlock it without changing its value.
            if (settings.BackupTarget == BackupTarget.Script)
            {
                chkTransaction.IsEnabled = false;
                chkTransaction.IsChecked = false;
            }
            else
            {
                chkTransaction.IsEnabled = true;
            }
        }

        public void OnHide(bool closingWizard)
        {
        }

        #endregion

        #region Validation

        private bool ValidateInput()
        {
            return true;
        }

        #endregion

        private void ShowWarning(string message)
        {
            var serverWindowManager = ServiceProviderExtensions.GetService<IMessageService>(this.site);
            serverWindowManager.ShowWarning(message);
        }

        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // Assumes each checkbox sits in a StackPanel directly inside a GroupBox; any other
            // layout makes these casts throw.
            GroupBox groupBox = (GroupBox) ((StackPanel) checkBox.Parent).Parent;
            // Unchecked (false) greys the group; checked or indeterminate (null) clears the local
            // value so the styled background shows again.
            if (checkBox.IsChecked == false)
            {
                groupBox.Background = Brushes.WhiteSmoke;
            }
            else
            {
                groupBox.ClearValue(Control.BackgroundProperty);
            }
        }


    }
}
