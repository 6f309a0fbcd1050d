namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that provides information about a document editor.
  /// </summary>
  public interface IDocumentEditorInfo
  {
    /// <summary>
    /// Gets the id of the document editor to which this info belongs.
    /// </summary>
    string EditorID { get; }


    /// <summary>
    /// Gets the id of the document editor factory that creates the editor related to these info.
    /// </summary>
    string FactoryID { get; }


    /// <summary>
    /// Gets a document editor name.
    /// </summary>
    string Name { get; }


    /// <summary>
    /// Gets a document editor icon.
    /// It is a resource name that should be loaded with an image resource manager.
    /// </summary>
    string Icon { get; }


    /// <summary>
    /// Gets the document editor logical view.
    /// </summary>
    string LogicalView { get; }


    /// <summary>
    /// Gets the localized name of the document editor logical view.
    /// </summary>
    string LogicalViewName { get; }
  }
}
