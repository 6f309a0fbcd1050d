/*
 * Units a splitter size can use: pixels or star proportions.
 */
namespace Devart.Wpf.Controls
{
  public enum SplitterUnitType
  {
    Pixel,
    Star,
  }
}
