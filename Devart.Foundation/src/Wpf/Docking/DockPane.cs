/*
 * Models the panes of a DockControl as nodes that know their control and parent. Each DockPane
 * owns one TabControl whose items follow its contents list. Contents enter and leave only through
 * AddContent and RemoveContent, which keep the list and the tab items at the same indexes and
 * refresh visibility. Select then chooses which tab shows.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Devart.Wpf.Docking
{
  /// <summary>
  /// A node of a DockControl's pane tree. The root is its own parent, so walking up any number of
  /// levels ends at the root.
  /// </summary>
  public class DockPaneNode
  {
    private readonly DockControl dockControl;
    private readonly DockPaneNode parent;

    internal DockPaneNode(DockControl dockControl, DockPaneNode parent)
    {
      this.dockControl = dockControl;
      this.parent = parent;
    }

    public DockControl DockControl
    {
      get { return this.dockControl; }
    }

    public DockPaneNode Parent
    {
      get { return this.parent ?? this; }
    }
  }

  /// <summary>
  /// One pane of a DockControl: a tab control holding the contents shown at one position.
  /// </summary>
  public sealed class DockPane : DockPaneNode
  {
    /// <summary>
    /// Sets the fixed width of the left and right panes and the height of the top and bottom panes.
    /// The document pane is left unsized so it can fill.
    /// </summary>
    private const double SidePaneSize = 240;
    private readonly DockTreePosition position;
    private readonly TabControl tabControl = new TabControl();
    private readonly List<DockContent> contents = new List<DockContent>();

    internal DockPane(DockControl dockControl, DockPaneNode parent, DockTreePosition position)
      : base(dockControl, parent)
    {
      this.position = position;
      if (position == DockTreePosition.Left || position == DockTreePosition.Right)
        this.tabControl.Width = SidePaneSize;
      else if (position == DockTreePosition.Top || position == DockTreePosition.Bottom)
        this.tabControl.Height = SidePaneSize;
      if (position != DockTreePosition.Document)
      {
        this.tabControl.TabStripPlacement = Dock.Bottom;
        // Side panes start collapsed and become visible in UpdateTabVisibility once they hold a
        // content.
        this.tabControl.Visibility = Visibility.Collapsed;
      }
    }

    public DockTreePosition Position
    {
      get { return this.position; }
    }

    public bool IsAutoHide
    {
      // Always false, because auto-hide contents are placed in the ordinary side pane.
      get { return false; }
    }

    public IList<DockContent> Contents
    {
      // A read-only view, so all changes go through AddContent and RemoveContent and the tab items
      // stay in step.
      get { return this.contents.AsReadOnly(); }
    }

    internal TabControl TabControl
    {
      get { return this.tabControl; }
    }

    internal DockContent SelectedContent
    {
      get
      {
        TabItem item = this.tabControl.SelectedItem as TabItem;
        return item == null ? null : item.Content as DockContent;
      }
    }

    internal void AddContent(DockContent dc, int index)
    {
      // A content that is already here stays where it is when the index is negative. With an
      // index, it is removed first, so the index is then checked against the shorter list.
      if (this.contents.Contains(dc))
      {
        if (index < 0)
          return;
        RemoveContent(dc);
      }
      // Negative or too-large indexes append; for example, with three contents, index 5 becomes 3.
      if (index < 0 || index > this.contents.Count)
        index = this.contents.Count;
      this.contents.Insert(index, dc);
      // SelectedContent reads the content back through this link.
      dc.TabItem.Content = dc;
      this.tabControl.Items.Insert(index, dc.TabItem);
      UpdateTabVisibility();
    }

    internal void RemoveContent(DockContent dc)
    {
      if (!this.contents.Remove(dc))
        return;
      this.tabControl.Items.Remove(dc.TabItem);
      dc.TabItem.Content = null;
      UpdateTabVisibility();
    }

    internal void Select(DockContent dc, DockContentShowMethod showMethod)
    {
      if (showMethod == DockContentShowMethod.Activate || showMethod == DockContentShowMethod.Select)
      {
        this.tabControl.SelectedItem = dc.TabItem;
        if (showMethod == DockContentShowMethod.Activate)
          dc.Focus();
      }
      else if (this.tabControl.SelectedItem == null && this.tabControl.Items.Count > 0)
      {
        // Hide and the other methods only make sure something is selected, choosing the first tab
        // when none is.
        this.tabControl.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// Side panes show only while they hold contents; document tabs show unless the control hides
    /// them (DocumentTab.EnableDocumentTabs, DockManager.HideDocumentTabs).
    /// </summary>
    internal void UpdateTabVisibility()
    {
      if (this.position != DockTreePosition.Document)
      {
        // An empty side pane collapses entirely. The document pane stays visible and only shows or
        // hides its tab headers.
        this.tabControl.Visibility = this.contents.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        return;
      }
      Visibility tabs = this.DockControl.ShowDocumentTabs ? Visibility.Visible : Visibility.Collapsed;
      foreach (DockContent dc in this.contents)
        dc.TabItem.Visibility = tabs;
    }
  }
}
