/*
 * Runs a multi-page wizard on a tab control in which each tab stands for one page type, created
 * the first time it is needed. Subclasses register pages in order; navigation then goes through
 * ShowPage(int), the Next/Previous commands or a click on a tab header. Each move validates the
 * page being left with GoBack or GoNext (chosen by comparing indexes), calls its OnHide, selects
 * the target, calls its OnShow and records it in lastSelectedItem. A tab click is undone at once
 * and replayed later through the sync invoker, so that validation can still refuse it. The control
 * is its own DataContext, so the button state lives in change-notifying properties.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Devart.AppCore;
using Devart.AppCore.Configuration;
using Devart.AppCore.Configuration.Service;
using Devart.AppCore.Wpf;
using Devart.AppCore.Parallel;

namespace Devart.DataCompareSql.Document.Editor
{
  /// <summary>
  /// Interaction logic for WizardControl.xaml
  /// </summary>
  public partial class WizardControl : ContentControl, INotifyPropertyChanged
  {
    #region Types

    /// <summary>
    /// Header data for one tab: an ordinal such as "1.", a title and a description. Each setter
    /// raises PropertyChanged only when the value really differs, so header bindings refresh after
    /// ChangePageText.
    /// </summary>
    private sealed class PageViewModel : INotifyPropertyChanged
    {
      private string ordinal;
      private string title;
      private string description;

      public string Ordinal
      {
        get { return ordinal; }
        set
        {
          if (ordinal != value)
          {
            ordinal = value;
            if (PropertyChanged != null)
              PropertyChanged(this, new PropertyChangedEventArgs("Ordinal"));
          }
        }
      }

      public string Title
      {
        get { return title; }
        set
        {
          if (title != value)
          {
            title = value;
            if (PropertyChanged != null)
              PropertyChanged(this, new PropertyChangedEventArgs("Title"));
          }
        }
      }

      public string Description
      {
        get { return description; }
        set
        {
          if (description != value)
          {
            description = value;
            if (PropertyChanged != null)
              PropertyChanged(this, new PropertyChangedEventArgs("Description"));
          }
        }
      }

      #region INotifyPropertyChanged Members

      public event PropertyChangedEventHandler PropertyChanged;

      #endregion
    }

    #endregion
          
    private IServiceProvider site;
    private bool _isActionEnabled = true;
    private string _actionName;
    private bool _isCancelEnabled = true;
    private string _cancelText;
    private bool _isNextEnabled = true;
    private FrameworkElement masterHeader;
    private FrameworkElement commonHeader;
    /// <summary>
    /// The tab whose page last received OnShow; it is null until the first page is shown. It is the
    /// page that gets validated and hidden, and it can briefly differ from the tab control's
    /// selection while a clicked tab is undone and replayed.
    /// </summary>
    private TabItem lastSelectedItem;
    /// <summary>
    /// Captured in the constructor and used to post ChangePageHandler for later execution instead
    /// of switching pages inside the selection event.
    /// </summary>
    private WpfSyncInvoke syncInvoke;
    /// <summary>
    /// True while this code itself changes the selection, so tabControl_SelectionChanged ignores
    /// the events that result; every path that sets it resets it in a finally block.
    /// </summary>
    private bool isInnerPageChanging;

    #region Constructors

    public WizardControl(IServiceProvider site, bool cancelable)
    {
      if (site == null)
        throw new ArgumentNullException("site");
      this.site = site;

      this.syncInvoke = WpfSyncInvoke.Current;

      _actionName = String.Empty;
      _cancelText = "Cancel";

      // Set before InitializeComponent so the XAML bindings to ActionName, IsNextEnabled and the
      // other properties resolve against this control.
      this.DataContext = this;

      InitializeComponent();
      if (!cancelable)
        btnCancel.Visibility = Visibility.Collapsed;

      // No page is shown until Loaded fires; WizardControl_Loaded shows the tab that is selected
      // at that time.
      this.Loaded += new RoutedEventHandler(WizardControl_Loaded);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Follows the tab control's selection, which can differ from GetActivePageIndex while a tab
    /// click is being replayed.
    /// </summary>
    protected int CurrentPageIndex
    {
      get { return tabControl.SelectedIndex; }
    }

    /// <summary>
    /// Null when the selected tab's page has not been created yet or is not an IWizardPage, because
    /// of the "as" cast.
    /// </summary>
    protected IWizardPage CurrentPage
    {
      get { return tabControl.SelectedContent as IWizardPage; }
    }

    /// <summary>
    /// When true, clicks and Up/Down/Ctrl+Tab keys on tab headers are swallowed, so pages move only
    /// through commands or ShowPage.
    /// </summary>
    protected bool LockTabNavigation { get; set; }

    #endregion
    #region Events

    protected void OnCompleted(int completeCode)
    {
      if (Completed != null)
        Completed(this, completeCode);
    }

    /// <summary>
    /// By default reports completion code -1 to Completed subscribers.
    /// </summary>
    protected virtual void DoCancel()
    {
      OnCompleted(-1); //Cancel
    }

    /// <summary>
    /// Hook that ActionButton_Click runs only after the current page accepts
    /// ValidationReason.Action.
    /// </summary>
    protected virtual void DoAction()
    {
    }

    #endregion

    #region Public methods and properties

    public event WizardCompletedEventHandler Completed;

    public IServiceProvider Site
    {
      get { return site; }
    }

    public virtual string Title
    {
      get { return string.Empty; }
    }

    public string ActionName
    {
      get { return _actionName; }
      set
      {
        if (_actionName != value)
        {
          _actionName = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("ActionName"));
        }
      }
    }

    public bool IsActionEnabled
    {
      get { return _isActionEnabled; }
      set
      {
        if (_isActionEnabled != value)
        {
          _isActionEnabled = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("IsActionEnabled"));
        }
      }
    }

    public bool IsNextEnabled
    {
      get { return _isNextEnabled; }
      set
      {
        if (_isNextEnabled != value)
        {
          _isNextEnabled = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("IsNextEnabled"));
        }
      }
    }

    public string CancelText
    {
      get { return _cancelText; }
      set
      {
        if (_cancelText != value)
        {
          _cancelText = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("CancelText"));
        }
      }
    }

    public bool IsCancelEnabled
    {
      get { return _isCancelEnabled; }
      set
      {
        if (_isCancelEnabled != value)
        {
          _isCancelEnabled = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("IsCancelEnabled"));
        }
      }
    }

    public FrameworkElement MasterHeader
    {
      get { return masterHeader; }
      set
      {
        if (value != masterHeader)
        {
          masterHeader = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("MasterHeader"));
        }
      }
    }
    
    public FrameworkElement CommonHeader
    {
      get { return commonHeader; }
      set
      {
        if (value != commonHeader)
        {
          commonHeader = value;
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("CommonHeader"));
        }
      }
    }

    internal WpfSyncInvoke SyncInvoke
    {
      get { return syncInvoke; }
    }

    /// <summary>
    /// Locking disables the buttons panel, and ChangePageHandler also drops tab clicks while it is
    /// locked.
    /// </summary>
    public bool IsLocked
    {
      get { return !buttonsPanel.IsEnabled; }
    }

    public void Lock()
    {
      buttonsPanel.IsEnabled = false;
    }

    public void Unlock()
    {
      buttonsPanel.IsEnabled = true;
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// The index is the item count before adding, so the first page gets 0 and the ordinal "1.".
    /// Only the type is stored, in Tag; EnsureContent later builds it through a constructor that
    /// takes this control. FindResource throws if the tab style resource is missing.
    /// </summary>
    protected int RegisterPage(string title, string description, Type pageType)
    {
      int pageIndex = tabControl.Items.Count;

      PageViewModel model = new PageViewModel();
      model.Title = title;
      model.Description = description;
      model.Ordinal = (pageIndex + 1).ToString() + ".";
      
      TabItem item = new TabItem();
      item.Header = model;

      item.Style = (Style)FindResource("TabItemStyle");
      item.Tag = pageType;
      tabControl.Items.Add(item);

      return pageIndex;
    }

    /// <summary>
    /// A null or empty argument keeps the current text, so a title or description cannot be cleared
    /// through this method.
    /// </summary>
    protected void ChangePageText(int pageIndex, string title, string description)
    {
      if (pageIndex < 0 || pageIndex >= tabControl.Items.Count)
        throw new IndexOutOfRangeException("Invalid index of a page.");
      TabItem item = (TabItem)tabControl.Items[pageIndex];
      PageViewModel model = (PageViewModel)item.Header;

      if (!string.IsNullOrEmpty(title))
        model.Title = title;
      if (!string.IsNullOrEmpty(description))
        model.Description = description;
    }

    /// <summary>
    /// Creates the page if it does not exist yet, even when its tab has never been shown.
    /// </summary>
    protected IWizardPage GetPage(int pageIndex)
    {
      if (pageIndex < 0 || pageIndex >= tabControl.Items.Count)
        throw new IndexOutOfRangeException("Invalid index of a page.");
      TabItem item = (TabItem)tabControl.Items[pageIndex];
      return EnsureContent(item);
    }

    /// <summary>
    /// Returns true without validating when the target is already selected. Otherwise the direction
    /// comes from the indexes (selected 2 and target 0 gives GoBack) and false means the current
    /// page refused, which leaves the selection unchanged.
    /// </summary>
    protected bool ShowPage(int pageIndex)
    {
      if (pageIndex < 0 || pageIndex >= tabControl.Items.Count)
        throw new IndexOutOfRangeException("Invalid index of a page.");
      if (tabControl.SelectedIndex == pageIndex)
        return true;

      isInnerPageChanging = true;
      try
      {
        if (!HideLastPage(tabControl.SelectedIndex > pageIndex ? ValidationReason.GoBack : ValidationReason.GoNext))
          return false;

        TabItem item = (TabItem)tabControl.Items[pageIndex];
        ShowPage(item);
      }
      finally
      {
        isInnerPageChanging = false;
      }
      return true;
    }

    /// <summary>
    /// Returns -1 before any page has been shown, because IndexOf(null) finds nothing.
    /// </summary>
    protected int GetActivePageIndex()
    {
      return tabControl.Items.IndexOf(lastSelectedItem);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Returns true when there is no page to leave. The page's OnHide runs only after Validate
    /// passes, with false; CancelButton_Click passes true instead.
    /// </summary>
    private bool HideLastPage(ValidationReason reason)
    {
      if (lastSelectedItem == null)
        return true;
      IWizardPage currentPage = (IWizardPage)lastSelectedItem.Content;
      if (!currentPage.Validate(reason))
        return false;
      currentPage.OnHide(false);
      return true;
    }

    /// <summary>
    /// The content is created before the selection changes, so the page exists when it is
    /// displayed; OnShow runs after selection and before lastSelectedItem is updated.
    /// </summary>
    private void ShowPage(TabItem item)
    {
      if (item == null)
        throw new ArgumentNullException("item");
      IWizardPage page = EnsureContent(item);
      tabControl.SelectedIndex = tabControl.Items.IndexOf(item);

      page.OnShow();
      lastSelectedItem = item;
    }

    /// <summary>
    /// Each page is created once and cached in the tab's Content, so later visits reuse the same
    /// instance and keep its state.
    /// </summary>
    private IWizardPage EnsureContent(TabItem item)
    {
      if (item.Content != null)
        return (IWizardPage)item.Content;
      Type pageType = (Type)item.Tag;
      IWizardPage page = (IWizardPage)Activator.CreateInstance(pageType, this);
      item.Content = page;
      return page;
    }

    /// <summary>
    /// Ignores SelectionChanged events that bubble from nested selectors, as well as selection
    /// changes made by this code.
    /// </summary>
    private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (e.OriginalSource != tabControl || isInnerPageChanging)
        return;

      if (e.AddedItems.Count == 1)
      {
        TabItem item = e.AddedItems[0] as TabItem;
        if (item != null && item.IsSelected && item != lastSelectedItem)
        {
          // After loading, a click is undone by reselecting lastSelectedItem, and the clicked tab
          // is passed as sender to ChangePageHandler. The undo raises another SelectionChanged
          // whose added item equals lastSelectedItem, and the check above filters it out. Before
          // loading, the page is only created and WizardControl_Loaded shows it.
          if (IsLoaded)
          {
            tabControl.SelectedIndex = tabControl.Items.IndexOf(lastSelectedItem);
            SyncInvoke.BeginInvoke(new EventHandler(ChangePageHandler), new object[] { item, null });
          }
          else
            EnsureContent(item);
        }
      }
    }

    private void ChangePageHandler(object sender, EventArgs e)
    {
      if (lastSelectedItem != null)
      {
        lastSelectedItem.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = UIElement.MouseDownEvent });
        lastSelectedItem.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = UIElement.MouseUpEvent });
      }
      // While locked, the click is dropped and the undone selection stays.
      if (IsLocked)
        return;

      TabItem item = (TabItem)sender;
      if (HideLastPage(tabControl.Items.IndexOf(lastSelectedItem) > tabControl.Items.IndexOf(item) ? ValidationReason.GoBack : ValidationReason.GoNext))
      {
        isInnerPageChanging = true;
        try
        {
          ShowPage(item);
        }
        finally
        {
          isInnerPageChanging = false;
        }
      }
    }

    /// <summary>
    /// Unsubscribes so it runs once. The tab selected at load is shown without validation, because
    /// no page has been left yet.
    /// </summary>
    private void WizardControl_Loaded(object sender, RoutedEventArgs e)
    {
      this.Loaded -= new RoutedEventHandler(WizardControl_Loaded);

      TabItem item = tabControl.SelectedItem as TabItem;
      if (item != null && lastSelectedItem != item)
        ShowPage(item);
    }

    private void tabControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (LockTabNavigation && e.Source is TabItem)
        e.Handled = true;
    }

    private void tabControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (LockTabNavigation && e.Source is TabItem)
      {
        if (e.Key == Key.Up || e.Key == Key.Down ||
          (e.Key == Key.Tab && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))))
          e.Handled = true;
      }
    }

    /// <summary>
    /// With 3 pages and index 2 selected, Next is disabled; Previous only requires that the first
    /// page is not selected.
    /// </summary>
    private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (e.Command == NavigationCommands.NextPage)
      {
        e.CanExecute = IsNextEnabled && tabControl.SelectedIndex < tabControl.Items.Count - 1;
        return;
      }
      if (e.Command == NavigationCommands.PreviousPage)
      {
        e.CanExecute = tabControl.SelectedIndex > 0;
      }
    }

    /// <summary>
    /// Goes through ShowPage(int), so a page that fails validation blocks both Next and Previous.
    /// </summary>
    private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Command == NavigationCommands.NextPage)
      {
        ShowPage(tabControl.SelectedIndex + 1);
        return;
      }
      if (e.Command == NavigationCommands.PreviousPage)
      {
        ShowPage(tabControl.SelectedIndex - 1);
      }
    }

    /// <summary>
    /// Hides the current page with the cancel flag and without validating it, then runs DoCancel.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      if (lastSelectedItem != null)
      {
        IWizardPage currentPage = (IWizardPage)lastSelectedItem.Content;
        currentPage.OnHide(true);
      }
      DoCancel();
    }

    /// <summary>
    /// If the current page fails validation for the action, DoAction is skipped.
    /// </summary>
    private void ActionButton_Click(object sender, RoutedEventArgs e)
    {
      if (lastSelectedItem != null)
      {
        IWizardPage currentPage = (IWizardPage)lastSelectedItem.Content;
        if (!currentPage.Validate(ValidationReason.Action))
          return;
      }
      DoAction();
    }
    
    #endregion

    #region INotifyPropertyChanged Members
    
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
  }
}
