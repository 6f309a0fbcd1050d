/*
 * Builds WPF toolbars from registration data under /UI/Toolbars and keeps their buttons in step
 * with command state. Init reads the toolbar list, validates each entry, and turns the child node
 * for each unique id into a ToolBar whose buttons, sorted by position, are split into groups by
 * separators; dropdown and split buttons get a context menu from the menu manager. A button bound
 * to a command keeps it in Tag, and clicks route it through the shared command target from
 * UIUpdateService. Every built toolbar goes into a list that UpdateUI walks on each update tick.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Devart.AppCore;
using Devart.AppCore.Contracts;
using Devart.Foundation;
using Devart.Wpf.Controls;

namespace Devart.AppCore.Wpf
{
  internal sealed class ToolbarManager : IToolbarManager, IUIUpdate, IDisposable
  {
    internal ToolbarManager(IServiceProvider serviceProvider)
    {
      if (serviceProvider == null)
        throw new ArgumentNullException("serviceProvider");
      m_serviceProvider = serviceProvider;
      m_tracer = ServiceProviderExtensions.GetService<ITracer>(serviceProvider);
      m_toolbars = new List<System.Windows.Controls.ToolBar>();
      // Joining the UI update list waits for UpdaterRequired. The handler unsubscribes and then
      // adds this manager, so it registers only once.
      UIUpdateService.Current.UpdaterRequired += new EventHandler(this.Toolbar_UIUpdaterRequired);

      if (m_tracer != null)
      {
        if (m_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
          m_tracer.LogVerbose("Toolbar manager created.");
      }
    }

    /// <summary>
    /// Gets a reference to the data tree service.
    /// </summary>
    private IDataTree Tree
    {
      // Resolved on first use, with the required flag set, and cached in m_tree afterwards. The
      // other service properties below work the same way.
      get
      {
        if (m_tree == null)
          m_tree = ServiceProviderExtensions.GetService<IDataTree>(m_serviceProvider, true);
        return m_tree;
      }
    }

    /// <summary>
    /// Gets a reference to the command manager service.
    /// </summary>
    private ICommandManager Commands
    {
      get
      {
        if (m_commands == null)
          m_commands = ServiceProviderExtensions.GetService<ICommandManager>(m_serviceProvider, true);
        return m_commands;
      }
    }

    /// <summary>
    /// Gets a reference to the resource manager service.
    /// </summary>
    private IStringResourceManager SR
    {
      get
      {
        if (m_resources == null)
          m_resources = ServiceProviderExtensions.GetService<IStringResourceManager>(m_serviceProvider, true);
        return m_resources;
      }
    }

    /// <summary>
    /// Gets a reference to the menu manager service.
    /// </summary>
    private MenuManager Menus
    {
      get
      {
        if (m_menus == null)
          m_menus = (MenuManager)ServiceProviderExtensions.GetService<IMenuManager>(m_serviceProvider, true);
        return m_menus;
      }
    }

    #region IDisposable Members

    /// <summary>
    /// Only references are dropped here. Toolbars already added to a ToolBarTray stay in it.
    /// </summary>
    public void Dispose()
    {
      m_tracer = null;
      m_tree = null;
      m_commands = null;
      m_resources = null;
      m_menus = null;
      m_toolbars.Clear();
      m_toolbars = null;
    }

    #endregion

    /// <summary>
    /// Each valid item under the toolbars node names a child node by its id. That node is built
    /// into a ToolBar and placed at the item's band and band index.
    /// </summary>
    internal void Init(System.Windows.Controls.ToolBarTray toolbarTray)
    {
      if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
        m_tracer.LogVerbose("Toolbars building stared.");
      IDataNode toolbars;
      // A missing or empty registration is logged, and the tray is left without toolbars.
      if (!this.Tree.TryGetNode(null, ri_ToolbarsPath, out toolbars) || toolbars.Items.Count == 0)
      {
        if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Error)
          m_tracer.LogVerboseFormat("Registration of toolbars '{0}' is absent.", ri_ToolbarsPath);
        return;
      }
      // Ids are lowercased before this check, so "Standard" and "standard" collide. The first one
      // wins, and later ones are logged and skipped.
      List<string> processed = new List<string>(toolbars.Items.Count);
      string defaultID, defaultText;
      int defaultBand, defaultBandIndex;
      foreach (IDataItem item in toolbars.Items)
      {
        // This fails only when the id is missing or empty. A missing text or a bad band is logged,
        // and the item is still used.
        if (!this.CheckToolbarItem(item, out defaultID, out defaultText, out defaultBand, out defaultBandIndex))
          continue;
        defaultID = defaultID.ToLowerInvariant();
        if (processed.Contains(defaultID))
        {
          if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Error)
            m_tracer.LogVerboseFormat("Toolbar item has duplicate id '{0}'. Owner: '{1}'.",
              defaultID, item.Owner);
          continue;
        }
        else
        {
          processed.Add(defaultID);
          IDataNode toolbar;
          // The child node is looked up by the lowercased id.
          if (!this.Tree.TryGetNode(toolbars, defaultID, out toolbar))
          {
            if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Error)
              m_tracer.LogVerboseFormat("Toolbar node '{0}' is missing", defaultID);
            continue;
          }
          System.Windows.Controls.ToolBar control = this.CreateToolbar(toolbar);
          // A null control means the node had no valid buttons, so nothing is added to the tray.
          if (control != null)
          {
            control.Band = defaultBand;
            control.BandIndex = defaultBandIndex;
            toolbarTray.ToolBars.Add(control);
            m_toolbars.Add(control);
            // Button state is refreshed at once instead of waiting for the first timer tick.
            // Before UIUpdateService.Init the target is null, and state comes from the commands
            // alone.
            this.HandleToolbarCommands(control, UIUpdateService.Current.GetCommandTarget());
          }
        }
      }
      if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
        m_tracer.LogVerbose("Toolbars building finished.");
    }

    /// <summary>
    /// Gets access to a toolbar for the specified URI.
    /// </summary>
    /// <param name="uri">The URI to retrieve.</param>
    internal bool FindToolbar(string uri, out System.Windows.Controls.ToolBar toolbar)
    {
      // The result is true whenever the node exists, even if no toolbar could be built from it, so
      // callers must also check toolbar for null.
      toolbar = null;
      IDataNode toolbarNode;
      if (!this.Tree.TryGetNode(null, uri, out toolbarNode))
        return false;
      toolbar = this.CreateToolbar(toolbarNode);
      // Each call builds a new toolbar and tracks it, so it also receives periodic state updates.
      if (toolbar != null)
        m_toolbars.Add(toolbar);
      return true;
    }

    private System.Windows.Controls.ToolBar CreateToolbar(IDataNode node)
    {
      List<IDataItem> items = this.GetToolbarItems(node);
      if (items.Count == 0)
      {
        if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Error)
          m_tracer.LogVerboseFormat("Registration of toolbar '{0}' is invalid.", node.Path);
        return null;
      }
      System.Windows.Controls.ToolBar control = new System.Windows.Controls.ToolBar();
      // Positions are split into groups of one hundred. For positions 100, 150, 210 and 450 the
      // groups are 1, 1, 2 and 4, so one separator goes before 210 and one before 450. Because the
      // items are sorted, the group never decreases. The earlier validation makes int.Parse safe
      // here.
      int separatorGroup = int.Parse(items[0].GetValueOrDefault("position", "0")) / 100;
      foreach (IDataItem item in items)
      {
        int group = int.Parse(item.GetValueOrDefault("position", "0")) / 100;
        if (group > separatorGroup)
        {
          separatorGroup = group;
          //No need to store separators because even if some item is not visible
          //we should not render a separator in duplicate because it'll look awkward
          control.Items.Add(new System.Windows.Controls.Separator());
        }
        control.Items.Add(this.CreateToolbarNode(item, node));
      }
      return control;
    }

    private bool CheckToolbarItem(IDataItem item, out string id, out string textString, out int band, out int bandIndex)
    {
      // Out values start empty or zero, so a failed lookup leaves defined results.
      id = textString = string.Empty;
      band = bandIndex = 0;
      if (!item.TryGetValue("id", out id) || string.IsNullOrEmpty(id))
      {
        if ((m_tracer != null) && (m_tracer.Level >= Devart.Foundation.TraceLevel.Error))
          m_tracer.LogVerboseFormat("Invalid toolbar item (owner '{0}'): 'id' attribute is missing or empty.",
            item.Owner);
        return false;
      }
      // A missing text is only logged and does not reject the item.
      if (!item.TryGetValue("text", out textString) || string.IsNullOrEmpty(textString))
        if ((m_tracer != null) && (m_tracer.Level >= Devart.Foundation.TraceLevel.Error))
          m_tracer.LogVerboseFormat("Invalid toolbar item (owner '{0}'): 'text' attribute is missing or empty.",
            item.Owner);
      string value;
      if (item.TryGetValue("band", out value))
      {
        // A failed TryParse leaves band at 0. A negative value such as "-2" is clamped to 0 and
        // logged.
        if (!int.TryParse(value, out band))
        {
          if ((m_tracer != null) && (m_tracer.Level >= Devart.Foundation.TraceLevel.Error))
            m_tracer.LogVerboseFormat("Invalid toolbar item (owner '{0}'): 'band' attribute is invalid.",
              item.Owner);
        }
        else if (band < 0)
        {
          band = 0;
          if ((m_tracer != null) && (m_tracer.Level >= Devart.Foundation.TraceLevel.Error))
            m_tracer.LogVerboseFormat("Invalid toolbar item (owner '{0}'): 'band' attribute must be a non negative value.",
              item.Owner);
        }
      }
      if (item.TryGetValue("bandindex", out value))
      {
        // The same rules as for band apply: an unparsable value gives 0, and a negative value is
        // clamped to 0.
        if (!int.TryParse(value, out bandIndex))
        {
          if ((m_tracer != null) && (m_tracer.Level >= Devart.Foundation.TraceLevel.Error))
            m_tracer.LogVerboseFormat("Invalid toolbar item (owner '{0}'): 'bandindex' attribute is invalid.",
              item.Owner);
        }
        else if (bandIndex < 0)
        {
          bandIndex = 0;
          if ((m_tracer != null) && (m_tracer.Level >= Devart.Foundation.TraceLevel.Error))
            m_tracer.LogVerboseFormat("Invalid toolbar item (owner '{0}'): 'bandIndex' attribute must be a non negative value.",
              item.Owner);
        }
      }
      return true;
    }

    private bool CheckToolbarButton(IDataItem item)
    {
      // Element names are matched case-insensitively against the three supported kinds. Any other
      // element is dropped silently by GetToolbarItems.
      switch (item.Name.ToLowerInvariant())
      {
        case ri_Button:
        case ri_SplitButton:
        case ri_DropDownButton:
          return this.CheckVisibleItem(item) && this.CheckTextItem(item);
        default:
          return false;
      }
    }

    private bool CheckVisibleItem(IDataItem item)
    {
      // A position, if present, must be a non-negative integer, and visible and enabled must parse
      // as booleans. This guarantees that the later int.Parse and bool.Parse calls in
      // CreateToolbar, ItemSortComparison and ConfigureToolbarButton do not throw. An absent
      // attribute passes.
      string svalue;
      if (item.TryGetValue("position", out svalue))
      {
        int uivalue;
        if (!int.TryParse(svalue, out uivalue) || (uivalue < 0))
          return false;
      }
      bool bvalue;
      if (item.TryGetValue("visible", out svalue) && !bool.TryParse(svalue, out bvalue))
        return false;
      if (item.TryGetValue("enabled", out svalue) && !bool.TryParse(svalue, out bvalue))
        return false;
      return true;
    }

    private bool CheckTextItem(IDataItem item)
    {
      //one of these values must be present - app can work without any, but there's totally no point
      //in displaying toolbar buttons that have no text, no command and no icons
      if (string.IsNullOrEmpty(item.GetValueOrDefault("text", (string)null)) && 
        string.IsNullOrEmpty(item.GetValueOrDefault("command", (string)null)) &&
        string.IsNullOrEmpty(item.GetValueOrDefault("icon", (string)null)))
          return false;
      // showicon and showtext are checked for the same reason, since ConfigureToolbarButton parses
      // them with bool.Parse.
      string svalue;
      bool bvalue;
      if (item.TryGetValue("showicon", out svalue) && !bool.TryParse(svalue, out bvalue))
        return false;
      if (item.TryGetValue("showtext", out svalue) && !bool.TryParse(svalue, out bvalue))
        return false;
      return true;
    }

    private static int ItemSortComparison(IDataItem item1, IDataItem item2)
    {
      // Both positions are validated non-negative integers, or 0 when absent, so the subtraction
      // cannot overflow. List.Sort is not stable, so items with equal positions may come out in
      // any order.
      return int.Parse(item1.GetValueOrDefault("position", "0")) -
        int.Parse(item2.GetValueOrDefault("position", "0"));
    }

    private System.Collections.Generic.List<IDataItem> GetToolbarItems(IDataNode node)
    {
      System.Collections.Generic.List<IDataItem> result = new System.Collections.Generic.List<IDataItem>();
      //Collect items we know how to handle
      foreach (IDataItem item in node.Items)
      {
        // Only buttons that pass CheckToolbarButton are kept. An empty result makes CreateToolbar
        // log the node and return null.
        if (this.CheckToolbarButton(item))
          result.Add(item);
      }
      //Sort toolbar items by their position
      if (result.Count > 0)
        result.Sort(ItemSortComparison);
      return result;
    }

    private System.Windows.UIElement CreateToolbarNode(IDataItem item, IDataNode owner)
    {
      switch (item.Name.ToLowerInvariant())
      {
        case ri_Button:
          return this.CreateToolbarButton(item);
        case ri_DropDownButton:
          return this.CreateToolbarDropDownButton(item, owner);
        case ri_SplitButton:
          return this.CreateToolbarSplitButton(item, owner);
        default:
          // Unreachable for items coming from GetToolbarItems, which has already filtered on the
          // same three names.
          throw new NotSupportedException(string.Format("Unkwnown toolbar item type '{0}'", item.Name));
      }
    }

    private ToolbarButton CreateToolbarButton(IDataItem item)
    {
      ToolbarButton result = new ToolbarButton();
      this.ConfigureToolbarButton(result, item);
      // Tag is set only when the command id resolved. Buttons without a command get no click
      // handler and do nothing when clicked.
      if (result.Tag != null)
        result.Click += Item_Clicked;
      return result;
    }

    private ToolbarButton CreateToolbarDropDownButton(IDataItem item, IDataNode owner)
    {
      ToolbarDropDownButton result = new ToolbarDropDownButton();
      this.ConfigureToolbarButton(result, item);
      // A dropdown button gets no click handler; pressing it opens its menu.
      result.DropDownMenu = this.GetMenu(item, owner);
      return result;
    }

    private ToolbarButton CreateToolbarSplitButton(IDataItem item, IDataNode owner)
    {
      ToolbarSplitButton result = new ToolbarSplitButton();
      this.ConfigureToolbarButton(result, item);
      result.DropDownMenu = this.GetMenu(item, owner);
      if (result.Tag != null)
        result.Click += Item_Clicked;
      return result;
    }

    private ContextMenu GetMenu(IDataItem item, IDataNode owner)
    {
      string id;
      // The menu node is found by the item's own id. Without an id the result is null, and the
      // button gets no menu.
      if (!item.TryGetValue("id", out id) || string.IsNullOrEmpty(id))
      {
        if ((m_tracer != null) && (m_tracer.Level >= Devart.Foundation.TraceLevel.Error))
          m_tracer.LogVerboseFormat("Invalid data item (owner '{0}', type '{1}'): 'id' attribute is missing or empty.",
            item.Owner, item.Name);
        return null;
      }
      ContextMenu result = new ContextMenu();
      // The menu path is the owner node's path plus the id. For example, "/UI/Toolbars/standard"
      // and "open" give "/UI/Toolbars/standard/open".
      this.Menus.BuildMenu(owner.Path + "/" + id, result, true, false);
      return result;
    }

    private void ConfigureToolbarButton(ToolbarButton button, IDataItem item)
    {
      //properly configure button state
      button.IsEnabled =  bool.Parse(item.GetValueOrDefault("enabled", "true"));
      // If absent, the attributes default to enabled, visible, icon shown and text hidden.
      if (!bool.Parse(item.GetValueOrDefault("visible", "true")))
        button.Visibility = System.Windows.Visibility.Collapsed;
      button.ShowIcon = bool.Parse(item.GetValueOrDefault("showicon", "true"));
      button.ShowText = bool.Parse(item.GetValueOrDefault("showtext", "false"));
      //properly configure button content
      string IDString = item.GetValueOrDefault("command", string.Empty);
      ICommand command;
      // When the command id resolves, the command's icon, text and hint override the item's own
      // attributes. The command is kept in Tag for clicks and later state updates.
      if (this.Commands.TryFindCommandByUID(IDString, out command))
      {
        button.Tag = command;
        button.Icon = this.GetScaleableImage(command.Icon);
        button.Text = this.SR.GetByKey(command.Text);
        button.ToolTip = this.SR.GetByKey(command.Hint);
      }
      else
      {
        button.Icon = this.GetScaleableImage(item.GetValueOrDefault("icon", (string)null));
        button.Text = this.SR.GetByKey(item.GetValueOrDefault("text", (string)null));
        button.ToolTip = this.SR.GetByKey(item.GetValueOrDefault("hint", (string)null));
      }
      // Tooltips stay visible on disabled buttons.
      ToolTipService.SetShowOnDisabled(button, true);
    }

    /// <summary>
    /// The icon is always a fixed 16 by 16 image. A null or empty name gives no icon.
    /// </summary>
    private object GetScaleableImage(string controlName)
    {
      if (!string.IsNullOrEmpty(controlName))
      {
        return new global::Devart.Wpf.Controls.ScaleableImage()
        {
          UnscaledSize = new Size(16D, 16D),
          Height = 16D,
          Width = 16D,
          Provider = ImageProviderMediator.Instance,
          ImageID = controlName
        };
      }
      return null;
    }

    /// <summary>
    /// Handles the Item_Click event.
    /// </summary>
    private void Item_Clicked(object sender, RoutedEventArgs e)
    {
      // The Tag cast is safe, because this handler is attached only to buttons whose Tag holds a
      // command. Before UIUpdateService.Init the target is null, and the click is ignored.
      ToolbarButton button = e.Source as ToolbarButton;
      if (button != null)
      {
        ICommand command = (ICommand)button.Tag;
        ICommandTarget target = UIUpdateService.Current.GetCommandTarget();
        if (target != null)
          target.ProcessCommand(command, null, null);
      }
    }

    /// <summary>
    /// Performs an user-interface update.
    /// </summary>
    /// <param name="target">The target of the update.</param>
    public void UpdateUI(ICommandTarget target)
    {
      // UIUpdateService calls this on each timer tick with the shared command target. It covers
      // every toolbar built by Init or FindToolbar.
      for (int i = 0; i < m_toolbars.Count; i++)
        this.HandleToolbarCommands(m_toolbars[i], target);
    }

    private void HandleToolbarCommands(System.Windows.Controls.ToolBar toolbar, ICommandTarget target)
    {
      // Only ToolbarButton items are handled; separators are skipped.
      for (int i = toolbar.Items.Count - 1; i >= 0; i--)
      {
        ToolbarButton control = toolbar.Items[i] as ToolbarButton;
        if (control != null)
          this.HandleButtonCommands(control, target);
      }
    }

    private void HandleButtonCommands(ToolbarButton button, ICommandTarget target)
    {
      // Buttons without a command keep the state set by ConfigureToolbarButton.
      ICommand command = button.Tag as ICommand;
      if (command != null)
      {
        Command SyncCommand = command as Command;
        // A Command instance refreshes itself first. The target then gets a chance to change the
        // state through its filters and window adapters.
        if (SyncCommand != null)
          SyncCommand.Refresh();
        if (target != null)
          target.UpdateCommand(command, null, null);
        // The command's current values replace the button's, including the enabled flag read from
        // registration.
        button.Text = this.SR.GetByKey(command.Text);
        button.ToolTip = this.SR.GetByKey(command.Hint);
        button.IsChecked = command.Checked;
        button.IsEnabled = command.Enabled;
      }
    }

    private void Toolbar_UIUpdaterRequired(object sender, EventArgs e)
    {
      // Unsubscribing first keeps this manager from being added again if the event is raised
      // later.
      UIUpdateService.Current.UpdaterRequired -= this.Toolbar_UIUpdaterRequired;
      UIUpdateService.Current.AddUIUpdate(this);
    }

    /// <summary>
    /// Every toolbar built so far, refreshed on each UpdateUI.
    /// </summary>
    private List<System.Windows.Controls.ToolBar> m_toolbars;

    private IServiceProvider m_serviceProvider;
    private ITracer m_tracer;

    #region Data registration constants

    /// <summary>
    /// Element names are compared after lowercasing, so these constants are all lowercase.
    /// </summary>
    private const string ri_ToolbarsPath = "/UI/Toolbars";
    private const string ri_Button = "button";
    private const string ri_DropDownButton = "dropdownbutton";
    private const string ri_SplitButton = "splitbutton";
    #endregion

    #region Dynamic objects
    /// <summary>
    /// Filled lazily by the matching private properties.
    /// </summary>
    private IDataTree m_tree;
    private ICommandManager m_commands;
    private IStringResourceManager m_resources;
    private MenuManager m_menus;
    #endregion
  }
}
