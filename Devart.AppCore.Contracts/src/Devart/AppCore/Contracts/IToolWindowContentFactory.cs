namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that creates tool window content.
  /// </summary>
  public interface IToolWindowContentFactory
  {
    /// <summary>
    /// Creates a new tool window content.
    /// </summary>
    IToolWindowContent CreateContent(string windowID);
  }
}
