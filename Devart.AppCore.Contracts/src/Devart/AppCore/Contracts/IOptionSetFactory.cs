namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that creates option sets.
  /// </summary>
  public interface IOptionSetFactory
  {
    /// <summary>
    /// Builds the option set for the given id.
    /// </summary>
    OptionSet CreateOptionSet(string optionSetID);
  }
}
