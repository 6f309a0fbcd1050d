/*
 * Document window content holding several editor views, one of them active, plus the save action
 * used on close.
 */
using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  public interface IMultiViewEditorContent : IDocumentWindowContent
  {
    IDocumentEditor ActiveView { get; set; }


    IList<IDocumentEditor> Views { get; }


    void RemoveView(IDocumentEditor editor);


    void AddView(IDocumentEditor editor);


    SaveAction SaveActionOnClose { get; set; }
  }
}
