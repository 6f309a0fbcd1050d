using System;
using System.Windows;
using System.Windows.Controls;
using Devart.AppCore.Contracts;
using Devart.AppCore.Services;

namespace Devart.AppCore.Wpf
{
  internal struct CommandState
  {
    internal string txt;
    internal string hnt;
    internal bool visible;
    internal bool isChecked;
    internal bool enabled;
  }

  /// <summary>
  /// One bit per CommandState field, so several changes combine; Hint and Enabled together give
  /// 18.
  /// </summary>
  [Flags]
  internal enum CommandStateChanges
  {
    None = 0,
    Text = 1,
    Hint = 2,
    Visible = 4,
    Checked = 8,
    Enabled = 16,
  }
}
