/*
 * Lets the user pick a folder and file name for the backup script and checks both in
 * ValidateInput. Setting Wizard binds the control to the wizard's settings. This must happen
 * before ValidateInput or a browse, since both read those settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Devart.Common;
using Devart.AppCore.Contracts.MessageBoxes;

namespace Devart.SqlAzureBackup.Document.Editor
{
  public partial class FileDestinationControl : UserControl
  {
    AzureBackupWizard wizard;
    BackupWizardSettings settings;

    public FileDestinationControl()
    {
      InitializeComponent();
    }

    public AzureBackupWizard Wizard
    {
      get
      {
        return wizard;
      }
      set
      {
        wizard = value;
        settings = wizard.Settings;
        DataContext = wizard.Settings;
      }
    }

    public bool ValidateInput()
    {
      // Checks stop at the first empty value, directory before name; each failure shows a warning
      // and moves focus to that field.
      if (string.IsNullOrEmpty(settings.ScriptDirectory))
      {
        ShowWarning(EditorStrings.EnterValidOutputFolder);
        edDirectory.Focus();
        return false;
      }

      if (string.IsNullOrEmpty(settings.ScriptName))
      {
        ShowWarning(EditorStrings.EmptyOutputFilePathWarning);
        edFileName.Focus();
        return false;
      }
      return true;
    }

    private void ShowWarning(string message)
    {
      var messageBoxes = wizard.Site.GetService<IMessageService>();
      messageBoxes.ShowWarning(message);
    }

    private void btBrowse_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
      
      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        // Setting the property raises ScriptDirectory's change event, so the bound folder box
        // shows the chosen path; a cancelled dialog leaves the value unchanged.
        settings.ScriptDirectory = dialog.SelectedPath;
      }
    }
  }
}
