/*
 * Where a pane's drop preview goes: default, or one of four sides.
 */
namespace Devart.Wpf.Docking
{
  internal enum DockPanePreviewPlacement
  {
    DockPanePreviewPlacementDefault,
    DockPanePreviewPlacementAbove,
    DockPanePreviewPlacementBelow,
    DockPanePreviewPlacementLeft,
    DockPanePreviewPlacementRight,
  }
}
