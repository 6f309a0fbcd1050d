namespace Devart.AppCore.Contracts
{
  public interface IToolWindow : IWindow
  {
    /// <summary>
    /// Shows the tool window and selects it.
    /// </summary>
    new void Show();
  }
}
