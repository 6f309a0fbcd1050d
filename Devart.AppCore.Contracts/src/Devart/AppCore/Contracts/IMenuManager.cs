namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that manages menus.
  /// </summary>
  public interface IMenuManager
  {
    /// <summary>
    /// menuIndex selects the menu and commandIndex the position of the command inside it.
    /// </summary>
    void PopUpMenu(string name, int x, int y);
  }
}
