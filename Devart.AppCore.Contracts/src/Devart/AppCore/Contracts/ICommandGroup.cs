namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of a command group that is processed by a command manager.
  /// </summary>
  public interface ICommandGroup
  {
    /// <summary>
    /// Gets the group name.
    /// </summary>
    string Name { get; }


    /// <summary>
    /// Gets the group text.
    /// </summary>
    string Text { get; }
  }
}
