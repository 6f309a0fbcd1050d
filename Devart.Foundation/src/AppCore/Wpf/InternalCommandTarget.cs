using System;
using Devart.AppCore.Contracts;

namespace Devart.AppCore.Wpf
{
  /// <summary>
  /// Routes commands in priority order: registered filters, the main window's view, a separate
  /// popup view, and finally the command's own registered target. The first handler that returns
  /// true wins.
  /// </summary>
  internal sealed class InternalCommandTarget: ICommandTarget
  {
    private ICommandManager m_commands;
    private IWindowManager m_windows;
    private ICommandTarget m_mainCommands;
    private ICommandTarget m_popupCommands;
    private IWindow m_windowMain;
    private IWindow m_windowPopup;

    internal InternalCommandTarget(ICommandManager commands, IWindowManager windows)
    {
      if (commands == null)
        throw new ArgumentNullException("commands");
      if (windows == null)
        throw new ArgumentNullException("windows");
      m_commands = commands;
      m_windows = windows;
    }

    internal void Update()
    {
      // Targets are rebuilt only when the window reference changes, so the same window keeps one
      // DelegateTargetAdapter between timer ticks.
      IWindow mainWindow = m_windows.GetMainWindow();
      IWindow popupWindow = m_windows.GetActiveWindow();
      if (mainWindow != null)
      {
        if (!object.ReferenceEquals(m_windowMain, mainWindow))
          m_mainCommands = new DelegateTargetAdapter(mainWindow.GetContent().View);
        //else the reference is the same, use existing
      }
      //handle other cases of mainWindow
      else
        m_mainCommands = null;

      // A popup that is the main window gets no separate target, so the same view is never asked
      // twice.
      if ((popupWindow != null) && (!object.ReferenceEquals(mainWindow, popupWindow)))
      {
        if (!object.ReferenceEquals(m_windowPopup, popupWindow))
          m_popupCommands = new DelegateTargetAdapter(popupWindow.GetContent().View);
        //else the reference is the same, use existing
      }
      //handle other cases of popupWindow
      else
        m_popupCommands = null;

      m_windowMain = mainWindow;
      m_windowPopup = popupWindow;
    }

    /// <summary>
    /// Updates the state for the given command.
    /// </summary>
    /// <param name="command">The command to process.</param>
    /// <param name="parameter">The parameter for the command.</param>
    /// <param name="arg">The argument for the command.</param>
    /// <returns>True if given command has been updated, false otherwise.</returns>
    public bool UpdateCommand(ICommand command, object parameter, object arg)
    {
      for (int i = 0; i < m_commands.CommandFilterList.Count; i++)
      {
        if (m_commands.CommandFilterList[i].UpdateCommand(command, parameter, arg))
          return true;
      }
      if (m_mainCommands != null && m_mainCommands.UpdateCommand(command, parameter, arg))
        return true;
      if (m_popupCommands != null && m_popupCommands.UpdateCommand(command, parameter, arg))
        return true;
      // This is the fallback. GetTarget is expected to return a target for any command because the
      // result is not null-checked.
      return m_commands.GetCommandTarget(command).UpdateCommand(command, parameter, arg);
    }

    /// <summary>
    /// Executes the given command.
    /// </summary>
    /// <param name="command">The command to process.</param>
    /// <param name="parameter">The parameter for the command.</param>
    /// <param name="arg">The argument for the command.</param>
    /// <returns>True if given command has been executed, false otherwise.</returns>
    public bool ProcessCommand(ICommand command, object parameter, object arg)
    {
      for (int i = 0; i < m_commands.CommandFilterList.Count; i++)
      {
        if (m_commands.CommandFilterList[i].ProcessCommand(command, parameter, arg))
          return true;
      }
      if (m_mainCommands != null && m_mainCommands.ProcessCommand(command, parameter, arg))
        return true;
      if (m_popupCommands != null && m_popupCommands.ProcessCommand(command, parameter, arg))
        return true;
      return m_commands.GetCommandTarget(command).ProcessCommand(command, parameter, arg);
    }
  }
}
