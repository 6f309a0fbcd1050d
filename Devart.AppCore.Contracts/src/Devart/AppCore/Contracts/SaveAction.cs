namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies what to do with unsaved changes.
  /// </summary>
  public enum SaveAction
  {
    /// <summary>
    /// Not flags, so the values must not be combined.
    /// </summary>
    Discard = 0,
    Save = 1,
    Prompt = 2,
    Force = 3,
    ChooseDestination = 4,
  }
}
