/*
 * Runs the three-page Azure backup wizard. It loads a shared BackupWizardSettings option set and
 * registers the connection, options and progress pages. The action button first saves recent
 * connections and options. It then opens the progress page, returns to the first page after a
 * successful run, or starts the backup again.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows.Forms;
using Devart.AppCore.Contracts;
using Devart.Common;
using Devart.DataCompareSql.Document.Editor;
using Devart.Foundation;
using Devart.SQLServer;


namespace Devart.SqlAzureBackup.Document.Editor
{
  public sealed class AzureBackupWizard : WizardControl
  {
    private BackupWizardSettings settings;

    public AzureBackupWizard(IServiceProvider site)
      : base(site, false)
    {
      var manager = site.GetService<IOptionManager>();
      // The option set is fetched by BackupWizardSettings.ID and shared by reference with the
      // pages, so their edits are what SaveSettings later saves under the same ID.
      settings = (BackupWizardSettings)manager.GetOptionSet(BackupWizardSettings.ID, false);

      ActionName = EditorStrings.Action_Backup;

      // Registration order fixes the page indexes: connection is 0, options 1 and progress 2,
      // which DoAction relies on.
      RegisterPage("SQL Azure", "Choose database to backup", typeof(AzureConnectionPage));
      RegisterPage("Options", "Setup backup options", typeof(OptionsPage));
      RegisterPage("Progress", "Course of the backup operation", typeof(ProgressPage));
    }

    public BackupWizardSettings Settings
    {
      get { return settings; }
    }

    internal void SaveSettings()
    {
      // Each recent-connection update has its own try with an empty catch, so a failure skips only
      // that entry and the option set is still saved.
      try
      {
        RecentConnections.Add(Site, RecentConnections.AzureConnectionsMRU, settings.AzureConnection.GetConnectionString(true));
      }
      catch
      {
      }

      if (settings.BackupTarget == BackupTarget.Server)
      {
        try
        {
          RecentConnections.Add(Site, RecentConnections.SqlServerConnectionsMRU, settings.LocalConnection.GetConnectionString(true));
        }
        catch
        {
        }
      }

      if (settings.BackupTarget == BackupTarget.DACService
        || settings.BackupTarget == BackupTarget.DevartService)
      {
        try
        {
          SqlConnectionStringBuilder storageConnectionString = new SqlConnectionStringBuilder();
          storageConnectionString.InitialCatalog = settings.StorageSettings.StorageContainer;
          storageConnectionString.Password = settings.StorageSettings.AccessKey;
          storageConnectionString.PersistSecurityInfo = settings.StorageSettings.IsPrimaryAccessKey;
          storageConnectionString.DataSource = settings.StorageSettings.StorageName;
          storageConnectionString.UserID = settings.StorageSettings.BacpacName;
          RecentConnections.Add(Site, RecentConnections.StorageConnectionsMRU, storageConnectionString.ToString());
        }
        catch
        {
        }
      }

      IOptionManager manager = Site.GetService<IOptionManager>();
      manager.SaveOptions(BackupWizardSettings.ID);
    }

    protected override void DoAction()
    {
      SaveSettings();

      if (CurrentPageIndex != 2)
      {
        ShowPage(2);
      }
      else
      {
        var page = (ProgressPage)CurrentPage;
        if (page.IsLastSessionSucceeded)
        {
          ShowPage(0);
        }
        else
        {
          page.StartBackup();
        }
      }
    }
  }
}
