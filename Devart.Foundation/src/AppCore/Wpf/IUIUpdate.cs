using System.Collections.Generic;
using System.Windows.Threading;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf
{
  /// <summary>
  /// Callbacks that choose a save action, or a file path and format, for unsaved documents.
  /// </summary>
  internal delegate bool ChooseSaveActionDelegate
    (IList<SaveEntryGroup> dirtyDocuments, out SaveAction saveAction);

  internal delegate bool ChooseFilePathDelegate
    (SaveEntryGroup dirtyDocument, out string filePath, out string formatName);

  internal interface IUIUpdate
  {
    void UpdateUI(ICommandTarget commandTarget);
  }
}
