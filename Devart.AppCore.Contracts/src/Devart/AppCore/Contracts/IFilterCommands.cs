using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that provides command filtering.
  /// </summary>
  public interface IFilterCommands
  {
    /// <summary>
    /// Gets the list of command filters.
    /// </summary>
    IList<ICommandTarget> CommandFilterList { get; }


    /// <summary>
    /// Adds a command filter before protected command targets.
    /// </summary>
    /// <param name="filter">The filter to add.</param>
    void AddCommandFilter(ICommandTarget filter);


    /// <summary>
    /// Removes the specified target from the list of filters.
    /// </summary>
    /// <param name="filter">The filter to remove.</param>
    void RemoveCommandFilter(ICommandTarget filter);
  }
}
