using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that mananges windows.
  /// </summary>
  public interface IWindowManager
  {
    /// <summary>
    /// MainWindow, ActiveWindow and ActiveDocumentWindow are separate properties and may refer to
    /// different windows.
    /// </summary>
    IWindow MainWindow { get; }


    IWindow ActiveWindow { get; }


    IWindow ActiveDocumentWindow { get; }


    IList<IWindow> OpenedWindows { get; }


    /// <summary>
    /// bSetFocus decides whether the shown tool window also takes keyboard focus.
    /// </summary>
    void ShowToolWindow(string windowID, bool bSetFocus);


    IToolWindow GetToolWindow(string windowID);


    IWindow OpenDocumentWindow(IDocumentWindowContent content);
  }
}
