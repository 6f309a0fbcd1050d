/*
 * Finds editors for a document type and moniker, and maps factory or editor ids to editor
 * factories and editor info; tagged with contract id "Editors".
 */
using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  [ContractIdAttribute("Editors")]
  public interface IDocumentEditorManager
  {
    IList<EditorInfo> QueryEditors(string documentType, string documentMoniker);


    IDocumentEditorFactory GetEditorFactory(string factoryID);


    IDocumentEditorFactory GetEditorFactoryByEditor(string editorID);


    IDocumentEditorInfo GetEditorInfo(string editorID);
  }
}
