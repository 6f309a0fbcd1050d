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
    /// Gets the monikers for the specified document type.
    /// </summary>
    IList<string> GetMonikers(string documentType);


    /// <summary>
    /// Gets the document names within a group.
    /// </summary>
    IList<string> GetDocumentNames(string groupID);


    /// <summary>
    /// Returns a document factory.
    /// </summary>
    IDocumentFactory GetDocumentFactory(string factoryID);


    /// <summary>
    /// Gets a list of documents held by the document manager.
    /// </summary>
    IList<IDocument> HeldDocuments { get; }


    /// <summary>
    /// Registers a lock holder for the specified document.
    /// </summary>
    void RegisterLock(IDocument document, IDocumentLockHolder data);


    /// <summary>
    /// Releases a lock holder.
    /// </summary>
    void ReleaseLock(IDocumentLockHolder lockHolder);


    /// <summary>
    /// Gets a held document by its moniker.
    /// </summary>
    IDocument GetDocument(string moniker);


    /// <summary>
    /// Gets a list of lock holders for the specified document.
    /// </summary>
    IList<IDocumentLockHolder> GetLocks(IDocument document);


    /// <summary>
    /// Occurs when a document is locked.
    /// </summary>
    event DocumentLockedHandler DocumentLocked;


    /// <summary>
    /// Occurs when a document is unlocked.
    /// </summary>
    event DocumentUnlockedHandler DocumentUnlocked;


    /// <summary>
    /// Occurs when a document is renamed.
    /// </summary>
    event DocumentRenamedHandler DocumentRenamed;
  }
}
