/*
 * Shows modal message boxes owned by the application's main window, first translating each text
 * through the string resource manager while one is held. Every Show method looks the text up by
 * key, then displays it with the stored caption and a matching icon. Errors that carry an
 * exception go to a MessageWindow instead of a plain box. After Dispose the manager is dropped, so
 * texts are then shown exactly as passed.
 */
using System;
using System.Windows;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf
{
  internal sealed class MessageService : IMessageService, IDisposable
  {
    private readonly IServiceProvider services;
    private IStringResourceManager stringResource;
    private readonly string caption;

    internal MessageService(IServiceProvider services, IStringResourceManager stringResource, string caption)
    {
      this.services = services;
      this.stringResource = stringResource;
      this.caption = caption;

      if (String.IsNullOrEmpty(this.caption))
      {
        caption = @" ";
      }
    }

    private Window OwnerWindow
    {
      get
      {
        // Null when no WPF Application exists, in which case the box is shown without an owner.
        return Application.Current != null ? Application.Current.MainWindow : null;
      }
    }

    public void Dispose()
    {
      this.stringResource = null;
    }

    public void ShowMessage(string text)
    {
      if (this.stringResource != null)
      {
        text = this.stringResource.GetByKey(text); 
      }
      MessageBox.Show(OwnerWindow, text, caption, MessageBoxButton.OK, MessageBoxImage.Information);
    }
    
    public void ShowWarning(string text)
    {
      if (this.stringResource != null)
      {
        text = this.stringResource.GetByKey(text);
      }
      MessageBox.Show(OwnerWindow, text, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    void IMessageService.ShowExclamation(string text)
    {
      // Exclamation has no icon of its own here; it is shown exactly like a warning.
      ShowWarning(text);
    }

    public void ShowError(string text)
    {
      if (this.stringResource != null)
      {
        text = this.stringResource.GetByKey(text);
      }
      MessageBox.Show(OwnerWindow, text, caption, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public int ShowErrorWithException(string text, Exception exception, string command)
    {
      if (this.stringResource != null)
      {
        text = this.stringResource.GetByKey(text);
      }
      // The window is disposed as soon as it returns its int result to the caller.
      using (MessageWindow messageWindow = new MessageWindow(services))
      {
        return messageWindow.ShowMessage(OwnerWindow, text, caption, exception, command);
      }
    }

    public bool ShowYesNoQuestion(string text)
    {
      if (this.stringResource != null)
      {
        text = this.stringResource.GetByKey(text);
      }
      // Any result other than Yes gives false.
      return (MessageBoxResult.Yes ==
              MessageBox.Show(OwnerWindow, text, caption, MessageBoxButton.YesNo, MessageBoxImage.Question));
    }
  }
}
