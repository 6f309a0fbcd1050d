/*
 * Maps between the flat DockPosition values and a pair made of a DockTreePosition and an auto-hide
 * flag. GetDockTreePosition drops the auto-hide part and GetDockPosition adds it back, so a side
 * position survives the round trip only when the flag is passed in again. For example,
 * LeftAutoHide maps to Left, and Left maps back to LeftAutoHide only with isAutoHide true.
 */
using System.Windows.Controls;

namespace Devart.Wpf.Docking
{
  /// <summary>
  /// Converts between dock positions, pane tree positions and auto-hide flags.
  /// </summary>
  public static class DockPositionHelper
  {
    /// <summary>
    /// True for the positions of tool windows: the sides (auto-hide or not) and floating.
    /// </summary>
    public static bool IsTool(DockPosition position)
    {
      // Any value other than Unknown, Hidden and Document counts as a tool position.
      return position != DockPosition.Unknown && position != DockPosition.Hidden && position != DockPosition.Document;
    }

    public static bool GetIsAutoHide(DockPosition position)
    {
      return position == DockPosition.LeftAutoHide || position == DockPosition.RightAutoHide ||
        position == DockPosition.TopAutoHide || position == DockPosition.BottomAutoHide;
    }

    /// <summary>
    /// Null for Unknown and Hidden.
    /// </summary>
    public static DockTreePosition? GetDockTreePosition(DockPosition position)
    {
      switch (position)
      {
        case DockPosition.Left:
        case DockPosition.LeftAutoHide: return DockTreePosition.Left;
        case DockPosition.Right:
        case DockPosition.RightAutoHide: return DockTreePosition.Right;
        case DockPosition.Top:
        case DockPosition.TopAutoHide: return DockTreePosition.Top;
        case DockPosition.Bottom:
        case DockPosition.BottomAutoHide: return DockTreePosition.Bottom;
        case DockPosition.Document: return DockTreePosition.Document;
        case DockPosition.Floating: return DockTreePosition.Floating;
      }
      // Unknown, Hidden and any value not listed above fall through to null.
      return null;
    }

    /// <summary>
    /// Hidden when there is no tree position; auto-hide applies to the sides only.
    /// </summary>
    public static DockPosition GetDockPosition(DockTreePosition? position, bool isAutoHide)
    {
      if (!position.HasValue)
        return DockPosition.Hidden;
      // isAutoHide is ignored for Document and for every position not listed below.
      switch (position.Value)
      {
        case DockTreePosition.Left: return isAutoHide ? DockPosition.LeftAutoHide : DockPosition.Left;
        case DockTreePosition.Right: return isAutoHide ? DockPosition.RightAutoHide : DockPosition.Right;
        case DockTreePosition.Top: return isAutoHide ? DockPosition.TopAutoHide : DockPosition.Top;
        case DockTreePosition.Bottom: return isAutoHide ? DockPosition.BottomAutoHide : DockPosition.Bottom;
        case DockTreePosition.Document: return DockPosition.Document;
      }
      // Any tree position not listed above, such as Floating, gives Floating.
      return DockPosition.Floating;
    }

    public static DockPosition GetDockPosition(Dock side, bool isAutoHide)
    {
      switch (side)
      {
        case Dock.Left: return GetDockPosition(DockTreePosition.Left, isAutoHide);
        case Dock.Right: return GetDockPosition(DockTreePosition.Right, isAutoHide);
        case Dock.Top: return GetDockPosition(DockTreePosition.Top, isAutoHide);
      }
      // Dock.Bottom and any other value map to the bottom.
      return GetDockPosition(DockTreePosition.Bottom, isAutoHide);
    }
  }
}
