using System;
using System.Diagnostics;
using System.Reflection;
using Devart.AppCore.Contracts;
using Devart.Parallel;
using Microsoft.Win32;

namespace Devart.SqlAzureBackup
{
	internal sealed class AzureBackupProductInfo : IProductInfo
	{
		internal static readonly AzureBackupProductInfo Instance = new AzureBackupProductInfo();

		internal const string WebHomePage = @"http://www.vendor.example";
		internal const string WebProductPage = @"http://www.vendor.example/products/sqlazurebackup/";
		internal const string WebFeedback = @"http://www.vendor.example/products/sqlazurebackup/feedback.html";
		internal const string WebFeaturesPage = @"http://feedback.vendor.example";
		internal const string WebContactPage = @"http://www.vendor.example/company/contact.html";
		internal const string WebPurchase = @"http://www.vendor.example/products/sqlazurebackup/download.html";

		internal const string BloggerLink = "http://blog.vendor.example";
		internal const string TwitterLink = "http://www.twitter.com/ExampleVendor";
		internal const string ForumLink = "http://forums.vendor.example/viewforum.php?f=9";
		internal const string ManualLink = "http://www.vendor.example/products/sqlazurebackup/documentation/";

		internal const string SupportMail = "support@vendor.example";

		internal const string RegistryRoot = @"Software\Devart\SqlAzureBackup";
		private string regRootSpecific;
		internal string RegistryRootSpecific
		{
			get
			{
				return regRootSpecific;
			}
		}

		/// <summary>
		/// Opens the specified URL web page.
		/// </summary>
		internal static void OpenWebPage(string url)
		{
			if (string.IsNullOrEmpty(url))
				throw new ArgumentNullException("url");

			// UseShellExecute hands the address to the shell, which opens it in the registered
			// handler such as the default browser.
			Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
		}

		private const string updateInfoURL = @"http://www.vendor.example/updates/sqlazurebackup.xml";
		private const string newsFeedURL = @"http://www.vendor.example/feeds/sqlazurebackup.xml";

		private AzureBackupProductInfo()
		{
			// The root key plus a backslash and the assembly version, the same path
			// CheckForUpdates builds.
			regRootSpecific = "Software\\Devart\\SqlAzureBackup\\" + Version.ToString();
		}

		private IAsyncTask updateTask;
		private IProductUpdateService productUpdates;

		internal void CheckForUpdates(IServiceProvider serviceProvider)
		{
			string registryRoot = AzureBackupProductInfo.RegistryRoot + "\\" + AzureBackupProductInfo.Instance.Version;
			const string keyName = "LastUpdateCheck";

			try
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey(registryRoot, true);
				if (key != null)
				{
					string lastUpdateCheckString = key.GetValue(keyName) as string;
					DateTime lastUpdateCheck;
					// If the stored value is missing or cannot be parsed, the check goes ahead and
					// overwrites it.
					if (!string.IsNullOrEmpty(lastUpdateCheckString) && DateTime.TryParse(lastUpdateCheckString, out lastUpdateCheck))
					{
						DateTime now = DateTime.Now;
						TimeSpan interval = new TimeSpan(now.Ticks - lastUpdateCheck.Ticks);
						// Days counts whole days, so 6 days 23 hours since the last check returns
						// here, while 7 days 1 hour goes on to record a new time and query for
						// updates.
						if (interval.Days < 7)
							return;
					}
					key.Close();
				}

				key = Registry.CurrentUser.CreateSubKey(registryRoot);
				if (key != null)
				{
					key.SetValue(keyName, DateTime.Now.ToString(), RegistryValueKind.String);
					key.Close();
				}
			}
			catch (Exception ex)
			{
				// Registry failures are logged and the update query still runs.
				serviceProvider.GetService<IExceptionService>().LogException("Failed to check for updates.", ex, this);
			}

			productUpdates = serviceProvider.GetService<IProductUpdateService>();
			updateTask = productUpdates.CheckForUpdates(this);
			// The completion handler relies on both productUpdates and updateTask still being set
			// when it runs.
			updateTask.AddCompletedHandler(new EventHandler(updateTask_Completed));
		}

		private void updateTask_Completed(object sender, EventArgs e)
		{
			// A new delegate for the same instance method compares equal, so this removes the
			// handler added in CheckForUpdates.
			updateTask.RemoveCompletedHandler(new EventHandler(updateTask_Completed));

			// Only a boxed true result opens the update options; false, null or any other type
			// does nothing.
			if (updateTask.Result is bool && (bool)updateTask.Result == true)
			{
				productUpdates.ShowOptions(updateTask);
			}

			productUpdates = null;
			updateTask = null;
		}
		#region IProductInfo Members

		public string Company
		{
			get { return GetAttribute<AssemblyCompanyAttribute>().Company; }
		}
		string IProductInfo.GetCompany()
		{
			return Company;
		}

		public string Name
		{
			get { return GetAttribute<AssemblyProductAttribute>().Product; }
		}
		string IProductInfo.GetName()
		{
			return Name;
		}

		public string Title
		{
			get { return GetAttribute<AssemblyTitleAttribute>().Title; }
		}
		string IProductInfo.GetTitle()
		{
			return Title;
		}

		public Version Version
		{
			get { return typeof(AzureBackupProductInfo).Assembly.GetName().Version; }
		}
		Version IProductInfo.GetVersion()
		{
			return Version;
		}

		public ProductLevel Level
		{
			get { return ProductLevel.StandardExpress; }
		}
		ProductLevel IProductInfo.GetLevel()
		{
			return Level;
		}

		public string Copyright
		{
			get { return GetAttribute<AssemblyCopyrightAttribute>().Copyright; }
		}
		string IProductInfo.GetCopyright()
		{
			return Copyright;
		}

		public string UpdateInfoURL
		{
			get { return updateInfoURL; }
		}
		string IProductInfo.GetUpdateInfoURL()
		{
			return UpdateInfoURL;
		}

		public string NewsFeedURL
		{
			get { return newsFeedURL; }
		}
		string IProductInfo.GetNewsFeedURL()
		{
			return NewsFeedURL;
		}

		private static T GetAttribute<T>()
			where T : Attribute
		{
			// Returns null when the assembly lacks the attribute, so the property reading it then
			// throws NullReferenceException.
			return (T)Attribute.GetCustomAttribute(typeof(AzureBackupProductInfo).Assembly, typeof(T));
		}
		#endregion
	}
}
