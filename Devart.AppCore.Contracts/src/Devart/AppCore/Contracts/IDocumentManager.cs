using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that manages documents.
  /// </summary>
  [ContractIdAttribute("Documents")]
  public interface IDocumentManager
  {
    /// <summary>
    /// Gets the document types detected for the specified moniker.
    /// </summary>
    IList<string> GetDocumentTypes(string moniker);


    /// <summary>
    /// Gets the ids of the factories that create documents of the specified type.
    /// </summary>
    IList<string> GetAvailableFactories(string documentType);


    /// <summary>
    /// Returns a document factory.
    /// </summary>
    IDocumentFactory GetFactory(string factoryID);


    /// <summary>
    /// Gets a list of documents held by the document manager.
    /// </summary>
    IList<IDocument> HeldDocuments { get; }


    /// <summary>
    /// Registers a lock holder for the specified document.
    /// </summary>
    void LockDocument(IDocument document, IDocumentLockHolder lockHolder);


    /// <summary>
    /// Releases a lock holder.
    /// </summary>
    void UnlockDocument(IDocumentLockHolder lockHolder);


    /// <summary>
    /// Gets a held document by its moniker.
    /// </summary>
    IDocument GetDocument(string moniker);


    /// <summary>
    /// Gets a list of lock holders for the specified document.
    /// </summary>
    IList<IDocumentLockHolder> GetLockHolders(IDocument document);


    /// <summary>
    /// Occurs when a document is locked.
    /// </summary>
    event DocumentLockedHandler DocumentLockAcquired;


    /// <summary>
    /// Occurs when a document is unlocked.
    /// </summary>
    event DocumentUnlockedHandler DocumentLockReleased;


    /// <summary>
    /// Occurs when the title of a document changes.
    /// </summary>
    event DocumentRenamedHandler DocumentNameChanged;
  }
}
