/*
 * Builds WPF menus from menu registrations in the data tree and keeps their items in sync with
 * command state. The main menu is read from the MainMenuPath node and kept in a list so that
 * UpdateUI can refresh it on every UI update. Context menus are built on each PopUpMenu call and
 * unhooked when they close. A submenu holds its data node as a placeholder and is built on first
 * open. Refreshing walks items from the end, copies command text and state onto each item, and
 * hides separators that have nothing visible after them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Devart.AppCore.Contracts;
using Devart.Foundation;
using Devart.Wpf.Controls;

namespace Devart.AppCore.Wpf
{
    /// <summary>
    /// Builds main and context menus from the data tree, and refreshes item state from commands on
    /// UI updates.
    /// </summary>
    internal sealed class MenuManager : IMenuManager, IUIUpdate, IDisposable
    {
        #region Constants

        /// <summary>
        /// Name of the top-level data-tree node, looked up with a null parent, that registers the
        /// main menu.
        /// </summary>
        private const string MainMenuPath = "/UI/MainMenu";

        #endregion Constants

        #region Fields

        private IServiceProvider m_serviceProvider;
        private ITracer m_tracer;
        /// <summary>
        /// Only menus passed to BuildMainMenu; context menus are not kept and are refreshed only
        /// when built or when a submenu opens.
        /// </summary>
        private List<ItemsControl> m_mainMenues;

        #endregion Fields

        #region Constructors

        internal MenuManager(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            m_serviceProvider = serviceProvider;
            // May be null; every log call below checks for a tracer and its level first.
            m_tracer = m_serviceProvider.GetService<ITracer>();
            m_mainMenues = new List<ItemsControl>();

            // Unsubscribed in Menu_UIUpdaterRequired, which also registers this manager with the
            // update service.
            UIUpdateService.Current.UpdaterRequired += new EventHandler(this.Menu_UIUpdaterRequired);
            if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                m_tracer.LogVerbose("Menu manager created.");
        }

        #endregion Constructors

        #region IMenuManager Members

        /// <summary>
        /// The context menu is built fresh on each call and torn down when it closes; a missing
        /// registration throws.
        /// </summary>
        public void PopUpMenu(string name, int x, int y)
        {
            // isDynamic and isThrow are both true, so groups get separators and a missing
            // registration throws before the menu is opened.
            ContextMenu contextMenu = new ContextMenu();
            this.BuildMenu(name, contextMenu, true, true);

            // With Absolute placement the x and y offsets are screen coordinates, not relative to
            // any element.
            contextMenu.Placement = PlacementMode.Absolute;
            contextMenu.HorizontalOffset = x;
            contextMenu.VerticalOffset = y;
            contextMenu.Closed += new RoutedEventHandler(this.ContextMenu_Closed);
            contextMenu.IsOpen = true;
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = (ContextMenu)sender;

            // The handler is removed before teardown so the closed menu keeps no delegate pointing
            // back to this manager.
            contextMenu.Closed -= new RoutedEventHandler(this.ContextMenu_Closed);
            this.DisposeMenu(contextMenu);
        }

        /// <summary>
        /// Detaches handlers and command references recursively so closed menus hold no references
        /// to this manager.
        /// </summary>
        private void DisposeMenu(ItemsControl menu)
        {
            // Separators are skipped, and so are unopened submenu placeholders, because they are
            // data nodes rather than MenuItem objects.
            foreach (object item in menu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    menuItem.SubmenuOpened -= SubMenu_Opened;
                    menuItem.Click -= OnMenuItemClick;
                    menuItem.Tag = null;
                    
                    DisposeMenu(menuItem);
                }
            }
        }

        public void Dispose()
        {
            m_tracer = null;
            m_mainMenues.Clear();
            m_mainMenues = null;
        }

        #endregion IMenuManager Members

        #region Internal Methods

        internal void BuildMainMenu(Menu mainMenu)
        {
            if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                m_tracer.LogVerbose("Main menu building stared.");

            // The menu is added before building, so UpdateUI includes it even when the
            // registration is missing and building returns early.
            m_mainMenues.Add(mainMenu);

            // isThrow is false here, so a missing main-menu registration is only logged.
            this.BuildMenu(MenuManager.MainMenuPath, mainMenu, false, false);

            if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
                m_tracer.LogVerbose("Main menu building finished.");
        }

        /// <summary>
        /// isDynamic adds separators between position groups; isThrow turns a missing or empty
        /// registration into an exception.
        /// </summary>
        internal void BuildMenu(string name, ItemsControl items, bool isDynamic, bool isThrow)
        {
            IDataTree dataTree = m_serviceProvider.GetService<IDataTree>(true);

            IDataNode menuNode;
            // An existing node with no items is treated the same as a missing one.
            if (!dataTree.TryGetNode(null, name, out menuNode) || menuNode.Items.Count == 0)
            {
                string message = string.Format("Registration of menu '{0}' is absent.", name);
                if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                    m_tracer.LogWarning(message);

                if (isThrow)
                    throw new InvalidOperationException(message);
                return;
            }

            this.BuildMenu(menuNode, items, isDynamic, isThrow);
        }

        private void BuildMenu(IDataNode menuNode, ItemsControl menu, bool isDynamic, bool isThrow)
        {
            // make a sorted list of menu items
            List<IDataItem> menuItems = SortMenuItems(menuNode);

            // Reached when every item was dropped as a duplicate or as not allowed.
            if (menuItems.Count == 0)
            {
                string message = string.Format("Registration of menu '{0}' is invalid.", menuNode.Name);
                if (m_tracer != null && m_tracer.Level >= Devart.Foundation.TraceLevel.Warning)
                    m_tracer.LogWarning(message);

                if (isThrow)
                    throw new InvalidOperationException(message);
                return;
            }

            // Starting from the first item's group means no separator comes before it. For
            // example, positions 110, 120 and 305 give groups 1, 1 and 3, so one separator is
            // placed before 305. Parse cannot fail because SortMenuItems keeps only items with a
            // valid position.
            int groupPosition = 0;
            // Groups are hundreds of "position": 150 and 199 share group 1, 210 starts group 2 and
            // gets a separator before it.
            if (isDynamic)
                groupPosition = Int32.Parse(menuItems[0].GetValueOrDefault("position", "0")) / 100;

            ICommandManager commandManager = m_serviceProvider.GetService<ICommandManager>(true);
            IStringResourceManager stringResourceManager = m_serviceProvider.GetService<IStringResourceManager>(true);

            foreach (IDataItem menuItem in menuItems)
            {
                MenuItem mi = new MenuItem();
                
                // The header of an item that has a command is not set here; UpdateMenu at the end
                // of the build fills it in from command.Text.
                string value = menuItem.GetValueOrDefault("command", string.Empty);
                ICommand command;
                if (commandManager.TryFindCommandByUID(value, out command))
                {
                    mi.Tag = command;
                    mi.Icon = GetScaleableImage(command.Icon);
                    mi.Click += new RoutedEventHandler(OnMenuItemClick);
                }
                else
                {
                    // Without a "text" value, the command value itself is used as the string
                    // resource key.
                    mi.Header = stringResourceManager.GetByKey(menuItem.GetValueOrDefault("text", value));
                    mi.Icon = GetScaleableImage(menuItem.GetValueOrDefault("icon", null));
                }

                IDataTree dataTree = m_serviceProvider.GetService<IDataTree>(true);
                IDataNode subMenuNode = GetSubMenu(dataTree, menuNode, menuItem);
                if (subMenuNode != null)
                {
                    // The data node is stored as a placeholder child so the item shows an arrow;
                    // SubMenu_Opened replaces it with real items.
                    mi.Items.Add(subMenuNode);
                    mi.SubmenuOpened += new RoutedEventHandler(SubMenu_Opened);
                }

                // add group separator if required
                if (isDynamic)
                {
                    int p = Int32.Parse(menuItem.GetValueOrDefault("position", "0")) / 100;
                    if (p > groupPosition)
                    {
                        groupPosition = p;
                        // Items are sorted by position, so the group number never decreases, and
                        // one separator goes before each new group.
                        menu.Items.Add(new Separator() { });
                    }
                }

                menu.Items.Add(mi);
            }

            // Sets header, check, enabled and visibility state right away, so a new menu never
            // shows stale or blank command items.
            UpdateMenu(menu, UIUpdateService.Current.GetCommandTarget());
        }

        private object GetScaleableImage(string imageID)
        {
            // A null or empty id gives an item with no icon; any other id gives a 16x16 image
            // resolved through the mediator.
            if (!String.IsNullOrEmpty(imageID))
                return new ScaleableImage()
                {
                    UnscaledSize = new Size(16, 16),
                    Height = 16d,
                    Width = 16d,
                    Provider = ImageProviderMediator.Instance,
                    ImageID = imageID
                };
            return null;
        }

        private bool IsMenuItemCreationAllowed(IDataItem menuItem)
        {
            // Only items named "button" or "submenu", compared case-insensitively, can become menu
            // items. They must also carry a text or a command.
            if (String.Equals(menuItem.Name, "button", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(menuItem.Name, "submenu", StringComparison.OrdinalIgnoreCase))
            {
                if (!String.IsNullOrEmpty(menuItem.GetValueOrDefault("text", null)) ||
                   !String.IsNullOrEmpty(menuItem.GetValueOrDefault("command", null)))
                {
                    string value;
                    int pos;
                    // A missing position is allowed; a present one must parse as a non-negative
                    // integer.
                    return (!menuItem.TryGetValue("position", out value) || (Int32.TryParse(value, out pos) && pos >= 0));
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the child node named by the item's id only if the item is a submenu and the node
        /// has at least one creatable item.
        /// </summary>
        private IDataNode GetSubMenu(IDataTree dataTree, IDataNode menuNode, IDataItem menuItem)
        {
            // determine presence of node with the same name
            if (menuNode.Nodes.Count > 0)
            {
                // The item's id names a child node under the current menu node, which holds the
                // submenu's items.
                string value = menuItem.GetValueOrDefault("id", string.Empty);
                if (!string.IsNullOrEmpty(value) && String.Equals(menuItem.Name, "submenu", StringComparison.OrdinalIgnoreCase))
                {
                    IDataNode node;
                    if (dataTree.TryGetNode(menuNode, value, out node))
                    {
                        foreach (IDataItem subMenuItem in node.Items)
                        {
                            if (this.IsMenuItemCreationAllowed(subMenuItem))
                                return node;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Drops items with a duplicate id (case-insensitive, first one wins) and items not
        /// allowed, then sorts by position.
        /// </summary>
        private List<IDataItem> SortMenuItems(IDataNode menuNode)
        {
            // Created only once an item with an id appears; ids are compared after lowercasing.
            List<string> menuItemsIDs = null;
            List<IDataItem> menuItems = new List<IDataItem>();
            string s;
            foreach (IDataItem menuItem in menuNode.Items)
            {
                if (menuItem.TryGetValue("id", out s) && !string.IsNullOrEmpty(s))
                {
                    if (menuItemsIDs == null)
                        menuItemsIDs = new List<string>();
                    // "Open" and "open" count as duplicates. The check runs before
                    // IsMenuItemCreationAllowed, so an item that is later rejected still claims
                    // its id.
                    s = s.ToLowerInvariant();
                    if (menuItemsIDs.Contains(s))
                    {
                        if (m_tracer != null && m_tracer.Level >= Foundation.TraceLevel.Warning)
                            m_tracer.LogWarningFormat("Menu item has duplicate id '{0}'. Type: '{1}', Owner: '{2}'.", s, menuItem.Name, menuItem.Owner);
                        continue;
                    }
                    menuItemsIDs.Add(s);
                }

                if (this.IsMenuItemCreationAllowed(menuItem))
                    menuItems.Add(menuItem);
            }
            if (menuItems.Count > 0)
            {
                // List.Sort is not stable, so items with equal positions have no guaranteed order.
                menuItems.Sort(delegate(IDataItem left, IDataItem right)
                {
                    // Positions are non-negative ints from IsMenuItemCreationAllowed, so the
                    // difference cannot overflow; unset positions sort as 0.
                    return Int32.Parse(left.GetValueOrDefault("position", "0"))
                        - Int32.Parse(right.GetValueOrDefault("position", "0"));
                });
            }
            return menuItems;
        }

        private void SubMenu_Opened(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // First open replaces the placeholder node; later opens only refresh the already built
            // items.
            IDataNode subMenuNode = menuItem.Items[0] as IDataNode;
            if (subMenuNode != null)
            {
                // The placeholder is cleared first so the built items replace it. Submenus use
                // separators and never throw, so a broken registration only logs.
                menuItem.Items.Clear();
                this.BuildMenu(subMenuNode, menuItem, true, false);
            }
            else
                this.UpdateMenu(menuItem, UIUpdateService.Current.GetCommandTarget());
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // e.Source is the item that was clicked, since Click is a routed event and sender is
            // the element whose handler runs.
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                // The Click handler is attached only when a command was found, so Tag holds that
                // command.
                ICommand command = (ICommand)menuItem.Tag;
                // With no current command target the click does nothing.
                ICommandTarget target = UIUpdateService.Current.GetCommandTarget();
                if (target != null)
                    target.ProcessCommand(command, null, null);
            }
        }

        public void UpdateUI(ICommandTarget target)
        {
            for (int i = 0; i < m_mainMenues.Count; i++)
                this.UpdateMenu(m_mainMenues[i], target);
        }

        private void UpdateMenu(ItemsControl menu, ICommandTarget target)
        {
            // The flag holds the visibility of the item most recently visited, that is, the
            // nearest item after the separator. Example: with [A, separator, B hidden, C hidden],
            // visiting C and then B leaves the flag false, so the separator collapses.
            bool atLeastOneItemVisible = false;
            // Walks from the end so each separator knows whether any visible item follows it in
            // its group; separators before hidden groups collapse.
            for (int i = menu.Items.Count - 1; i >= 0; i--)
            {
                MenuItem mi = menu.Items[i] as MenuItem;
                if (mi != null)
                {
                    this.UpdateMenuItem(mi, target);
                    atLeastOneItemVisible = (mi.Visibility == Visibility.Visible);
                }

                Separator separator = menu.Items[i] as Separator;
                if (separator != null)
                {
                    if (atLeastOneItemVisible)
                    {
                        separator.Visibility = Visibility.Visible;
                        // The flag is reset so an earlier separator needs a visible item of its
                        // own group, and two separators in a row never both show.
                        atLeastOneItemVisible = false;
                    }
                    else
                    {
                        separator.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void UpdateMenuItem(MenuItem menuItem, ICommandTarget target)
        {
            // Items without a command, such as plain submenus, keep their static header and state.
            ICommand command = menuItem.Tag as ICommand;
            if (command != null)
            {
                // A Command of this type refreshes its own state before the target gets a chance
                // to update it.
                Command wpfCommand = command as Command;
                if (wpfCommand != null)
                    wpfCommand.Refresh();

                // The target may change Text, Checked, Enabled or Visible, so those values are
                // read only after this call.
                if (target != null)
                    target.UpdateCommand(command, null, null);

                menuItem.Header = command.Text;
                menuItem.IsChecked = command.Checked;
                menuItem.IsEnabled = command.Enabled;

                if (command.Visible)
                    menuItem.Visibility = Visibility.Visible;
                else
                    menuItem.Visibility = Visibility.Collapsed;
            }
        }

        #endregion Internal Methods

        #region IUIUpdate Members

        /// <summary>
        /// Runs once: the handler removes itself on the first UpdaterRequired.
        /// </summary>
        private void Menu_UIUpdaterRequired(object sender, EventArgs e)
        {
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler added in the constructor.
            UIUpdateService.Current.UpdaterRequired -= new EventHandler(this.Menu_UIUpdaterRequired);
            // Registers this manager with the update service as its IUIUpdate.
            UIUpdateService.Current.AddUIUpdate(this);
        }

        #endregion IUIUpdate Members
    }
}
