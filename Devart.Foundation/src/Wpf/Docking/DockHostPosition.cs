/*
 * The four sides and document area where a dock host sits.
 */
namespace Devart.Wpf.Docking
{
  public enum DockHostPosition
  {
    Left,
    Right,
    Top,
    Bottom,
    Document,
  }
}
