/*
 * Ways dock content can be shown: activate, select, deselect, hide.
 */
namespace Devart.Wpf.Docking
{
  public enum DockContentShowMethod
  {
    Activate,
    Select,
    Deselect,
    Hide,
  }
}
