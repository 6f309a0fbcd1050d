namespace Devart.AppCore.Contracts
{
  public interface IMonikerEqualityComparer
  {
    /// <summary>
    /// Compares a moniker against a document across a rename from oldMoniker to newMoniker.
    /// </summary>
    bool AreMonikersEqual(IDocument document, string moniker, string oldMoniker, string newMoniker);
  }
}
