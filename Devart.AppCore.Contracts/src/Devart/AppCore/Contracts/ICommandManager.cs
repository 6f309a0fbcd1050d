using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that manages commands.
  /// </summary>
  public interface ICommandManager
  {
    /// <summary>
    /// Gets the list of all managed commands.
    /// </summary>
    ICollection<ICommand> CommandList { get; }

    /// <summary>
    /// Gets the list of all managed command groups.
    /// </summary>
    ICollection<ICommandGroup> GroupList { get; }

    /// <summary>
    /// Retrieves a command by its UID.
    /// </summary>
    ICommand FindCommandByUID(string commandUID);

    /// <summary>
    /// Checks if a command with the specified UID exists.
    /// </summary>
    bool TryFindCommandByUID(string commandUID, out ICommand command);

    /// <summary>
    /// Retrieves a group by its name.
    /// </summary>
    ICommandGroup FindCommandGroupByName(string groupName);

    /// <summary>
    /// Checks if a group with the specified name exists.
    /// </summary>
    bool TryFindCommandGroupByName(string groupName, out ICommandGroup commandGroup);

    /// <summary>
    /// Adds a command group to the manager.
    /// </summary>
    void RegisterCommandGroup(string groupName, string text);

    /// <summary>
    /// Adds a command to the manager.
    /// </summary>
    /// <param name="commandUID">The UID of the command.</param>
    /// <param name="pluginID">The UID of the plugin to which the command belongs.</param>
    /// <param name="text">The text of the command.</param>
    /// <param name="hint">The hint of the command.</param>
    /// <param name="icon">The icon of the command.</param>
    /// <param name="flags">Flags that specify how to process the command.</param>
    ICommand RegisterCommand(string commandUID, string pluginID, string text, string hint, string icon, CommandFlags flags);

    /// <summary>
    /// Removes a command specified by its UID.
    /// </summary>
    void UnregisterCommand(string commandUID);

    /// <summary>
    /// Gets the command target for the specified command.
    /// </summary>
    ICommandTarget GetCommandTarget(ICommand command);

    /// <summary>
    /// Passes a command to the filters and then to its target; true when it was processed.
    /// </summary>
    bool ProcessCommand(ICommand command, object data, object state);

    /// <summary>
    /// Updates the command state through the filters and then its target.
    /// </summary>
    bool UpdateCommand(ICommand command, object data, object state);

    /// <summary>
    /// Gets the command filters, which see every command before its target.
    /// </summary>
    IList<ICommandTarget> CommandFilterList { get; }

    void AddFilter(ICommandTarget commandTarget);

    void RemoveFilter(ICommandTarget commandTarget);
  }
}
