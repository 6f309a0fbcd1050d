namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that can process commands.
  /// </summary>
  public interface ICommandTarget
  {
    /// <summary>
    /// Processes a command.
    /// </summary>
    /// <param name="command">The target command.</param>
    /// <param name="parameter">An auxiliary command parameter.</param>
    /// <param name="sender">The source of the command.</param>
    /// <returns>
    /// <see langword="true"/>, if the target has processed the command; <see langword="false"/>, if the command processing should be continued.
    /// </returns>
    bool ProcessCommand(ICommand command, object parameter, object sender);


    /// <summary>
    /// Updates the command execution state.
    /// </summary>
    /// <param name="command">The target command.</param>
    /// <param name="parameter">An auxiliary command parameter.</param>
    /// <param name="sender">The source of the command.</param>
    bool UpdateCommand(ICommand command, object parameter, object sender);
  }
}
