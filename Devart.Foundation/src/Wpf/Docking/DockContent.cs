/*
 * Lets a content control live as a tab in a DockControl's panes. The Show overloads lead into two
 * paths. One works by dock position: it checks the position against the allowed set, registers the
 * content with the control, moves it into the control's pane for that position and selects it. The
 * other puts the content into a given pane at an index. Both record the new position and report
 * the old one to the control. MoveTo keeps the single TabItem in the current pane, and
 * UpdateHeader keeps its header and tooltip in step with the title, tab text, modified mark and
 * description.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Devart.Wpf.Docking
{
  /// <summary>
  /// A content that a DockControl shows as a tab in one of its panes (a side pane or the document
  /// pane). Closing raises DockContentClosing (cancelable), then hides the content
  /// (HideOnPerformClose) or removes it from the control and raises DockContentClose.
  /// </summary>
  public class DockContent : ContentControl
  {
    public static readonly DependencyProperty TitleProperty =
      DependencyProperty.Register("Title", typeof(string), typeof(DockContent), new FrameworkPropertyMetadata(null, OnTitleChanged));
    /// <summary>
    /// TabText shares the title callback, so a change to either one refreshes the header.
    /// </summary>
    public static readonly DependencyProperty TabTextProperty =
      DependencyProperty.Register("TabText", typeof(string), typeof(DockContent), new FrameworkPropertyMetadata(null, OnTitleChanged));
    public static readonly DependencyProperty IconProperty =
      DependencyProperty.Register("Icon", typeof(object), typeof(DockContent));
    public static readonly DependencyProperty ShowCloseButtonProperty =
      DependencyProperty.Register("ShowCloseButton", typeof(bool), typeof(DockContent), new FrameworkPropertyMetadata(true));

    private DockControl dockControl;
    private DockPane pane;
    /// <summary>
    /// The position is Unknown until the content is first shown and again after Close. It is Hidden
    /// after a hide.
    /// </summary>
    private DockPosition dockPosition = DockPosition.Unknown;
    private bool isModified;
    private string description;

    static DockContent()
    {
      // Makes WPF look up the default style for this exact type in the theme dictionary, instead
      // of using ContentControl's style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(DockContent), new FrameworkPropertyMetadata(typeof(DockContent)));
    }

    public DockContent()
    {
      // A new content may be docked anywhere and goes to the document pane by default.
      this.AllowedDockPositions = AllowedDockPositions.All;
      this.DefaultDockPosition = DockPosition.Document;
    }

    public event CancelEventHandler DockContentClosing;
    public event EventHandler DockContentClose;

    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    /// <summary>
    /// The text of the tab; the title when not set.
    /// </summary>
    public string TabText
    {
      get { return (string)GetValue(TabTextProperty); }
      set { SetValue(TabTextProperty, value); }
    }

    public object Icon
    {
      get { return GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }

    public bool ShowCloseButton
    {
      get { return (bool)GetValue(ShowCloseButtonProperty); }
      set { SetValue(ShowCloseButtonProperty, value); }
    }

    /// <summary>
    /// Marks the tab of a content with unsaved changes.
    /// </summary>
    public bool IsModified
    {
      get { return this.isModified; }
      // These are plain fields, not dependency properties, so the setter updates the header
      // itself.
      set { this.isModified = value; UpdateHeader(); }
    }

    /// <summary>
    /// The tooltip of the tab; the title when not set.
    /// </summary>
    public string Description
    {
      get { return this.description; }
      set { this.description = value; UpdateHeader(); }
    }

    public bool HideOnPerformClose { get; set; }

    public AllowedDockPositions AllowedDockPositions { get; set; }

    public DockPosition DefaultDockPosition { get; set; }

    public DockPosition DockPosition
    {
      get { return this.dockPosition; }
    }

    public DockControl DockControl
    {
      get { return this.dockControl; }
    }

    internal DockPane Pane
    {
      get { return this.pane; }
    }

    internal TabItem TabItem { get; private set; }

    /// <summary>
    /// The id a saved layout stores for this content; the element name unless overridden.
    /// </summary>
    protected internal virtual object GetSerializationID()
    {
      // An empty element name gives null, meaning there is no id to store.
      return string.IsNullOrEmpty(this.Name) ? null : this.Name;
    }

    public void ShowDockContent(DockControl dockControl)
    {
      ShowDockContent(dockControl, DockContentShowMethod.Activate);
    }

    /// <summary>
    /// Shows the content where it was last shown, or at its default position.
    /// </summary>
    public void ShowDockContent(DockControl dockControl, DockContentShowMethod showMethod)
    {
      DockPosition position = this.dockPosition;
      // The default position is used when the content moves to another control, has never been
      // shown, or is hidden. Example: a content hidden in control A and shown again in A goes to
      // DefaultDockPosition.
      if (this.dockControl != dockControl || position == DockPosition.Unknown || position == DockPosition.Hidden)
        position = this.DefaultDockPosition;
      ShowDockContent(dockControl, position, showMethod);
    }

    public void ShowDockContent(DockControl dockControl, DockPosition dockPosition, DockContentShowMethod showMethod)
    {
      Show(dockControl, dockPosition, showMethod);
    }

    internal void Show(DockControl dockControl, DockPosition dockPosition, DockContentShowMethod showMethod)
    {
      if (dockControl == null)
        throw new ArgumentNullException("dockControl");

      // A position that isn't allowed, or any position while docking is off, is replaced by the
      // default, which is used without checking it against the allowed set.
      if (!DockManager.AllowDocking || !IsAllowed(dockPosition))
        dockPosition = this.DefaultDockPosition;
      // The Hide method overrides whatever position was asked for.
      if (showMethod == DockContentShowMethod.Hide)
        dockPosition = DockPosition.Hidden;

      DockPosition oldPosition = this.dockPosition;
      // When the control changes, the content leaves the old control's list and joins the new one.
      // The Contains check avoids adding it twice.
      if (this.dockControl != dockControl)
      {
        if (this.dockControl != null)
          this.dockControl.DockContents.Remove(this);
        this.dockControl = dockControl;
        if (!dockControl.DockContents.Contains(this))
          dockControl.DockContents.Add(this);
      }

      // The pane may be null, which the check below allows for. MoveTo then only takes the content
      // out of its old pane.
      DockPane newPane = dockControl.GetPane(dockPosition);
      MoveTo(newPane, -1);
      this.dockPosition = dockPosition;
      if (newPane != null)
        newPane.Select(this, showMethod);

      // The old position was captured before any change, so the control is told both where the
      // content was and where it is now.
      dockControl.OnDockContentStateChanged(this, oldPosition, DockContentStateChangeMethod.ShowAsDockPosition, showMethod);
    }

    internal void Show(DockControl dockControl, Rect floatingBounds, DockContentShowMethod showMethod)
    {
      // Floating windows are not supported by the plain docking control: the content goes to its
      // default position.
      Show(dockControl, this.DefaultDockPosition, showMethod);
    }

    internal void Show(DockPaneNode dockPaneNode, bool isAutoHide, Dock side, SplitterDistance size, bool isSizeForTarget, DockContentShowMethod showMethod)
    {
      DockPosition position = DockPositionHelper.GetDockPosition(side, isAutoHide);
      Show(dockPaneNode.DockControl, position, showMethod);
    }

    internal void Show(DockPane dockPane, int index, DockContentShowMethod showMethod)
    {
      DockPosition oldPosition = this.dockPosition;
      MoveTo(dockPane, index);
      // The recorded position comes from the pane's side and its auto-hide state, not from an
      // argument.
      this.dockPosition = DockPositionHelper.GetDockPosition(dockPane.Position, dockPane.IsAutoHide);
      dockPane.Select(this, showMethod);
      dockPane.DockControl.OnDockContentStateChanged(this, oldPosition, DockContentStateChangeMethod.ShowAsTabbed, showMethod);
    }

    /// <summary>
    /// Closes the content unless a DockContentClosing handler cancels; returns whether it closed.
    /// </summary>
    public bool Close()
    {
      // A single CancelEventArgs goes to every handler. If Cancel is true after they have all run,
      // the close stops.
      CancelEventArgs e = new CancelEventArgs();
      if (this.DockContentClosing != null)
        this.DockContentClosing(this, e);
      if (e.Cancel)
        return false;

      // Hiding keeps the content registered with its control and records Hidden, so a later
      // ShowDockContent uses the default position. It returns true even when there is no control.
      if (this.HideOnPerformClose)
      {
        if (this.dockControl != null)
          Show(this.dockControl, DockPosition.Hidden, DockContentShowMethod.Hide);
        return true;
      }

      // The control and position are captured before the fields are cleared, so the state-change
      // report can still carry them.
      DockControl control = this.dockControl;
      DockPosition oldPosition = this.dockPosition;
      MoveTo(null, -1);
      this.dockPosition = DockPosition.Unknown;
      if (control != null)
      {
        control.DockContents.Remove(this);
        this.dockControl = null;
        control.OnDockContentStateChanged(this, oldPosition, DockContentStateChangeMethod.Close, null);
      }
      // DockContentClose is raised even when the content belonged to no control.
      if (this.DockContentClose != null)
        this.DockContentClose(this, EventArgs.Empty);
      return true;
    }

    private bool IsAllowed(DockPosition position)
    {
      switch (position)
      {
        case DockPosition.Left:
        case DockPosition.LeftAutoHide: return (this.AllowedDockPositions & AllowedDockPositions.Left) != 0;
        case DockPosition.Right:
        case DockPosition.RightAutoHide: return (this.AllowedDockPositions & AllowedDockPositions.Right) != 0;
        case DockPosition.Top:
        case DockPosition.TopAutoHide: return (this.AllowedDockPositions & AllowedDockPositions.Top) != 0;
        case DockPosition.Bottom:
        case DockPosition.BottomAutoHide: return (this.AllowedDockPositions & AllowedDockPositions.Bottom) != 0;
        case DockPosition.Document: return (this.AllowedDockPositions & AllowedDockPositions.Document) != 0;
        case DockPosition.Floating: return (this.AllowedDockPositions & AllowedDockPositions.Floating) != 0;
      }
      // Positions not listed, such as Unknown and Hidden, are always allowed.
      return true;
    }

    private void MoveTo(DockPane newPane, int index)
    {
      if (this.pane != null && this.pane != newPane)
        this.pane.RemoveContent(this);
      this.pane = newPane;
      if (newPane == null)
        return;
      // The TabItem is created once on first placement and reused in every later pane.
      if (this.TabItem == null)
      {
        this.TabItem = new TabItem();
        UpdateHeader();
      }
      newPane.AddContent(this, index);
    }

    private void UpdateHeader()
    {
      if (this.TabItem != null)
      {
        // Example: Title "Query1" with no TabText and unsaved changes gives "Query1*". The tooltip
        // falls back to the title when no description is set.
        this.TabItem.Header = (this.TabText ?? this.Title) + (this.isModified ? "*" : string.Empty);
        this.TabItem.ToolTip = this.description ?? this.Title;
      }
    }

    private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((DockContent)d).UpdateHeader();
    }
  }
}
