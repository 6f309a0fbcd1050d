namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that creates document editors.
  /// </summary>
  public interface IDocumentEditorFactory
  {
    /// <summary>
    /// editorID selects which editor the factory builds for the document.
    /// </summary>
    IDocumentEditor CreateDocumentEditor(string editorID, IDocument document);
  }
}
