using System.Collections.Generic;

namespace Devart.AppCore.Wpf
{
  /// <summary>
  /// One open window's part in a save: its editor, document, lock holder and the action chosen for
  /// it. ForceCloseAll records whether its window is closed once the document is saved.
  /// </summary>
  internal sealed class SaveEntry
  {
    public Devart.AppCore.Contracts.IWindow Window;
    public Devart.AppCore.Contracts.IDocumentEditor Editor;
    public Devart.AppCore.Contracts.IDocument Document;
    public Devart.AppCore.Contracts.IDocumentLockHolder Holder;
    public Devart.AppCore.Contracts.SaveAction Action;
    public Dictionary<string, object> SaveProperties;
    public bool ForceCloseAll;
  }
}
