/*
 * A drop-down panel for a ComboBox that lists the databases of the connection the combo's
 * ItemsSource is bound to. When the drop-down opens with a new connection, or with an empty list,
 * a background AsyncTask connects, reads the databases and finishes. The result is merged into the
 * connection model's Databases on the UI thread. The refreshTask field is shared between the UI
 * thread and the task's completion callback, and syncObj guards clearing it. thisConnectionString
 * records which connection the current list belongs to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Devart.Parallel;
using Devart.AppCore.Contracts;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DataCompare.SQLServer;
using Devart.DataCompareSql.Document.Editor;

namespace Devart.SqlAzureBackup.Document.Editor
{
	public partial class DatabasesPopupControl : UserControl, IComboPopupControl
	{
    	private ComboBox owner;
		/// <summary>
		/// Non-null while a refresh is running. It is cleared either by CancelTask or by the
		/// completion handler.
		/// </summary>
		private AsyncTask refreshTask;
		private object syncObj = new object();
		/// <summary>
		/// The connection string, without a database, that the shown list was loaded for. When it
		/// differs from the current one, the next drop-down open starts a reload.
		/// </summary>
		private string thisConnectionString;
		private IServiceProvider serviceProvider;

		public DatabasesPopupControl()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Without a site, clicking the error icon does nothing.
		/// </summary>
		internal void SetSite(IServiceProvider site)
		{
			this.serviceProvider = site;
		}

		/// <summary>
		/// The old combo is unsubscribed before the new one is subscribed. The list view shares the
		/// owner's ItemsSource, so both show the same collection.
		/// </summary>
		public ComboBox Owner
		{
			get { return this.owner; }
			set
			{
				if (this.owner != value)
				{
					if (this.owner != null)
					{
						this.owner.DropDownOpened -= owner_DropDownOpened;
						this.lwDatabases.ItemsSource = null;
					}
					this.owner = value;
					if (this.owner != null)
					{
						this.owner.DropDownOpened += owner_DropDownOpened;
						this.lwDatabases.ItemsSource = this.owner.ItemsSource;
					}
				}
			}
		}

		/// <summary>
		/// Requires an Owner. Any running refresh is cancelled, and the current connection string
		/// is recorded, so the next drop-down open reloads only if the connection changes.
		/// </summary>
		public void OnItemsSourceChanged()
		{
		    CancelTask();
			this.lwDatabases.ItemsSource = this.owner.ItemsSource;
			this.thisConnectionString = this.ConnectionModel.GetConnectionString(false);
			SynchronizeControlsState();
		}
		
		/// <summary> Gets the ConnectionModel to which the owner is bound.
		/// </summary>
		private ConnectionViewModel ConnectionModel
		{
			// The owner's ItemsSource must be set through a binding whose data item is a
			// ConnectionViewModel. Otherwise be is null or the cast throws.
			get
			{
				var be = System.Windows.Data.BindingOperations.GetBindingExpression(this.owner, ItemsControl.ItemsSourceProperty);
				return (ConnectionViewModel)be.DataItem;
			}
		}

		private void SynchronizeControlsState()
		{
            if (this.lblHint != null)
            {
                // While refreshing, the button is disabled so a second task cannot start over the
                // first. When idle, the hint uses Hidden rather than Collapsed, so it keeps its
                // layout space.
                bool isRefreshing = refreshTask != null;
                if (isRefreshing)
                {
                    lblHint.Text = EditorStrings.RefreshingDatabases;
                    lblHint.Visibility = Visibility.Visible;
                    errorIcon.Visibility = Visibility.Collapsed;
                    btnRefresh.IsEnabled = false;
                }
                else
                {
                    lblHint.Visibility = Visibility.Hidden;
                    errorIcon.Visibility = Visibility.Collapsed;
                    btnRefresh.IsEnabled = true;
                }
            }
        }
		
		/// <summary> Cancels the refresh databases task (if any).
		/// </summary>
		private void CancelTask()
		{
		    // The outer check skips the lock when nothing is running. The inner check repeats it
		    // because the completion handler may have cleared the field in the meantime. The
		    // handler is removed first so that a cancelled task never reaches
		    // refreshTask_Completed.
		    if (refreshTask != null)
		    {
		        lock (syncObj)
		        {
		            if (refreshTask != null)
		            {
                        refreshTask.RemoveCompletedHandler(refreshTask_Completed);	// That’s for memory optimization
		                refreshTask.Cancel();
		                refreshTask = null;
		            }
		        }
		    }
		}

		/// <summary>
		/// This is the task body. Items[0] holds the connection string set in Refresh_Click. The
		/// data source is disposed after the list is read, and OnTaskCompleted casts the returned
		/// list to IList&lt;SqlDatabase&gt;.
		/// </summary>
		private object RefreshDatabasesRoutine(AsyncTask task)
		{
			using (var dds = new SqlLiveDbDataSource())
			{
				dds.ConnectionString = task.Items[0] as string;
				dds.Connect();
				return dds.GetDatabases();
			}
		}

		private void owner_DropDownOpened(object sender, EventArgs e)
		{
			var cm = this.ConnectionModel;
			var connectionString = cm.GetConnectionString(false);
			// The comparison ignores case under the current culture. A server name that differs
			// only in letter case does not start a reload.
			bool mustCancel = !string.Equals(this.thisConnectionString, connectionString, StringComparison.CurrentCultureIgnoreCase);
			if (mustCancel)
			{
                CancelTask();
				thisConnectionString = connectionString;
			}

			if (!string.IsNullOrEmpty(cm.ServerName))
			{
				// A reload happens when the connection changed, or when no task is running and the
				// list is empty. Clearing first keeps the previous server's databases from showing
				// while the new list loads.
				if (mustCancel || (refreshTask == null && cm.Databases.Count == 0))
				{
					cm.Databases.Clear();
					this.Refresh_Click(null, null);
				}
			}
      	}
		
		/// <summary>
		/// Picking an item copies its name into the combo text and closes the drop-down. The
		/// selection is then reset so the same item can be picked again.
		/// </summary>
		private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.owner.IsDropDownOpen)
			{
				ListView view = (ListView)sender;
				if (view.SelectedItem != null)
				{
					DatabaseItem item = (DatabaseItem)view.SelectedItem;
					this.owner.Text = item.Name;
					this.owner.IsDropDownOpen = false;
					view.SelectedItem = null;
				}
			}
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.owner.IsDropDownOpen = false;
		}

		/// <summary>
		/// No running task is cancelled here. The button is disabled while one runs, and
		/// owner_DropDownOpened calls CancelTask when the connection changes. Items[1] keeps the
		/// requesting model, so the result goes to that model even if the binding changes later.
		/// </summary>
		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			ConnectionViewModel cm = this.ConnectionModel;
            refreshTask = new AsyncTask(RefreshDatabasesRoutine);
            refreshTask.Items[0] = cm.GetConnectionString(false);
			refreshTask.Items[1] = cm;
            refreshTask.AddCompletedHandler(refreshTask_Completed);
			refreshTask.Start();
			SynchronizeControlsState();
			lwDatabases.Focus();
		}

        private void refreshTask_Completed(object sender, EventArgs e)
        {
            // The field is copied to a local before it is cleared under the lock. The UI-thread
            // continuation still receives the finished task through that local.
            refreshTask.RemoveCompletedHandler(refreshTask_Completed);	// That’s for memory optimization
            var task = refreshTask;
            lock (syncObj)
            {
                refreshTask = null;
            }
            Dispatcher.BeginInvoke(new Action<AsyncTask>(OnTaskCompleted), task);
        }

		private void OnTaskCompleted(AsyncTask task)
		{
			// Only a Completed task merges results. A Faulted task shows the error, and any other
			// state only resets the controls.
			if (task.State == TaskState.Completed)
			{
				var cm = (ConnectionViewModel)task.Items[1];
				var source = (IList<SqlDatabase>)task.Result;

				var sourceList = new List<DatabaseItem>();
				foreach (var db in source)
					sourceList.Add(new DatabaseItem(db));

				// Merging by name keeps the DatabaseItem instances that are still on the server
				// and removes the ones that are gone.
				DatabaseItem.Copy(sourceList, cm.Databases);
			}

			// Controls are reset to the idle look first, then a fault overrides the hint and shows
			// the error icon.
			this.SynchronizeControlsState();
			if (task.State == TaskState.Faulted)
			{
				lblHint.Text = EditorStrings.RefreshDatabasesFailed;
				lblHint.Visibility = Visibility.Visible;
				errorIcon.Visibility = Visibility.Visible;
				if (task.Error != null)
				{
					((TextBlock)errorIcon.ToolTip).Text = task.Error.Message;
					// The exception is kept in Tag so that errorLabel_MouseDown can pass it to the
					// exception service.
					errorIcon.Tag = task.Error;
				}
				else
				{
				    ((TextBlock) errorIcon.ToolTip).Text = string.Empty;
					errorIcon.Tag = null;
				}
			}
		}
		
		/// <summary>
		/// Closes the drop-down and passes the stored exception, which may be null, to
		/// IExceptionService.
		/// </summary>
		private void errorLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (serviceProvider != null)
			{
				e.Handled = true;
				this.owner.IsDropDownOpen = false;
				var ex = (Exception)this.errorIcon.Tag;
				serviceProvider.GetService<IExceptionService>().HandleException(ex, this);
			}
		}
		
	}

}
