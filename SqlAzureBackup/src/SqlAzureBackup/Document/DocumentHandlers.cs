using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf.Documents
{
  /// <summary>
  /// Raised by a document that is about to close and after it has closed.
  /// </summary>
  public delegate void DocumentClosingHandler(IDocument document);

  public delegate void DocumentClosedHandler(IDocument document);
}
