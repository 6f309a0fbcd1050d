using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that mananges windows.
  /// </summary>
  public interface IWindowManager
  {
    /// <summary>
    /// The main, active and active document windows are separate and may refer to different
    /// windows.
    /// </summary>
    IWindow GetMainWindow();
    IWindow GetActiveWindow();
    IWindow GetActiveDocumentWindow();
    IList<IWindow> GetOpenedWindows();

    /// <summary>
    /// show decides between the plain window show and the tool window show, which also selects it.
    /// </summary>
    void ShowToolWindow(string windowID, bool show);
    IToolWindow GetToolWindow(string windowID);
    IWindow OpenDocument(IDocumentWindowContent content);
  }
}
