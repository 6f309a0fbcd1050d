/*
 * Contract for a dragged docking item: it reports whether it may drop on a content, pane or tree
 * position, and shows or clears the matching drop preview.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.Wpf.Docking
{
  internal interface IDragSource
  {
    bool CanDrop(DockContent target);
    bool CanDrop(DockPane target);
    bool CanDrop(DockTreePosition position);
    void ClearPreview();
    void ShowPreview(DockContent target);
    void ShowPreview(Rect bounds);
    void ShowPreview(DockPane pane, DockPanePreviewPlacement placement);
    void ShowPreview(Dock dock, bool isOuter);
    Rect GetFloatingBounds(RelativePoint point);
    DockControl DockControl { get; }
  }
}
