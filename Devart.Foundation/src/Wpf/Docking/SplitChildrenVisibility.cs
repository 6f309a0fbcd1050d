/*
 * Which of a split's two children are visible: none, either, both.
 */
namespace Devart.Wpf.Docking
{
  public enum SplitChildrenVisibility
  {
    None,
    Child1Only,
    Child2Only,
    Both,
  }
}
