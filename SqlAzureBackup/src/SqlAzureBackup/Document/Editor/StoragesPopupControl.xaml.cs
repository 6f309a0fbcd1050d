/*
 * Fills a combo box drop-down with the blob containers of an Azure storage account. The account
 * name, access key and target collection come from the AzureStorageSettings object bound to the
 * owner's ItemsSource. Opening the drop-down starts a background listing when the account name has
 * changed or nothing is loaded. The completion handler clears refreshTask and moves the results to
 * the UI thread, which refills Settings.Storages or shows an error hint. A non-null refreshTask
 * means "refreshing", and this drives the hint and the Refresh button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;

using Devart.Parallel;
using Devart.Common;
using Devart.AppCore;
using Devart.AppCore.Contracts;
using Devart.AppCore.Wpf;
using Devart.DataCompareSql.Document.Editor;
using Devart.Foundation;
using Devart.Foundation.SQLServer;
using Devart.SQLServer;
using Devart.SQLServer.SqlAzure;

namespace Devart.SqlAzureBackup.Document.Editor
{
	public partial class StoragesPopupControl : UserControl, IComboPopupControl
	{
		#region Fields

		/// <summary>
		/// Guards the clearing of refreshTask, which is done both by CancelTask on the UI thread
		/// and by the completion handler.
		/// </summary>
		private object syncObj = new object();
		private ComboBox owner;
		private AsyncTask refreshTask;
		/// <summary>
		/// The account the loaded list belongs to. It is compared with the current name, ignoring
		/// case, each time the drop-down opens.
		/// </summary>
		private string thisStorageName;
		private IServiceProvider serviceProvider;

		#endregion

		#region Constructors

		public StoragesPopupControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Methods


		internal void SetSite(IServiceProvider site)
		{
			serviceProvider = site;
		}

		#endregion

		#region Properties

		public ComboBox Owner
		{
			get { return owner; }
			set
			{
				if (owner != value)
				{
					// Detaching the old combo box keeps its drop-down from triggering refreshes
					// here.
					if (owner != null)
					{
						owner.DropDownOpened -= new EventHandler(owner_DropDownOpened);
						this.lwDatabases.ItemsSource = null;
					}
					owner = value;
					if (owner != null)
					{
						owner.DropDownOpened += new EventHandler(owner_DropDownOpened);
						this.lwDatabases.ItemsSource = owner.ItemsSource;
					}
				}
			}
		}

		#endregion

		#region IComboPopupControl Members

		public void OnItemsSourceChanged()
		{
			// A pending refresh belongs to the previous settings object, so it is cancelled first.
			CancelTask();

			lwDatabases.ItemsSource = owner.ItemsSource;
			thisStorageName = Settings.StorageName;
			SynchronizeControlsState();
		}

		#endregion // IComboPopupControl Members

		#region Implementation

		/// <summary>
		/// Requires the owner's ItemsSource to be data-bound to an AzureStorageSettings item. With
		/// no binding, GetBindingExpression returns null and the next line throws.
		/// </summary>
		private AzureStorageSettings Settings
		{
			get
			{
				BindingExpression bindingExpression = BindingOperations.GetBindingExpression(owner, ItemsControl.ItemsSourceProperty);
				return (AzureStorageSettings)bindingExpression.DataItem;
			}
		}

		#endregion

		#region Implementation some

		private void SynchronizeControlsState()
		{
			if (lblHint != null)
			{
				bool isUpdating = this.refreshTask != null;

				if (isUpdating)
				{
					this.lblHint.Text = EditorStrings.RefreshingDatabases;
					this.lblHint.Visibility = Visibility.Visible;
					errorIcon.Visibility = Visibility.Collapsed;

					btnRefresh.IsEnabled = false;
				}
				else
				{
					this.lblHint.Visibility = Visibility.Hidden;
					errorIcon.Visibility = Visibility.Collapsed;

					btnRefresh.IsEnabled = true;
				}
			}
		}

		#endregion

		#region Implementation

		private void CancelTask()
		{
			// The outer check skips the lock when no task is running. The inner check repeats it,
			// because the completion handler may have cleared the field in the meantime.
			if (refreshTask != null)
			{
				lock (syncObj)
				{
					if (refreshTask != null)
					{
						refreshTask.RemoveCompletedHandler(new EventHandler(refreshTask_Completed));

						refreshTask.Cancel();
						refreshTask = null;
					}
				}
			}
		}

		private object RefreshStoragesRoutine(AsyncTask task)
		{
			string name = task.Items[0] as string;
			string accessKey = task.Items[1] as string;

			string baseUri = string.Format("https://{0}.blob.core.windows.net", name);
			CloudBlobClient blobStorage = new CloudBlobClient(baseUri, new StorageCredentialsAccountAndKey(name, accessKey));

			IEnumerable<CloudBlobContainer> containers = blobStorage.ListContainers();
			int count = 0;
			foreach (CloudBlobContainer container in containers)
				count++; 

			return containers;
		}

		#endregion

		#region Implementation: Handlers

		private void owner_DropDownOpened(object sender, EventArgs e)
		{
			string storageName = this.Settings.StorageName;
			// Account names are compared ignoring case: "Backups" after "backups" does not clear
			// the list.
			bool clear = !string.Equals(this.thisStorageName, storageName, StringComparison.CurrentCultureIgnoreCase);
			if (clear)
			{
				this.CancelTask();
				this.thisStorageName = storageName;
			}

			if (!string.IsNullOrEmpty(this.Settings.StorageName) && !string.IsNullOrEmpty(this.Settings.AccessKey))
			{
				// The && binds tighter than ||, so a refresh starts when the account changed, or
				// when nothing is running and no containers are loaded.
				if (clear || refreshTask == null && Settings.Storages.Count == 0)
				{
					Settings.Storages.Clear();
					this.Refresh_Click(null, null);
				}
			}
		}

		private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selection changes while the drop-down is closed are ignored, including the one
			// caused by clearing the selection below.
			if (owner.IsDropDownOpen)
			{
				ListView listView = (ListView)sender;
				if (listView.SelectedItem != null)
				{
					StorageItem item = (StorageItem)listView.SelectedItem;
					owner.Text = item.Name;
					owner.IsDropDownOpen = false;
					// Clearing the selection lets the same container be chosen again later.
					listView.SelectedItem = null;
				}
			}
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.owner.IsDropDownOpen = false;
		}

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			// The new task becomes the busy flag, so SynchronizeControlsState shows the hint and
			// disables Refresh.
			refreshTask = new AsyncTask(RefreshStoragesRoutine);
			refreshTask.Items[0] = Settings.StorageName;
			refreshTask.Items[1] = Settings.AccessKey;
			refreshTask.AddCompletedHandler(new EventHandler(refreshTask_Completed));
			refreshTask.Start();

			SynchronizeControlsState();
			this.lwDatabases.Focus();
		}

		private void refreshTask_Completed(object sender, EventArgs e)
		{
			// The task is kept in a local variable and passed to the dispatched delegate, because
			// the field is cleared under the lock before the UI work runs.
			refreshTask.RemoveCompletedHandler(new EventHandler(refreshTask_Completed));
			AsyncTask task = refreshTask;

			lock (syncObj)
			{
				refreshTask = null;
			}

			Dispatcher.BeginInvoke(new Action<AsyncTask>(delegate(AsyncTask task_)
			{
				// Only a completed task replaces the list. A faulted or cancelled task leaves
				// Settings.Storages as it is.
				if (task_.State == TaskState.Completed)
				{
					IEnumerable<CloudBlobContainer> containers = (IEnumerable<CloudBlobContainer>)task_.Result;
					Settings.Storages.Clear();
					foreach (CloudBlobContainer container in containers)
					{
						StorageItem storageItem = new StorageItem(container);
						Settings.Storages.Add(storageItem);
					}
				}

				// This first resets the hint to idle; the faulted branch then overrides it with
				// the error text and icon.
				SynchronizeControlsState();

				if (task_.State == TaskState.Faulted)
				{
					this.lblHint.Text = EditorStrings.RefreshDatabasesFailed;
					this.lblHint.Visibility = Visibility.Visible;
					this.errorIcon.Visibility = Visibility.Visible;

					if (task_.Error != null)
					{
						((TextBlock)this.errorIcon.ToolTip).Text = task_.Error.Message;
						// Tag keeps the exception for errorLabel_MouseDown.
						errorIcon.Tag = task_.Error;
					}
					else
					{
						((TextBlock)this.errorIcon.ToolTip).Text = string.Empty;
						errorIcon.Tag = null;
					}
				}
			}), task);
		}

		#endregion

		#region XAML Handlers

		/// <summary>
		/// Closes the drop-down and passes the stored exception to IExceptionService. Without a
		/// service provider, the click is not handled.
		/// </summary>
		private void errorLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (serviceProvider != null)
			{
				e.Handled = true;
				owner.IsDropDownOpen = false;

				// Tag is null when the task faulted without an Error.
				Exception error = (Exception)errorIcon.Tag;
				IExceptionService service = ServiceProviderExtensions.GetService<IExceptionService>(serviceProvider);
				service.HandleException(error, this);
			}
		}

		#endregion
	}
}
