/*
 * Dock tree roots: four sides, the document area, and floating.
 */
namespace Devart.Wpf.Docking
{
  public enum DockTreePosition
  {
    Left,
    Right,
    Top,
    Bottom,
    Document,
    Floating,
  }
}
