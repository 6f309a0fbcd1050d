using System;
using System.Windows;
using System.Windows.Controls;
using Devart.AppCore.Contracts;
using Devart.AppCore.Services;

namespace Devart.AppCore.Wpf
{
  internal struct CommandState
  {
    internal string Icon;
    internal string Name;
    internal bool IsAvailable;
    internal bool IsChecked;
    internal bool IsEnabled;
  }

  /// <summary>
  /// One bit per CommandState field, so several changes combine; Name and IsEnabled together give
  /// 18.
  /// </summary>
  [Flags]
  internal enum CommandStateChanges
  {
    None = 0,
    Icon = 1,
    Name = 2,
    IsAvailable = 4,
    IsChecked = 8,
    IsEnabled = 16,
  }
}
