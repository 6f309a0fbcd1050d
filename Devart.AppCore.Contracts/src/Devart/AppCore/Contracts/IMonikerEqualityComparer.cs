namespace Devart.AppCore.Contracts
{
  public interface IMonikerEqualityComparer
  {
    /// <summary>
    /// Tells whether the moniker names the document, given the document's title and moniker.
    /// </summary>
    bool AreEqual(IDocument document, string documentTitle, string documentMoniker, string moniker);
  }
}
