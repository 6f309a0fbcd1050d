/*
 * Provides the WPF application shell. It registers itself as a plugin, sets up the standard file
 * and edit commands, and runs the open, save and close workflows for document windows. Opening
 * goes through OpenEditor, which finds or creates a document through a document factory, builds an
 * editor through an editor factory, locks the document with an edit lock and shows the editor in a
 * new window. Closing turns windows and lock holders into SaveEntry records, and Save groups them
 * by document, settles each group's save action (asking the user through replaceable delegates),
 * saves the document, then closes the windows and releases the locks. Initialize must run before
 * any command or close method, because every path uses the service providers it stores. The
 * main-window hooks send the closing of the main window through the same save pipeline.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Threading;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Devart.AppCore.Wpf
{
	/// <summary>
	/// The application shell implementation.
	/// </summary>
	internal sealed partial class Shell : Devart.AppCore.Contracts.IShell, Devart.AppCore.Contracts.IPlugin, System.IServiceProvider
	{
		/// <summary>
		/// Plugin ID under which the shell registers with the plugin manager, and the owner ID of
		/// every standard command registered in InitializeCommands.
		/// </summary>
		internal const string SHELL_PLUGIN_ID = "Shell";
		/// <summary>
		/// Tracer taken from the core services. It may be null, so every log call checks it and its
		/// level first.
		/// </summary>
		private Devart.Foundation.ITracer lm_tracer = null;
		/// <summary>
		/// Built by InitializeCommands and returned by GetService for ICommandTarget requests. It
		/// stays null until Initialize has run to the end.
		/// </summary>
		private ShellCommandTarget lm_commandTarget = null;
		/// <summary>
		/// Set by Initialize. Window, document, editor, command and image services are all looked
		/// up through it on each use.
		/// </summary>
		private ShellServiceProvider lm_uiCore = null;
		/// <summary>
		/// Core services taken from lm_uiCore in Initialize. They supply the tracer, the plugin,
		/// string, option and exception services.
		/// </summary>
		private CoreServiceProvider lm_manager = null;
		/// <summary>
		/// Decides the SaveAction for modified documents that are set to Prompt. It defaults to the
		/// message-box prompt in ChooseSaveAction. Because it is internal and writable, other code
		/// in the assembly can swap it so the save pipeline runs without dialogs.
		/// </summary>
		internal ChooseSaveActionDelegate ChooseSaveActionDelegate = null;
		/// <summary>
		/// Asks for the target path and format when a file document is new or is saved with
		/// ChooseDestination. It defaults to the SaveFileDialog in ChooseFilePath.
		/// </summary>
		internal ChooseFilePathDelegate ChooseFilePathDelegate = null;

		/// <summary>
		/// Binds both delegates to the dialog-based defaults. ReportUnsavedDocuments and
		/// SaveFileDocument throw InvalidOperationException if either delegate is later set to
		/// null.
		/// </summary>
		public Shell()
		{
			ChooseSaveActionDelegate = ChooseSaveAction;
			ChooseFilePathDelegate = ChooseFilePath;
		}

		// <summary>
		// Initializes the plugin.
		// </summary>
		/// <exception cref="System.ArgumentNullException"><paramref name="dataTree"/> is <b>null</b>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="uiCore"/> is <b>null</b>.</exception>
		/// <exception cref="System.InvalidOperationException">A error occured during the initialization.</exception>
		public void Initialize(Devart.AppCore.Contracts.IDataTree dataTree, ShellServiceProvider uiCore)
		{
			if (dataTree == null)
				throw new ArgumentNullException("dataTree");
			
			if (uiCore == null)
				throw new ArgumentNullException("uiCore");

			lm_uiCore = uiCore;
			// The cast throws InvalidCastException if the provider returns a service of another
			// type. Every later step depends on lm_manager.
			lm_manager = (CoreServiceProvider)uiCore.GetService(typeof(CoreServiceProvider));

			lm_tracer = lm_manager.GetTracer();

			Devart.AppCore.Contracts.IPluginManager pluginManager = lm_manager.GetPluginManager();
			if (pluginManager == null)
				throw new System.InvalidOperationException("The plugin manager is not available.");

			// The shell registers itself before its commands are created. The commands registered
			// next name the same plugin ID as their owner.
			pluginManager.RegisterPlugin(SHELL_PLUGIN_ID, this);
			InitializeCommands();

			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfo("Shell successfully initialized.");
		}

		/// <summary>
		/// Shows one Yes/No/Cancel prompt that lists the moniker of every dirty document, one per
		/// line. Cancel returns false, which aborts the whole close. No returns true with Discard.
		/// Yes returns true with Save.
		/// </summary>
		private bool ChooseSaveAction(System.Collections.Generic.IList<SaveEntryGroup> dirtyDocuments, out Devart.AppCore.Contracts.SaveAction saveAction)
		{
			// Preset so the out parameter is assigned even on the Cancel path.
			saveAction = Devart.AppCore.Contracts.SaveAction.Discard;

			System.Text.StringBuilder builder = new System.Text.StringBuilder();

			builder.Append("Do you want to save changes made to the following documents:");
			foreach (SaveEntryGroup group in dirtyDocuments)
			{
				builder.Append(System.Environment.NewLine).Append(group.Document.Moniker);
			}

			MessageBoxResult reply = MessageBox.Show(builder.ToString(), "Save Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

			if (reply == MessageBoxResult.Cancel)
				return false;

			if (reply == MessageBoxResult.No)
				return true;

			saveAction = Devart.AppCore.Contracts.SaveAction.Save;

			return true;
		}

		/// <summary>
		/// Builds the SaveFileDialog filter from the document's supported formats. For example,
		/// formats named Text with extension "txt" and Xml with ".xml", whose names resolve to
		/// "Text file" and "XML file", give "Text file (*.txt)|*.txt|XML file (*.xml)|*.xml".
		/// Returns false, with both outputs null, when the user cancels.
		/// </summary>
		private bool ChooseFilePath(SaveEntryGroup group, out string path, out string formatName)
		{
			Devart.AppCore.Contracts.IFileDocument fileDocument = (Devart.AppCore.Contracts.IFileDocument)group.Document;

			string defaultFormatName = fileDocument.CurrentFormat.Name;
			System.Collections.Generic.IList<FileFormat> supported = fileDocument.SupportedFileFormats;

			// An empty format list has no filter to offer, so it is treated as a contract error of
			// the document type.
			if (supported == null || supported.Count == 0)
				throw new System.InvalidOperationException(String.Format("A file document of type '{0}' returned an empty lits of supported formats.", fileDocument.GetType().FullName));

			StringBuilder filter = new StringBuilder();
			Devart.AppCore.Contracts.IStringResourceManager stringManager = lm_manager.GetStringResourceManager();
			if (stringManager == null)
				throw new InvalidOperationException("The string manager is not available.");

			// Zero-based index of the document's current format. It stays 0, the first format,
			// when no name matches.
			int defaultIndex = 0;

			for (int i = 0; i < supported.Count; i++)
			{
				FileFormat info = supported[i];

				if (String.IsNullOrEmpty(info.Extension))
					throw new System.InvalidOperationException(String.Format("A file document of type '{0}' returned a format with empty extension.", fileDocument.GetType().FullName));

				if (String.IsNullOrEmpty(info.Name))
					throw new System.InvalidOperationException(String.Format("A file document of type '{0}' returned a format with empty name.", fileDocument.GetType()));

				string ext = info.Extension;
				// Normalizes the extension so the pattern always reads "*.ext", e.g. "txt" becomes
				// ".txt".
				if (ext[0] != '.')
					ext = '.' + ext;

				// The format name doubles as the string-resource key for the text shown in the
				// filter.
				string description = stringManager.GetByKey(info.Name);

				if (filter.Length > 0)
					filter.Append('|');

				filter.Append(description).Append(" (*").Append(ext).Append(")|*").Append(ext);

				// The comparison ignores case. If several formats match, the last one wins.
				if (String.Equals(info.Name, defaultFormatName, StringComparison.InvariantCultureIgnoreCase))
					defaultIndex = i;
			}

			SaveFileDialog dlgSaveFile = new SaveFileDialog();

			// The moniker is offered as the initial file name.
			dlgSaveFile.FileName = fileDocument.Moniker;
			dlgSaveFile.Filter = filter.ToString();
			// SaveFileDialog.FilterIndex is one-based, so zero-based index 1 (the second format)
			// becomes 2.
			dlgSaveFile.FilterIndex = defaultIndex + 1;
			dlgSaveFile.OverwritePrompt = true;
			dlgSaveFile.AddExtension = true;

			bool? res = dlgSaveFile.ShowDialog();
			// Only an explicit false counts as a cancel. A null result goes on to read FileName.
			if (res.HasValue && !res.Value)
			{
				path = null;
				formatName = null;

				return false;
			}

			path = dlgSaveFile.FileName;
			// Maps the one-based filter the user left selected back to the format list. The format
			// therefore follows the filter, not the extension the user typed.
			formatName = supported[dlgSaveFile.FilterIndex - 1].Name;

			return true;
		}

		/// <summary>
		/// Registers the resource sets, nine commands with their text, hint and icon keys, and a
		/// target that handles six of them. Cut, Copy and Paste get no handler on this target. Open
		/// and Exit have no state handler. Any missing service throws InvalidOperationException
		/// before anything is registered.
		/// </summary>
		private void InitializeCommands()
		{
			Devart.AppCore.Contracts.IStringResourceManager stringManager = this.lm_manager.GetStringResourceManager();
			if (stringManager == null)
				throw new System.InvalidOperationException("The string resource manager is not available.");

			Devart.AppCore.Contracts.IImageResourceManager imageManager = this.lm_uiCore.GetImageResourceManager();
			if (imageManager == null)
				throw new System.InvalidOperationException("The image resource manager is not available.");

			Devart.AppCore.Contracts.ICommandManager commands = this.lm_uiCore.GetCommandManager();
			if (commands == null)
				throw new System.InvalidOperationException("The command manager is not available.");

			// The text, hint and icon keys below are prefixed with the set names registered here.
			stringManager.RegisterSet("StandardCommands", "Devart.AppCore.UI", "Devart.Strings.StandardCommands");
			imageManager.RegisterSet("StandardIcons", "Devart.AppCore.UI", "Devart.Images.StandardIcons");

			commands.RegisterCommandGroup("StandardCommands", String.Empty);

			commands.RegisterCommand("Standard.Open", SHELL_PLUGIN_ID, "StandardCommands.Open_Text", "StandardCommands.Open_Hint", "StandardIcons.Open", CommandFlags.None);
			commands.RegisterCommand("Standard.Save", SHELL_PLUGIN_ID, "StandardCommands.Save_Text", "StandardCommands.Save_Hint", "StandardIcons.Save", CommandFlags.None);
			// An empty icon key registers the command without an image.
			commands.RegisterCommand("Standard.SaveAs", SHELL_PLUGIN_ID, "StandardCommands.SaveAs_Text", "StandardCommands.SaveAs_Hint", String.Empty, CommandFlags.None);
			commands.RegisterCommand("Standard.Close", SHELL_PLUGIN_ID, "StandardCommands.Close_Text", "StandardCommands.Close_Hint", String.Empty, CommandFlags.None);
			commands.RegisterCommand("Standard.CloseAll", SHELL_PLUGIN_ID, "StandardCommands.CloseAll_Text", "StandardCommands.CloseAll_Hint", String.Empty, CommandFlags.None);
			commands.RegisterCommand("Standard.Exit", SHELL_PLUGIN_ID, "StandardCommands.Exit_Text", "StandardCommands.Exit_Hint", String.Empty, CommandFlags.None);
			commands.RegisterCommand("Standard.Cut", SHELL_PLUGIN_ID, "StandardCommands.Cut_Text", "StandardCommands.Cut_Hint", "StandardIcons.Cut", CommandFlags.None);
			commands.RegisterCommand("Standard.Copy", SHELL_PLUGIN_ID, "StandardCommands.Copy_Text", "StandardCommands.Copy_Hint", "StandardIcons.Copy", CommandFlags.None);
			commands.RegisterCommand("Standard.Paste", SHELL_PLUGIN_ID, "StandardCommands.Paste_Text", "StandardCommands.Paste_Hint", "StandardIcons.Paste", CommandFlags.None);

			ShellCommandTarget target = new ShellCommandTarget();

			target.RegisterCommand("Standard.Open", new CommandProcessHandler(OnOpen));
			target.RegisterCommand("Standard.Save", new CommandProcessHandler(OnSaveActiveWindow), new CommandStateHandler(OnUpdateSaveActiveWindow));
			target.RegisterCommand("Standard.SaveAs", new CommandProcessHandler(OnSaveActiveWindowAs), new CommandStateHandler(OnUpdateSaveActiveWindowAs));
			target.RegisterCommand("Standard.Close", new CommandProcessHandler(OnCloseActiveWindow), new CommandStateHandler(OnUpdateCloseActiveWindow));
			target.RegisterCommand("Standard.CloseAll", new CommandProcessHandler(OnCloseAll), new CommandStateHandler(OnUpdateCloseAll));
			target.RegisterCommand("Standard.Exit", new CommandProcessHandler(OnExit));

			// Assigned only after all registrations succeed, so GetService returns null for
			// ICommandTarget if any earlier step threw.
			this.lm_commandTarget = target;
		}

		/// <summary>
		/// Reports the command as handled whatever Open returns, so a cancelled dialog or a failed
		/// open raises no further error.
		/// </summary>
		private bool OnOpen(Devart.AppCore.Contracts.ICommand command, object command_parameter, object update_parameter)
		{
			Open();
			return true;
		}

		/// <summary>
		/// Goes through Close with Save. Close does not set ForceCloseAll, so the document is saved
		/// and the window stays open. A null active window makes GetActiveEditor throw
		/// ArgumentNullException, which the state handler avoids by enabling the command only when
		/// a window is active.
		/// </summary>
		private bool OnSaveActiveWindow(Devart.AppCore.Contracts.ICommand command, object commandParamater, object updateParameter)
		{
			Close(lm_uiCore.GetWindowManager().GetActiveWindow(), Devart.AppCore.Contracts.SaveAction.Save);
			return true;
		}

		/// <summary>
		/// Enables the command only for an active window with a single-view editor. It never sets
		/// Enabled to false. The text is a format string filled with the document name: if the
		/// resource were "Save {0}" and the document "Report", the text would be "Save Report".
		/// </summary>
		private bool OnUpdateSaveActiveWindow(Devart.AppCore.Contracts.ICommand command, object commandParameter, object updateParameter)
		{
			Devart.AppCore.Contracts.IWindow activeWindow = lm_uiCore.GetWindowManager().GetActiveWindow();
			if (activeWindow != null)
			{
				Devart.AppCore.Contracts.IDocumentEditor editor = GetActiveEditor(activeWindow, false);

				if (editor != null)
				{
					command.Enabled = true;
					command.Text = String.Format(lm_manager.GetStringResourceManager().GetByKey("StandardCommands.Save_TextFormat"), editor.Document.Name);
				}
			}

			return true;
		}

		/// <summary>
		/// ChooseDestination always routes a file document through ChooseFilePathDelegate. For a
		/// non-file document, SaveNonFileDocument throws NotSupportedException.
		/// </summary>
		private bool OnSaveActiveWindowAs(Devart.AppCore.Contracts.ICommand command, object commandParamater, object updateParameter)
		{
			Close(lm_uiCore.GetWindowManager().GetActiveWindow(), Devart.AppCore.Contracts.SaveAction.ChooseDestination);
			return true;
		}

		/// <summary>
		/// Enabled only when the active editor's document is an IFileDocument, matching the only
		/// kind that SaveFileDocument can move to a new path.
		/// </summary>
		private bool OnUpdateSaveActiveWindowAs(Devart.AppCore.Contracts.ICommand command, object commandParameter, object updateParameter)
		{
			Devart.AppCore.Contracts.IWindow activeWindow = lm_uiCore.GetWindowManager().GetActiveWindow();
			if (activeWindow != null)
			{
				Devart.AppCore.Contracts.IDocumentEditor editor = GetActiveEditor(activeWindow, false);
				Devart.AppCore.Contracts.IFileDocument fileDocument = editor != null ? (editor.Document as Devart.AppCore.Contracts.IFileDocument) : null;

				if (fileDocument != null)
				{
					command.Enabled = true;
					command.Text = String.Format(lm_manager.GetStringResourceManager().GetByKey("StandardCommands.SaveAs_TextFormat"), editor.Document.Name);
				}
			}

			return true;
		}

		/// <summary>
		/// Uses the window's own preferred action and ForceCloseAll, so, unlike the Save command,
		/// the window is actually closed once its document is handled.
		/// </summary>
		private bool OnCloseActiveWindow(Devart.AppCore.Contracts.ICommand command, object commandParameter, object updateParameter)
		{
			CloseAndCommit(lm_uiCore.GetWindowManager().GetActiveWindow());
			return true;
		}

		private bool OnUpdateCloseActiveWindow(Devart.AppCore.Contracts.ICommand command, object commandParameter, object updateParameter)
		{
			Devart.AppCore.Contracts.IWindow activeWindow = lm_uiCore.GetWindowManager().GetActiveWindow();
			command.Enabled = activeWindow != null;

			return true;
		}

		/// <summary>
		/// CloseAndCommit gives each opened window its own preferred action and force-closes all of
		/// them. If windows on the same document prefer different actions, Save throws.
		/// </summary>
		private bool OnCloseAll(Devart.AppCore.Contracts.ICommand command, object commandParameter, object updateParameter)
		{
			CloseAndCommit(lm_uiCore.GetWindowManager().GetOpenedWindows());
			return true;
		}

		private bool OnUpdateCloseAll(Devart.AppCore.Contracts.ICommand command, object commandParameter, object updateParameter)
		{
			command.Enabled = lm_uiCore.GetWindowManager().GetOpenedWindows().Count > 0;
			return true;
		}

		/// <summary>
		/// Posts the shutdown to the current thread's dispatcher with BeginInvoke, so the main
		/// window closes after this handler returns rather than inside it. The command parameter is
		/// passed through but ShutdownShell ignores it.
		/// </summary>
		private bool OnExit(Devart.AppCore.Contracts.ICommand command, object commandParamater, object updateParameter)
		{
			Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

			// The delegate is created lazily and cached in a static field that all shell instances
			// share.
			if (ShutdownShellAction == null)
				ShutdownShellAction = ShutdownShell;

			dispatcher.BeginInvoke(ShutdownShellAction, commandParamater);
			return true;
		}

		private static System.Action<object> ShutdownShellAction = null;

		/// <summary>
		/// Closing MainWindow raises its Closing event, so the close can still be cancelled there.
		/// </summary>
		private static void ShutdownShell(object parameter)
		{
			System.Windows.Application.Current.MainWindow.Close();
		}

		// <summary>
		// Gets the service object of the specified type.
		// </summary>
		// <param name="serviceType">An object that specifies the type of service object to get.</param>
		// <returns>A service object of type <paramref name="serviceType"/>.</returns>
		public object GetService(Type serviceType)
		{
			// Only ICommandTarget is served. Every other service type yields null.
			if (serviceType == typeof(Devart.AppCore.Contracts.ICommandTarget))
				return lm_commandTarget;

			return null;
		}

		/// <summary>
		/// Opens in explicit or implicit editor mode the document detected under the specified moniker.
		/// </summary>
		/// <param name="moniker">The document moniker.</param>
		/// <returns>The document editor opened.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// An empty moniker was passed.
		/// </exception>
		/// <exception cref="System.InvalidOperationException">
		/// A document with the moniker is already opened or no suitable document editors found.
		/// </exception>
		/// <exception cref="System.Exception">
		/// An error occured.
		/// </exception>
		public Devart.AppCore.Contracts.IWindow Open(string moniker)
		{
			try
			{
				// Open mode (createNewDocument false): an already opened document gets its editor
				// activated instead of a new one.
				return OpenEditor(moniker, null, null, false, null);
			}
			catch (Exception e)
			{
				if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
					TracerExtensions.TraceCriticalException(lm_tracer, String.Format("Failed to open file '{0}'.", moniker), e);

				// Rethrows with throw; so callers receive the original exception and stack after
				// it has been traced.
				throw;
			}
		}

		/// <summary>
		/// Creates a document of the specified type under the specified moniker, and opens it in explicit or implicit editor mode.
		/// </summary>
		/// <param name="moniker">The document moniker.</param>
		/// <param name="documentTypeName">The document type name or <b>null</b>, if you want to use the specified moniker to detect the document type name. The type name should be registered under the same name in the document manager. Or, it can be absent in the document manager, in this case you'll avoid detection of the type by moniker.</param>
		/// <param name="editorName">The desired editor name, or <b>null</b>, if it's allowed to create any editor.</param>
		/// <param name="properties">The parameters to be passed down to be passed down to the document factory while a new document is created.</param>
		/// <returns>The document editor opened.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// An empty moniker was passed or document type name cannot be detected using the specified moniker.
		/// </exception>
		/// <exception cref="System.InvalidOperationException">
		/// A document with the moniker is already opened or no suitable document editors found.
		/// </exception>
		/// <exception cref="System.Exception">
		/// An error occured.
		/// </exception>
		public Devart.AppCore.Contracts.IWindow Open(string moniker, string documentTypeName, string editorName, System.Collections.Generic.Dictionary<string, object> properties)
		{
			try
			{
				// Create mode: a document already registered under this moniker makes OpenEditor
				// throw InvalidOperationException.
				return OpenEditor(moniker, documentTypeName, editorName, true, properties);
			}
			catch (Exception e)
			{
				if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
					TracerExtensions.TraceCriticalException(lm_tracer, String.Format("Failed to create new editor for moniker '{0}'.", moniker), e);

				throw;
			}
		}

		/// <summary>
		/// Closes the specified window.
		/// </summary>
		/// <param name="window">The window to close.</param>
		/// <returns><b>true</b> if the window has safely closed; <b>false</b> if the window was not closed.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="window"/> is <b>null</b>.
		/// </exception>
		public bool Close(Devart.AppCore.Contracts.IWindow window)
		{
			return Close(window, Devart.AppCore.Contracts.SaveAction.Save);
		}

		/// <summary>
		/// Closes the specified window and allows to specify the preferred saving option.
		/// </summary>
		/// <param name="window">The window to close.</param>
		/// <param name="preferredSaving">The preferred saving action.</param>
		/// <returns><b>true</b> if the window has safely closed; <b>false</b> if the window was not closed.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="window"/> is <b>null</b>.
		/// </exception>
		public bool Close(Devart.AppCore.Contracts.IWindow window, Devart.AppCore.Contracts.SaveAction preferredSaving)
		{
			return Close(window, preferredSaving, null);
		}

		/// <summary>
		/// Closes the specified window and saves dirty document if any using the specified save options.
		/// </summary>
		/// <param name="window">The window to close.</param>
		/// <param name="preferredSaving">The preferred saving action.</param>
		/// <param name="saveProperties">The document saving parameters.</param>
		/// <returns><b>true</b> if the window has safely closed; <b>false</b> if the window was not closed.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="window"/> is <b>null</b>.
		/// </exception>
		public bool Close(Devart.AppCore.Contracts.IWindow window, Devart.AppCore.Contracts.SaveAction preferredSaving, System.Collections.Generic.Dictionary<string, object> saveProperties)
		{
			// Discard returns true at once, without saving or closing anything.
			if (preferredSaving == Devart.AppCore.Contracts.SaveAction.Discard)
				return true;

			// With throwIfNotExists set, a window without single-view editor content throws
			// InvalidOperationException, and so does a null window.
			Devart.AppCore.Contracts.IDocumentEditor editor = GetActiveEditor(window, true);
			SaveEntry entry = new SaveEntry {
				Window = window,
				Editor = editor,
				Document = editor.Document,
				Action = preferredSaving,
				SaveProperties = saveProperties};

			// Links the entry to the edit lock of its editor, so Save can check whether a
			// document's lock holders are all covered.
			EnumerateLockHolders(entry);

			return Save(new SaveEntry[] { entry });
		}

		/// <summary>
		/// Closes the specified list of windows.
		/// </summary>
		/// <param name="windows">The windows to close.</param>
		/// <returns><b>true</b> if all the windows has safely closed; <b>false</b> if at least one window was not closed.</returns>
		public bool Close(System.Collections.Generic.IList<Devart.AppCore.Contracts.IWindow> windows)
		{
			return Close(windows, Devart.AppCore.Contracts.SaveAction.Save);
		}

		/// <summary>
		/// Closes the specified list of windows and allows to specify the preferred saving option.
		/// </summary>
		/// <param name="windows">The windows to close.</param>
		/// <param name="preferredSaving">The preferred saving action.</param>
		/// <returns><b>true</b> if all the windows has safely closed; <b>false</b> if at least one window was not closed.</returns>
		public bool Close(System.Collections.Generic.IList<Devart.AppCore.Contracts.IWindow> windows, Devart.AppCore.Contracts.SaveAction preferredSaving)
		{
			// All entries are built before Save runs, so an unsuitable window throws before any
			// document is saved or closed.
			if (windows == null)
				throw new ArgumentNullException("windows");

			if (preferredSaving == Devart.AppCore.Contracts.SaveAction.Discard)
				return true;

			List<SaveEntry> entries = new List<SaveEntry>();

			// These entries carry no ForceCloseAll, so documents are saved but the windows stay
			// open.
			foreach (Devart.AppCore.Contracts.IWindow window in windows)
			{
				Devart.AppCore.Contracts.IDocumentEditor editor = GetActiveEditor(window, true);
				SaveEntry entry = new SaveEntry {
					Window = window,
					Editor = editor,
					Document = editor.Document,
					Action = preferredSaving};

				EnumerateLockHolders(entry);

				entries.Add(entry);
			}

			return Save(entries);
		}

		/// <summary>
		/// Closes the specified window.
		/// </summary>
		/// <param name="window">The window to close.</param>
		/// <returns><b>true</b> if the window has safely closed; <b>false</b> if the window was not closed.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="window"/> is <b>null</b>.
		/// </exception>
		public bool CloseAndCommit(Devart.AppCore.Contracts.IWindow window)
		{
			if (window == null)
				throw new ArgumentNullException("window");

			// The action comes from the window content's SaveActionOnClose. Content of another
			// kind yields Prompt.
			Devart.AppCore.Contracts.SaveAction action = GetPreferredAction(window);
			return CloseAndCommit(window, action);
		}

		/// <summary>
		/// Closes the specified window and allows to specify the preferred saving option.
		/// </summary>
		/// <param name="window">The window to close.</param>
		/// <param name="preferredSaving">The preferred saving action.</param>
		/// <returns><b>true</b> if the window has safely closed; <b>false</b> if the window was not closed.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="window"/> is <b>null</b>.
		/// </exception>
		public bool CloseAndCommit(Devart.AppCore.Contracts.IWindow window, Devart.AppCore.Contracts.SaveAction preferredSaving)
		{
			return CloseAndCommit(window, preferredSaving, null);
		}

		/// <summary>
		/// Closes the specified window and saves dirty document if any using the specified save options.
		/// </summary>
		/// <param name="window">The window to close.</param>
		/// <param name="preferredSaving">The preferred saving action.</param>
		/// <param name="saveProperties">The document saving parameters.</param>
		/// <returns><b>true</b> if the window has safely closed; <b>false</b> if the window was not closed.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="window"/> is <b>null</b>.
		/// </exception>
		public bool CloseAndCommit(Devart.AppCore.Contracts.IWindow window, Devart.AppCore.Contracts.SaveAction preferredSaving, System.Collections.Generic.Dictionary<string, object> saveProperties)
		{
			// Accepts windows without document content: their entry has a null Document, and Save
			// closes such windows directly. ForceCloseAll makes CloseGroupEntries close the window
			// after its document is handled.
			Devart.AppCore.Contracts.IDocumentEditor editor = GetActiveEditor(window, false);
			SaveEntry entry = new SaveEntry {
				Window = window,
				Editor = editor,
				Document = (editor != null) ? editor.Document : null,
				Action = preferredSaving,
				SaveProperties = saveProperties,
				ForceCloseAll = true};

			EnumerateLockHolders(entry);

			return Save(new SaveEntry[] {entry});
		}

		/// <summary>
		/// Closes the specified list of windows.
		/// </summary>
		/// <param name="windows">The windows to close.</param>
		/// <returns><b>true</b> if all the windows has safely closed; <b>false</b> if at least one window was not closed.</returns>
		public bool CloseAndCommit(IList<Devart.AppCore.Contracts.IWindow> windows)
		{
			if (windows == null)
				throw new ArgumentNullException("windows");

			List<SaveEntry> entries = new List<SaveEntry>();

			foreach (Devart.AppCore.Contracts.IWindow window in windows)
			{
				Devart.AppCore.Contracts.IDocumentEditor editor = GetActiveEditor(window, false);
				// Each window keeps its own preferred action. Two windows on the same document
				// with different actions make Save throw.
				SaveEntry entry = new SaveEntry {
					Window = window,
					Editor = editor,
					Document = (editor != null) ? editor.Document : null,
					Action = GetPreferredAction(window),
					ForceCloseAll = true};

				EnumerateLockHolders(entry);

				entries.Add(entry);
			}

			return Save(entries);
		}

		/// <summary>
		/// Closes the specified list of windows and allows to specify the preferred saving option.
		/// </summary>
		/// <param name="windows">The windows to close.</param>
		/// <param name="preferredSaving">The preferred saving action.</param>
		/// <returns><b>true</b> if all the windows has safely closed; <b>false</b> if at least one window was not closed.</returns>
		public bool CloseAndCommit(IList<Devart.AppCore.Contracts.IWindow> windows, Devart.AppCore.Contracts.SaveAction preferredSaving)
		{
			if (windows == null)
				throw new ArgumentNullException("windows");

			List<SaveEntry> entries = new List<SaveEntry>();

			foreach (Devart.AppCore.Contracts.IWindow window in windows)
			{
				Devart.AppCore.Contracts.IDocumentEditor editor = GetActiveEditor(window, false);
				SaveEntry entry = new SaveEntry {
					Window = window,
					Editor = editor,
					Document = (editor != null) ? editor.Document : null,
					Action = preferredSaving,
					ForceCloseAll = true};

				EnumerateLockHolders(entry);

				entries.Add(entry);
			}

			return Save(entries);
		}

		/// <summary>
		/// Closes all windows.
		/// </summary>
		/// <returns><b>true</b> if all the windows have safely closed; <b>false</b> if at least one window was not closed.</returns>
		public bool CloseAll()
		{
			// Prompt asks the user once about every modified document before any window closes.
			return CloseAll(Devart.AppCore.Contracts.SaveAction.Prompt);
		}

		/// <summary>
		/// Closes all windows and allows to specify the preferred saving option.
		/// </summary>
		/// <param name="preferredSaving">The preferred saving action.</param>
		/// <returns><b>true</b> if all the windows have safely closed; <b>false</b> if at least one window was not closed.</returns>
		public bool CloseAll(Devart.AppCore.Contracts.SaveAction preferredSaving)
		{
			Devart.AppCore.Contracts.IWindowManager windows = lm_uiCore.GetWindowManager();
			if (windows == null)
				throw new InvalidOperationException("The window manager is not initialized.");

			// This overload has no Discard shortcut, so CloseAll(Discard) closes every window
			// without saving, while Close(…, Discard) does nothing.
			return CloseAndCommit(windows.GetOpenedWindows(), preferredSaving);
		}

		internal void OnLoaded()
		{
			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfo("The main window loaded.");
		}

		/// <summary>
		/// Each activation asks the option manager to check for changes. Errors go to the exception
		/// service instead of escaping the window event.
		/// </summary>
		internal void OnActivate()
		{
			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfo("The main window activated.");

			try
			{
				Devart.AppCore.Contracts.IOptionManager optionManager = lm_manager.GetOptionManager();

				if (optionManager != null)
					optionManager.CheckForChanges();
			}
			catch (System.Exception error)
			{
				lm_manager.GetExceptionService().HandleException(error, this);
			}
		}

		internal void OnDeactivate()
		{
			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfo("The main window deactivated.");
		}

		internal void OnClosing(CancelEventArgs e)
		{
			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfo("The main window is being closed...");

			try
			{
				// Skips the save pipeline when another handler already cancelled. Otherwise any
				// refusal or a cancel by the user keeps the main window open.
				if (!e.Cancel && !CloseDocumentWindows())
				{
					e.Cancel = true;

					if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
						lm_tracer.LogInfo("The closing was canceled.");
				}
			}
			catch (System.Exception error)
			{
				// An exception is handed to the exception service and leaves e.Cancel as it was.
				lm_manager.GetExceptionService().HandleException(error, this);
			}
		}

		internal void OnClosed()
		{
			if ( lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfo("The main window closed.");
		}

		/// <summary>
		/// Walks from window to content, to document content, to single-view content, to the
		/// editor. The first three missing steps return null or throw, depending on
		/// throwIfNotExists. A content without an editor, or an editor without a document, always
		/// throws. Multi-view content is treated as not found.
		/// </summary>
		private Devart.AppCore.Contracts.IDocumentEditor GetActiveEditor(Devart.AppCore.Contracts.IWindow window, bool throwIfNotExists)
		{
			if (window == null)
				throw new ArgumentNullException("window");

			Devart.AppCore.Contracts.IWindowContent content = window.GetContent();
			if (content == null)
			{
				if (throwIfNotExists)
					throw new InvalidOperationException("The window does not have a content.");

				return null;
			}

			Devart.AppCore.Contracts.IDocumentWindowContent documentContent = content as Devart.AppCore.Contracts.IDocumentWindowContent;
			if (documentContent == null)
			{
				if (throwIfNotExists)
					throw new InvalidOperationException("The window content is not a document content.");

				return null;
			}

			Devart.AppCore.Contracts.ISingleViewEditorContent singleViewContent = documentContent as Devart.AppCore.Contracts.ISingleViewEditorContent;
			if (singleViewContent == null)
			{
				if (throwIfNotExists)
					throw new InvalidOperationException("The window content is has unknown derivation. The single view editors supported at the moment.");

				return null;
			}

			Devart.AppCore.Contracts.IDocumentEditor editor = singleViewContent.Editor;
			if (editor == null)
				throw new InvalidOperationException("The window content does not refer to an editor.");

			if (editor.Document == null)
				throw new InvalidOperationException("The editor does not refer to a document.");

			return editor;
		}

		/// <summary>
		/// Collects an entry for every open window, plus one for each lock holder of every held
		/// document. It then drops entries whose holder already appeared earlier. Window entries
		/// come first, so a holder reached through its window keeps that entry and its preferred
		/// action, and holder-only entries cover locks that have no open window.
		/// </summary>
		private bool CloseDocumentWindows()
		{
			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfo("Closing all document windows and document editors...");

			Devart.AppCore.Contracts.IWindowManager windows = lm_uiCore.GetWindowManager();
			Devart.AppCore.Contracts.IDocumentManager documents = lm_uiCore.GetDocumentManager();

			List<SaveEntry> dirties = new List<SaveEntry>();

			foreach (Devart.AppCore.Contracts.IWindow window in windows.GetOpenedWindows())
			{
				Devart.AppCore.Contracts.IDocumentEditor editor = GetActiveEditor(window, false);
				SaveEntry entry = new SaveEntry { Window = window, Editor = editor, Document = (editor != null) ? editor.Document : null, Action = GetPreferredAction(window), ForceCloseAll = true};

				EnumerateLockHolders(entry);

				dirties.Add(entry);
			}

			foreach (Devart.AppCore.Contracts.IDocument document in documents.HeldDocuments)
			{
				System.Collections.Generic.IList<Devart.AppCore.Contracts.IDocumentLockHolder> holders = documents.GetLockHolders(document);

				foreach (Devart.AppCore.Contracts.IDocumentLockHolder holder in holders)
				{
					// Holder-only entries default to Prompt. GetLockHolderProperties then attaches
					// the window and editor when the holder is an edit lock.
					SaveEntry entry = new SaveEntry { Holder = holder, Document = document, Action = Devart.AppCore.Contracts.SaveAction.Prompt, ForceCloseAll = true};

					GetLockHolderProperties(entry);

					dirties.Add(entry);
				}
			}

			// Scans backwards and searches only the indices before i, so the first entry per
			// holder survives. Entries with a null holder are never removed. For [W1/H1, W2/H2,
			// H1, H2, H3], indices 3 and 2 go, leaving [W1/H1, W2/H2, H3]. Without this, a window
			// entry and a Prompt entry for the same document could disagree and make Save throw.
			for (int i = dirties.Count - 1; i >= 0; i--)
			{
				SaveEntry removing = dirties[i];
				if (dirties.FindIndex(0, i, delegate(SaveEntry entry) { return entry.Holder != null && entry.Holder == removing.Holder; }) >= 0)
					dirties.RemoveAt(i);
			}

			return Save(dirties);
		}

		/// <summary>
		/// Groups the entries by document, settles each group's action, closes non-document
		/// windows, prompts once for the modified documents, then saves and closes group by group.
		/// It returns false as soon as anything is cancelled or refused. Work done before that
		/// point is not undone.
		/// </summary>
		private bool Save(IList<SaveEntry> saveEntries)
		{
			if (saveEntries == null)
				throw new ArgumentNullException("saveEntries");

			// An empty list counts as success, e.g. closing when no windows are open.
			if (saveEntries.Count == 0)
				return true;

			Devart.AppCore.Contracts.IDocumentManager documents = this.lm_uiCore.GetDocumentManager();
			if (documents == null)
				throw new System.InvalidOperationException("The document manager is not available.");

			// Groups are keyed by document reference. Entries without a document are kept aside
			// and only their windows get closed.
			Dictionary<Devart.AppCore.Contracts.IDocument, SaveEntryGroup> groupMap = new Dictionary<Devart.AppCore.Contracts.IDocument, SaveEntryGroup>();
			List<SaveEntry> nonDocumentEntries = new List<SaveEntry>();

			for (int i= 0; i < saveEntries.Count; i++)
			{
				SaveEntry entry = saveEntries[i];

				if (entry.Document == null)
				{
					nonDocumentEntries.Add(entry);
					continue;
				}

				SaveEntryGroup group = null;

				if (!groupMap.TryGetValue(entry.Document, out group))
				{
					group = new SaveEntryGroup();
					group.Document = entry.Document;
					group.Action = entry.Action;
					group.SaveParameters = entry.SaveProperties;

					groupMap[entry.Document] = group;
				}
				else if (entry.Action != group.Action || entry.SaveProperties != group.SaveParameters)
				{
					throw new InvalidOperationException(String.Format("The save enties has contradictory save parameters for a document with moniker '{0}'.", group.Document.Moniker));
				}

				group.Entries.Add(entry);
			}

			foreach (SaveEntryGroup group in groupMap.Values)
			{
				System.Collections.Generic.IList<Devart.AppCore.Contracts.IDocumentLockHolder> holders = documents.GetLockHolders(group.Document);

				// A Prompt group that does not cover every lock holder of its document becomes
				// Discard, so that document is neither asked about nor saved here. For example, 3
				// holders with only 2 covered gives matches 2 ≠ 3, so the action becomes Discard.
				if (holders != null && holders.Count > 0 && group.Action == Devart.AppCore.Contracts.SaveAction.Prompt)
				{
					int matches = 0;
					
					for (int i = 0; i < group.Entries.Count; i++)
					{
						if (holders.Contains(group.Entries[i].Holder))
							matches++;
					}

					if (matches != holders.Count)
						group.Action = Devart.AppCore.Contracts.SaveAction.Discard;
				}
			}

			// Non-document windows close before any prompt. A refusal or an
			// OperationCanceledException stops the whole operation with false.
			foreach (SaveEntry entry in nonDocumentEntries)
			{
				if (entry.ForceCloseAll && entry.Window != null)
				{
					try
					{

						if (!entry.Window.Close())
							return false;
					}
					catch (System.OperationCanceledException)
					{
						return false;
					}
				}
			}

			// One prompt covers all groups, so a cancel there stops the operation before any
			// document is saved.
			if (!ReportUnsavedDocuments(groupMap.Values))
				return false;

			// Groups run in dictionary order. The first failure stops the loop, and earlier groups
			// stay saved and closed.
			foreach (SaveEntryGroup group in groupMap.Values)
			{
				if (!SaveGroup(group))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Splits the Prompt groups: modified documents are collected for the prompt, and
		/// unmodified ones become Discard. The single answer is then applied to every reported
		/// group. Groups with other actions are left alone.
		/// </summary>
		private bool ReportUnsavedDocuments(ICollection<SaveEntryGroup> dirtyDocuments)
		{
			List<SaveEntryGroup> toReport = new List<SaveEntryGroup>();

			foreach (SaveEntryGroup group in dirtyDocuments)
			{
				if (group.Action == Devart.AppCore.Contracts.SaveAction.Prompt)
				{
					if (group.Document.IsModified)
						toReport.Add(group);
					else
						group.Action = Devart.AppCore.Contracts.SaveAction.Discard;
				}
			}

			if (toReport.Count > 0)
			{
				// Only a default for the compiler. The delegate's out value replaces it.
				Devart.AppCore.Contracts.SaveAction userChoice = Devart.AppCore.Contracts.SaveAction.Save;

				if (ChooseSaveActionDelegate == null)
					throw new InvalidOperationException("The 'Choose Save Action' delegate is not defined.");

				try
				{
					// Both a false return and an OperationCanceledException from the delegate
					// count as a cancel by the user.
					if (!ChooseSaveActionDelegate(toReport, out userChoice))
						return false;
				}
				catch (OperationCanceledException)
				{
					return false;
				}

				// Only Save, Force or Discard may come back. Prompt or ChooseDestination here
				// would leave the group unresolved, so they throw.
				switch (userChoice)
				{
						case Devart.AppCore.Contracts.SaveAction.Save:
						case Devart.AppCore.Contracts.SaveAction.Force:
						case Devart.AppCore.Contracts.SaveAction.Discard:
							break;

						default:
							throw new InvalidOperationException(String.Format("The delegate returned the save action '{0}' that is not allowed.", userChoice));
				}

				foreach (SaveEntryGroup group in toReport)
					group.Action = userChoice;
			}

			return true;
		}

		/// <summary>
		/// The steps run in a fixed order, so windows and locks are released only after the
		/// document has been handled. A cancelled save dialog leaves the group's windows open.
		/// </summary>
		private bool SaveGroup(SaveEntryGroup group)
		{
			if (!UnregisterGroup(group))
				return false;

			if (!SaveGroupDocument(group))
				return false;

			if (!CloseGroupEntries(group))
				return false;

			return true;
		}

		private bool UnregisterGroup(SaveEntryGroup group)
		{
			return true;
		}

		/// <summary>
		/// Discard skips saving. Any action other than Save, Force or ChooseDestination throws,
		/// which includes a Prompt that ReportUnsavedDocuments has not resolved.
		/// </summary>
		private bool SaveGroupDocument(SaveEntryGroup group)
		{
			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfoFormat("Request save document '{0}' of type '{1}' with save action '{2}'.", group.Document.Moniker, group.Document.GetType().FullName, group.Action);

			if (group.Action == Devart.AppCore.Contracts.SaveAction.Discard)
				return true;

			if (group.Action != Devart.AppCore.Contracts.SaveAction.Save && group.Action != Devart.AppCore.Contracts.SaveAction.Force && group.Action != Devart.AppCore.Contracts.SaveAction.ChooseDestination)
				throw new System.InvalidOperationException(String.Format("The save action must be either 'Save' or 'Force', but not '{0}'.", group.Action));

			Devart.AppCore.Contracts.IDocument document = group.Document;
			if (document == null)
				return true;

			// Save writes only new or modified documents. Force and ChooseDestination always
			// write. For example, an unmodified existing document with Save is skipped, while the
			// same document with Force is written again.
			if (group.Action == Devart.AppCore.Contracts.SaveAction.Save && !document.IsModified && !document.IsNew)
				return true;

			Devart.AppCore.Contracts.IFileDocument fileDocument = document as Devart.AppCore.Contracts.IFileDocument;
			if (fileDocument != null)
				return SaveFileDocument(group);
			else
				return SaveNonFileDocument(group);
		}

		/// <summary>
		/// Writes to the document's moniker in its current format. A new document or
		/// ChooseDestination asks the delegate for a path and format instead. A cancel from the
		/// delegate, or an OperationCanceledException, returns false. Other exceptions propagate.
		/// </summary>
		private bool SaveFileDocument(SaveEntryGroup group)
		{
			Devart.AppCore.Contracts.IFileDocument fileDocument = (Devart.AppCore.Contracts.IFileDocument)group.Document;

			string path = fileDocument.Moniker;
			string formatName = fileDocument.CurrentFormat.Name;

			bool isExportToFile = fileDocument.IsNew || group.Action == Devart.AppCore.Contracts.SaveAction.ChooseDestination;
			try
			{
				if (isExportToFile)
				{
					if (ChooseFilePathDelegate == null)
						throw new System.InvalidOperationException("The 'Choose File Path' delegate is not defined.");

					if (!ChooseFilePathDelegate(group, out path, out formatName))
						return false;
				}

				if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
					lm_tracer.LogInfoFormat("Do save a file document of type '{0}' to the file '{1}' in '{2}' format.", fileDocument.GetType().FullName, path, formatName);

				fileDocument.SaveAs(path, formatName, group.SaveParameters);
			}
			catch (OperationCanceledException)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Non-file documents save in place through IDocument.Save, so a destination cannot be
		/// chosen for them.
		/// </summary>
		private bool SaveNonFileDocument(SaveEntryGroup group)
		{
			if (group.Action == Devart.AppCore.Contracts.SaveAction.ChooseDestination)
				throw new System.NotSupportedException("Unsupported save action. Unable to choose a new destination for a non-file document.");

			try
			{
				if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
					lm_tracer.LogInfoFormat("Do save a non-file document of type '{0}'.", group.Document.GetType().FullName);

				group.Document.Save(group.SaveParameters);
			}
			catch (OperationCanceledException)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Closes the windows and releases the holder-only locks of the force-closing entries.
		/// Entries without ForceCloseAll stay untouched, which is why the Close overloads leave
		/// their windows open.
		/// </summary>
		private bool CloseGroupEntries(SaveEntryGroup group)
		{
			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfoFormat("Close editors and/or free lock holders for a document with moniker '{0}'.", group.Document.Moniker);

			Devart.AppCore.Contracts.IDocumentManager documents = lm_uiCore.GetDocumentManager();

			foreach (SaveEntry entry in group.Entries)
			{
				if (entry.ForceCloseAll)
				{
					if (entry.Window != null)
					{
						try
						{
							Devart.AppCore.Contracts.SaveAction savedText = GetPreferredAction(entry.Window);

							// The window closes with Discard as its preferred action. The finally
							// block puts back the original value, so a refused close leaves the
							// window's setting as it was.
							SetPreferredAction(entry.Window, Devart.AppCore.Contracts.SaveAction.Discard);

							try
							{
								if (!entry.Window.Close())
									return false;
							}
							finally
							{
								SetPreferredAction(entry.Window, savedText);
							}
						}
						catch (OperationCanceledException)
						{
							return false;
						}
					}
					else if (entry.Holder != null)
					{
						try
						{
							documents.UnlockDocument(entry.Holder);
						}
						catch (OperationCanceledException)
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Releases every lock on a document so that the document manager drops it.
		/// </summary>
		private void RemoveDocument(Devart.AppCore.Contracts.IDocument document)
		{
			// OpenEditor uses this when a held document's type does not match the type being
			// tried, before a new document is created.
			Devart.AppCore.Contracts.IDocumentManager documents = lm_uiCore.GetDocumentManager();
			IList<Devart.AppCore.Contracts.IDocumentLockHolder> holders = documents.GetLockHolders(document);
			if (holders != null)
			{
				foreach (Devart.AppCore.Contracts.IDocumentLockHolder holder in holders)
					documents.UnlockDocument(holder);
			}
		}

		/// <summary>
		/// Single-view content is checked first, then multi-view content. Any other content, or no
		/// content, yields Prompt.
		/// </summary>
		private Devart.AppCore.Contracts.SaveAction GetPreferredAction(Devart.AppCore.Contracts.IWindow window)
		{
			Devart.AppCore.Contracts.ISingleViewEditorContent singleViewContent = window.GetContent() as Devart.AppCore.Contracts.ISingleViewEditorContent;
			if (singleViewContent != null)
				return singleViewContent.SaveActionOnClose;

			Devart.AppCore.Contracts.IMultiViewEditorContent multiViewContent = window.GetContent() as Devart.AppCore.Contracts.IMultiViewEditorContent;
			if (multiViewContent != null)
				return multiViewContent.SaveActionOnClose;

			return Devart.AppCore.Contracts.SaveAction.Prompt;
		}

		/// <summary>
		/// Windows whose content is neither kind are left unchanged.
		/// </summary>
		private void SetPreferredAction(Devart.AppCore.Contracts.IWindow window, Devart.AppCore.Contracts.SaveAction action)
		{
			Devart.AppCore.Contracts.ISingleViewEditorContent singleViewContent = window.GetContent() as Devart.AppCore.Contracts.ISingleViewEditorContent;
			if (singleViewContent != null)
			{
				singleViewContent.SaveActionOnClose = action;

				return;
			}

			Devart.AppCore.Contracts.IMultiViewEditorContent multiViewContent = window.GetContent() as Devart.AppCore.Contracts.IMultiViewEditorContent;
			if (multiViewContent != null)
			{
				multiViewContent.SaveActionOnClose = action;

				return;
			}
		}

		/// <summary>
		/// Adds an entry for each lock holder of the group's document that the group lacks, copying
		/// the group's action and parameters, so every lock is accounted for.
		/// </summary>
		private void EnumerateLockHolders(SaveEntryGroup group, bool forceCloseAll)
		{
			if (group == null)
				throw new ArgumentNullException("group");

			if (group.Document == null)
				throw new InvalidOperationException("No document specified.");

			Devart.AppCore.Contracts.IDocumentManager manager = lm_uiCore.GetDocumentManager();
			if (manager == null)
				throw new InvalidOperationException("The document manager is not available.");

			IList<Devart.AppCore.Contracts.IDocumentLockHolder> holders = manager.GetLockHolders(group.Document);
			if (holders == null || holders.Count == 0)
				return;

			for (int i = 0; i < holders.Count; i++)
			{
				var holder = holders[i];
				if (group.Entries.Find(delegate(SaveEntry entry) { return entry.Holder == holder; }) == null)
				{
					SaveEntry entry = new SaveEntry();

					entry.Document = group.Document;
					entry.Holder = holder;
					entry.Action = group.Action;
					entry.SaveProperties = group.SaveParameters;
					entry.ForceCloseAll = forceCloseAll;

					GetLockHolderProperties(entry);

					group.Entries.Add(entry);
				}
			}
		}

		/// <summary>
		/// Only edit locks know their editor and window. Other holders keep a null window, so
		/// CloseGroupEntries unlocks them instead of closing a window.
		/// </summary>
		private void GetLockHolderProperties(SaveEntry entry)
		{
			if (entry == null)
				throw new ArgumentNullException("entry");

			Devart.AppCore.Contracts.ILockDocumentEdit edit = entry.Holder as Devart.AppCore.Contracts.ILockDocumentEdit;
			if (edit != null)
			{
				entry.Editor = edit.Editor;
				entry.Window = edit.Window;
			}
		}

		/// <summary>
		/// Finds the edit lock whose editor is this entry's editor and records its holder and
		/// window. The entry stays unchanged when it already has a holder, lacks a document or
		/// editor, or when no lock matches.
		/// </summary>
		private void EnumerateLockHolders(SaveEntry entry)
		{
			if (entry == null)
				throw new ArgumentNullException("entry");

			if (entry.Document == null)
				return;

			if (entry.Holder != null)
				return;

			if (entry.Editor == null)
				return;

			System.Collections.Generic.IList<Devart.AppCore.Contracts.IDocumentLockHolder> holders = lm_uiCore.GetDocumentManager().GetLockHolders(entry.Document);
			if (holders == null || holders.Count == 0)
				return;

			foreach (Devart.AppCore.Contracts.IDocumentLockHolder holder in holders)
			{
				Devart.AppCore.Contracts.ILockDocumentEdit edit = holder as Devart.AppCore.Contracts.ILockDocumentEdit;

				if (edit != null && edit.Editor == entry.Editor)
				{
					entry.Holder = holder;
					entry.Window = edit.Window;

					break;
				}
			}
		}

		/// <summary>
		/// Lets the user pick one existing file and opens it in open mode. It returns true when the
		/// dialog is cancelled and false only when opening fails. Open(path) has already traced
		/// that failure, so it is swallowed here.
		/// </summary>
		private bool Open()
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Multiselect = false;
			dialog.CheckFileExists = true;
			dialog.Filter = "All files|*.*";

			if (dialog.ShowDialog().Value == true)
			{
				string path = dialog.FileName;

				try
				{
					if (this.Open(path) == null)
						return false;
				}
				catch (Exception)
				{
					return false;
				}
			}

			return true;
		}

		/// <exception cref="ArgumentNullException">An empty moniker was passed to <paramref name="moniker"/> parameter.</exception>
		/// <exception cref="InvalidOperationException">A document with the moniker is already opened or no suitable document editors found.</exception>
		private Devart.AppCore.Contracts.IWindow OpenEditor(string moniker, string documentTypeName, string editorName, bool createNewDocument, System.Collections.Generic.Dictionary<string, object> properties)
		{
			// Opens or creates the document behind a moniker and shows it in a new editor window.
			// It tries each candidate document type, then each document factory, then each
			// suggested editor factory. The first working combination wins, and a failure moves on
			// to the next candidate. If every candidate fails, it throws InvalidOperationException
			// with the last recorded error as the inner exception.
			if (String.IsNullOrEmpty(moniker))
			{
				if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
					lm_tracer.LogError("An empty moniker was passed to 'OpenEditor' method.");

				throw new ArgumentNullException("moniker");
			}

			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				lm_tracer.LogInfoFormat("Request to open editor for '{0}'.", moniker);

			Devart.AppCore.Contracts.IDocumentManager documents = lm_uiCore.GetDocumentManager();
			if (documents == null)
				throw new System.InvalidOperationException("The document manager is not available.");

			Devart.AppCore.Contracts.IDocumentEditorManager editors = lm_uiCore.GetDocumentEditorManager();
			if (editors == null)
				throw new System.InvalidOperationException("The editor manager is not available.");

			Devart.AppCore.Contracts.IWindowManager windows = lm_uiCore.GetWindowManager();
			if (windows == null)
				throw new System.InvalidOperationException("The window manager is not available.");

			// A registered document either blocks create mode or, in open mode, has its first edit
			// lock activated and that lock's window returned.
			Devart.AppCore.Contracts.IDocument document = documents.GetDocument(moniker);
			if (document != null)
			{
				if (createNewDocument)
				{
					string text_MonikerUsedText = String.Format("A new document with moniker '{0}' cannot be created, because another document with the same moniker already exists.", moniker);

					if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
						lm_tracer.LogInfo(text_MonikerUsedText);

					throw new System.InvalidOperationException(text_MonikerUsedText);
				}

				else
				{
					if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
						lm_tracer.LogInfoFormat("A document by moniker '{0}' has locks.", moniker);

					// A document held only by locks that are not edit locks falls through, and a
					// new editor is built for it below.
					System.Collections.Generic.IList<Devart.AppCore.Contracts.IDocumentLockHolder> holders = documents.GetLockHolders(document);
					foreach (Devart.AppCore.Contracts.IDocumentLockHolder holder in holders)
					{
						if (holder is Devart.AppCore.Contracts.ILockDocumentEdit)
						{
							if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
								lm_tracer.LogInfoFormat("Activate an existing editor for a document by moniker '{0}'.", moniker);

							holder.Activate();

							return ((Devart.AppCore.Contracts.ILockDocumentEdit)holder).Window;
						}
					}
				}
			}

			System.Collections.Generic.List<string> documentTypes = new System.Collections.Generic.List<string>();

			// Detect the document types by the moniker
			System.Collections.Generic.IList<string> detected = documents.GetDocumentTypes(moniker);
			if (detected != null && detected.Count > 0)
				documentTypes.AddRange(detected);

			// The existing document's type goes to the front so it can be reused first. Detected
			// ["Text","Xml"] with an existing "Xml" document becomes ["Xml","Text"]. A type that
			// was not detected is still inserted.
			if (document != null)
			{
				documentTypes.Remove(document.Type);
				documentTypes.Insert(0, document.Type);
			}

			if (documentTypes == null || documentTypes.Count == 0)
				throw new System.InvalidOperationException(String.Format("The document type could not be detected from moniker '{0}'.", moniker));

			Exception last_error = null;

			// Find a suitable editor factory and ask it to open the document in the editor
			foreach (string documentType in documentTypes)
			{
				System.Collections.Generic.IList<Devart.AppCore.Contracts.EditorInfo> suggestions = editors.QueryEditors(documentType, moniker);
				if (suggestions == null || suggestions.Count == 0)
				{
					if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Information)
						lm_tracer.LogWarningFormat("No editors suggested for document type '{0}' and moniker '{1}'.", documentType, moniker);

					continue;
				}
	
				// Filtering removes entries in place from the list QueryEditors returned, keeping
				// only the exact name match.
				if (!String.IsNullOrEmpty(editorName))
				{
					if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
						lm_tracer.LogInfoFormat("Looking for desired editor '{0}'.", editorName);

					for (int i = suggestions.Count - 1; i >= 0; i--)
					{
						if (suggestions[i].Name != editorName)
							suggestions.RemoveAt(i);
					}

					if (suggestions.Count == 0)
					{
						if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Information)
							lm_tracer.LogWarningFormat("The target editor '{0}' was not suggested for document type '{1}' with moniker '{2}'.", editorName, documentType, moniker);

						continue;
					}
				}

				bool needClose = false;
				Devart.AppCore.Contracts.IDocument targetDoc = null;

				// A type match reuses the existing document. Otherwise that document is unlocked
				// once and forgotten, and later types create fresh documents.
				if (document != null && document.Type == documentType)
				{
					targetDoc = document;
				}
				else if (document != null)
				{
					RemoveDocument(document);
					document = null;
				}

				if (targetDoc == null)
				{
					// Document factories are tried in order. The first successful CreateDocument
					// wins, and every failure is kept in last_error.
					System.Collections.Generic.IList<string> factories = documents.GetAvailableFactories(documentType);
					if (factories == null || factories.Count == 0)
					{
						if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Information)
							lm_tracer.LogWarningFormat("The suggested document type '{0}' has no factory to create it.", documentType);

						continue;
					}

					foreach (string factoryName in factories)
					{
						Devart.AppCore.Contracts.IDocumentFactory factory = null;
						
						try
						{
							factory = documents.GetFactory(factoryName);
						}
						catch (Exception e)
						{
							if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
								lm_tracer.LogErrorFormat("Failed to retrieve the document factory '{0}': {1} ({2})", factoryName, e.Message, e.GetType().Name);

							last_error = e;

							continue;
						}

						try
						{
							targetDoc = factory.CreateDocument(documentType, moniker, createNewDocument, documentTypeName, properties);
							// Marks that this call created the document, so the outer catch
							// disposes it if opening the editor throws.
							needClose = true;

							break;
						}
						catch (Exception e)
						{
							if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
								lm_tracer.LogErrorFormat("The document factory '{0}' failed to create document of type '{1}' with moniker '{2}': {3} ({4})", factoryName, documentType, moniker, e.Message, e.GetType().Name);

							last_error = e;
						}
					}

					if (targetDoc == null)
					{
						if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
							lm_tracer.LogErrorFormat("All suggested document factories failed to create document of type '{0}' with moniker '{1}'.", documentType, moniker);

						continue;
					}
				}

				try
				{
					Devart.AppCore.Contracts.IDocumentEditorInfo factoryInfo = null;
					Devart.AppCore.Contracts.IDocumentEditor editor = null;

					// Editor factories are tried in suggestion order. After the break, factoryInfo
					// describes the factory that built the editor, and the window content below
					// uses it.
					foreach (Devart.AppCore.Contracts.EditorInfo info in suggestions)
					{
						factoryInfo = editors.GetEditorInfo(info.Name);
						Devart.AppCore.Contracts.IDocumentEditorFactory factory = null;

						try
						{
							factory = editors.GetEditorFactory(factoryInfo.FactoryID);
						}
						catch (Exception e)
						{
							if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
								lm_tracer.LogErrorFormat("Failed to retrieve the editor factory '{0}': {1} ({2})", factoryInfo.FactoryID, e.Message, e.GetType().Name);

							last_error = e;

							continue;
						}
					
						try
						{
							editor = factory.CreateDocumentEditor(factoryInfo.EditorID, targetDoc);
							break;
						}
						catch (Exception e)
						{
							if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
								lm_tracer.LogErrorFormat("The editor factory '{0}' failed to create the editor of type '{1}' for a document '{2}' with moniker '{3}': {4} ({5})", factoryInfo.Name, factoryInfo.EditorID, documentType, moniker, e.Message, e.GetType().Name);

							last_error = e;
						}
					}

					// Without an editor, the next document type is tried.
					if (editor == null)
					{
						if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
							lm_tracer.LogErrorFormat("All suggested editor factories failed to create an editor for a document of type '{0}' with moniker '{1}'.", documentType, moniker);

						continue;
					}

					LockDocumentEdit editLock = null;
					SingleViewEditorContent windowContent = null;
					bool haveInsertedLock = false;

					// Locks the document, builds the window content, opens and shows the window.
					// On failure it undoes these steps in reverse: it disposes the content,
					// removes the lock if it was inserted, disposes the lock and the editor, then
					// rethrows. Errors here end the whole call instead of trying the next type.
					try
					{
						editLock = new LockDocumentEdit(editor, lm_manager.GetTracer());
						documents.LockDocument(targetDoc, editLock);
						haveInsertedLock = true;

						windowContent = new SingleViewEditorContent(editLock, editor, factoryInfo, lm_uiCore.GetDocumentManager(), this);

						Devart.AppCore.Contracts.IWindow activeWindow = windows.OpenDocument(windowContent);
						// The window is known only after OpenDocument. Storing it on the lock lets
						// EnumerateLockHolders, GetLockHolderProperties and the activation path in
						// open mode find it.
						editLock.Window = activeWindow;
						activeWindow.Show();

						return activeWindow;
					}
					catch
					{
						DisposeOnException(windowContent);

						if (editLock != null)
						{
							if (haveInsertedLock)
								documents.UnlockDocument(editLock);

							DisposeOnException(editLock);
						}

						DisposeOnException(editor);

						throw;
					}
				}
				catch
				{
					if (needClose)
						DisposeOnException(targetDoc);

					throw;
				}
			}

			// Reached only when every type was skipped or failed. last_error may be null, e.g.
			// when no editors were suggested at all.
			string text_OpenFailedFormat = String.IsNullOrEmpty(editorName)
				? String.Format("The editor for moniker '{0}' could not be opened.", moniker)
				: String.Format("A document with moniker '{0}' could not be opened with editor '{1}'.", moniker, editorName);

			if (lm_tracer != null && lm_tracer.Level >= Devart.Foundation.TraceLevel.Error)
				lm_tracer.LogError(text_OpenFailedFormat);

			throw new InvalidOperationException(text_OpenFailedFormat, last_error);
		}

		/// <summary>
		/// Ignores null and objects that are not disposable. Errors from Dispose go to the
		/// exception service, so they do not replace the exception the caller is rethrowing.
		/// </summary>
		private void DisposeOnException(object o)
		{
			System.IDisposable d = o as System.IDisposable;
			if (d != null)
			{
				try
				{
					d.Dispose();
				}
				catch (Exception e)
				{
					lm_manager.GetExceptionService().HandleException(e, this);
				}
			}
		}

		#region Interface Members

		/// <summary>
		/// Plugin initialization through IPlugin does nothing. The real setup is the two-argument
		/// Initialize.
		/// </summary>
		public void Initialize(System.IServiceProvider serviceProvider)
		{
		}

		/// <summary>
		/// The explicit IShell members forward to the public overloads with the same arguments.
		/// </summary>
		bool Devart.AppCore.Contracts.IShell.Close(Devart.AppCore.Contracts.IWindow window)
		{
			return Close(window);
		}

		bool Devart.AppCore.Contracts.IShell.Close(Devart.AppCore.Contracts.IWindow window, Devart.AppCore.Contracts.SaveAction preferredSaving)
		{
			return Close(window, preferredSaving);
		}

		bool Devart.AppCore.Contracts.IShell.CloseAll()
		{
			return CloseAll();
		}

		bool Devart.AppCore.Contracts.IShell.CloseAndCommit(Devart.AppCore.Contracts.IWindow window)
		{
			return CloseAndCommit(window);
		}

		bool Devart.AppCore.Contracts.IShell.CloseAndCommit(Devart.AppCore.Contracts.IWindow window, Devart.AppCore.Contracts.SaveAction preferredSaving)
		{
			return CloseAndCommit(window, preferredSaving);
		}
		#endregion
	}
}
