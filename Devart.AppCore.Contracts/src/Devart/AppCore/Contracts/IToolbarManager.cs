namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that manages toolbars.
  /// </summary>
  public interface IToolbarManager
  {
  }
}
