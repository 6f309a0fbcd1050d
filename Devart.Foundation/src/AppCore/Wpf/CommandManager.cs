/*
 * Keeps a registry of command groups keyed by name and commands keyed by UID, and dispatches
 * command processing and state updates. Entries come from the "/UI/commands" node of a data tree
 * through LoadCommands, which logs bad input, or from RegisterCommandGroup and RegisterCommand at
 * runtime, which throw on bad input. ProcessCommand and UpdateCommand first offer a command to the
 * filter collection. Only if no filter handles it do they pass it to a per-command target, which
 * GetCommandTarget builds on first use and then caches. Inside LoadCommands, group items are
 * registered before command nodes are read, because DetectRealName resolves node names against
 * groups that are already registered.
 */
namespace Devart.AppCore.Wpf
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using Devart.AppCore.Contracts;
	using Devart.Foundation;

	/// <summary>
	/// Represents the command manager.
	/// </summary>
	internal sealed class CommandManager : ICommandManager
	{
		#region Fields (9)

		/// <summary>
		/// Holds ServiceFactory as a single delegate instance. GetCommandTarget hands it, with a
		/// plugin ID, to adapters whose plugin is not loaded yet, so the adapter receives a way to
		/// load the plugin rather than an instance.
		/// </summary>
		private readonly Func<object, object> _serviceFactory;
		/// <summary>
		/// Uses the default case-sensitive string comparer, so "File" and "file" would be separate
		/// keys; DetectRealName bridges case differences only while loading.
		/// </summary>
		private Dictionary<string, ICommandGroup> _commandGroups = new Dictionary<string, ICommandGroup>();
		/// <summary>
		/// Keyed by Command.UID. Only Command instances are ever added, which the cast in
		/// UnregisterCommand relies on.
		/// </summary>
		private Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();
		/// <summary>
		/// Wraps _filters rather than copying it, so the read-only view reflects every later
		/// AddFilter and RemoveFilter.
		/// </summary>
		private ReadOnlyCollection<ICommandTarget> _commandFilters;
		private FilterCollection _filters = new FilterCollection();
		/// <summary>
		/// Filled lazily by GetCommandTarget, one entry per command on first lookup, and never
		/// cleared here.
		/// </summary>
		private Dictionary<ICommand, ICommandTarget> _targets = new Dictionary<ICommand, ICommandTarget>();
		private ITracer _tracer;
		private IStringResourceManager _sr;
		private IPluginManager _plugins;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// The tracer may be null, because every trace call in this class checks it first; sr and
		/// plugins are mandatory.
		/// </summary>
		public CommandManager(ITracer tracer, IStringResourceManager sr, IPluginManager plugins)
		{
			if (sr == null)
				throw new ArgumentNullException("sr");

			if (plugins == null)
				throw new ArgumentNullException("plugins");

			_tracer = tracer;
			_sr = sr;
			_plugins = plugins;

			// Converting the method group once means all adapters share this one delegate instead
			// of each allocating its own.
			_serviceFactory = ServiceFactory;
			_commandFilters = new ReadOnlyCollection<ICommandTarget>(_filters);
		}

		#endregion Constructors

		#region Methods (15)

		/// <summary>
		/// Throws on lookup failure: ArgumentNullException for null or empty, ArgumentException for
		/// an unknown UID. Use TryFindCommandByUID to get false instead.
		/// </summary>
		public ICommand FindCommandByUID(string commandUID)
		{
			if (string.IsNullOrEmpty(commandUID))
				throw new ArgumentNullException("commandUID");

			ICommand cmd;
			if (!_commands.TryGetValue(commandUID, out cmd))
				throw new ArgumentException(string.Format("The command '{0}' is not registered.", commandUID), "commandUID");

			return cmd;
		}

		public bool TryFindCommandByUID(string commandUID, out ICommand command)
		{
			// The out value is set before the early return so that callers always see null on
			// failure.
			command = null;
			if (string.IsNullOrEmpty(commandUID))
				return false;

			return _commands.TryGetValue(commandUID, out command);
		}

		public ICommandGroup FindCommandGroupByName(string groupName)
		{
			if (string.IsNullOrEmpty(groupName))
				throw new ArgumentNullException("groupName");

			ICommandGroup group;
			if (!_commandGroups.TryGetValue(groupName, out group))
				throw new ArgumentException(string.Format("The command group '{0}' is not registered.", groupName), "groupName");

			return group;
		}

		public bool TryFindCommandGroupByName(string groupName, out ICommandGroup commandGroup)
		{
			commandGroup = null;
			if (string.IsNullOrEmpty(groupName))
				return false;

			return _commandGroups.TryGetValue(groupName, out commandGroup);
		}

		/// <summary>
		/// Registers a runtime group with no plugin ID and throwOnError set, so an empty or
		/// duplicate name raises an exception instead of being logged.
		/// </summary>
		public void RegisterCommandGroup(string groupName, string text)
		{
			RegisterCommandGroupCore(null, groupName, text, true);
		}

		public ICommand RegisterCommand(string commandUID, string pluginID, string text, string hint, string icon, CommandFlags flags)
		{
			if (string.IsNullOrEmpty(commandUID))
				throw new ArgumentNullException("commandUID");

			// The UID must split into exactly two parts on '.': "File.Open" gives group "File" and
			// command "Open", while "File" or "a.b.c" throws. ".Open" passes this check but fails
			// later in RegisterCommandCore with an empty group name.
			string[] commandIDs = commandUID.Split(new char[] { '.' });
			if (commandIDs.Length != 2)
				throw new ArgumentException(string.Format("The '{0}' is not a valid command UID.", commandUID), "commandUID");

			string groupName = commandIDs[0];
			string commandName = commandIDs[1];

			// The group does not have to be registered; no lookup in _commandGroups happens on
			// this path.
			return RegisterCommandCore(pluginID, groupName, commandName, true, text, hint, icon, flags, true);
		}

		public void UnregisterCommand(string commandUID)
		{
			if (string.IsNullOrEmpty(commandUID))
				throw new ArgumentNullException("commandUID");

			ICommand cmd;
			if (!_commands.TryGetValue(commandUID, out cmd))
				throw new ArgumentException(string.Format("The command '{0}' is not registered.", commandUID), "commandUID");

			// Only commands flagged AddedAtRuntime may be removed; commands loaded from the data
			// tree cause an ArgumentException.
			if (!((Command)cmd).AddedAtRuntime)
				throw new ArgumentException(string.Format("The command '{0}' cannot be removed, because it was not added at runtime.", commandUID));

			// Only the registry entry goes; any cached target in _targets stays.
			_commands.Remove(cmd.UID);
		}

		public ICommandTarget GetCommandTarget(ICommand command)
		{
			if (command == null)
				throw new ArgumentNullException("command");

			ICommandTarget target;
			// On a cache miss, an already loaded plugin is wrapped directly. Otherwise the adapter
			// gets the factory plus the plugin ID, so this call itself does not load the plugin.
			if (!_targets.TryGetValue(command, out target))
			{
				if (_plugins != null && _plugins.IsLoaded(command.PluginID))
					target = new DelegateTargetAdapter(_plugins.Load(command.PluginID));
				else
					target = new DelegateTargetAdapter(_serviceFactory, command.PluginID);

				// Caches the adapter so later Process and Update calls for the same command reuse
				// it.
				_targets[command] = target;
			}

			return target;
		}

		public bool ProcessCommand(ICommand command, object data, object state)
		{
			if (command == null)
				throw new ArgumentNullException("command");

			// Only concrete Command instances are refreshed before dispatch; other ICommand
			// implementations go straight to the filters.
			Command cmd = command as Command;
			if (cmd != null)
				cmd.Refresh();

			// A filter returning true ends dispatch with true, and the command's own target is
			// then never consulted or created.
			if (_filters.ProcessCommand(command, data, state))
				return true;

			ICommandTarget target = GetCommandTarget(command);
			return target.ProcessCommand(command, data, state);
		}

		public bool UpdateCommand(ICommand command, object data, object state)
		{
			if (command == null)
				throw new ArgumentNullException("command");

			// Uses the same filter-then-target routing as ProcessCommand, but without refreshing
			// the command first.
			if (_filters.UpdateCommand(command, data, state))
				return true;

			ICommandTarget target = GetCommandTarget(command);
			return target.UpdateCommand(command, data, state);
		}

		internal void LoadCommands(IDataTree dataTree)
		{
			// Expects Group items directly under /UI/commands and one child node per group holding
			// Command items. Problems are logged and skipped rather than thrown, and a missing
			// commands node leaves both registries unchanged.
			if (dataTree == null)
				throw new ArgumentNullException("dataTree");

			if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				_tracer.LogVerbose("Initializing command manager...");

			IDataNode commandsNode;
			if (!dataTree.TryGetNode(null, "/UI/commands", out commandsNode))
			{
				if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
					_tracer.LogError("The data tree does not contain commands node.");

				return;
			}

			// загружаем группы команд
			if (commandsNode.Items != null && commandsNode.Items.Count > 0)
			{
				for (int i = 0; i < commandsNode.Items.Count; i++)
				{
					IDataItem item = commandsNode.Items[i];
					if (item.Name.Equals("Group", StringComparison.OrdinalIgnoreCase))
					{
						string name = null;
						string text = null;
						foreach (string key in item.ValueNames)
						{
							string value = item.GetValue(key);
							if (key.Equals("name", StringComparison.OrdinalIgnoreCase))
								name = value;
							else if (key.Equals("text", StringComparison.OrdinalIgnoreCase))
								text = value;
							else
							{
								if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
									_tracer.LogErrorFormat("A command group item #{0} has unknown key-value pair '{1}'='{2}'.", i, key, value);
							}
						}

						if (string.IsNullOrEmpty(name))
						{
							if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
								_tracer.LogErrorFormat("A command group item #{0} doesn't have an ID.", i);

							continue;
						}

						// A group without a text attribute is shown by its name.
						if (text == null)
							text = name;

						// The item's Owner becomes the group's plugin ID.
						string pluginID = item.Owner;

						RegisterCommandGroupCore(pluginID, name, text, false);
					}
					else
					{
						if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
							_tracer.LogErrorFormat("Unknwon item '{0}' in the commands node.", item.Name);
					}
				}
			}

			// загружаем сами команды
			if (commandsNode.Nodes != null && commandsNode.Nodes.Count > 0)
			{
				// These locals only receive bool.TryParse results and are reused for every item.
				bool enabled;
				bool _checked;
				bool visible;

				for (int i = 0; i < commandsNode.Nodes.Count; i++)
				{
					IDataNode node = commandsNode.Nodes[i];

					// Uses the registered group's spelling when it differs only in case, so a node
					// "file" joins group "File". An unknown name is kept as is, and its commands
					// still register under that unregistered group.
					string groupName = DetectRealName(node.Name);
					if (node.Items != null && node.Items.Count > 0)
					{
						int count = 0;
						int success = 0;
						for (int j = 0; j < node.Items.Count; j++)
						{
							IDataItem item = node.Items[j];
							if (!item.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
							{
								if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
									_tracer.LogErrorFormat("An unknown item '{0}' in the commands definition node.", item.Name);

								continue;
							}

							// Counts only items named Command, so unknown items do not lower the
							// success ratio in the summary log.
							count++;
							string name = null;
							string text = null;
							string hint = null;
							string icon = null;
							// Flags record only departures from the defaults: enabled=false sets
							// Disabled, checked=true sets Checked, visible=false sets Hidden. An
							// unparsable value is logged and leaves the flag unchanged.
							CommandFlags flags = CommandFlags.None;
							foreach (string key in item.ValueNames)
							{
								string value = item.GetValue(key);
								if (key.Equals("name", StringComparison.OrdinalIgnoreCase))
									name = value;
								else if (key.Equals("text", StringComparison.OrdinalIgnoreCase))
									text = value;
								else if (key.Equals("hint", StringComparison.OrdinalIgnoreCase))
									hint = value;
								else if (key.Equals("icon", StringComparison.OrdinalIgnoreCase))
									icon = value;
								else if (key.Equals("enabled", StringComparison.OrdinalIgnoreCase))
								{
									if (bool.TryParse(value, out enabled))
									{
										if (!enabled)
											flags |= CommandFlags.Disabled;
									}
									else
									{
										if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
											_tracer.LogErrorFormat("A command item #{0} of group '{1}' has invalid value '{2}' for '{3}'.", j, groupName, value, key);
									}
								}
								else if (key.Equals("checked", StringComparison.OrdinalIgnoreCase))
								{
									if (bool.TryParse(value, out _checked))
									{
										if (_checked)
											flags |= CommandFlags.Checked;
									}
									else
									{
										if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
											_tracer.LogErrorFormat("A command item #{0} of group '{1}' has invalid value '{2}' for '{3}'.", j, groupName, value, key);
									}
								}
								else if (key.Equals("visible", StringComparison.OrdinalIgnoreCase))
								{
									if (bool.TryParse(value, out visible))
									{
										if (!visible)
											flags |= CommandFlags.Hidden;
									}
									else
									{
										if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
											_tracer.LogErrorFormat("A command item #{0} of group '{1}' has invalid value '{2}' for '{3}'.", j, groupName, value, key);
									}
								}
								else
								{
									if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
										_tracer.LogErrorFormat("A command item #{0} of group '{1}' has unknown key-value pair '{2}'='{3}'.", j, groupName, key, value);
								}
							}

							if (string.IsNullOrEmpty(name))
							{
								if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
									_tracer.LogErrorFormat("A command item #{0} of group '{1}' doesn't have an ID.", j, groupName);

								continue;
							}

							// An item with an empty Owner is rejected by RegisterCommandCore and
							// counts as a failure.
							string pluginID = item.Owner;

							// A null result means rejected or duplicate. For example, 5 Command
							// items with one lacking a name and one duplicate UID log "3 of 5".
							if (RegisterCommandCore(pluginID, groupName, name, false, text, hint, icon, flags, false) != null)
								success++;
						}

						if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
							_tracer.LogVerboseFormat("{0} of {1} commands were registered in the group '{2}'.", success, count, groupName);
					}
					else
					{
						if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
							_tracer.LogErrorFormat("The command group node '{0}' does not contain command definitions.", groupName);
					}
				}
			}
			else
			{
				if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Error)
					_tracer.LogError("The commands node does not contain group nodes.");
			}
		}

		/// <summary>
		/// Does a linear scan with invariant culture ignoring case and returns the first matching
		/// key in dictionary order. If nothing matches, the input is returned unchanged, including
		/// null.
		/// </summary>
		private string DetectRealName(string name)
		{
			foreach (string realName in _commandGroups.Keys)
			{
				if (realName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return realName;
			}

			return name;
		}

		/// <summary>
		/// Регистрирует группу команд.
		/// </summary>
		internal bool RegisterCommandGroupCore(string pluginID, string groupName, string text, bool throwOnError)
		{
			if (string.IsNullOrEmpty(groupName))
			{
				if (throwOnError)
					throw new ArgumentNullException("groupName");

				if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
					_tracer.LogVerbose("A command group name cannot be empty.");

				return false;
			}

			// The duplicate check uses the exact key, so it is case-sensitive.
			if (_commandGroups.ContainsKey(groupName))
			{
				if (throwOnError)
					throw new ArgumentException(string.Format("The command group '{0}' is already registered.", groupName), "groupName");

				if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				{
					_tracer.LogVerboseFormat("The command group '{0}' is already registered.", groupName);
				}
				return false;
			}

			// An empty or null text falls back to the group name.
			CommandGroup group = new CommandGroup(pluginID, groupName, string.IsNullOrEmpty(text) ? groupName : text, _sr);
			_commandGroups.Add(group.Name, group);

			if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
				_tracer.LogVerboseFormat("The command group '{0}' successfully registered.", groupName);

			return true;
		}

		/// <summary>
		/// Validates the plugin ID, then the group name, then the command name, failing on the
		/// first empty one. In non-throwing mode it returns null instead.
		/// </summary>
		internal ICommand RegisterCommandCore(string pluginID, string groupName, string commandName, bool addToGroup, string text, string hint, string icon, CommandFlags flags, bool throwOnError)
		{
			if (string.IsNullOrEmpty(pluginID))
			{
				if (throwOnError)
					throw new ArgumentNullException("pluginId");

				if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
					_tracer.LogVerbose("A plugin ID for a command cannot be empty.");

				return null;
			}

			if (string.IsNullOrEmpty(groupName))
			{
				if (throwOnError)
					throw new ArgumentNullException("groupName");

				if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
					_tracer.LogVerbose("A group name for a command cannot be empty.");

				return null;
			}

			if (string.IsNullOrEmpty(commandName))
			{
				if (throwOnError)
					throw new ArgumentNullException("commandName");

				if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
					_tracer.LogVerbose("A command name cannot be empty.");

				return null;
			}

			// The Command is built before the duplicate check because its UID is only known after
			// construction. On a duplicate, it is discarded and the existing entry is kept.
			Command command = new Command(pluginID, commandName, groupName, addToGroup, text, hint, icon, flags, _sr);
			if (_commands.ContainsKey(command.UID))
			{
				if (throwOnError)
					throw new ArgumentException(string.Format("The command '{0}' is already registered.", command.UID), "commandUID");

				if (_tracer != null && _tracer.Level >= Devart.Foundation.TraceLevel.Verbose)
					_tracer.LogVerboseFormat("The command '{0}' is already registered.", command.UID);

				return null;
			}

			_commands.Add(command.UID, command);

			return command;
		}

		private object ServiceFactory(object pluginID)
		{
			// The argument must be a string; any other type throws InvalidCastException at this
			// cast.
			string pid = (string)pluginID;
			if (_plugins == null)
				throw new InvalidOperationException("The Plugin Manager is not initialized.");

			return _plugins.Load(pid);
		}

		#endregion Methods

		#region Properties (3)

		// Public Properties (3) 

		public ICollection<ICommand> CommandList
		{
			// Returns the dictionary's live value collection, which reflects later registrations
			// and rejects modification.
			get { return _commands.Values; }
		}

		public ICollection<ICommandGroup> GroupList
		{
			get { return _commandGroups.Values; }
		}

		public IList<ICommandTarget> CommandFilterList
		{
			// Filters can only be changed through the explicit AddFilter and RemoveFilter members.
			get { return _commandFilters; }
		}

		#endregion Properties

		#region Interfaces (1)

		// ICommandManager (15) 

		ICollection<ICommand> ICommandManager.CommandList
		{
			// The explicit interface members below forward to the public ones; only AddFilter and
			// RemoveFilter carry logic of their own.
			get { return CommandList; }
		}

		ICollection<ICommandGroup> ICommandManager.GroupList
		{
			get { return GroupList; }
		}

		ICommand ICommandManager.FindCommandByUID(string commandUID)
		{
			return FindCommandByUID(commandUID);
		}

		bool ICommandManager.TryFindCommandByUID(string commandUID, out ICommand command)
		{
			return TryFindCommandByUID(commandUID, out command);
		}

		ICommandGroup ICommandManager.FindCommandGroupByName(string groupName)
		{
			return FindCommandGroupByName(groupName);
		}

		bool ICommandManager.TryFindCommandGroupByName(string groupName, out ICommandGroup commandGroup)
		{
			return TryFindCommandGroupByName(groupName, out commandGroup);
		}

		void ICommandManager.RegisterCommandGroup(string groupName, string text)
		{
			RegisterCommandGroup(groupName, text);
		}

		ICommand ICommandManager.RegisterCommand(string commandUID, string pluginID, string text, string hint, string icon, CommandFlags flags)
		{
			return RegisterCommand(commandUID, pluginID, text, hint, icon, flags);
		}

		void ICommandManager.UnregisterCommand(string commandUID)
		{
			UnregisterCommand(commandUID);
		}

		ICommandTarget ICommandManager.GetCommandTarget(ICommand command)
		{
			return GetCommandTarget(command);
		}

		bool ICommandManager.ProcessCommand(ICommand command, object data, object state)
		{
			return ProcessCommand(command, data, state);
		}

		bool ICommandManager.UpdateCommand(ICommand command, object data, object state)
		{
			return UpdateCommand(command, data, state);
		}

		IList<ICommandTarget> ICommandManager.CommandFilterList
		{
			get { return CommandFilterList; }
		}

		void ICommandManager.AddFilter(ICommandTarget commandTarget)
		{
			// A null filter is rejected here so that dispatch never meets a null entry from this
			// path.
			if (commandTarget == null)
				throw new ArgumentNullException("commandTarget");

			_filters.Add(commandTarget);
		}

		void ICommandManager.RemoveFilter(ICommandTarget commandTarget)
		{
			if (commandTarget == null)
				throw new ArgumentNullException("commandTarget");

			_filters.Remove(commandTarget);
		}

		#endregion Interfaces
	}
}
