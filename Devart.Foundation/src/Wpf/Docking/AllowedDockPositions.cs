/*
 * Combinable dock-place flags; ToolWindow is 31, the five non-document bits, and All is 63.
 */
using System;

namespace Devart.Wpf.Docking
{
  [Serializable]
  [Flags]
  public enum AllowedDockPositions
  {
    Floating = 1,
    Left = 2,
    Right = 4,
    Top = 8,
    Bottom = 16,
    Document = 32,
    ToolWindow = Floating | Left | Right | Top | Bottom,
    All = ToolWindow | Document,
  }
}
