/*
 * Nine operations that change dock content state, from selecting to re-showing.
 */
namespace Devart.Wpf.Docking
{
  public enum DockContentStateChangeMethod
  {
    Select,
    Deselect,
    Hide,
    Close,
    ToggleAutoHide,
    ShowAsDockPosition,
    ShowAsFloating,
    ShowAsTabbed,
    ShowAsSidePane,
  }
}
