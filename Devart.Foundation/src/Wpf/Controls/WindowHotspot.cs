/*
 * Nine anchor points on a window, plus Custom.
 */
namespace Devart.Wpf.Controls
{
  public enum WindowHotspot
  {
    TopLeft,
    TopCenter,
    TopRight,
    MiddleLeft,
    MiddleCenter,
    MiddleRight,
    BottomLeft,
    BottomCenter,
    BottomRight,
    Custom,
  }
}
