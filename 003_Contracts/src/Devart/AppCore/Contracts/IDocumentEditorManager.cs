using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Contract id "Editors" is bound to this interface through ContractIdAttribute.
  /// </summary>
  [ContractIdAttribute("Editors")]
  public interface IDocumentEditorManager
  {
    IList<EditorInfo> GetEditors(string documentFactoryID, string documentType);


    IDocumentEditorFactory GetEditorFactory(string factoryID);


    IDocumentEditorFactory GetDefaultEditorFactory(string factoryID);


    IDocumentEditorInfo GetEditorInfo(string editorID);
  }
}
