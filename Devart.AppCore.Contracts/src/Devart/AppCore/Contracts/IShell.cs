using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that represents the application window manager.
  /// </summary>
  public interface IShell
  {
    /// <summary>
    /// Opens the document detected under the moniker in a suitable editor.
    /// </summary>
    IWindow Open(string moniker);

    /// <summary>
    /// Creates a document of the given type under the moniker and opens it in the given editor
    /// (null for any editor).
    /// </summary>
    IWindow Open(string moniker, string documentTypeName, string editorName, Dictionary<string, object> properties);

    /// <summary>
    /// Each Close overload saves the window's document as the save action says and returns false
    /// when the operation did not complete for the window.
    /// </summary>
    bool Close(IWindow window);
    bool Close(IWindow window, SaveAction preferredSaving);
    bool Close(IWindow window, SaveAction preferredSaving, Dictionary<string, object> saveProperties);
    bool Close(IList<IWindow> windows);
    bool Close(IList<IWindow> windows, SaveAction preferredSaving);

    /// <summary>
    /// Each CloseAndCommit overload saves as Close does and then closes the window.
    /// </summary>
    bool CloseAndCommit(IWindow window);
    bool CloseAndCommit(IWindow window, SaveAction preferredSaving);
    bool CloseAndCommit(IWindow window, SaveAction preferredSaving, Dictionary<string, object> saveProperties);
    bool CloseAndCommit(IList<IWindow> windows);
    bool CloseAndCommit(IList<IWindow> windows, SaveAction preferredSaving);

    /// <summary>
    /// Closes every window; the result is false when not all of them closed.
    /// </summary>
    bool CloseAll();
    bool CloseAll(SaveAction preferredSaving);
  }
}
