/*
 * Holds the Azure storage account name, access key, container and bacpac name that SaveSettings
 * records for the DAC and Devart service targets. Setters only store the value and raise no change
 * notification; only the Storages collection reports additions and removals.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Devart.SqlAzureBackup.Document.Editor
{
  public sealed class AzureStorageSettings
  {
    string storageName;
    string accessKey;
    string storageContainer;
    string bacpacName;
    /// <summary>
    /// Defaults to true, so a new instance assumes the primary key; SaveSettings stores this flag
    /// in the PersistSecurityInfo key of the recent-storage entry.
    /// </summary>
    bool isPrimaryAccessKey = true;
    ObservableCollection<StorageItem> storages = new ObservableCollection<StorageItem>();

    public string StorageName
    {
      get { return storageName; }
      set
      {
        if(storageName != value)
        {
          storageName = value;
        }
      }
    }

    public string AccessKey
    {
      get { return accessKey; }
      set
      {
        if(accessKey != value)
        {
          accessKey = value;
        }
      }
    }

    public string BacpacName
    {
      get { return bacpacName; }
      set
      {
        if(bacpacName != value)
        {
          bacpacName = value;
        }
      }
    }

    public string StorageContainer
    {
      get { return storageContainer; }
      set
      {
        if(storageContainer != value)
        {
          storageContainer = value;
        }
      }
    }

    public bool IsPrimaryAccessKey
    {
      get { return isPrimaryAccessKey; }
      set
      {
        if(isPrimaryAccessKey != value)
        {
          isPrimaryAccessKey = value;
        }
      }
    }

    public ObservableCollection<StorageItem> Storages
    {
      get { return storages; }
      set
      {
        if(storages != value)
        {
          storages = value;
        }
      }
    }
  }
}
