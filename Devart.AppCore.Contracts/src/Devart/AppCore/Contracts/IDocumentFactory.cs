using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that creates documents.
  /// </summary>
  public interface IDocumentFactory
  {
    /// <summary>
    /// isNew marks a document that has no persistent image yet.
    /// </summary>
    IDocument CreateDocument(string formatID, string moniker, bool isNew, string name, Dictionary<string, object> openParams);
  }
}
