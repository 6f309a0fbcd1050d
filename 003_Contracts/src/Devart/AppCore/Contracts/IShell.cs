using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that represents the application window manager.
  /// </summary>
  public interface IShell
  {
    /// <summary>
    /// Looks a window up by its title.
    /// </summary>
    IWindow FindWindow(string title);

    /// <summary>
    /// factoryID and moniker identify the document to open in the window.
    /// </summary>
    IWindow OpenWindow(string factoryID, string moniker, string title, Dictionary<string, object> openParams);


    /// <summary>
    /// Each CloseWindow and SaveWindow overload returns false when the operation did not complete
    /// for the window.
    /// </summary>
    bool CloseWindow(IWindow window);


    bool CloseWindow(IWindow window, SaveAction saveAction);


    bool CloseWindow(IWindow window, SaveAction saveAction, Dictionary<string, object> saveParams);


    bool CloseWindows(IList<IWindow> windows);


    bool CloseWindows(IList<IWindow> windows, SaveAction saveAction);


    bool SaveWindow(IWindow window);


    bool SaveWindow(IWindow window, SaveAction saveAction);


    bool SaveWindow(IWindow window, SaveAction saveAction, Dictionary<string, object> saveParams);


    bool SaveWindows(IList<IWindow> windows);


    bool SaveWindows(IList<IWindow> windows, SaveAction saveAction);


    /// <summary>
    /// Closes every window; the result is false when not all of them closed.
    /// </summary>
    bool CloseAll();


    bool CloseAll(SaveAction saveAction);
  }
}
