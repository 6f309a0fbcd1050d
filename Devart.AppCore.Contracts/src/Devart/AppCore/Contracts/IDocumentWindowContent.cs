namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that represents a document window content.
  /// </summary>
  public interface IDocumentWindowContent : IWindowContent
  {
    /// <summary>
    /// Gets the icon that represents the document window.
    /// </summary>
    /// <remarks>
    /// The returned value should be the name of an image resource that is available within the current image resource manager. To obtain an image from the resource manager, use the <see cref="IImageResourceManager.GetImage(string)">GetImage</see> method.
    /// </remarks>
    string Icon { get; }


    /// <summary>
    /// Gets a value indicating whether the document has modifications that are not saved yet.
    /// </summary>
    bool IsModified { get; }


    /// <summary>
    /// Gets a value indicating whether the document is read-only and cannot be edited.
    /// </summary>
    bool IsReadOnly { get; }


    /// <summary>
    /// Gets the hint for the mouse-over tooltip of the window tab.
    /// </summary>
    string ToolTip { get; }


    /// <summary>
    /// Determines whether the window can be closed.
    /// </summary>
    /// <returns><see langword="true"/>, if window can be closed; otherwise, <see langword="false"/>.</returns>
    bool OnClosing();
  }
}
