using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that selects document editors.
  /// </summary>
  public interface IDocumentEditorSelector
  {
    /// <summary>
    /// Selects document editors for the specified document.
    /// </summary>
    /// <param name="documentType">The document type.</param>
    /// <param name="documentMoniker">The document moniker.</param>
    /// <returns>
    /// A list of document editor information.
    /// </returns>
    IList<EditorInfo> QueryEditors(string documentType, string documentMoniker);
  }
}
