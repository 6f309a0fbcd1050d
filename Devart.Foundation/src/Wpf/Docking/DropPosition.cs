/*
 * Drop outcomes while docking: none, a side, fill, tab, floating.
 */
namespace Devart.Wpf.Docking
{
  public enum DropPosition
  {
    None,
    Left,
    Right,
    Top,
    Bottom,
    Fill,
    Tab,
    Floating,
  }
}
