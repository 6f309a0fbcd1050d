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
    /// <param name="documentFactoryID">The unique identifier of a document factory that created the document.</param>
    /// <param name="documentType">The document type.</param>
    /// <returns>
    /// A list of document editor information.
    /// </returns>
    IList<EditorInfo> SelectEditors(string documentFactoryID, string documentType);
  }
}
