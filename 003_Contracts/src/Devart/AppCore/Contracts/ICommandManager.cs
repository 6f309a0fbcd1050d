using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that manages commands.
  /// </summary>
  public interface ICommandManager : ICommandTarget, IFilterCommands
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
    /// <param name="uid">The UID of the command.</param>
    /// <returns>
    /// The command.
    /// </returns>
    ICommand GetCommand(string uid);


    /// <summary>
    /// Checks if a command with the specified UID exists.
    /// </summary>
    /// <param name="uid">The UID of the command.</param>
    /// <param name="command">An output parameter that will contain the command, if this method returns <see langword="true"/>. The value of this parameter is undefined if the method returns <see langword="false"/>.</param>
    /// <returns>
    /// <see langword="true"/>, if a command with the specified UID is found; otherwise, <see langword="false"/>.
    /// </returns>
    bool TryGetCommand(string uid, out ICommand command);


    /// <summary>
    /// Retrieves a group by its UID.
    /// </summary>
    /// <param name="uid">The UID of the group.</param>
    /// <returns>
    /// The group.
    /// </returns>
    ICommandGroup GetCommandGroup(string uid);


    /// <summary>
    /// Checks if a group with the specified UID exists.
    /// </summary>
    /// <param name="uid">The UID of the group.</param>
    /// <param name="group">An output parameter that will contain the group, if this method returns <see langword="true"/>. The value of this parameter is undefined if the method returns <see langword="false"/>.</param>
    /// <returns>
    /// <see langword="true"/>, if a group with the specified UID is found; otherwise, <see langword="false"/>.
    /// </returns>
    bool TryGetCommandGroup(string uid, out ICommandGroup group);


    /// <summary>
    /// Associates a command with a group.
    /// </summary>
    /// <param name="commandUid">The UID of the command to be associated.</param>
    /// <param name="groupUid">The UID of the group to be associated.</param>
    void AddCommandToGroup(string commandUid, string groupUid);


    /// <summary>
    /// Adds a command to the manager.
    /// </summary>
    /// <param name="text">The text of the command.</param>
    /// <param name="uid">The UID of the command.</param>
    /// <param name="group">The UID of the group to which the command will be associated.</param>
    /// <param name="pluginID">The UID of the plugin to which the command belongs.</param>
    /// <param name="icon">The icon of the command.</param>
    /// <param name="flags">Flags that specify how to process the command.</param>
    /// <returns>
    /// The new command.
    /// </returns>
    ICommand RegisterCommand(string text, string uid, string group, string pluginID, string icon, CommandFlags flags);


    /// <summary>
    /// Removes a command specified by its UID.
    /// </summary>
    /// <param name="uid">The UID of the command to be removed.</param>
    void RemoveCommand(string uid);


    /// <summary>
    /// Gets the command target for the specified command.
    /// </summary>
    /// <param name="command">The command.</param>
    ICommandTarget GetCommandTarget(ICommand command);
  }
}
