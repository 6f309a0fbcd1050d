/*
 * Animation choices for auto-hide panes: slide or fade.
 */
namespace Devart.Wpf.Docking
{
  public enum AutoHideAnimation
  {
    Slide,
    Fade,
  }
}
