/*
 * Lays out a WPF docking surface as five tab-control panes inside a DockPanel, one pane per tree
 * position. Saving and loading a layout both work through show actions whose indexes
 * GetLayoutContent resolves: against a temporary list while LoadLayout runs, and against
 * DockContents at all other times. Keyboard focus and Activate show calls both update the active
 * item, and the close command falls back on that item when it gets no parameter. State changes
 * reach listeners through DockContentStateChanged, using a private event-args type that records
 * the new position when it is built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Devart.Wpf.Docking
{
  /// <summary>
  /// A plain docking control: four side panes (left, right, top, bottom) around the document pane,
  /// each a tab control that shows its DockContents as tabs. A side pane is collapsed while it is
  /// empty; auto-hide positions are shown as their side; floating is not supported.
  /// </summary>
  public class DockControl : DockPanel
  {
    private readonly DockContentCollection dockContents;
    private readonly DockPaneNode rootNode;
    /// <summary>
    /// Holds one pane per DockTreePosition except Floating, and only the constructor fills it, so a
    /// lookup for Floating always misses.
    /// </summary>
    private readonly Dictionary<DockTreePosition, DockPane> panes = new Dictionary<DockTreePosition, DockPane>();
    /// <summary>
    /// The last content to gain keyboard focus or to be shown with Activate, and cleared when that
    /// content leaves DockContents.
    /// </summary>
    private DockContent activeItem;
    /// <summary>
    /// Non-null only while LoadLayout runs, when it switches GetLayoutContent to the layout's own
    /// index space.
    /// </summary>
    private IList<DockContent> layoutContents;

    public DockControl()
    {
      this.dockContents = new DockContentCollection(this);
      this.rootNode = new DockPaneNode(this, null);
      // The order matters because DockPanel docks its children in insertion order. Left and Right
      // take the full height, Top and Bottom span only the width left between them, and the
      // document pane, added last, fills the remainder because LastChildFill is true.
      AddPane(DockTreePosition.Left, Dock.Left);
      AddPane(DockTreePosition.Right, Dock.Right);
      AddPane(DockTreePosition.Top, Dock.Top);
      AddPane(DockTreePosition.Bottom, Dock.Bottom);
      AddPane(DockTreePosition.Document, Dock.Left);
      this.LastChildFill = true;
      // Handles the close command for any content inside this control, and GetCommandTarget
      // decides which content it acts on.
      this.CommandBindings.Add(new CommandBinding(DockCommands.PerformClose, OnPerformClose, OnCanPerformClose));
    }

    public event EventHandler<DockContentStateEventArgs> DockContentStateChanged;

    public DockContentCollection DockContents
    {
      get { return this.dockContents; }
    }

    /// <summary>
    /// The content that last had the keyboard focus.
    /// </summary>
    public DockContent ActiveItem
    {
      get { return this.activeItem; }
    }

    /// <summary>
    /// The selected content of the document pane.
    /// </summary>
    public DockContent ActiveDocument
    {
      // Null when the document pane has no selected tab.
      get { return this.panes[DockTreePosition.Document].SelectedContent; }
    }

    /// <summary>
    /// Shows the contents of a layout: getDockContent turns each stored id into a content, and the
    /// layout's show actions place them. Ids that give no content are skipped.
    /// </summary>
    public void LoadLayout(DockLayoutInfo layout, Func<object, DockContent> getDockContent)
    {
      if (layout == null)
        throw new ArgumentNullException("layout");
      if (getDockContent == null)
        throw new ArgumentNullException("getDockContent");

      // A null from getDockContent is still added, so every content keeps the index that the
      // layout's Source and Target values use. For example, if the second of three ids yields
      // null, the third content stays at index 2 and actions on index 1 are skipped.
      List<DockContent> contents = new List<DockContent>();
      foreach (object id in layout.DockContents)
        contents.Add(getDockContent(id));

      this.layoutContents = contents;
      try
      {
        foreach (ShowAction action in layout.ShowActions)
        {
          DockContent dc = GetLayoutContent(action.Source);
          if (dc != null)
            action.OwnShow(dc, this);
        }
      }
      finally
      {
        // Reset in finally so that a show action that throws cannot leave GetLayoutContent reading
        // a stale layout list.
        this.layoutContents = null;
      }
    }

    /// <summary>
    /// Returns the current layout: the id and position of every content that has a serialization id.
    /// </summary>
    public DockLayoutInfo Save()
    {
      DockLayoutInfo layout = new DockLayoutInfo();
      foreach (DockContent dc in this.dockContents)
      {
        // Contents without a serialization id are left out of the layout, so LoadLayout does not
        // restore them.
        object id = dc.GetSerializationID();
        if (id == null)
          continue;
        layout.DockContents.Add(id);
        // Unknown is saved as Hidden, and hidden contents get the Hide show method. Every other
        // content is saved with Select at its current position.
        bool hidden = dc.DockPosition == DockPosition.Hidden || dc.DockPosition == DockPosition.Unknown;
        // Count - 1 is the index of the id just added, and LoadLayout gives each content the same
        // index because it builds its list in the same order.
        layout.ShowActions.Add(new ShowAsDockPositionAction(layout.DockContents.Count - 1,
          hidden ? DockPosition.Hidden : dc.DockPosition, hidden ? DockContentShowMethod.Hide : DockContentShowMethod.Select));
      }
      return layout;
    }

    /// <summary>
    /// A layout index: the layout's own contents while a layout loads, else DockContents.
    /// </summary>
    internal DockContent GetLayoutContent(int index)
    {
      // Out-of-range indexes, including the -1 default of Target, give null instead of throwing.
      if (this.layoutContents != null)
        return index >= 0 && index < this.layoutContents.Count ? this.layoutContents[index] : null;
      return index >= 0 && index < this.dockContents.Count ? this.dockContents[index] : null;
    }

    internal DockPane GetPane(DockPosition position)
    {
      // Auto-hide positions map to their side's pane. Unknown and Hidden give no tree position,
      // and Floating maps to a position that has no pane, so both cases return null.
      DockTreePosition? treePosition = DockPositionHelper.GetDockTreePosition(position);
      DockPane pane;
      if (treePosition.HasValue && this.panes.TryGetValue(treePosition.Value, out pane))
        return pane;
      return null;
    }

    internal bool ShowDocumentTabs
    {
      // Tabs show only when the attached EnableDocumentTabs is true and the process-wide
      // HideDocumentTabs is false.
      get { return DocumentTab.GetEnableDocumentTabs(this) && !DockManager.HideDocumentTabs; }
    }

    internal void UpdateDocumentTabs()
    {
      this.panes[DockTreePosition.Document].UpdateTabVisibility();
    }

    internal void OnDockContentsItemAdded(DockContent dc)
    {
      // This focus handler keeps ActiveItem current, and OnDockContentsItemRemoved detaches it
      // again.
      dc.IsKeyboardFocusWithinChanged += DockContent_IsKeyboardFocusWithinChanged;
    }

    internal void OnDockContentsItemRemoved(DockContent dc)
    {
      dc.IsKeyboardFocusWithinChanged -= DockContent_IsKeyboardFocusWithinChanged;
      // Stops ActiveItem and the close command from targeting a content that has been removed.
      if (this.activeItem == dc)
        this.activeItem = null;
    }

    internal void OnDockContentStateChanged(DockContent dc, DockPosition oldPosition, DockContentStateChangeMethod method, DockContentShowMethod? showMethod)
    {
      // Only Activate makes the content active; Select and Hide leave ActiveItem unchanged.
      if (showMethod == DockContentShowMethod.Activate)
        this.activeItem = dc;
      if (this.DockContentStateChanged != null)
        this.DockContentStateChanged(this, new StateEventArgs(dc, this, oldPosition, method, showMethod));
    }

    private void AddPane(DockTreePosition position, Dock dock)
    {
      DockPane pane = new DockPane(this, this.rootNode, position);
      // The document pane gets no Dock value, and as the last child it fills the remaining space.
      if (position != DockTreePosition.Document)
        DockPanel.SetDock(pane.TabControl, dock);
      this.panes.Add(position, pane);
      this.Children.Add(pane.TabControl);
    }

    private void DockContent_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Losing focus does not clear the active item, so it stays the last focused content.
      if ((bool)e.NewValue)
        this.activeItem = (DockContent)sender;
    }

    private DockContent GetCommandTarget(object parameter)
    {
      // Falls back in this order: an explicit DockContent parameter, then the active item, then
      // the document pane's selected content.
      return (parameter as DockContent) ?? this.activeItem ?? this.ActiveDocument;
    }

    private void OnCanPerformClose(object sender, CanExecuteRoutedEventArgs e)
    {
      DockContent dc = GetCommandTarget(e.Parameter);
      // Close is enabled only when a target exists and that target shows a close button.
      e.CanExecute = dc != null && dc.ShowCloseButton;
    }

    private void OnPerformClose(object sender, ExecutedRoutedEventArgs e)
    {
      DockContent dc = GetCommandTarget(e.Parameter);
      if (dc != null)
        dc.Close();
    }

    private sealed class StateEventArgs : DockContentStateEventArgs
    {
      private readonly DockControl dockControl;
      private readonly DockPosition oldPosition;
      private readonly DockPosition newPosition;
      private readonly DockContentStateChangeMethod method;
      private readonly DockContentShowMethod? showMethod;

      internal StateEventArgs(DockContent dc, DockControl dockControl, DockPosition oldPosition, DockContentStateChangeMethod method, DockContentShowMethod? showMethod)
        : base(dc)
      {
        this.dockControl = dockControl;
        this.oldPosition = oldPosition;
        // The new position is read when the args are built, so it reflects the change even if the
        // content moves again later.
        this.newPosition = dc.DockPosition;
        this.method = method;
        this.showMethod = showMethod;
      }

      public override DockControl DockControl { get { return this.dockControl; } }
      public override DockTreePosition? OldDockTreePosition { get { return DockPositionHelper.GetDockTreePosition(this.oldPosition); } }
      public override DockTreePosition? NewDockTreePosition { get { return DockPositionHelper.GetDockTreePosition(this.newPosition); } }
      public override DockPosition OldDockPosition { get { return this.oldPosition; } }
      public override DockPosition NewDockPosition { get { return this.newPosition; } }
      public override bool OldIsAutoHide { get { return DockPositionHelper.GetIsAutoHide(this.oldPosition); } }
      public override bool NewIsAutoHide { get { return DockPositionHelper.GetIsAutoHide(this.newPosition); } }
      public override DockContentStateChangeMethod StateChangeMethod { get { return this.method; } }
      public override ShowAction ShowAction
      {
        // Rebuilt on every read from the content's current index in DockContents, and a null show
        // method is recorded as Hide.
        get { return new ShowAsDockPositionAction(this.dockControl.DockContents.IndexOf(this.DockContent), this.newPosition, this.showMethod ?? DockContentShowMethod.Hide); }
      }
      public override DockContentShowMethod? ShowMethod { get { return this.showMethod; } }
    }
  }
}
