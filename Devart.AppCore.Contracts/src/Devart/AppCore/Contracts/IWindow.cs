namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Close returns false when the content vetoes closing.
  /// </summary>
  public interface IWindow
  {
    IWindowContent GetContent();


    void Show();


    bool Close();
  }
}
