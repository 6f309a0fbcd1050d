using System;

namespace Devart.AppCore.Contracts
{
  /// <summary>
  /// Specifies the behavior of an entity that can show a message.
  /// </summary>
  [ContractIdAttribute("Messages")]
  public interface IMessageService
  {
    void ShowMessage(string message);


    void ShowWarning(string message);


    void ShowExclamation(string message);


    void ShowError(string message);


    /// <summary>
    /// Unlike the other methods, this one returns an int result from the dialog.
    /// </summary>
    int ShowErrorWithException(string message, Exception exc, string command);


    bool ShowYesNoQuestion(string question);
  }
}
