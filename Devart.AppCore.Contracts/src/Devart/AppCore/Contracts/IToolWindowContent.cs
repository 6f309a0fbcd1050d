namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that represents a tool window content.
  /// </summary>
  public interface IToolWindowContent : IWindowContent
  {
    /// <summary>
    /// Gets the short title of the tool window.
    /// </summary>
    /// <remarks>
    /// The short title can be used as a tab item text when the title is too long.
    /// </remarks>
    string TabText { get; }
  }
}
