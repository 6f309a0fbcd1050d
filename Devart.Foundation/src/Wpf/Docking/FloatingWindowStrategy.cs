/*
 * How floating windows are hosted: unknown, native or WPF.
 */
namespace Devart.Wpf.Docking
{
  public enum FloatingWindowStrategy
  {
    Unknown,
    Native,
    Wpf,
  }
}
