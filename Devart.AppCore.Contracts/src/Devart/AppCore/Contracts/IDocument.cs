using System;
using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that represents a document.
  /// </summary>
  /// <remarks>
  /// A document is a main entity that is returned by a document manager storage. It contains a reference to a particular document data and specifies other information: a document type, a name, a moniker, etc.
  /// </remarks>
  public interface IDocument
  {
    /// <summary>
    /// Gets the identifier of a document factory that created the document.
    /// </summary>
    string FactoryID { get; }


    /// <summary>
    /// Gets the document type.
    /// </summary>
    string Type { get; }


    /// <summary>
    /// Gets the document data.
    /// </summary>
    object DocumentData { get; }


    /// <summary>
    /// Gets the document moniker.
    /// </summary>
    /// <remarks>
    /// A moniker that uniquely identifies a document within a document manager. It is used for further document processing. For instance, for a plain file a moniker can be a file name, while for a database table it is a database file name together with a table name, etc.
    /// </remarks>
    string Moniker { get; }


    /// <summary>
    /// Gets the document name.
    /// </summary>
    /// <remarks>
    /// A document name can be changed session-wise. It can denote a short name of a plain file or a table name, etc.
    /// </remarks>
    string Name { get; }


    /// <summary>
    /// Gets a value indicating if the document was not saved yet. If a document is new, then it has no persistent image. It could be created either in memory or from a template.
    /// </summary>
    bool IsNew { get; }


    /// <summary>
    /// Gets a value indicating whether the document has been changed since the last save.
    /// </summary>
    bool IsModified { get; }


    /// <summary>
    /// Loads the document state.
    /// </summary>
    /// <param name="openFormatParams">Parameters that should be supplied to the format while opening a document.</param>
    void Load(Dictionary<string, object> openFormatParams);


    /// <summary>
    /// Saves the document state.
    /// </summary>
    /// <param name="saveFormatParams">Parameters that should be supplied to the format while saving a document.</param>
    void Save(Dictionary<string, object> saveFormatParams);


    /// <summary>
    /// Occurs when the moniker has been changed.
    /// </summary>
    event DocumentMonikerChangedHandler MonikerChanged;


    /// <summary>
    /// Occurs when the name has been changed.
    /// </summary>
    event DocumentNameChangedHandler NameChanged;


    /// <summary>
    /// Occurs after the document has been reloaded.
    /// </summary>
    event DocumentReloadedHandler Reloaded;


    /// <summary>
    /// Occurs when the modified state of the document changes.
    /// </summary>
    event DocumentDataChangedHandler ModifiedChanged;


    /// <summary>
    /// Occurs after the document has been saved.
    /// </summary>
    event DocumentSavedHandler Saved;
  }
}
