/*
 * Panel of links whose handlers open product web pages through the shell or start a local target,
 * reporting start failures through the host's message service obtained from the site.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Devart.AppCore.Contracts;
using Devart.AppCore.Wpf;
using Devart.Foundation;
using System.Data.Common;
using Devart.SqlAzureBackup;

namespace Devart.SqlAzureBackup
{
	/// <summary>
	/// Interaction logic for BottomPanel.xaml
	/// </summary>
	public partial class BottomPanel : UserControl
	{
		private IServiceProvider site;

		/// <summary>
		/// Site is required because errors are shown through its ShellServiceProvider.
		/// </summary>
		public BottomPanel(IServiceProvider site)
		{
			if (site == null)
				throw new ArgumentNullException("site");

			this.site = site;

			InitializeComponent();
		}

		private void ShowError(string message)
		{
			// Requires the site to supply a ShellServiceProvider; its message service then shows
			// the text as an error.
			ShellServiceProvider srv = site.GetService<ShellServiceProvider>();
			srv.GetMessageService().ShowError(message);
		}

		private void OpenFile(string filePath)
		{
			try
			{
				// Any exception from starting the process, such as a missing file, is shown as an
				// error instead of propagating out of the event handler.
				Process.Start(filePath);
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}

		private void ProductPage_RequestNavigate(object sender, RoutedEventArgs e)
		{
			AzureBackupProductInfo.OpenWebPage(AzureBackupProductInfo.WebProductPage);
		}

		private void Manual_RequestNavigate(object sender, RoutedEventArgs e)
		{
			AzureBackupProductInfo.OpenWebPage(AzureBackupProductInfo.ManualLink);
		}

		private void ContactUs_RequestNavigate(object sender, RoutedEventArgs e)
		{
			AzureBackupProductInfo.OpenWebPage(AzureBackupProductInfo.WebContactPage);
		}

		private void Forum_RequestNavigate(object sender, RoutedEventArgs e)
		{
			AzureBackupProductInfo.OpenWebPage(AzureBackupProductInfo.ForumLink);
		}

		private void Service_RequestNavigate(object sender, RoutedEventArgs e)
		{
			OpenFile("Service");
		}
	}
}
