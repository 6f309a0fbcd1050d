/*
 * Keeps the backup wizard's choices in one persisted option set and raises PropertyChanged for its
 * scalar settings so bound pages refresh. It owns the Azure and local connection models and the
 * storage settings. Whenever the Azure database changes, its name is copied into the local
 * database, the script name and the bacpac name. The schema and data flags are kept so that at
 * least one stays on.
 */
using Devart.AppCore.Contracts;
using Devart.Common;
using Devart.DataCompareSql.Document.Editor;
using System;
using System.ComponentModel;

namespace Devart.SqlAzureBackup.Document.Editor
{
  public sealed class BackupWizardSettings : OptionsBase, INotifyPropertyChanged
  {
    /// <summary>
    /// Key under which the option manager loads and saves this set; AzureBackupWizard uses it for
    /// both.
    /// </summary>
    internal const string ID = "AzureBackupWizardUISettings";

    ConnectionViewModel azureConnection;
    ConnectionViewModel localConnection;
    AzureStorageSettings storageSettings;
    BackupTarget backupDestination;
    string serviceName;
    string scriptDirectory;
    string scriptName;
    bool zipScript;
    bool backupSchema;
    bool backupData;
    bool createTempDatabase;

    public BackupWizardSettings()
    {
      azureConnection = new ConnectionViewModel(true);
      localConnection = new ConnectionViewModel(false);
      storageSettings = new AzureStorageSettings();
      // The Azure connection starts with SQL authentication rather than integrated security.
      azureConnection.IntegratedSecurity = false;
      backupSchema = true;
      backupData = true;
      backupDestination = BackupTarget.Server;
      zipScript = true;
      // Only the Azure connection is watched; a change to the local database does not flow back.
      azureConnection.DatabaseChanged += new EventHandler(azureConnection_DatabaseChanged);
    }

    void azureConnection_DatabaseChanged(object sender, EventArgs e)
    {
      localConnection.Database = azureConnection.Database;
      ScriptName = azureConnection.Database;
      // BacpacName goes through AzureStorageSettings, which raises no notification, unlike
      // ScriptName just above.
      storageSettings.BacpacName = azureConnection.Database;
    }

    public ConnectionViewModel AzureConnection
    {
      get { return azureConnection; }
    }

    public ConnectionViewModel LocalConnection
    {
      get { return localConnection; }
    }

    public AzureStorageSettings StorageSettings
    {
      get { return storageSettings; }
    }

    [OptionDefaultValue(Value = BackupTarget.Server)]
    public BackupTarget BackupTarget
    {
      get { return backupDestination; }
      set
      {
        if (backupDestination != value)
        {
          backupDestination = value;
          OnPropertyChanged("BackupTarget");
        }
      }
    }

    [OptionDefaultValue(Value = "")]
    public string ServiceName
    {
      get { return serviceName; }
      set
      {
        if (serviceName != value)
        {
          serviceName = value;
          OnPropertyChanged("ServiceName");
        }
      }
    }

    [OptionDefaultValue(Value = "")]
    public string ScriptDirectory
    {
      get { return scriptDirectory; }
      set
      {
        if (scriptDirectory != value)
        {
          scriptDirectory = value;
          OnPropertyChanged("ScriptDirectory");
        }
      }
    }

    [OptionDefaultValue(Value = "")]
    public string ScriptName
    {
      get { return scriptName; }
      set
      {
        if (scriptName != value)
        {
          scriptName = value;
          OnPropertyChanged("ScriptName");
        }
      }
    }

    [OptionDefaultValue(Value = true)]
    public bool ZipScript
    {
      get { return zipScript; }
      set
      {
        if (zipScript != value)
        {
          zipScript = value;
          OnPropertyChanged("ZipScript");
        }
      }
    }

    [OptionDefaultValue(Value = true)]
    public bool BackupSchema
    {
      get { return backupSchema; }
      set
      {
        if (backupSchema != value)
        {
          backupSchema = value;
          OnPropertyChanged("BackupSchema");
          // Keeps at least one of schema and data selected. For example, with schema true and data
          // false, setting schema false raises BackupSchema, finds both false and sets BackupData
          // true, which raises BackupData. That setter then sees data true and stops, so there is
          // no loop.
          if (backupSchema == false && backupData == false)
          {
            BackupData = true;
          }
        }
      }
    }

    [OptionDefaultValue(Value = true)]
    public bool BackupData
    {
      get { return backupData; }
      set
      {
        if (backupData != value)
        {
          backupData = value;
          OnPropertyChanged("BackupData");
          // Mirrors the BackupSchema rule: clearing data while schema is already off turns schema
          // back on.
          if (backupData == false && backupSchema == false)
          {
            BackupSchema = true;
          }
        }
      }
    }

    [OptionDefaultValue(Value = false)]
    public bool CreateTempDatabase
    {
      get { return createTempDatabase; }
      set
      {
        if (createTempDatabase != value)
        {
          createTempDatabase = value;
          OnPropertyChanged("CreateTempDatabase");
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    void OnPropertyChanged(string name)
    {
      // Copying the delegate to a local keeps the null check and the call on the same handler
      // list, even if a handler unsubscribes in between.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(name));
      }
    }
  }
}
