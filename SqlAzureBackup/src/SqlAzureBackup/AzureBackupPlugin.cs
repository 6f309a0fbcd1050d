/*
 * Plugs the backup project into the application shell: it acts as its own service provider for
 * command, document, editor and option-set factories, creates project documents and their editor,
 * and supplies option sets for recent connections and wizard settings. Initialize stores the
 * host's service provider and queues OnFirstIdle. That method later checks for updates, adds the
 * bottom panel to the main window's menu grid and opens a new project through the shell.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Devart.AppCore.Contracts;
using Devart.AppCore.Wpf;
using Devart.SqlAzureBackup.Document.Editor;
using Devart.SQLServer;

namespace Devart.SqlAzureBackup
{
	internal sealed class AzureBackupPlugin : IPlugin, IServiceProvider, ICommandTarget, IDocumentFactory, IDocumentEditorFactory, IOptionSetFactory
	{
		#region IPlugin Members

		private IServiceProvider site;

		public void Initialize(IServiceProvider serviceProvider)
		{
			site = serviceProvider;

			// ApplicationIdle priority delays the work until pending higher-priority dispatcher
			// work has run, so the main window and its named MenuGrid are expected to exist;
			// OnFirstIdle throws if either is missing.
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(OnFirstIdle), DispatcherPriority.ApplicationIdle, null);
		}
		#endregion

		#region IServiceProvider Members
		/// <summary>
		/// Gets the service object of the specified type.
		/// </summary>
		/// <param name="serviceType">An object that specifies the type of service object to get.</param>
		/// <returns>A service object of type <c>serviceType</c>. Or <c>null</c> if there is no service object of type <c>serviceType</c>.</returns>
		public object GetService(Type serviceType)
		{
			// Returns this object for the four factory and command interfaces only; any other
			// type, including IPlugin, yields null.
			if (serviceType == typeof(ICommandTarget))
				return this;
			if (serviceType == typeof(IDocumentFactory))
				return this;
			if (serviceType == typeof(IOptionSetFactory))
				return this;
			if (serviceType == typeof(IDocumentEditorFactory))
				return this;
			return null;
		}

		bool ICommandTarget.ProcessCommand(ICommand command, object context, object source)
		{
			return false;
		}

		bool ICommandTarget.UpdateCommand(ICommand command, object context, object source)
		{
			return false;
		}

		IDocument IDocumentFactory.CreateDocument(string documentType, string moniker, bool createNew, string suggestedName, Dictionary<string, object> additionalParameters)
		{
			// Only the moniker is used, and a new document object is built on every call.
			Document.AzureBackupProjDocument doc = new Document.AzureBackupProjDocument(moniker);
			return doc;
		}

		IDocumentEditor IDocumentEditorFactory.CreateDocumentEditor(string editorID, IDocument document)
		{
			if (string.IsNullOrEmpty(editorID))
				throw new ArgumentNullException("editorID");
			if (document == null)
				throw new ArgumentNullException("document");

			// The document must be an AzureBackupProjDocument, or the cast throws
			// InvalidCastException.
			if (editorID == "AzureBackupProjEditor")
				return new Document.Editor.AzureBackupProjEditor((Document.AzureBackupProjDocument)document, site);

			throw new ArgumentException("Unknown editor ID of " + editorID, "editorID");
		}

		public Devart.AppCore.OptionSet CreateOptionSet(string optionSetID)
		{
			// The three recent-connection lists share one option-set layout from
			// RecentConnections.CreateOptionSet; unknown IDs return null.
			if (optionSetID == RecentConnections.AzureConnectionsMRU || optionSetID == RecentConnections.SqlServerConnectionsMRU || optionSetID == RecentConnections.StorageConnectionsMRU)
				return RecentConnections.CreateOptionSet();

			if (optionSetID == BackupWizardSettings.ID)
				return new BackupWizardSettings();

			return null;
		}
		#endregion

		internal static bool CheckLicense(IServiceProvider site)
		{
			return CheckLicense(site, false);
		}

		internal static bool CheckLicense(IServiceProvider site, bool proEditionRequired)
		{
			// trial period had expired
			DateTime endDate = new DateTime(2012, 12, 20);
			// The result depends only on the current local time compared with a fixed end date:
			// true up to it, false after.
			if (DateTime.Now > endDate)
				return false;
			else
				return true;
		}

		private void NewProject()
		{
			string baseName = "Project1";
			string projectName = baseName + ".abproj";
			IShell shell = site.GetService<IShell>();
			// The editor ID matches the one CreateDocumentEditor recognises, so the shell obtains
			// an AzureBackupProjEditor for the new Project1.abproj.
			shell.Open(projectName, null, "AzureBackupProjEditor", null);
		}

		private void OnFirstIdle()
		{
			Window mainWindow = Application.Current.MainWindow;
			if (mainWindow == null)
				throw new InvalidOperationException("The main window must exist!");

			AzureBackupProductInfo.Instance.CheckForUpdates(site);

			var menuGrid = mainWindow.FindName("MenuGrid") as System.Windows.Controls.Grid;
			if (menuGrid == null)
				throw new InvalidOperationException("The menu grid could not be found!");
			menuGrid.Children.Add(new BottomPanel(site));

			NewProject();
		}
	}
}
