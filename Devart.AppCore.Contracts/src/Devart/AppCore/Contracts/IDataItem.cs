using System;
using System.Collections.Generic;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of a data tree item.
  /// </summary>
  public interface IDataItem
  {
    /// <summary>
    /// Gets the item type.
    /// </summary>
    string Name { get; }


    /// <summary>
    /// Gets the UID of the plugin that created the item.
    /// </summary>
    string Owner { get; }


    /// <summary>
    /// Gets a read-only collection of value names.
    /// </summary>
    ICollection<string> ValueNames { get; }


    /// <summary>
    /// Gets a value from the item by its name. If the value was not set, and default value was not defined, the method returns <see langword="null"/>.
    /// </summary>
    /// <param name="name">The value name.</param>
    /// <returns>
    /// The value.
    /// </returns>
    string GetValue(string name);


    /// <summary>
    /// Gets a value from the item by its name. If the value was not set, the method returns the specified default value.
    /// </summary>
    /// <param name="name">The value name.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>
    /// The value or the specified default value if the value was not set.
    /// </returns>
    string GetValueOrDefault(string name, string defaultValue);


    /// <summary>
    /// Checks if the item has the specified value.
    /// </summary>
    /// <param name="name">The value name.</param>
    /// <param name="value">An output parameter that will contain the value, if this method returns <see langword="true"/>. The value of this parameter is undefined if the method returns <see langword="false"/>.</param>
    /// <returns>
    /// <see langword="true"/>, if the value is found; otherwise, <see langword="false"/>.
    /// </returns>
    bool TryGetValue(string name, out string value);
  }
}
