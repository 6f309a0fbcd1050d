using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using Devart.Wpf.Controls;

namespace Devart.Wpf.Docking
{
  /// <summary>
  /// Process-wide docking settings. Without docking, contents are shown only at their default
  /// positions; HideDocumentTabs hides the tabs of the document pane.
  /// </summary>
  public static class DockManager
  {
    private static bool allowDocking = true;

    public static bool AllowDocking
    {
      get { return allowDocking; }
      set { allowDocking = value; }
    }

    public static bool HideDocumentTabs { get; set; }
  }

  /// <summary>
  /// The attached switch for the tabs of a DockControl's document pane.
  /// </summary>
  public static class DocumentTab
  {
    public static readonly DependencyProperty EnableDocumentTabsProperty =
      DependencyProperty.RegisterAttached("EnableDocumentTabs", typeof(bool), typeof(DocumentTab),
        new FrameworkPropertyMetadata(true, OnEnableDocumentTabsChanged));

    public static bool GetEnableDocumentTabs(DependencyObject element)
    {
      return (bool)element.GetValue(EnableDocumentTabsProperty);
    }

    public static void SetEnableDocumentTabs(DependencyObject element, bool value)
    {
      element.SetValue(EnableDocumentTabsProperty, value);
    }

    private static void OnEnableDocumentTabsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DockControl dockControl = d as DockControl;
      if (dockControl != null)
        dockControl.UpdateDocumentTabs();
    }
  }

  /// <summary>
  /// The attached animation setting for auto-hide panes.
  /// </summary>
  public static class AutoHide
  {
    public static readonly DependencyProperty AutoHideShowingAnimationProperty =
      DependencyProperty.RegisterAttached("AutoHideShowingAnimation", typeof(AutoHideAnimation), typeof(AutoHide),
        new FrameworkPropertyMetadata(AutoHideAnimation.Slide, FrameworkPropertyMetadataOptions.Inherits));

    public static AutoHideAnimation GetAutoHideShowingAnimation(DependencyObject element)
    {
      return (AutoHideAnimation)element.GetValue(AutoHideShowingAnimationProperty);
    }

    public static void SetAutoHideShowingAnimation(DependencyObject element, AutoHideAnimation value)
    {
      element.SetValue(AutoHideShowingAnimationProperty, value);
    }
  }

  /// <summary>
  /// A saved layout: the ids of the contents (turned back into contents by the loader) and the
  /// actions that show them; the actions' Source and Target are indexes into DockContents.
  /// </summary>
  [ContentProperty("ShowActions")]
  public sealed class DockLayoutInfo
  {
    private readonly List<object> dockContents = new List<object>();
    private readonly List<ShowAction> showActions = new List<ShowAction>();

    public List<object> DockContents
    {
      get { return this.dockContents; }
    }

    public List<ShowAction> ShowActions
    {
      get { return this.showActions; }
    }
  }

  /// <summary>
  /// A show action placed relative to another content (Target, a layout index).
  /// </summary>
  public abstract class ShowInDockTreeAction : ShowAction
  {
    private int m_Target;
    private bool m_TargetIsAutoHide;

    internal ShowInDockTreeAction()
      : base()
    {
      m_Target = -1;
    }

    internal ShowInDockTreeAction(int source, int target, bool targetIsAutoHide, DockContentShowMethod showMethod)
      : base(source, showMethod)
    {
      m_Target = target;
      m_TargetIsAutoHide = targetIsAutoHide;
    }

    [DefaultValue(-1)]
    public int Target
    {
      get { return m_Target; }
      set { m_Target = value; }
    }

    [DefaultValue(default(bool))]
    public bool TargetIsAutoHide
    {
      get { return m_TargetIsAutoHide; }
      set { m_TargetIsAutoHide = value; }
    }

    /// <summary>
    /// The pane that shows the target content, or null when it is not shown.
    /// </summary>
    internal DockPane GetTargetAncestorDockPane(DockControl dockControl)
    {
      DockContent target = dockControl.GetLayoutContent(Target);
      return target == null ? null : target.Pane;
    }

    internal override DockTreePosition? GetNewDockTreePosition(DockControl dockControl)
    {
      DockPane pane = GetTargetAncestorDockPane(dockControl);
      return pane == null ? (DockTreePosition?)null : pane.Position;
    }

    internal abstract void OwnShow(DockContent dc, DockPane targetAncestorDockPane);

    /// <summary>
    /// Without a shown target the content goes to its default position.
    /// </summary>
    internal sealed override void OwnShow(DockContent dc, DockControl dockControl)
    {
      DockPane pane = GetTargetAncestorDockPane(dockControl);
      if (pane != null)
        OwnShow(dc, pane);
      else
        dc.Show(dockControl, dc.DefaultDockPosition, ShowMethod);
    }
  }

  /// <summary>
  /// A pane size: a number of pixels or a star share.
  /// </summary>
  public struct SplitterDistance
  {
    private readonly double value;
    private readonly SplitterUnitType unitType;

    public SplitterDistance(double value, SplitterUnitType unitType)
    {
      this.value = value;
      this.unitType = unitType;
    }

    public double Value
    {
      get { return this.value; }
    }

    public SplitterUnitType UnitType
    {
      get { return this.unitType; }
    }
  }

  /// <summary>
  /// A point given as fractions of an element's width and height.
  /// </summary>
  public struct RelativePoint
  {
    public double X;
    public double Y;
  }
}
