/*
 * Dock states: unknown, hidden, each side pinned or auto-hide, document, floating.
 */
namespace Devart.Wpf.Docking
{
  public enum DockPosition
  {
    Unknown,
    Hidden,
    Left,
    LeftAutoHide,
    Right,
    RightAutoHide,
    Top,
    TopAutoHide,
    Bottom,
    BottomAutoHide,
    Document,
    Floating,
  }
}
