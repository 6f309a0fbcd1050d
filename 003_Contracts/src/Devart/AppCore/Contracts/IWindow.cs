namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// CanClose lets the content veto closing.
  /// </summary>
  public interface IWindow
  {
    IWindowContent Content { get; }


    void Show();


    bool CanClose();
  }
}
