/*
 * Entry point of the desktop application: it creates two named mutexes, then configures the WPF
 * host with product info, settings locations and main window defaults and starts it.
 */
using System;
using System.Threading;
using Devart.AppCore;
using Devart.AppCore.Wpf;

namespace Devart.SqlAzureBackup
{
	internal static class AzureBackupStartup
	{
		private static Mutex myMutex1;
		private static Mutex myMutex2;

		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				// Both mutexes are requested as initially owned, one in the session namespace and
				// one under the Global prefix; static fields keep them referenced, and any failure
				// is ignored so startup still proceeds.
				myMutex1 = new Mutex(true, "{54B52C9C-13E4-4C7E-98FF-59AB14A2405B}");
				myMutex2 = new Mutex(true, "Global\\{54B52C9C-13E4-4C7E-98FF-59AB14A2405B}");
			}
			catch
			{
			}
			StartApplication();
		}

		private static void StartApplication()
		{
			var pInfo = new InitParams();
			var pOptions = new LoadParams();

			new UnloadParams();

			pInfo.ProductInfo = AzureBackupProductInfo.Instance;
			pInfo.ProductFolder = "Devart\\SQLServer\\AzureBackup";
			pInfo.SettingsFolder = "Devart\\SQLServer";
			pInfo.StartupData = "Software\\Devart\\SqlAzureBackup";

			using (WpfStartup startup = new WpfStartup())
			{
				UISettings uiSettings = new UISettings();
				uiSettings.CustomStartup = false;
				uiSettings.ShowSplashScreen = true;
				uiSettings.MainWindow.Title = "dbForge SQL Azure Backup";
				uiSettings.MainWindow.DefaultWidth = 800;
				uiSettings.MainWindow.DefaultHeight = 560;
				uiSettings.MainWindow.ShowMaximized = false;
				startup.Start(uiSettings, pInfo, pOptions);
			}
		}
	}
}
