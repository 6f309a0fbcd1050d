/*
 * Holds the identity of a project-file document: the moniker and the name both start as the
 * constructor argument, and one file-format descriptor is built for the project extension. The
 * private setters raise MonikerChanged and NameChanged with the old and new values, but only when
 * the value differs. The generic Load and Save always throw NotSupportedException.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Collections.Generic;
using System.Xml.Serialization;
using Devart.AppCore.Contracts;
using Devart.AppCore.Configuration;
using Devart.AppCore.Configuration.Service;
using Devart.AppCore.Wpf;
using Devart.AppCore.Wpf.Documents;
using Devart.SqlAzureBackup.Resources;

namespace Devart.SqlAzureBackup.Document
{
  internal sealed class AzureBackupProjDocument : IDocument, IDisposable
  {
    private string documentMoniker;
    private string documentName;
    private bool isNewDocument;
    private bool isModified;
    private FileFormat formatInfo;
    /// <summary>
    /// This list contains only formatInfo.
    /// </summary>
    private List<FileFormat> formatInfos;

    internal AzureBackupProjDocument(string moniker)
    {
      documentMoniker = moniker;
      documentName = moniker;

      formatInfo = new FileFormat { Extension = ".abproj", Name = "azurebackupproj", Description = "dbForge SQL Azure Backup Project" };
      formatInfos = new List<FileFormat>();
      formatInfos.Add(formatInfo);
    }

    #region IDocument Members

    /// <summary>
    /// FactoryID and Type return empty strings, and DocumentData returns null.
    /// </summary>
    public string FactoryID
    {
      get { return string.Empty; }
    }

    public string Type
    {
      get { return string.Empty; }
    }

    public object DocumentData
    {
      get { return null; }
    }

    public string Moniker
    {
      get { return documentMoniker; }
      private set
      {
        if (documentMoniker != value)
        {
          var oldMoniker = documentMoniker;
          documentMoniker = value;
          if (MonikerChanged != null)
            MonikerChanged(this, oldMoniker, documentMoniker);
        }
      }
    }

    public string Name
    {
      get { return documentName; }
      private set
      {
        if (documentName != value)
        {
          var oldName = documentName;
          documentName = value;
          if (NameChanged != null)
            NameChanged(this, oldName, documentName);
        }
      }
    }

    public bool IsNew
    {
      get { return isNewDocument; }
      private set { isNewDocument = value; }
    }

    /// <summary>
    /// Unlike Moniker and Name, this setter raises ModifiedChanged on every assignment, even when
    /// the value is unchanged, and it passes null as the event argument.
    /// </summary>
    public bool IsModified
    {
      get { return isModified; }
      private set
      {
        isModified = value;
        if (ModifiedChanged != null)
          ModifiedChanged(this, null);
      }
    }

    /// <summary>
    /// Always throws, whatever the parameters; Save behaves the same way.
    /// </summary>
    public void Load(Dictionary<string, object> additionalParameters)
    {
      throw new NotSupportedException("This is a file-based document. Use IFileDocument.Load instead.");
    }

    public void Save(Dictionary<string, object> additionalParameters)
    {
      throw new NotSupportedException("This is a file-based document. Use IFileDocument.Save instead.");
    }

    public event DocumentMonikerChangedHandler MonikerChanged;

    public event DocumentNameChangedHandler NameChanged;

    public event DocumentClosingHandler Closing;

    public event DocumentDataChangedHandler ModifiedChanged;

    public event DocumentClosedHandler Closed;

    public event DocumentReloadedHandler Reloaded;

    public event DocumentSavedHandler Saved;

    #endregion
    #region IDisposable Members

    /// <summary>
    /// Empty, because this class creates nothing that needs releasing.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion
  }
}
