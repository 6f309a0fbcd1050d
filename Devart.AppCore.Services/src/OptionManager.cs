/*
 * Keeps a registry of option sets read from an application data tree, creates each set on first
 * use through its plugin, and stores the values that differ from defaults in XML files under a
 * shared or an isolated folder. Initialize must run first: it fills the registry and sets both
 * folders. Every public accessor goes through EnsureOptionSet, which creates, resets and loads a
 * set once and, for volatile sets, refreshes it from disk on each access. Change tracking rests on
 * per-set hashes: StoredHash for what the file last held, CurrentHash for memory, and FileStamp
 * from the file's creation time and size. Saving and refreshing compare these to merge local and
 * outside changes and raise OptionChanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Devart.AppCore;
using Devart.AppCore.Contracts;
using Contracts = Devart.AppCore.Contracts;
using Foundation = Devart.Foundation;

/// <summary>
/// Manages the option sets registered in an application's object model and the files they are stored in.
/// </summary>
internal sealed class OptionManager : Contracts.IOptionManager, IDisposable
{
	#region Constants

	/// <summary>
	/// Path of the data-tree node whose items register option sets; Initialize looks it up with
	/// TryGetNode.
	/// </summary>
	private const string OptionRoot = "/options";
	/// <summary>
	/// Item name every registration item must carry, compared case-insensitively in TryParseHandle;
	/// items with any other name are logged and skipped.
	/// </summary>
	private const string SetItemType = "set";
	private const string IDAttribName = "id";
	private const string ClassNameAttribName = "ClassName";
	/// <summary>
	/// Named value holding flag names separated by '|', such as "DedicatedStorage|Volatile".
	/// </summary>
	private const string FlagsAttribName = "flags";

	/// <summary>
	/// Namespace the storage root must carry; LoadOptionSets compares it ordinally and
	/// SaveOptionsSets writes it as the default namespace.
	/// </summary>
	private const string XmlNamespaceURI = "http://schemas.devart.example/appcore/2010/options";
	private const string OptionStorageElementName = "Options";
	private const string OptionSetElementName = "Set";
	/// <summary>
	/// Used as the id attribute of both Set elements and Option elements, in reading and in
	/// writing.
	/// </summary>
	private const string OptionSetIDAttribName = "id";
	private const string OptionElementName = "Option";
	/// <summary>
	/// File names are built from this stem and the extension: "Options.xml" for the common file of
	/// a folder, "Options.&lt;set id&gt;.xml" for a set with dedicated storage.
	/// </summary>
	private const string OptionStorageFileName = "Options";
	private const string OptionStorageFileExt = ".xml";

	#endregion

	/// <summary>
	/// Flags parsed from a registration's flags value; they choose the storage folder and file and
	/// decide when a set is written and reread.
	/// </summary>
	internal enum OptionSetFlags
	{
		None              = 0,
		/// <summary>
		/// The set gets its own file instead of the common file of its folder.
		/// </summary>
		DedicatedStorage  = 1 << 0,
		/// <summary>
		/// A volatile set is written to disk on every change and checked against the file on every
		/// access through EnsureOptionSet.
		/// </summary>
		Volatile          = 1 << 1,
		/// <summary>
		/// Shared carries the Volatile bit too (value 6), so parsing "Shared" alone also makes the
		/// set volatile; tests for Shared use (flags &amp; Shared) == Shared and so need both bits.
		/// </summary>
		Shared            = (1 << 2) | Volatile
	}

	#region Structures

	/// <summary>
	/// Registration record and load state of one option set. Options stays null until
	/// EnsureOptionSet has fully loaded it, and entries with null Options are skipped by saving,
	/// refreshing, grouping and disposing.
	/// </summary>
	internal sealed class OptionSetEntry
	{
		internal string Id;
		/// <summary>
		/// Taken from the owner of the registering item; names the plugin that supplies the factory
		/// or whose assembly holds ClassName.
		/// </summary>
		internal string PluginId;
		/// <summary>
		/// When empty the set comes from the plugin's IOptionSetFactory; otherwise the named type
		/// is created by reflection.
		/// </summary>
		internal string ClassName;
		internal OptionSet Options;
		internal OptionSetFlags Flags = OptionSetFlags.None;
		/// <summary>
		/// Hash of the non-default values as last read from or written to the storage file; -1
		/// means not computed yet.
		/// </summary>
		internal int StoredHash = -1;
		/// <summary>
		/// Cached hash of the in-memory non-default values, reset to -1 whenever values change so
		/// GetCurrentHash or SaveOptionSets recompute it. CurrentHash differing from StoredHash
		/// means there are unsaved local changes.
		/// </summary>
		internal int CurrentHash = -1;
		/// <summary>
		/// Result of GetOptionStorageFileHashCode at the last load, save or refresh;
		/// RefreshOptionSets rereads the file only when the current stamp differs from this one.
		/// </summary>
		internal int FileStamp = -1;
	}

	#endregion

	#region Fields

	/// <summary>
	/// Keyed by set id with the default ordinal, case-sensitive comparer; filled only by Initialize
	/// and set to null by Dispose.
	/// </summary>
	private Dictionary<string, OptionSetEntry> _sets = new Dictionary<string, OptionSetEntry>();
	private Foundation.ITracer _tracer;
	private CoreServiceProvider _core;
	/// <summary>
	/// Both folders stay null until Initialize runs, so Initialize has to be called before any
	/// operation that reaches a storage file.
	/// </summary>
	private string _sharedOptionsFolder;
	private string _isolatedOptionsFolder;
	/// <summary>
	/// Multicast handler swapped by compare-and-exchange in AddOptionChanged and
	/// RemoveOptionChanged; invoked with a set id and an option id, or with null as option id when
	/// any option of the set may have changed.
	/// </summary>
	private OptionChangedHandler _optionChanged;

	#endregion

	#region Constructors and Destructor

	/// <summary>
	/// The tracer is fetched once here; every log call checks it for null and for its level first,
	/// so a core without a tracer only turns logging off.
	/// </summary>
	internal OptionManager(CoreServiceProvider core)
	{
		if (core == null)
			throw new ArgumentNullException("core");

		_tracer = core.GetTracer();
		_core = core;
	}

	#endregion

	#region Methods: Public

	#region GetValue()

	/// <summary>
	/// Gets a value of an option in an option set.
	/// </summary>
	/// <typeparam name="T">A type of option value.</typeparam>
	/// <param name="setID">An identifier of an option set.</param>
	/// <param name="optionID">An identifier of an option.</param>
	/// <returns>A value for an option specified by <paramref name="optionID"/> argument.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="setID"/> is <see langword="null"/> or empty string.</exception>
	/// <exception cref="ArgumentException">An option set identified by <paramref name="setID"/> is not registered.</exception>
	public T GetValue<T>(string setID, string optionID)
	{
		if (string.IsNullOrEmpty(setID))
			throw new ArgumentNullException("setID");

		OptionSetEntry master = null;

		if (!_sets.TryGetValue(setID, out master))
			throw new ArgumentException(string.Format("The option set '{0}' is not registered.", setID), "setID");

		// With throwExceptions true, EnsureOptionSet either leaves Options loaded or throws, so
		// master.Options is not null on the next line; for volatile sets this call also pulls
		// newer values from the file first.
		this.EnsureOptionSet(master, true);

		return master.Options.GetValue<T>(optionID);
	}

	/// <summary>
	/// Tries to gets a value of an option in an option set.
	/// </summary>
	/// <typeparam name="T">A type of option value.</typeparam>
	/// <param name="setID">An identifier of an option set.</param>
	/// <param name="optionID">An identifier of an option.</param>
	/// <param name="value">A value for an option specified by <paramref name="optionID"/> argument.</param>
	/// <returns><see langword="true"/> if an option specified by <b>optionID</b> argument was found successfully; otherwise <see langword="false"/>.</returns>
	public bool TryGetValue<T>(string setID, string optionID, out T value)
	{
		// Every early return leaves value at default(T) and returns false instead of throwing,
		// including a set whose creation or loading fails.
		value = default(T);

		if (string.IsNullOrEmpty(setID))
			return false;

		OptionSetEntry master = null;

		if (!_sets.TryGetValue(setID, out master))
			return false;

		if (!this.EnsureOptionSet(master, false))
			return false;

		return master.Options.TryGetValue<T>(optionID, out value);
	}

	#endregion

	#region SetValue()

	/// <summary>
	/// Sets a value to an option in an option set and saves the option set if its value is changed.
	/// </summary>
	/// <param name="setID">An identifier of an option set.</param>
	/// <param name="optionID">An identifier of an option.</param>
	/// <param name="value">A value to be setted to an option specified by <paramref name="optionID"/> argument.</param>
	/// <exception cref="ArgumentNullException"><paramref name="setID"/> is <see langword="null"/> or empty string.</exception>
	/// <exception cref="ArgumentException">An option set identified by <paramref name="setID"/> is not registered.</exception>
	public void SetValue(string setID, string optionID, object value)
	{
		if (string.IsNullOrEmpty(setID))
			throw new ArgumentNullException("setID");

		OptionSetEntry master = null;

		if (!_sets.TryGetValue(setID, out master))
			throw new ArgumentException(string.Format("The option set '{0}' is not registered.", setID), "setID");

		this.EnsureOptionSet(master, true);

		// The current value is read as object so OptionSet.SetValue can compare it with the new
		// one; a true result means the two count as equal, and nothing is stored, saved or
		// announced.
		object oldValue = master.Options.GetValue<object>(optionID);

		if (master.Options.SetValue(optionID, oldValue, value))
			return; // value wasn't changed

		master.Options.SetInternalValue(optionID, value);
		// Invalidates the cached hash so the next save or refresh recomputes it and sees the set
		// as differing from StoredHash.
		master.CurrentHash = -1;

		// Volatile sets are written right away. The others are written only by SaveOptionSet or
		// SaveOptions.
		if ((master.Flags & OptionSetFlags.Volatile) == OptionSetFlags.Volatile)
			SaveMasterHandle(master, true);

		// The event is raised after the volatile save, so handlers see the file already written;
		// if the save throws, no event is raised.
		if (_optionChanged != null)
		{
			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
				_tracer.LogVerboseFormat("Start raise 'OptionChanged' event for the option '{0}' in '{1}'.", optionID, setID);

			_optionChanged(setID, optionID);

			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
				_tracer.LogVerboseFormat("Finish raise 'OptionChanged' event for the option '{0}' in '{1}'.", optionID, setID);
		}
	}

	#endregion

	#region GetDefaultValue()

	/// <summary>
	/// Gets a defult value of an option in an option set.
	/// </summary>
	/// <typeparam name="T">A type of option value.</typeparam>
	/// <param name="setID">An identifier of an option set.</param>
	/// <param name="optionID">An identifier of an option.</param>
	/// <returns>A value for an option specified by <paramref name="optionID"/> argument.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="setID"/> is <see langword="null"/> or empty string.</exception>
	/// <exception cref="ArgumentException">An option set identified by <paramref name="setID"/> is not registered.</exception>
	public T GetDefaultValue<T>(string setID, string optionID)
	{
		if (string.IsNullOrEmpty(setID))
			throw new ArgumentNullException("setID");

		OptionSetEntry master = null;

		if (!_sets.TryGetValue(setID, out master))
			throw new ArgumentException(string.Format("The option set '{0}' is not registered.", setID), "setID");

		// Defaults come from the created set instance, so the set is loaded even though only its
		// default value is read.
		this.EnsureOptionSet(master, true);

		return master.Options.GetDefaultValue<T>(optionID);
	}

	/// <summary>
	/// Tries to gets a defult value of an option in an option set.
	/// </summary>
	/// <typeparam name="T">A type of option value.</typeparam>
	/// <param name="setID">An identifier of an option set.</param>
	/// <param name="optionID">An identifier of an option.</param>
	/// <param name="defaultValue">A value for an option specified by <paramref name="optionID"/> argument.</param>
	/// <returns><see langword="true"/> if an option specified by <b>optionID</b> argument was found successfully; otherwise <see langword="false"/>.</returns>
	public bool TryGetDefaultValue<T>(string setID, string optionID, out T defaultValue)
	{
		defaultValue = default(T);

		if (string.IsNullOrEmpty(setID))
			return false;

		OptionSetEntry master = null;

		if (!_sets.TryGetValue(setID, out master))
			return false;

		if (!this.EnsureOptionSet(master, false))
			return false;

		// The current value is read first only to check that the option exists.
		if (!master.Options.TryGetValue<T>(optionID, out defaultValue))
			return false;

		defaultValue = master.Options.GetDefaultValue<T>(optionID);
		return true;
	}
	#endregion

	#region GetOptionSet()

	/// <summary>
	/// Gets an option set with a specified identifier.
	/// </summary>
	/// <param name="optionSetID">An identifier of an option set.</param>
	/// <param name="clone">Specify <c>true</c> to get a clone of the option set for the current <see cref="CoreServiceProvider">application core</see>, but not a reference to it.</param>
	/// <returns>An option set with specified identifier.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="optionSetID"/> is <see langword="null"/> or empty string.</exception>
	/// <exception cref="ArgumentException"><paramref name="optionSetID"/> represents identifier of an option set that is not registered.</exception>
	public OptionSet GetOptionSet(string optionSetID, bool clone)
	{
		if (string.IsNullOrEmpty(optionSetID))
			throw new ArgumentNullException("optionSetID");

		OptionSetEntry master = null;

		if (!_sets.TryGetValue(optionSetID, out master))
			throw new ArgumentException(string.Format("The option set '{0}' is not registered.", optionSetID), "optionSetID");

		this.EnsureOptionSet(master, true);

		// With clone false the caller gets the live master instance. CurrentHash is reset only by
		// SetValue, SetOptionSet and NotifyOptionSetChanged, so edits made on that instance count
		// as changes for saving and events only after one of these runs.
		if (clone)
			return (OptionSet)master.Options.Clone();
		else
			return master.Options;
	}

	#endregion

	#region SetOptionSet()

	/// <summary>
	/// Copies values from an option set to a master option set.
	/// </summary>
	/// <param name="optionSetID">An identifier of an option set.</param>
	/// <param name="newValues">An option set which values will be copied to the master option set.</param>
	/// <exception cref="ArgumentNullException"><paramref name="optionSetID"/> is <see langword="null"/> or empty string.</exception>
	/// <exception cref="ArgumentNullException"><paramref name="newValues"/> is <see langword="null"/>.</exception>
	/// <exception cref="ArgumentException"><paramref name="optionSetID"/> represents identifier of an option set that is not registered.</exception>
	public void SetOptionSet(string optionSetID, OptionSet newValues)
	{
		if (string.IsNullOrEmpty(optionSetID))
			throw new ArgumentNullException("optionSetID");

		if (newValues == null)
			throw new ArgumentNullException("newValues");

		OptionSetEntry master;

		if (!_sets.TryGetValue(optionSetID, out master))
			throw new ArgumentException(string.Format("The option set '{0}' is not registered.", optionSetID), "optionSetID");

		this.EnsureOptionSet(master, true);

		newValues.Merge(master.Options);
		// As in SetValue, the hash is invalidated, volatile sets are saved at once and the event
		// carries a null option id; there is no equality check here, so the event fires even when
		// no value differs.
		master.CurrentHash = -1;

		if ((master.Flags & OptionSetFlags.Volatile) == OptionSetFlags.Volatile)
			SaveMasterHandle(master, true);

		if (_optionChanged != null)
		{
			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
				_tracer.LogVerboseFormat("Start raise 'OptionChanged' event for the option set '{0}'.", optionSetID);

			_optionChanged(optionSetID, null);

			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
				_tracer.LogVerboseFormat("Finish raise 'OptionChanged' event for the option set '{0}'.", optionSetID);
		}
	}

	#endregion

	#region SaveOptionSet()

	/// <summary>
	/// Saves options of a specific option set, or of all option sets if no identifier is given.
	/// </summary>
	/// <param name="optionSetID">An identifier of an option set.</param>
	/// <exception cref="ArgumentException"><paramref name="optionSetID"/> represents identifier of an option set that is not registered.</exception>
	public void SaveOptionSet(string optionSetID)
	{
		// A null or empty id saves every loaded set, grouped by file, instead of throwing.
		if (string.IsNullOrEmpty(optionSetID))
		{
			this.SaveOptions();
			return;
		}

		OptionSetEntry master;

		if (!_sets.TryGetValue(optionSetID, out master))
			throw new ArgumentException(string.Format("The option set '{0}' is not registered.", optionSetID), "optionSetID");

		// Only this set's entry is merged into its file; other sets already stored in the same
		// file are read back and kept by SaveOptionSets. If the set was never loaded, the file is
		// written only when it did not exist yet.
		this.SaveMasterHandle(master, false);
	}

	/// <summary>
	/// The explicit interface members forward to the public methods so both routes share one
	/// implementation.
	/// </summary>
	void Contracts.IOptionManager.SaveOptions(string optionSetID)
	{
		this.SaveOptionSet(optionSetID);
	}
	#endregion

	#region NotifyOptionSetChanged()

	/// <summary>
	/// Marks an option set as changed, saves it if it is volatile and raises the option changed notification.
	/// </summary>
	/// <param name="optionSetID">An identifier of an option set.</param>
	/// <exception cref="ArgumentNullException"><paramref name="optionSetID"/> is <see langword="null"/> or empty string.</exception>
	/// <exception cref="ArgumentException">An option set with <paramref name="optionSetID"/> identifier does not exist.</exception>
	public void NotifyOptionSetChanged(string optionSetID)
	{
		if (string.IsNullOrEmpty(optionSetID))
			throw new ArgumentNullException("setID");

		OptionSetEntry master = null;

		if (!_sets.TryGetValue(optionSetID, out master))
			throw new ArgumentException(string.Format("The option set '{0}' is not registered.", optionSetID), "setID");

		// The set is loaded first so a volatile save below has values to write.
		this.EnsureOptionSet(master, true);

		// Resetting the cache lets SaveOptionSets detect edits made directly on an instance from
		// GetOptionSet as a difference from StoredHash.
		master.CurrentHash = -1;

		if ((master.Flags & OptionSetFlags.Volatile) == OptionSetFlags.Volatile)
			SaveMasterHandle(master, true);

		if (_optionChanged != null)
		{
			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
				_tracer.LogVerboseFormat("Start raise 'OptionChanged' event for options in '{0}'.", optionSetID);

			_optionChanged(optionSetID, null);

			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
				_tracer.LogVerboseFormat("Finish raise 'OptionChanged' event for options in '{0}'.", optionSetID);
		}
	}

	void Contracts.IOptionManager.RefreshOptions(string optionSetID)
	{
		this.NotifyOptionSetChanged(optionSetID);
	}

	/// <summary>
	/// Check for option changes done outside the application. If any option set is changed - it will be refreshed.
	/// </summary>
	public void CheckOutsideChanges()
	{
		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerbose("Check for outside option changes.");

		// Only loaded sets are grouped; each file is read at most once per call, and only when its
		// stamp differs from a grouped set's FileStamp.
		var sets = this.GetMasterHandlesPerFile();

		for (int i = 0; i < sets.Count; i++)
		{
			var set = sets[i];
			this.RefreshOptionSets(set.Key, set.Value);
		}
	}

	void Contracts.IOptionManager.CheckForChanges()
	{
		this.CheckOutsideChanges();
	}
	#endregion

	#region OptionChanged

	/// <summary>
	/// Adds a handler that is called when any option changed. This includes changes in options by a user or an options file.
	/// </summary>
	public void AddOptionChanged(OptionChangedHandler value)
	{
		// Lock-free add: Delegate.Combine builds a new delegate from a snapshot, and
		// CompareExchange installs it only if no other thread replaced the field in between;
		// otherwise the loop retries with the fresh value.
		for (; ; )
		{
			OptionChangedHandler snapshot = _optionChanged;
			OptionChangedHandler newValue = (OptionChangedHandler)Delegate.Combine(snapshot, value);
			if (System.Threading.Interlocked.CompareExchange<OptionChangedHandler>(ref _optionChanged, newValue, snapshot) == snapshot)
				break;
		}
	}

	event OptionChangedHandler Contracts.IOptionManager.OptionChanged
	{
		add { this.AddOptionChanged(value); }
		remove { this.RemoveOptionChanged(value); }
	}

	/// <summary>
	/// Removes a handler that is called when any option changed.
	/// </summary>
	public void RemoveOptionChanged(OptionChangedHandler value)
	{
		// Delegate.Remove returns the snapshot unchanged when the handler is not in it and null
		// once the last handler is gone, which the null checks before each invocation rely on.
		for (; ; )
		{
			OptionChangedHandler snapshot = _optionChanged;
			OptionChangedHandler newValue = (OptionChangedHandler)Delegate.Remove(snapshot, value);
			if (System.Threading.Interlocked.CompareExchange<OptionChangedHandler>(ref _optionChanged, newValue, snapshot) == snapshot)
				break;
		}
	}

	#endregion

	#region Dispose()

	public void Dispose()
	{
		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerbose("Dispose option manager.");

		// Only loaded sets whose instance implements IDisposable are disposed; no values are saved
		// here.
		if (_sets != null)
		{
			foreach (var item in _sets)
			{
				var disposable = item.Value.Options as IDisposable;

				if (disposable != null)
				{
					if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
						_tracer.LogVerboseFormat("Dispose option set '{0}'.", item.Key);

					try
					{
						disposable.Dispose();
					}
					catch (Exception ex)
					{
						if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
							_tracer.LogErrorFormat("Failed to dispose option set '{0}': {1} ({2})",
								item.Key, ex.Message, ex.GetType().FullName);

						// The rethrow ends the loop, so later sets are not disposed and _sets,
						// _core and _tracer keep their values.
						throw;
					}
				}
			}

			// Every lookup by id reads _sets, so the manager cannot be used after this point.
			_sets = null;
		}

		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerbose("Option manager disposed.");

		_core = null;
		_tracer = null;
	}

	#endregion

	#endregion

	#region Methods: Internal

	/// <summary>
	/// Initializes the class.
	/// </summary>
	internal void Initialize(IDataTree tree, string isolatedOptionsFolder, string sharedOptionsFolder)
	{
		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerbose("Initialization of option manager started.");

		if (tree == null)
			throw new ArgumentNullException("tree");

		if (string.IsNullOrEmpty(isolatedOptionsFolder))
			throw new ArgumentNullException("isolatedOptionsFolder");

		if (string.IsNullOrEmpty(sharedOptionsFolder))
			throw new ArgumentNullException("sharedOptionsFolder");

		// Equal folders only draw a warning; non-dedicated shared and isolated sets then resolve
		// to the same "Options.xml".
		if (string.Equals(isolatedOptionsFolder, sharedOptionsFolder, StringComparison.OrdinalIgnoreCase) &&
			_tracer != null && _tracer.Level >= Foundation.TraceLevel.Warning)
			_tracer.LogWarningFormat("The folder for shared options is the same as for isolated options: '{0}'.", isolatedOptionsFolder);

		// Path.Combine returns its second argument as is when it is rooted, so an absolute folder
		// is used unchanged and a relative one ends up under the local application data folder.
		string appDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

		_isolatedOptionsFolder = System.IO.Path.Combine(appDataFolder, isolatedOptionsFolder);
		_sharedOptionsFolder = System.IO.Path.Combine(appDataFolder, sharedOptionsFolder);

		IDataNode node;
		// A missing or empty options node is only logged; the manager then holds no sets and every
		// lookup by id fails.
		if (tree.TryGetNode(null, OptionRoot, out node))
		{
			if (node.Items == null || node.Items.Count == 0)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Warning)
					_tracer.LogWarningFormat("A data tree contains node '{0}' wich has no items (option sets).", OptionRoot);
			}
			else
			{
				for (int i = 0; i < node.Items.Count; i++)
				{
					// Items whose name is not the set item type come back null and are skipped.
					var handle = TryParseHandle(node.Items[i]);

					if (handle != null)
					{
						// Entries without an id or owner plugin are logged and dropped; for a
						// duplicate id the first registration stays, because the later one is
						// never added.
						if (string.IsNullOrEmpty(handle.Id) || string.IsNullOrEmpty(handle.PluginId))
						{
							if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
								_tracer.LogErrorFormat("An option set is registered incorrectly: ID='{0}', PluginID='{1}'",
										handle.Id, handle.PluginId);
						}
						else if (_sets.ContainsKey(handle.Id))
						{
							if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
								_tracer.LogErrorFormat("The option set '{0}' is already registered.",
									handle.Id);
						}
						else
						{
							// Without DedicatedStorage, each change to a volatile set reads and
							// rewrites the common file with all its sets; this is reported, but
							// the set is still registered.
							if ((handle.Flags & OptionSetFlags.Volatile) == OptionSetFlags.Volatile && (handle.Flags & OptionSetFlags.DedicatedStorage) == 0 &&
								_tracer != null && _tracer.Level >= Foundation.TraceLevel.Warning)
								_tracer.LogWarningFormat(
									"The option set '{0}' has 'Volatile' flag, but has no 'DedicatedStorage' flag set. This may impact the performance.",
									handle.Id);

							_sets.Add(handle.Id, handle);

							if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
								_tracer.LogVerboseFormat("An option set is successfully registered: ID='{0}', PluginID='{1}', ClassName='{2}'.",
									handle.Id, handle.PluginId, handle.ClassName ?? "");
						}
					}
				}
			}
		}
		else
		{
			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Warning)
				_tracer.LogWarningFormat("A data tree doesn't contain '{0}' node.", OptionRoot);
		}

		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerbose("Initialization of option manager finished.");
	}

	#endregion

	#region Methods: Private

	private OptionSetEntry TryParseHandle(IDataItem item)
	{
		if (item == null)
			throw new ArgumentNullException("item");

		OptionSetEntry handle;

		if (!string.Equals(item.Name, SetItemType, StringComparison.OrdinalIgnoreCase))
		{
			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
				_tracer.LogErrorFormat("An item has type of '{0}', but '{1}' expected.",
					item.Name, SetItemType);

			return null;
		}

		handle = new OptionSetEntry();
		// The owner of the item becomes the plugin id; the id and class name come from the item's
		// named values below.
		handle.PluginId = item.Owner;

		if (item.ValueNames != null)
		{
			foreach (string name in item.ValueNames)
			{
				string value = item.GetValue(name);

				if (string.Equals(name, IDAttribName, StringComparison.OrdinalIgnoreCase))
				{
					handle.Id = value;
				}
				else if (string.Equals(name, ClassNameAttribName, StringComparison.OrdinalIgnoreCase))
				{
					handle.ClassName = value;

					if (string.IsNullOrEmpty(handle.ClassName) &&
						_tracer != null && _tracer.Level >= Foundation.TraceLevel.Warning)
						_tracer.LogWarningFormat("The option set '{0}' has the named-value '{1}' with empty value.",
							handle.Id, ClassNameAttribName);
				}
				else if (string.Equals(name, FlagsAttribName, StringComparison.OrdinalIgnoreCase))
				{
					if (string.IsNullOrEmpty(value))
					{
						if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Warning)
							_tracer.LogWarningFormat("The option set '{0}' has the named-value '{1}' with empty value.",
								handle.Id, FlagsAttribName);
					}
					else
					{
						// Example: "DedicatedStorage|Shared" gives 1 | 6 = 7. Names are matched
						// case-insensitively but not trimmed, so "Volatile | Shared" yields the
						// unknown names "Volatile " and " Shared", which are logged and ignored.
						string[] flags = value.Split('|');

						foreach (string flag in flags)
						{
							if (flag.Equals("DedicatedStorage", StringComparison.OrdinalIgnoreCase))
							{
								handle.Flags |= OptionSetFlags.DedicatedStorage;
							}
							else if (flag.Equals("Volatile", StringComparison.OrdinalIgnoreCase))
							{
								handle.Flags |= OptionSetFlags.Volatile;
							}
							else if (flag.Equals("Shared", StringComparison.OrdinalIgnoreCase))
							{
								handle.Flags |= OptionSetFlags.Shared;
							}
							else if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Warning)
							{
								_tracer.LogWarningFormat("The option set '{0}' has unknown flag '{1}'.",
									handle.Id, flag);
							}
						}
					}
				}
				else if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Warning)
				{
					_tracer.LogWarningFormat("An 'option set' item has unknown named value '{0}' with value '{1}'.",
						name, value);
				}
			}
		}

		return handle;
	}

	/// <summary>
	/// Builds the set instance for a registration, either through the owning plugin's
	/// IOptionSetFactory when no class name is given or by reflection on the plugin's assembly
	/// otherwise. throwExcepion decides, at each failure, between throwing and logging then
	/// returning null, so TryGetValue and TryGetDefaultValue can degrade to false.
	/// </summary>
	private OptionSet CreateOptionSet(string pluginID, string optionSetID, string className, bool throwExcepion)
	{
		if (string.IsNullOrEmpty(pluginID))
		{
			if (throwExcepion)
				throw new ArgumentNullException("pluginID");
			return null;
		}

		if (string.IsNullOrEmpty(optionSetID))
		{
			if (throwExcepion)
				throw new ArgumentNullException("optionSetID");
			return null;
		}

		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerboseFormat("Create options set '{0}' from plugin '{1}'.",
				optionSetID, pluginID);

		OptionSet optionSet = null;

		if (string.IsNullOrEmpty(className))
		{
			IServiceManager services = _core.GetServiceManager();

			if (services == null)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to create the options set '{0}' from the plugin '{1}', because the service manager is not available.",
						optionSetID, pluginID);

				if (throwExcepion)
					throw new InvalidOperationException("The service manager is not initialized.");

				return null;
			}

			IOptionSetFactory factory;

			// The throwing path asks with GetPluginService and rethrows its exception; the other
			// path uses TryGetPluginService and returns null when no factory comes back.
			if (throwExcepion)
			{
				try
				{
					factory = services.GetPluginService<IOptionSetFactory>(pluginID);
				}
				catch (Exception ex)
				{
					if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
						_tracer.LogErrorFormat("Failed to create the options set '{0}', because the plugin '{1}' didn't provide a 'option set factory' object: {2} ({3})",
							optionSetID, pluginID, ex.Message, ex.GetType().FullName);

					throw;
				}
			}
			else if (!services.TryGetPluginService<IOptionSetFactory>(pluginID, true, out factory))
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to create the options set '{0}', because the plugin '{1}' didn't provide a 'option set factory' object.",
						optionSetID, pluginID);

				return null;
			}

			// A factory returning null is treated like any other creation failure: an
			// ArgumentException in throwing mode, otherwise null.
			optionSet = factory.CreateOptionSet(optionSetID);

			if (optionSet == null)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Warning)
					_tracer.LogWarningFormat("The plugin '{1}' returned NULL when was asked to create the option set '{1}'.",
						pluginID, optionSetID);

				if (throwExcepion)
					throw new ArgumentException(string.Format("The plugin '{0}' failed to create option set '{1}' via factory.", pluginID, optionSetID));

				return null;
			}
		}
		else
		{
			IPluginManager plugins = _core.GetPluginManager();

			if (plugins == null)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to create the options set '{0}' from the plugin '{1}', because the plugin manager is not available.",
						optionSetID, pluginID);

				if (throwExcepion)
					throw new InvalidOperationException("The plugin manager is not initialized.");

				return null;
			}

			IPlugin plugin = null;

			try
			{
				// Loading the plugin is needed even on this path only to reach the assembly that
				// holds the option set type.
				plugin = plugins.Load(pluginID);
			}
			catch (Exception ex)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to create the options set '{0}', because the plugin '{1}' has failed to load: {2} ({3})",
						optionSetID, pluginID, ex.Message, ex.GetType().FullName);

				if (throwExcepion)
					throw;

				return null;
			}

			// The type is looked up in the assembly defining the plugin object's runtime type, so
			// ClassName must be a full type name in that assembly; GetType is called with
			// throwOnError true and ignoreCase false.
			System.Reflection.Assembly assembly = plugin.GetType().Assembly;

			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
				_tracer.LogVerboseFormat("Find type '{0}' in assembly '{1}'.",
					className, assembly.FullName);

			Type optionSetType;

			try
			{
				optionSetType = assembly.GetType(className, true, false);
			}
			catch (Exception ex)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to create the options set '{0}', because the type '{1}' failed to load from assembly '{2}': {3} ({4})",
						optionSetID, className, assembly.FullName, ex.Message, ex.GetType().FullName);

				if (throwExcepion)
					throw;

				return null;
			}

			// BindingFlags include NonPublic, so a private or internal parameterless constructor
			// is accepted as well as a public one.
			System.Reflection.ConstructorInfo constructor = optionSetType.GetConstructor(
								System.Reflection.BindingFlags.Instance | 
								System.Reflection.BindingFlags.NonPublic | 
								System.Reflection.BindingFlags.Public, 
								null, 
								Type.EmptyTypes, 
								null);

			if (constructor == null)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to create the options set '{0}', because the type '{1}' doesn't have a default constructor.",
						optionSetID, optionSetType.FullName);

				if (throwExcepion)
					throw new MissingMethodException(string.Format("The parameterless constructor for type '{0}' could not be found.", optionSetType.FullName));

				return null;
			}

			object option = null;

			try
			{
				// Reflection wraps an exception thrown by the constructor in
				// TargetInvocationException, which is what gets logged or rethrown here.
				option = constructor.Invoke(null);
			}
			catch (Exception ex)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to create the options set '{0}', because the call of constructor on type '{1}' threw an exception: {2} ({3})",
						optionSetID, optionSetType.FullName, ex.Message, ex.GetType().FullName);

				if (throwExcepion)
					throw;

				return null;
			}

			// The type check runs after construction, so a type that does not derive from
			// OptionSet is detected only once its constructor has already run.
			optionSet = option as OptionSet;

			if (optionSet == null)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to create the options set '{0}', because the type '{1}' doesn't inherit '{2}' class.",
						optionSetID, optionSetType.FullName, typeof(OptionSet).FullName);

				if (throwExcepion)
					throw new InvalidCastException(string.Format("The type '{0}' cannot be cast to '{1}' in order to create an option set '{2}'.", optionSetType.FullName, typeof(OptionSet).FullName, optionSetID));

				return null;
			}
		}

		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerboseFormat("The options set '{0}' from plugin '{1}' successfully created.",
				optionSetID, pluginID);

		return optionSet;
	}

	private bool EnsureOptionSet(OptionSetEntry handle, bool throwExceptions)
	{
		// Double-checked locking on the entry: the unlocked test keeps access to loaded sets
		// cheap, and the second test inside the lock stops two threads from creating and loading
		// the same set twice.
		if (handle.Options == null)
		{
			lock (handle)
			{
				if (handle.Options == null)
				{
					if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
						_tracer.LogVerboseFormat("Validate option set '{0}'.", handle.Id);

					OptionSet options = this.CreateOptionSet(handle.PluginId, handle.Id, handle.ClassName, throwExceptions);

					if (options == null)
						return false;

					// reset to defaults
					if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
						_tracer.LogVerboseFormat("Reset values to defaults in the option set '{0}'.", handle.Id);

					try
					{
						// Defaults are applied before the file is read, so options absent from the
						// file keep their default values.
						options.ResetValues();
					}
					catch (Exception ex)
					{
						if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
							_tracer.LogErrorFormat("Failed to reset values in the option set '{0}': {1} ({2})",
								handle.Id, ex.Message, ex.GetType().FullName);

						if (throwExceptions)
							throw;

						return false;
					}

					// Loading works on a copy of the entry and copies the results back only on
					// success, so other threads never see a non-null Options that is still half
					// loaded, and a failed load leaves the entry unloaded for a later attempt.
					OptionSetEntry loading = new OptionSetEntry();
					loading.Id = handle.Id;
					loading.PluginId = handle.PluginId;
					loading.ClassName = handle.ClassName;
					loading.Flags = handle.Flags;
					loading.StoredHash = handle.StoredHash;
					loading.CurrentHash = handle.CurrentHash;
					loading.FileStamp = handle.FileStamp;
					loading.Options = options;

					// LoadMasterHandle returns false only for a null entry; an unreadable file
					// either throws here or, in non-throwing mode, leaves the reset defaults in
					// place and still counts as loaded.
					if (!this.LoadMasterHandle(loading, throwExceptions))
						return false;

					handle.StoredHash = loading.StoredHash;
					handle.CurrentHash = loading.CurrentHash;
					handle.FileStamp = loading.FileStamp;
					handle.Options = options;
				}
			}
		}

		// Volatile sets compare the file stamp on every access; right after loading the stamps
		// match, so the file is not read a second time.
		if ((handle.Flags & OptionSetFlags.Volatile) == OptionSetFlags.Volatile)
		{
			try
			{
				string filePath = this.GetOptionStorageFilePath(handle.Id, handle.Flags);
				OptionSetEntry[] singleHandle = { handle };
				// A single-element array lets the common refresh routine handle just this set.
				this.RefreshOptionSets(filePath, singleHandle);
			}
			catch (Exception ex)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to refresh option set '{0}': {1} ({2})",
						handle.Id, ex.Message, ex.GetType().FullName);

				if (throwExceptions)
					throw;

				return false;
			}
		}

		return true;
	}

	private bool LoadMasterHandle(OptionSetEntry handle, bool throwExceptions)
	{
		if (handle == null)
		{
			if (throwExceptions)
				throw new ArgumentNullException("handle");
			return false;
		}

		string filePath = this.GetOptionStorageFilePath(handle.Id, handle.Flags);
		// The stamp is taken before reading, so a write landing in between leaves an older stamp
		// and the next refresh reads the file again.
		int fileHashCode = this.GetOptionStorageFileHashCode(filePath);

		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerboseFormat("Load values for the option set '{0}' from file '{1}'.",
					handle.Id, filePath);

		// Filtering by id means the result holds at most this set, hence the Count == 1 test; a
		// missing or unreadable file leaves the reset defaults.
		var sets = this.LoadOptionSets(filePath, handle.Id, throwExceptions);

		if (sets != null && sets.Count == 1)
		{
			var values = sets[handle.Id];
			LoadValues(handle.Options, values);
		}

		// StoredHash is -1 on the first load, so the hash of the values just loaded (only those
		// differing from defaults) becomes both the stored and the current hash; a set left
		// entirely at defaults hashes like an empty one.
		if (handle.StoredHash == -1)
			handle.CurrentHash = handle.StoredHash = ComputeHashCode(GetValues(handle.Options, true));

		handle.FileStamp = fileHashCode;

		return true;
	}

	private bool SaveMasterHandle(OptionSetEntry handle, bool throwExceptions)
	{
		if (handle == null)
		{
			if (throwExceptions)
				throw new ArgumentNullException("optionSetID");
			return false;
		}

		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerboseFormat("Save values for the option set '{0}'.",
					handle.Id);

		// Saving one set still goes through SaveOptionSets, which merges it with everything else
		// already stored in that file.
		List<OptionSetEntry> setsPerFile = new List<OptionSetEntry>(1);
		setsPerFile.Add(handle);

		this.SaveOptionSets(this.GetOptionStorageFilePath(handle.Id, handle.Flags), setsPerFile);

		return true;
	}

	private void SaveOptions()
	{
		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerbose("Save all options.");

		// Groups are saved one after another; an exception from one file stops the loop, and the
		// remaining files are not saved.
		var sets = this.GetMasterHandlesPerFile();

		for (int i = 0; i < sets.Count; i++)
		{
			var set = sets[i];
			this.SaveOptionSets(set.Key, set.Value);
		}

		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Information)
			_tracer.LogInfo("All options were successfully saved.");
	}

	/// <summary>
	/// Reads the target file, merges the given sets into its contents and rewrites it when needed.
	/// A set absent from the file, or with CurrentHash differing from StoredHash, wins and forces a
	/// write. Otherwise, if the file's copy hashes differently from StoredHash, it was changed
	/// elsewhere and its values are taken into memory without forcing a write. Sets in the file
	/// that are not among the handles are written back as read.
	/// </summary>
	private void SaveOptionSets(string filePath, IList<OptionSetEntry> handles)
	{
		if (string.IsNullOrEmpty(filePath))
			throw new ArgumentNullException("filePath");

		if (handles == null)
			throw new ArgumentNullException("handles");

		if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
			_tracer.LogVerboseFormat("Save {0} option sets to file '{1}'.",
					handles.Count, filePath);

		int fileHashCode = -1;
		Dictionary<string, Dictionary<string, string>> sets = null;
		List<OptionSetEntry> handlesWithChangedValues = new List<OptionSetEntry>();

		// check that file was changed to refresh it before saving
		bool mustSave = false;
		if (_core.GetFileSystem().FileExists(filePath))
		{
			fileHashCode = this.GetOptionStorageFileHashCode(filePath);
			// Reading with throwOnError true means a file that cannot be parsed aborts the save
			// instead of being overwritten.
			sets = this.LoadOptionSets(filePath, null, true);
		}

		if (sets == null)
		{
			sets = new Dictionary<string, Dictionary<string, string>>(handles.Count);
		}

		for (int i = 0; i < handles.Count; i++)
		{
			OptionSetEntry handle = handles[i];
			if (handle.Options != null)
			{
				Dictionary<string, string> set;
				sets.TryGetValue(handle.Id, out set);
				// Holds only the non-default values, or null when all options are at defaults;
				// null is later written as an empty Set element.
				var versionValues = GetValues(handle.Options, true);

				// compute hash codes
				if (handle.CurrentHash == -1)
					handle.CurrentHash = ComputeHashCode(versionValues);
				if (set == null)
					mustSave = true;
				else if (handle.CurrentHash != handle.StoredHash)
					mustSave = true;
				else
				{
					// otherwise, double check that file contains the same data
					int fileSetHashCode = ComputeHashCode(set);
					// Worked case: StoredHash 100, local values unchanged so CurrentHash
					// recomputes to 100, file copy hashes to 200; the file values are loaded,
					// CurrentHash becomes 200, StoredHash follows below, and this set forces no
					// write.
					if (fileSetHashCode != handle.StoredHash)
					{
						// check that set was realy changed (local values are newest)
						if (LoadValues(handle.Options, set))
							handlesWithChangedValues.Add(handle);

						// set new values
						versionValues = set;

						handle.CurrentHash = fileSetHashCode;
					}
				}
				// Puts the chosen values into the file image, which in the adopted case is the
				// file's own dictionary, so that entry is written back exactly as read.
				sets[handle.Id] = versionValues;
				handle.StoredHash = handle.CurrentHash;
			}
		}

		// fileHashCode stays -1 when the file did not exist, so a missing file is always created,
		// even when no set demanded a write.
		if (mustSave || fileHashCode == -1)
		{
			string directory = System.IO.Path.GetDirectoryName(filePath);

			if (!_core.GetFileSystem().DirectoryExists(directory))
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
					_tracer.LogVerboseFormat("The directory '{0}' does not exit. Create it.",
							directory);

				_core.GetFileSystem().CreateDirectory(directory);
			}

			System.IO.Stream stream = null;

			try
			{
				// FileMode.Create truncates an existing file; FileShare.Read lets others read
				// while it is being written.
				stream = _core.GetFileSystem().OpenFile(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
			}
			catch (Exception ex)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to open file '{0}' for writing: {1} ({2})",
						filePath, ex.Message, ex.GetType().FullName);

				throw;
			}

			try
			{
				SaveOptionsSets(stream, sets);
			}
			catch (Exception ex)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to save options to file '{0}': {1} ({2})",
						filePath, ex.Message, ex.GetType().FullName);

				throw;
			}
			finally
			{
				// The stream is closed here on success and failure alike, because SaveOptionsSets
				// leaves it open.
				stream.Close();
			}

			// The stamp is taken again after writing, since size and creation time may have
			// changed, so this manager's own write is not later taken for an outside change.
			fileHashCode = this.GetOptionStorageFileHashCode(filePath);

			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Verbose)
				_tracer.LogVerboseFormat("{0} option sets were successfully saved to file '{1}'.",
						handles.Count, filePath);
		}

		// Every loaded set of the group gets the new stamp, written or not, since all of them now
		// match this file.
		for (int i = 0; i < handles.Count; i++)
		{
			OptionSetEntry handle = handles[i];
			if (handle.Options != null)
				handle.FileStamp = fileHashCode;
		}

		// notify about changes
		if (handlesWithChangedValues.Count > 0 && _optionChanged != null)
		{
			// Events are raised only after the file is written and the stamps are updated, with a
			// null option id.
			foreach (OptionSetEntry handle in handlesWithChangedValues)
			{
				_optionChanged(handle.Id, null);
			}
		}
	}

	/// <summary>
	/// Returns null when the file does not exist, and with throwOnError false also when it cannot
	/// be opened or parsed, after logging. optionSetID is passed on as a filter and shown in log
	/// text; null reads every set.
	/// </summary>
	private Dictionary<string, Dictionary<string, string>> LoadOptionSets(string filePath, string optionSetID, bool throwOnError)
	{
		if (string.IsNullOrEmpty(filePath))
			throw new ArgumentNullException("filePath");

		System.IO.Stream stream = null;

		try
		{
			if (_core.GetFileSystem().FileExists(filePath))
				stream = _core.GetFileSystem().OpenFile(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
		}
		catch (Exception ex)
		{
			if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
				_tracer.LogErrorFormat("Failed to open file '{0}' to load option set '{1}': {2} ({3})",
					filePath, optionSetID, ex.Message, ex.GetType().FullName);

			if (throwOnError)
				throw;

			return null;
		}

		if (stream == null)
			return null;

		try
		{
			Dictionary<string, Dictionary<string, string>> sets = null;

			try
			{
				sets = LoadOptionSets(stream, optionSetID);
			}
			catch (Exception ex)
			{
				if (_tracer != null && _tracer.Level >= Foundation.TraceLevel.Error)
					_tracer.LogErrorFormat("Failed to load options from file '{0}' for option set '{1}': {2} ({3})",
						filePath, optionSetID, ex.Message, ex.GetType().FullName);

				if (throwOnError)
					throw;

				return null;
			}

			return sets;
		}
		finally
		{
			// Reached on every path once the file was opened, including when parsing throws.
			stream.Close();
		}
	}

	/// <summary>
	/// Parses a storage document into a dictionary from set id to a dictionary from option id to
	/// string value; optionSetID, when not empty, keeps only the set with that exact id.
	/// </summary>
	private static Dictionary<string, Dictionary<string, string>> LoadOptionSets(System.IO.Stream stream, string optionSetID)
	{
		if (stream == null)
			throw new ArgumentNullException("stream");

		var sets = new Dictionary<string, Dictionary<string, string>>();

		using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream))
		{
			// DTDs are refused and no resolver is set, so the document cannot pull in external
			// entities or resources.
			reader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
			reader.XmlResolver = null;

			// MoveToContent skips the declaration, comments and whitespace so the root element can
			// be checked.
			reader.MoveToContent();

			// The root must be in the storage namespace (ordinal) and be named Options (ignoring
			// case); otherwise an XmlException with line and position is thrown.
			if (!string.Equals(reader.NamespaceURI, XmlNamespaceURI, StringComparison.Ordinal))
				throw new System.Xml.XmlException(
					string.Format("The given XML is not conformant to the following specification: {0}", XmlNamespaceURI),
					null, reader.LineNumber, reader.LinePosition);

			if (!string.Equals(reader.LocalName, OptionStorageElementName, StringComparison.OrdinalIgnoreCase))
				throw new System.Xml.XmlException(
					"The given XML is not a valid option staorage.",
					null, reader.LineNumber, reader.LinePosition);

			// Steps past the root start tag so the loop starts at its first child.
			reader.Read();

			while (true)
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (!string.Equals(reader.LocalName, OptionSetElementName, StringComparison.OrdinalIgnoreCase) && 
						!string.Equals(reader.NamespaceURI, XmlNamespaceURI, StringComparison.Ordinal))
						throw new System.Xml.XmlException(
							string.Format("Unexpected element '{0}'.", reader.LocalName),
							null, reader.LineNumber, reader.LinePosition);

					// Captured before MoveToAttribute, because once the reader sits on an
					// attribute IsEmptyElement no longer describes the element.
					bool node_is_empty = reader.IsEmptyElement;

					if (!reader.MoveToAttribute(OptionSetIDAttribName))
						throw new System.Xml.XmlException(
							string.Format("The element '{0}' has no '{1}' attribute.", reader.LocalName, OptionSetIDAttribName),
							null, reader.LineNumber, reader.LinePosition);

					string set_id = reader.Value;

					if (string.IsNullOrEmpty(set_id))
						throw new System.Xml.XmlException(
							string.Format("The attribute '{0}' has empty value.", reader.LocalName),
							null, reader.LineNumber, reader.LinePosition);

					// With a filter, a non-matching set is skipped by jumping to the next Set
					// element in the namespace; continue bypasses the Read at the bottom so the
					// element found is handled on the next pass, and the parse ends when none
					// follows.
					if (!string.IsNullOrEmpty(optionSetID) && !string.Equals(set_id, optionSetID,
																StringComparison.Ordinal))
					{
						if (!reader.ReadToFollowing(OptionSetElementName, XmlNamespaceURI))
							break;
						continue;
					}

					Dictionary<string, string> set;

					// A repeated set id merges into the first set's dictionary, and later Option
					// values replace earlier ones with the same id.
					if (!sets.TryGetValue(set_id, out set))
						sets[set_id] = set = new Dictionary<string, string>();

					if (!node_is_empty)
					{
						// read option set items
						while (reader.Read())
						{
							// The inner loop ends at this set's end tag; elements other than
							// Option in the namespace are passed over.
							if (reader.NodeType == System.Xml.XmlNodeType.EndElement && string.Equals(reader.LocalName, OptionSetElementName, StringComparison.OrdinalIgnoreCase) && string.Equals(reader.NamespaceURI, XmlNamespaceURI, StringComparison.Ordinal))
								break;

							if (reader.NodeType == System.Xml.XmlNodeType.Element && string.Equals(reader.LocalName, OptionElementName, StringComparison.OrdinalIgnoreCase) && string.Equals(reader.NamespaceURI, XmlNamespaceURI, StringComparison.Ordinal))
							{
								node_is_empty = reader.IsEmptyElement;

								if (!reader.MoveToAttribute(OptionSetIDAttribName))
									throw new System.Xml.XmlException(
										string.Format("The element '{0}' has no '{1}' attribute.", reader.LocalName, OptionSetIDAttribName),
										null, reader.LineNumber, reader.LinePosition);

								string value_id = reader.Value;

								if (string.IsNullOrEmpty(value_id))
									throw new System.Xml.XmlException(
										string.Format("The attribute '{0}' has empty value.", reader.LocalName),
										null, reader.LineNumber, reader.LinePosition);

								string value = null;

								// An empty Option element stores null; otherwise ReadString
								// returns its text content.
								if (!node_is_empty)
									value = reader.ReadString();

								set[value_id] = value;
							}
						}
					}
				}

				// Moves to the next node after each set or non-element node, and stops at the end
				// of the document.
				if (!reader.Read())
					break;
			} // continue reading XML
		}

		return sets;
	}

	/// <summary>
	/// Writes the storage document: the root Options element in the namespace, a Set element per
	/// entry with its id, and an Option element per value.
	/// </summary>
	private static void SaveOptionsSets(System.IO.Stream stream, Dictionary<string, Dictionary<string, string>> sets)
	{
		if (stream == null)
			throw new ArgumentException("stream");

		System.IO.Stream strWrite = stream;
		System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
		// Leaves the stream open for the caller, which closes it in its own finally block.
		settings.CloseOutput = false;
		settings.Encoding = System.Text.Encoding.UTF8;

		using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(strWrite, settings))
		{				
				writer.WriteStartDocument();
					writer.WriteStartElement(OptionStorageElementName, XmlNamespaceURI);
					// Declares the namespace as default, so the unprefixed Set and Option elements
					// written below belong to it, as the reader requires.
					writer.WriteAttributeString("xmlns", null, null, XmlNamespaceURI);

						foreach (var set_entry in sets)
						{
							string set_id = set_entry.Key;
							writer.WriteStartElement(OptionSetElementName);
							writer.WriteAttributeString(OptionSetIDAttribName, set_id);

								// write values
								var set = set_entry.Value;
								// A null value dictionary, which GetValues returns when everything
								// is at defaults, yields a Set element without options.
								if (set != null)
								{
									foreach (var value_entry in set)
									{
										string value_id = value_entry.Key;
										string value = value_entry.Value;

										writer.WriteStartElement(OptionElementName);
										writer.WriteAttributeString(OptionSetIDAttribName, value_id);
										// Marks the whitespace of every value as significant.
										writer.WriteAttributeString("xml", "space", null, "preserve");
										// Null values are written as empty text.
										writer.WriteString(value ?? string.Empty);
										writer.WriteEndElement();
									}
								}

							writer.WriteEndElement();
						}

					writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Turns a set's options into strings keyed by internal name; with compareWithDefaults only
	/// values differing from their defaults are kept. Returns null rather than an empty dictionary
	/// when nothing is kept, which ComputeHashCode and SaveOptionsSets both accept.
	/// </summary>
	private static Dictionary<string, string> GetValues(OptionSet set, bool compareWithDefaults)
	{
		Dictionary<string, string> values = null;

		foreach (string name in set.InternalNames)
		{
			if (compareWithDefaults)
			{
				object value = set.GetValue<object>(name);
				object defValue = set.GetDefaultValue<object>(name);

				// OptionSet.SetValue(name, a, b) serves as an equality test here, as in the
				// manager's SetValue: true means the value equals its default, so it is left out.
				if (set.SetValue(name, value, defValue))
					continue;
			}

			string s = set.GetValue<string>(name); // finally, get string value

			if (values == null)
				values = new Dictionary<string, string>();

			values.Add(name, s);
		}

		return values;
	}

	/// <summary>
	/// Applies string values to a set and reports whether any option's value changed; names missing
	/// from values are left as they are.
	/// </summary>
	private static bool LoadValues(OptionSet set, Dictionary<string, string> values)
	{
		bool valueChanged = false;

		foreach (var entry in values)
		{
			string name = entry.Key;
			string strValue = entry.Value;
			object oldValue = set.GetValue<object>(name);

			// sets values if it is a valid value
			set.SetInternalValue(name, strValue);

			// The value is read back after the write, so the comparison uses whatever the set
			// actually kept for the string.
			object value = set.GetValue<object>(name);

			// A string that yields the value already held does not count as a change, so reloading
			// an unchanged file raises no event.
			if (!set.SetValue(name, oldValue, value))
				valueChanged = true;
		}

		return valueChanged;
	}

	/// <summary>
	/// Joins each entry as key=value followed by a separator character, between fixed start and end
	/// marker characters, and hashes the result. Example: {"Width": "80"} builds start marker +
	/// "Width=80" + separator + end marker. Entries are joined in the dictionary's enumeration
	/// order; a null or empty dictionary hashes only the two markers.
	/// </summary>
	private static int ComputeHashCode(Dictionary<string, string> options)
	{
		var codes = new StringBuilder();

		codes.Append('\u2402');
		if (options != null)
		{
			foreach (var item in options)
			{
				codes
						.Append(item.Key)
						.Append('=')
						.Append(item.Value)
						.Append('\x000B');
			}
		}
		codes.Append('\u2403');

		return codes.ToString().GetHashCode();
	}

	/// <summary>
	/// Fingerprints the file from its creation time and size without reading its content; returns
	/// -1 when the file does not exist.
	/// </summary>
	private int GetOptionStorageFileHashCode(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
			throw new ArgumentNullException(filePath);

		if (!_core.GetFileSystem().FileExists(filePath))
			return -1;

		// code is computed from creation date and file size
		long creationAsTicks = _core.GetFileSystem().GetCreationTime(filePath).Ticks;

		// creationHigh holds the lower 32 bits of the ticks and creationLow the upper 32; each
		// pair is mixed as product plus XOR.
		int creationHigh = (int)(creationAsTicks & uint.MaxValue);
		int creationLow = (int)((creationAsTicks >> 32) & uint.MaxValue);
		int creationCode = ((creationHigh * creationLow) + (creationHigh ^ creationLow));

		long fileSize = _core.GetFileSystem().GetFileSize(filePath);

		int fileSizeHigh = (int)(fileSize & uint.MaxValue);
		int fileSizeLow = (int)((fileSize >> 32) & uint.MaxValue);
		// Example: a 300-byte file gives fileSizeHigh 300 and fileSizeLow 0, so fileSizeCode is
		// 300 * 0 + (300 ^ 0) = 300.
		int fileSizeCode = ((fileSizeHigh * fileSizeLow) + (fileSizeHigh ^ fileSizeLow));

		// C# gives ^ lower precedence than * and +, so this evaluates as (creationCode *
		// fileSizeCode + creationCode) ^ fileSizeCode.
		return creationCode * fileSizeCode + creationCode ^ fileSizeCode;
	}

	/// <summary>
	/// Picks the folder from the Shared bits and the file name from DedicatedStorage. Example:
	/// DedicatedStorage for id "Editor" gives the isolated folder plus "Options.Editor.xml"; Shared
	/// alone gives the shared folder plus "Options.xml".
	/// </summary>
	private string GetOptionStorageFilePath(string optionSetID, OptionSetFlags flags)
	{
		string folder;

		if ((flags & OptionSetFlags.Shared) == OptionSetFlags.Shared)
			folder = _sharedOptionsFolder;
		else
			folder = _isolatedOptionsFolder;

		string fileName;
		if ((flags & OptionSetFlags.DedicatedStorage) == OptionSetFlags.DedicatedStorage)
		{
			// The id is needed only for dedicated files, which is why GetMasterHandlesPerFile can
			// pass null for the common files.
			if (string.IsNullOrEmpty(optionSetID))
				throw new ArgumentNullException("optionSetID");

			// each set is stored in its own file
			fileName = OptionStorageFileName + "." + optionSetID + OptionStorageFileExt;
		}
		else
		{
			// only single file with settings is used
			// note: only single "Shared" file and single "Isolated" file can be used, more combination are not implemented
			fileName = OptionStorageFileName + OptionStorageFileExt;
		}

		string filePath = System.IO.Path.Combine(folder, fileName);

		return filePath;
	}

	/// <summary>
	/// Groups loaded sets by the file they are stored in: each DedicatedStorage set gets its own
	/// entry, and the rest form one shared and one isolated group, added after the dedicated
	/// entries. Unloaded sets are left out, so bulk saves and refreshes never touch them.
	/// </summary>
	private IList<KeyValuePair<string, IList<OptionSetEntry>>> GetMasterHandlesPerFile()
	{
		List<KeyValuePair<string, IList<OptionSetEntry>>> container = new List<KeyValuePair<string, IList<OptionSetEntry>>>();
		List<OptionSetEntry> sharedSets = new List<OptionSetEntry>(this._sets.Count);
		List<OptionSetEntry> isolatedSets = new List<OptionSetEntry>(this._sets.Count);
		foreach (KeyValuePair<string, OptionSetEntry> set in this._sets)
		{
			OptionSetEntry master = set.Value;
			if (master.Options != null)
			{
				if ((master.Flags & OptionSetFlags.DedicatedStorage) != OptionSetFlags.None)
				{
					container.Add(new KeyValuePair<string, IList<OptionSetEntry>>(this.GetOptionStorageFilePath(master.Id, master.Flags), new OptionSetEntry[] { master }));
				}
				else if ((master.Flags & OptionSetFlags.Shared) == OptionSetFlags.Shared)
				{
					sharedSets.Add(master);
				}
				else
				{
					isolatedSets.Add(master);
				}
			}
		}
		if (sharedSets.Count > 0)
		{
			container.Add(new KeyValuePair<string, IList<OptionSetEntry>>(this.GetOptionStorageFilePath(null, OptionSetFlags.Shared), sharedSets));
		}
		if (isolatedSets.Count > 0)
		{
			container.Add(new KeyValuePair<string, IList<OptionSetEntry>>(this.GetOptionStorageFilePath(null, OptionSetFlags.None), isolatedSets));
		}
		return container;
	}

	/// <summary>
	/// Returns the cached hash, recomputing it from non-default values when it was reset to -1;
	/// handle.Options must already be loaded.
	/// </summary>
	private static int GetCurrentHash(OptionSetEntry handle)
	{
		if (handle.CurrentHash == -1)
		{
			var values = GetValues(handle.Options, true);
			handle.CurrentHash = ComputeHashCode(values);
		}
		return handle.CurrentHash;
	}

	/// <summary>
	/// Pulls values changed in a file from elsewhere into loaded sets without overwriting unsaved
	/// local edits, and raises OptionChanged for sets whose values changed.
	/// </summary>
	private void RefreshOptionSets(string filePath, IList<OptionSetEntry> handles)
	{
		// A missing file leaves the in-memory values as they are.
		if (handles == null || handles.Count == 0 || !this._core.GetFileSystem().FileExists(filePath))
			return;
		var fileHash = this.GetOptionStorageFileHashCode(filePath);
		List<OptionSetEntry> refreshingHandles = new List<OptionSetEntry>();
		for (int handleIndex = 0; handleIndex < handles.Count; handleIndex++)
		{
			OptionSetEntry handle = handles[handleIndex];
			// Only sets whose stamp differs are considered; when none do, the file is not read at
			// all.
			if (handle.Options != null && handle.FileStamp != fileHash)
			{
				refreshingHandles.Add(handle);
			}
		}
		if (refreshingHandles.Count == 0)
			return;
		// Parse errors propagate to the caller; EnsureOptionSet logs them and then rethrows or
		// returns false.
		var sets = this.LoadOptionSets(filePath, null, true);
		for (int handleIndex = 0; handleIndex < refreshingHandles.Count; handleIndex++)
		{
			OptionSetEntry handle = refreshingHandles[handleIndex];
			Dictionary<string, string> newValues;
			if (sets.TryGetValue(handle.Id, out newValues))
			{
				var newFileHash = ComputeHashCode(newValues);
				// A file copy with the same hash as StoredHash is what was last loaded or saved,
				// so nothing is applied.
				if (newFileHash != handle.StoredHash)
				{
					var localHash = GetCurrentHash(handle);
					// File values are applied only when there are no unsaved local edits. Example:
					// StoredHash 100, CurrentHash 100, file copy 200, so values load and both
					// hashes become 200; with CurrentHash 150 nothing changes here, and the next
					// save writes the local values.
					if (localHash == handle.StoredHash)
					{
						bool optionsChanged = LoadValues(handle.Options, newValues);
						handle.StoredHash = newFileHash;
						handle.CurrentHash = newFileHash;
						// Sets not updated here keep their old stamp, so the file is read again on
						// the next check.
						handle.FileStamp = fileHash;
						if (optionsChanged && _optionChanged != null)
						{
							// Raised per set with a null option id, and only when LoadValues
							// reported a real change.
							_optionChanged(handle.Id, null);
						}
					}
				}
			}
		}
	}

	#endregion
}
