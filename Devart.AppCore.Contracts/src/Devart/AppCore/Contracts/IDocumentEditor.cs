/*
 * Editor contract: an id, its document, a visual view and validation.
 */
namespace Devart.AppCore.Contracts
{
  public interface IDocumentEditor
  {
    string EditorID { get; }


    IDocument Document { get; }


    object VisualContent { get; }


    bool Validate();
  }
}
