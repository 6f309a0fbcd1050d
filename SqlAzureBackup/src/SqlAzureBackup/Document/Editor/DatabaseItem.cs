/*
 * Holds one database entry for a list: its name, server state, and snapshot and virtual flags.
 * Each setter raises PropertyChanged only when the value really changes. Changing State,
 * IsSnapshot or IsVirtual runs UpdateState, which works out Icon, ToolTip and IsSystem from those
 * flags. Copy merges a newly loaded list into an existing one by name, so items already in the
 * destination are updated in place rather than replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Devart.DbEntities.SQLServer;
using Devart.SqlAzureBackup.Resources;

namespace Devart.SqlAzureBackup.Document.Editor
{
    /// <summary>
    /// Stores information about a database.
    /// </summary>
	public sealed class DatabaseItem : INotifyPropertyChanged
	{
        private string _name;
        private SqlDatabaseStates _state;
        private bool _isSnapshot;
        private bool _isVirtual;
        /// <summary>
        /// _icon and _toolTip are normally worked out by UpdateState, not set by callers.
        /// </summary>
        private string _icon;
        private string _toolTip;
		
		/// <summary>
		/// UpdateState is not called here, so Icon and ToolTip stay null and IsSystem stays false
		/// until a setter or CopyTo runs it.
		/// </summary>
		public DatabaseItem()
		{
		}

        /// <summary>
        /// A null argument throws. Name and state come from the server object. UpdateState then
        /// sets the icon, tool tip and system flag.
        /// </summary>
        public DatabaseItem(SqlDatabase db)
        {
            if (db == null)
                throw new ArgumentNullException();

            _name = db.Name;
            _state = db.State;
            // IsSnapshot is read only when db.IsPartAvailable reports that part. Otherwise the
            // item counts as not a snapshot.
            _isSnapshot = db.IsPartAvailable("IsSnapshot") && db.IsSnapshot;
            UpdateState();
        }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set 
            {
                // IsSystem is recomputed only by UpdateState, which this setter does not call. A
                // name change alone leaves IsSystem as it was until the next UpdateState.
                if (_name != value)
                {
                    _name = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the state of the database.
        /// </summary>
        public SqlDatabaseStates State
        {
            get { return _state; }
            set 
            {
                if (_state != value)
                {
                    _state = value;
                    // PropertyChanged for State is raised before UpdateState. Handlers of this
                    // event therefore still see the old Icon and ToolTip.
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("State"));
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// In UpdateState a snapshot wins over both the virtual flag and the state.
        /// </summary>
        public bool IsSnapshot
        {
            get { return _isSnapshot; }
            set
            {
                if (_isSnapshot != value)
                {
                    _isSnapshot = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsSnapshot"));
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// The virtual flag is checked second. It overrides the state, but only when the item is
        /// not a snapshot.
        /// </summary>
        public bool IsVirtual
        {
            get { return _isVirtual; }
            set
            {
                if (_isVirtual != value)
                {
                    _isVirtual = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsVirtual"));
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Gets or sets the icon of the database determined by its state.
        /// </summary>
        public string Icon
        {
            get { return _icon; }
            set
            {
                if (_icon != value)
                {
                    _icon = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Icon"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the tool tip that helps to understand the meaningof the database icon.
        /// </summary>
        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                if (_toolTip != value)
                {
                    _toolTip = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("ToolTip"));
                }
            }
        }

        /// <summary>
        /// Set only in UpdateState and raises no change notification. The database filter in
        /// ConnectionViewModel uses it to hide system databases.
        /// </summary>
        public bool IsSystem { get; private set; }

        /// <summary>
        /// Creates a clone of the database item.
        /// </summary>
        /// <returns>The new instance of the <see cref="DatabaseItem" /> item that is exact copy of the original.</returns>
        public DatabaseItem Clone()
        {
            // The parameterless constructor gives an empty item, which CopyTo then fills.
            DatabaseItem clone = new DatabaseItem();
            CopyTo(clone);
            return clone;
        }

        /// <summary>
        /// Copies the content of this <see cref="DatabaseItem" /> instance to its clone.
        /// </summary>
        /// <param name="item">The <see cref="DatabaseItem" /> that is a clone of the original.</param>
        /// <seealso cref="Clone" />
        public void CopyTo(DatabaseItem item)
        {
            // Assigning through the setters makes the target raise PropertyChanged for each
            // changed value. The target may also run UpdateState more than once.
            item.Name = _name;
            item.State = _state;
            item.IsSnapshot = _isSnapshot;
            item.IsVirtual = _isVirtual;
            // The copied icon is overwritten by the UpdateState call below. ToolTip is never
            // copied; it is always worked out again.
            item.Icon = _icon;
            // This call is needed when State, IsSnapshot and IsVirtual all match the target's
            // values, because then no setter ran UpdateState. Without it the target's IsSystem and
            // tool tip would not follow the new name.
            item.UpdateState();
        }

        /// <summary>
        /// Returns null for an item built with the parameterless constructor whose Name was never
        /// set.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// The order is snapshot first, then virtual, then the state switch. For example, a
        /// snapshot whose state is Offline still gets the snapshot icon and hint. An Online
        /// database gets no tool tip. Any state not listed falls to the unknown icon and hint.
        /// </summary>
        private void UpdateState()
        {
            if (_isSnapshot)
            {
                this.Icon = DbIconNames.DatabaseSnapshot;
                this.ToolTip = EditorStrings.DatabaseSnapshotHint;
            }
            else if (_isVirtual)
            {
                this.Icon = DbIconNames.DatabaseVirtualBackup;
                this.ToolTip = EditorStrings.DatabaseVirtualBackupHint;
            }
            else
            {
                switch (_state)
                {
                    case SqlDatabaseStates.Online:
                        this.Icon = DbIconNames.DatabaseOnline;
                        this.ToolTip = null;
                        break;
                    case SqlDatabaseStates.Offline:
                        this.Icon = DbIconNames.DatabaseOffline;
                        this.ToolTip = EditorStrings.DatabaseOfflineHint;
                        break;
                    case SqlDatabaseStates.RecoveryPending:
                        this.Icon = DbIconNames.DatabaseRecoveryPending;
                        this.ToolTip = EditorStrings.DatabaseRecoveryPendingHint;
                        break;
                    case SqlDatabaseStates.Recovering:
                        this.Icon = DbIconNames.DatabaseInRecovery;
                        this.ToolTip = EditorStrings.DatabaseInRecoveryHint;
                        break;
                    case SqlDatabaseStates.Restoring:
                        this.Icon = DbIconNames.DatabaseRestoring;
                        this.ToolTip = EditorStrings.DatabaseRestoringHint;
                        break;
                    case SqlDatabaseStates.Suspect:
                        this.Icon = DbIconNames.DatabaseSuspect;
                        this.ToolTip = EditorStrings.DatabaseSuspectHint;
                        break;
                    case SqlDatabaseStates.Emergency:
                        this.Icon = DbIconNames.DatabaseEmergency;
                        this.ToolTip = EditorStrings.DatabaseEmergencyHint;
                        break;
                    case SqlDatabaseStates.Copying:
                        this.Icon = DbIconNames.DatabaseCopying;
                        this.ToolTip = EditorStrings.DatabaseCopyingHint;
                        break;
                    default:
                        this.Icon = DbIconNames.DatabaseUnknown;
                        this.ToolTip = EditorStrings.DatabaseUnknownHint;
                        break;
                }
            }

            // The comparison is exact and case-sensitive, so "Master" is not treated as a system
            // database.
            this.IsSystem = (_name == "master" || _name == "msdb" || _name == "tempdb" || _name == "model" || _name == "distribution");
        }

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Makes destination hold the same names as source while keeping the destination instances
        /// that are still present. Names are the keys. If destination holds two items with the same
        /// name, Dictionary.Add throws.
        /// </summary>
        public static void Copy(IList<DatabaseItem> source, IList<DatabaseItem> destination)
        {
            HashSet<string> sources = new HashSet<string>();
            for (int i = 0; i < source.Count; i++)
                sources.Add(source[i].Name);

            Dictionary<string, DatabaseItem> destinations = new Dictionary<string, DatabaseItem>();
            // Walking backwards lets RemoveAt drop items without shifting the indices still to be
            // visited. Removed items stay in the dictionary, but no source name matches them.
            for (int i = destination.Count - 1; i >= 0; i--)
            {
                destinations.Add(destination[i].Name, destination[i]);
                if (!sources.Contains(destination[i].Name))
                    destination.RemoveAt(i);
            }

            // A matching destination item is updated in place. Otherwise the source instance
            // itself is inserted at the source index. Example: destination [a, b, c] and source
            // [b, d] become [b] after removal, then b is updated and d is inserted at 1, giving
            // [b, d].
            for (int i = 0; i < source.Count; i++)
            {
                DatabaseItem item = source[i];
                DatabaseItem d;
                destinations.TryGetValue(item.Name, out d);
                if (d != null)
                    item.CopyTo(d);
                else
                    destination.Insert(i, item);
            }
        }

    }
}
