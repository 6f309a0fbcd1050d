using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that detects a document type.
  /// </summary>
  public interface IDocumentTypeDetector
  {
    /// <summary>
    /// Detects a document type by its moniker.
    /// </summary>
    /// <param name="moniker">The document moniker.</param>
    /// <returns>
    /// A list of possible document types.
    /// </returns>
    IList<string> DetectDocumentTypes(string moniker);
  }
}
