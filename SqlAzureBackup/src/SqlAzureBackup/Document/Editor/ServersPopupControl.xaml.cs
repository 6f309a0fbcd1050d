/*
 * Builds the drop-down list of SQL Server names for a combo box: up to eight recent non-Azure
 * connections first, then the local and network instances known to the shared server locator. The
 * list is first filled when SetSite supplies the service provider, and it is rebuilt each time the
 * locator reports that a refresh has completed. A refresh start only updates the refreshing hint
 * and the Refresh button. Locator events reach the control through a mediator that holds the
 * control weakly, so the singleton locator does not keep a discarded popup alive. Picking an item
 * writes its name and the item into the owning combo box and closes the drop-down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Data.SqlClient;

using Devart.AppCore;
using Devart.AppCore.Wpf;
using Devart.DataCompare.SQLServer;
using Devart.DataCompareSql.Document.Editor;
using Devart.SQLServer;

namespace Devart.SqlAzureBackup.Document.Editor
{
	public partial class ServersPopupControl : UserControl, IComboPopupControl
	{
		#region Fields

		/// <summary>
		/// Set by SetSite and used only to read the recent-connections list.
		/// </summary>
		private IServiceProvider serviceProvider;
		private ComboBox owner;
		/// <summary>
		/// Exposed through Servers. This same instance is handed to ServerItem.Copy on every refill
		/// and is never replaced.
		/// </summary>
		private ObservableCollection<ServerItem> serverItems;

		#endregion

		#region Constructors

		public ServersPopupControl()
		{
			serverItems = new ObservableCollection<ServerItem>();
			// The handlers only queue work with BeginInvoke, and SynchronizeControlsState checks
			// lblRefreshingHint for null, so an event that arrives around InitializeComponent does
			// not touch missing controls.
			ServerInstanceLocator.Instance.RefreshStarted += new EventHandlerMediator(new EventHandler(serverBrowser_RemoteServersRefreshStarted), new EventHandlerMediator.UnsubscribeProcedure(UnsubscribeServersRefreshing)).Delegate;
			ServerInstanceLocator.Instance.RefreshCompleted += new EventHandlerMediator(new EventHandler(serverBrowser_RemoteServersRefreshCompleted), new EventHandlerMediator.UnsubscribeProcedure(UnsubscribeServersRefreshed)).Delegate;

			InitializeComponent();
		}

		#endregion

		#region Methods


		/// <summary>
		/// The first fill happens here rather than in the constructor, because the recent list
		/// needs the service provider.
		/// </summary>
		internal void SetSite(IServiceProvider site)
		{
			serviceProvider = site;
			RefillServerItems();
		}

		/// <summary>
		/// Given to the mediator and static so that it captures no control. It removes the
		/// mediator's own delegate once the popup has been collected.
		/// </summary>
		private static void UnsubscribeServersRefreshing(EventHandler handler)
		{
			ServerInstanceLocator.Instance.RefreshStarted -= handler;
		}

		private static void UnsubscribeServersRefreshed(EventHandler handler)
		{
			ServerInstanceLocator.Instance.RefreshCompleted -= handler;
		}

		#endregion

		#region Properties

		public ObservableCollection<ServerItem> Servers
		{
			get { return serverItems; }
		}

		public ComboBox Owner
		{
			get { return owner; }
			set
			{
				if (owner != value)
				{
					owner = value;
				}
			}
		}

		#endregion

		#region IComboPopupControl Members

		/// <summary>
		/// Only the hint and the button are resynced here. The items come from serverItems, not
		/// from the owner's source.
		/// </summary>
		public void OnItemsSourceChanged()
		{
			SynchronizeControlsState();
		}

		#endregion // IComboPopupControl Members

		#region Implementation

		private void RefillServerItems()
		{
			List<ServerItem> newItems = new List<ServerItem>();

			IList<string> recentConnections = RecentConnections.GetList(serviceProvider, RecentConnections.SqlServerConnectionsMRU);
			int recentConnectionsCount = recentConnections.Count;
			// remaining drops by one for every entry examined, including skipped Azure entries and
			// entries that throw. For example, if 3 of the first 8 recent entries are Azure hosts,
			// only 5 are added, even when there are 10 entries in total.
			for (int remaining = 8, i = 0; i < recentConnectionsCount && remaining > 0; i++, remaining--)
			{
				try
				{
					string connectionString = recentConnections[i];
					// A malformed connection string throws here, and the empty catch below just
					// skips that entry.
					SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
					string server = connectionStringBuilder.DataSource;
					// Servers under the Azure host suffix (matched ignoring case) are left out of
					// this list.
					if (server.EndsWith(RecentConnections.AzureHost, StringComparison.OrdinalIgnoreCase))
						continue;
					// Recent entries carry true and their connection string. Discovered instances
					// get false and null.
					newItems.Add(new ServerItem(server, true, connectionString));
				}
				catch
				{ }
			}

			foreach (string server in ServerInstanceLocator.Instance.LocalInstances)
				newItems.Add(new ServerItem(server, false, null));
			foreach (string server in ServerInstanceLocator.Instance.NetworkInstances)
				newItems.Add(new ServerItem(server, false, null));

			ServerItem.Copy(newItems, serverItems);

			SynchronizeControlsState();
		}

		private void SynchronizeControlsState()
		{
			if (lblRefreshingHint != null)
			{
				// Hidden rather than Collapsed keeps the hint's layout space, so the list does not
				// shift while a refresh runs.
				lblRefreshingHint.Visibility = ServerInstanceLocator.Instance.IsRefreshing? Visibility.Visible: Visibility.Hidden;
				btnRefresh.IsEnabled = !ServerInstanceLocator.Instance.IsRefreshing;
			}
		}

		private void serverBrowser_RemoteServersRefreshStarted(object sender, EventArgs e)
		{
			// BeginInvoke moves the work onto this control's UI thread asynchronously, whatever
			// thread raised the event.
			Dispatcher.BeginInvoke(new Action(SynchronizeControlsState));
		}

		private void serverBrowser_RemoteServersRefreshCompleted(object sender, EventArgs e)
		{
			// A full rebuild shows the newly found instances, and RefillServerItems also resyncs
			// the hint and the button.
			Dispatcher.BeginInvoke(new Action(RefillServerItems));
		}

		private void lwServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListView lw = (ListView)sender;
			if (lw.SelectedItem != null)
			{
				ServerItem item = (ServerItem)lw.SelectedItem;
				// Clearing the selection lets the same server be picked again later, since
				// SelectionChanged fires only when the selection changes.
				lw.SelectedItem = null;

				owner.IsDropDownOpen = false;
				owner.Text = item.Name;
				owner.SelectedItem = item;
			}
		}

		#endregion

		#region XAML Handlers

		/// <summary>
		/// The hint appears right away; the items change later, when RefreshCompleted triggers
		/// RefillServerItems.
		/// </summary>
		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			ServerInstanceLocator.Instance.Refresh();
			SynchronizeControlsState();
			lwServers.Focus();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.owner.IsDropDownOpen = false;
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Wraps an EventHandler so that only its target is held weakly, through a WeakReference.
		/// The event keeps the mediator alive, while the control can still be collected. On the
		/// first event after collection, the mediator unsubscribes itself through the given
		/// procedure.
		/// </summary>
		private sealed class EventHandlerMediator
		{
			private EventHandler _delegate;
			private WeakReference target;
			private MethodInfo method;

			private UnsubscribeProcedure procedure;

			private object[] parameters;

			public EventHandlerMediator(EventHandler @delegate, UnsubscribeProcedure procedure)
			{
				if (@delegate == null) throw new ArgumentNullException("@delegate");
				if (procedure == null) throw new ArgumentNullException("procedure");

				target = new WeakReference(@delegate.Target);
				method = @delegate.Method;
				_delegate = new EventHandler(OnEvent);
				this.procedure = procedure;

				// This argument array is reused for every reflective call.
				parameters = new object[2];
			}

			public EventHandler Delegate { get { return _delegate; } }

			private void OnEvent(object sender, EventArgs e)
			{
				object localTarget = null;
				if (target.IsAlive)
				{
					try
					{
						localTarget = target.Target;
					}
					catch
					{ }
				}

				// A null target means the control is gone, so the mediator's own delegate is
				// passed to the unsubscribe procedure.
				if (localTarget == null)
					procedure(_delegate);
				else
				{
					parameters[0] = sender;
					parameters[1] = e;
					// MethodInfo.Invoke wraps any exception from the handler in a
					// TargetInvocationException.
					method.Invoke(localTarget, parameters);
				}
			}

			public delegate void UnsubscribeProcedure(EventHandler @delegate);
		}

		/// <summary>
		/// Routed event arguments that carry the name of the chosen server.
		/// </summary>
		public sealed class ServerSelectedEventArgs : RoutedEventArgs
		{
			public ServerSelectedEventArgs(string serverName, RoutedEvent routedEvent)
				: base(routedEvent)
			{
				ServerName = serverName;
			}

			public string ServerName { get; private set; }
		}

		#endregion
	}
}
