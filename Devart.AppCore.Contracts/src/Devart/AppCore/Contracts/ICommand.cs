namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of a command which is processed by a command manager.
  /// </summary>
  public interface ICommand
  {
    /// <summary>
    /// Gets the command identifier. The identifier should be unique within a group.
    /// </summary>
    string UID { get; }


    /// <summary>
    /// Gets the command name.
    /// </summary>
    /// <remarks>
    /// A command can be active only if the name is not <see langword="null"/> or empty string.
    /// </remarks>
    string Name { get; }


    /// <summary>
    /// Gets the command group name.
    /// </summary>
    string Group { get; }


    /// <summary>
    /// Gets the identifier of the plugin that created the command.
    /// </summary>
    string PluginID { get; }


    /// <summary>
    /// Gets or sets the command text.
    /// </summary>
    /// <remarks>
    /// If an implementation doesn't override the property, then its value will be identical to the <see cref="Name">Name</see> property.
    /// </remarks>
    string Text { get; set; }


    /// <summary>
    /// Gets or sets the command hint text.
    /// </summary>
    string Hint { get; set; }


    /// <summary>
    /// Gets the icon of the command.
    /// </summary>
    string Icon { get; }


    /// <summary>
    /// Gets or sets a value indicating whether the command is visible.
    /// </summary>
    bool Visible { get; }


    /// <summary>
    /// Gets or sets a value indicating whether the command is enabled.
    /// </summary>
    bool Enabled { get; set; }


    /// <summary>
    /// Gets or sets a value indicating whether the command is checked.
    /// </summary>
    bool Checked { get; set; }
  }
}
