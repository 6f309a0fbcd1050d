/*
 * Document window content with one editor and a save action for closing.
 */
using System.ComponentModel;

namespace Devart.AppCore.Contracts
{
  public interface ISingleViewEditorContent : IDocumentWindowContent
  {
    IDocumentEditor Editor { get; }


    SaveAction SaveActionOnClose { get; set; }
  }
}
