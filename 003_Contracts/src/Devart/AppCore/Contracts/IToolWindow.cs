namespace Devart.AppCore.Contracts
{
  public interface IToolWindow : IWindow
  {
    /// <summary>
    /// Brings the tool window to the front.
    /// </summary>
    void Activate();
  }
}
