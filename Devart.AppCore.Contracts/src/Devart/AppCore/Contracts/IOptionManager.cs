namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Options are addressed by a set id plus an option id inside that set. Typed reads return the
  /// current value, then the default, then default(T). The Try variants return true only when both
  /// ids match exactly. Reading an option that was never set is therefore not an error; a null or
  /// default(T) result can mean an unset option without a default as well as a missing set. Use
  /// TryGetValue where that difference matters. OptionChanged reports the set id and option id of
  /// each change.
  /// </summary>
  public interface IOptionManager
  {
    /// <summary>
    /// Gets the current value of a property.
    /// </summary>
    /// <typeparam name="T">Type of the value stored in a property. A property can be <see cref="System.Object"/> to get its raw value, or of any type that can be cast from default-typed value.</typeparam>
    /// <param name="setID">The ID of a option set with this option.</param>
    /// <param name="optionID">Option name within the option set.</param>
    /// <returns>
    /// Current value if the property was set; default value of the property if the property was not set.
    /// If default value was also not defined, the method will return null (empty) reference.
    /// </returns>
    T GetValue<T>(string setID, string optionID);

    /// <summary>
    /// Gets the current value of a property.
    /// </summary>
    /// <typeparam name="T">Type of the value stored in a property. A property can be <see cref="System.Object"/> to get its raw value, or of any type that can be cast from default-typed value.</typeparam>
    /// <param name="setID">The ID of a option set with this option.</param>
    /// <param name="optionID">Option name within the option set.</param>
    /// <param name="value">The option value or (if option not found) <c>default(T)</c> null (empty) reference.</param>
    /// <returns>
    /// True if option set with the exact ID and the option with the exact name found.
    /// </returns>
    bool TryGetValue<T>(string setID, string optionID, out T value);


    /// <summary>
    /// The value is stored as object, so later typed reads depend on it being castable to the
    /// requested type.
    /// </summary>
    void SetValue(string setID, string optionID, object value);

    /// <summary>
    /// Gets the default (initial) value of an option.
    /// </summary>
    /// <typeparam name="T">Type of the option default value. A property can be <see cref="System.Object"/> to get its raw value, or of any type that can be cast from default-typed value.</typeparam>
    /// <param name="setID">The ID of a option set with this option.</param>
    /// <param name="optionID">Option name within the option set.</param>
    /// <returns>
    /// Default value or <c>default(T)</c> if the default value was not defined.
    /// </returns>
    T GetDefaultValue<T>(string setID, string optionID);

    /// <summary>
    /// Gets the default (initial) value of an option.
    /// </summary>
    /// <typeparam name="T">Type of the option default value. A property can be <see cref="System.Object"/> to get its raw value, or of any type that can be cast from default-typed value.</typeparam>
    /// <param name="setID">The ID of a option set with this option.</param>
    /// <param name="optionID">Option name within the option set.</param>
    /// <param name="defaultValue">The option default value or (if option not found) <c>default(T)</c> null (empty) reference.</param>
    /// <returns>
    /// True if option set with the exact ID and the option with the exact name found.
    /// </returns>
    bool TryGetDefaultValue<T>(string setID, string optionID, out T defaultValue);


    /// <summary>
    /// Returns an editable option set by its identifier.
    /// </summary>
    /// <param name="id">The option set identifier.</param>
    /// <param name="forceCreate">Flag, which indicates whether to create the option set first if the specified option set is not exist.</param>
    /// <returns>The option set instance.</returns>
    OptionSet GetOptionSet(string id, bool forceCreate);


    /// <summary>
    /// Binds an option set instance to the given id.
    /// </summary>
    void SetOptionSet(string optionSetID, OptionSet optionSet);


    /// <summary>
    /// Marks the given option set as changed and raises OptionChanged for it.
    /// </summary>
    void RefreshOptions(string setID);


    /// <summary>
    /// Persists only the given set; a null or empty id persists every set.
    /// </summary>
    void SaveOptions(string setID);


    /// <summary>
    /// Reloads the option sets whose files were changed outside the application.
    /// </summary>
    void CheckForChanges();


    /// <summary>
    /// Occurs when an option value was changed.
    /// </summary>
    event OptionChangedHandler OptionChanged;
  }
}
