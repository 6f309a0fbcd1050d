/*
 * Models a SQL Server foreign key whose parts are filled in lazily: a loader stores each value
 * through the internal setters, and the public getters pass the backing field and part name to
 * GetPartValue. The Override methods let generic code ask by part name whether a part is
 * supported, whether it has been filled, and what its boxed value is. The referenced table and
 * index are held either as an object or only as an ID. The Table and Index getters turn an ID into
 * an object by searching nearby entities and cache what they find; Index reads Table first, so a
 * table that cannot be found also makes Index fail.
 */
using System;
using System.Diagnostics;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

public sealed class SqlForeignKey : SqlObjectBase {

	#region Overrides

	public override string EntityType {
		[System.Diagnostics.DebuggerStepThrough]
		get { return "ForeignKey"; }
	}

	public override bool IsScriptable {
		[System.Diagnostics.DebuggerStepThrough]
		get { return false; }
	}

	#endregion // Overrides

	#region Parts

	#region IsEnabled

	/// <summary>
	/// Null means the flag has not been loaded; OverrideIsPartAvailable reports this through
	/// HasValue.
	/// </summary>
	private bool? _IsEnabled;

	public bool IsEnabled { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _IsEnabled, "IsEnabled"); }
	}

	internal void SetIsEnabled(bool value) {
		_IsEnabled = new bool?(value);
	}

	#endregion // IsEnabled

	#region IsSystemNamed

	private bool? _IsSystemNamed;

	public bool IsSystemNamed { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _IsSystemNamed, "IsSystemNamed"); }
	}

	internal void SetIsSystemNamed(bool value) {
		_IsSystemNamed = new bool?(value);
	}

	#endregion // IsSystemNamed

	#region IsNotForReplication

	private bool? _IsNotForReplication;

	public bool IsNotForReplication { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _IsNotForReplication, "IsNotForReplication"); }
	}

	internal void SetIsNotForReplication(bool value) {
		_IsNotForReplication = new bool?(value);
	}

	#endregion // IsNotForReplication

	#region IsNotTrusted

	private bool? _IsNotTrusted;

	public bool IsNotTrusted { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<bool>(ref _IsNotTrusted, "IsNotTrusted"); }
	}

	internal void SetIsNotTrusted(bool value) {
		_IsNotTrusted = new bool?(value);
	}

	#endregion // IsNotTrusted

	#region DeleteAction

	/// <summary>
	/// Like UpdateAction, this is typed as ReplicationMode and follows the same rule: null means
	/// not loaded.
	/// </summary>
	private ReplicationMode? _DeleteAction;

	public ReplicationMode DeleteAction { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<ReplicationMode>(ref _DeleteAction, "DeleteAction"); }
	}

	internal void SetDeleteAction(ReplicationMode value) {
		_DeleteAction = new ReplicationMode?(value);
	}

	#endregion // DeleteAction

	#region UpdateAction

	private ReplicationMode? _UpdateAction;

	public ReplicationMode UpdateAction { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<ReplicationMode>(ref _UpdateAction, "UpdateAction"); }
	}

	internal void SetUpdateAction(ReplicationMode value) {
		_UpdateAction = new ReplicationMode?(value);
	}

	#endregion // UpdateAction

	#region Columns

	/// <summary>
	/// Null means not loaded; unlike the nullable flags, this field is passed to GetPartValue by
	/// value.
	/// </summary>
	private IDbEntityCollection _Columns;

	public IDbEntityCollection Columns { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<IDbEntityCollection>(_Columns, "Columns"); }
	}

	internal void SetColumns(IDbEntityCollection value) {
		_Columns = value;
	}

	#endregion // Columns

	#region Table

	/// <summary>
	/// -1 means no table is known yet; any negative value makes Table throw
	/// PartNotAvailableException unless an object is already cached.
	/// </summary>
	private int _tableRefId = -1;

	private SqlTable _TableRef;

	public SqlTable Table { 
		[System.Diagnostics.DebuggerStepThrough]
		get {
			if(_TableRef != null)
				return _TableRef;
			if(_tableRefId < 0)
				throw new PartNotAvailableException("TableRef", this);
			else {
				// If the owning entity is the table itself, it is returned without being cached.
				// For example, a key under table 7 with ID 7 returns its parent, while ID 12 falls
				// through to the grandparent's Tables collection.
				IDbEntity parent = this.Parent;
				if(parent.ID == _tableRefId)
					return (SqlTable)parent;
				else {
					IDbEntity gParent = parent.Parent;
					if(gParent.IsPartAvailable("Tables")) {
						IDbEntityCollection ets = (IDbEntityCollection)gParent.GetPart("Tables");
						IDbEntity child = ets.GetEntityByID(_tableRefId);
						if(child != null) {
							// Only a hit in the grandparent's collection is cached, so later reads
							// skip the search.
							_TableRef = (SqlTable)child;
							return _TableRef;
						}
					}
				}
				throw new DbEntityNotFoundException(_tableRefId, string.Format(SqlEntitiesSR.EntityNotFoundByID, "Table", _tableRefId));
			}
		}
	}

	/// <summary>
	/// Throws before changing any state when the table has no ID. Passing null clears the cached
	/// object but keeps the old ID, so Table then resolves that ID again.
	/// </summary>
	internal void SetTable(SqlTable value) {
		if(value != null) {
			if(!value.IsPartAvailable("ID"))
				throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
			_tableRefId = (int)value.ID;
		}
		_TableRef = value;
	}

	#endregion // Table

	#region Index

	private int _indexRefId = -1;

	private Index _IndexRef;

	public Index Index { 
		[System.Diagnostics.DebuggerStepThrough]
		get {
			if(_IndexRef != null)
				return _IndexRef;
			// The index is looked up in the Indexes part of the resolved table, so the Table
			// lookup rules and exceptions apply first.
			if(_indexRefId < 0)
				throw new PartNotAvailableException("IndexRef", this);
			else {
				SqlTable ent = this.Table;
				IDbEntityCollection ets = (IDbEntityCollection)ent.GetPart("Indexes");
				IDbEntity child = ets.GetEntityByID(_indexRefId);
				if(child != null) {
					_IndexRef = (Index)child;
					return _IndexRef;
				}
			}
			throw new DbEntityNotFoundException(_indexRefId, string.Format(SqlEntitiesSR.EntityNotFoundByID, "Index", _indexRefId));
		}
	}

	/// <summary>
	/// Follows the same rules as SetTable: an ID is required, and null keeps the stored ID.
	/// </summary>
	internal void SetIndex(Index value) {
		if(value != null) {
			if(!value.IsPartAvailable("ID"))
				throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
			_indexRefId = (int)value.ID;
		}
		_IndexRef = value;
	}

	#endregion // Index

	#endregion // Parts

	#region Deferred Loading

	/// <summary>
	/// Returns the raw ID, -1 when unset, without resolving or loading the table.
	/// </summary>
	internal int TableId {
		[System.Diagnostics.DebuggerStepThrough]
		get { return _tableRefId; }
	}

	/// <summary>
	/// Clearing the cached object makes the next Table read resolve the new ID instead of returning
	/// the stale table.
	/// </summary>
	internal void SetTableId(int value) {
		_tableRefId = value; 
		_TableRef = null; 
	}

	internal int IndexId {
		[System.Diagnostics.DebuggerStepThrough]
		get { return _indexRefId; }
	}

	/// <summary>
	/// Drops the cached index so the next Index read looks up the new ID.
	/// </summary>
	internal void SetIndexId(int value) {
		_indexRefId = value; 
		_IndexRef = null; 
	}

	/// <summary>
	/// Table and Index are not listed here, so their support is decided by the base class.
	/// </summary>
	protected internal override bool OverrideIsPartSupported(string partName) {
		switch(partName) {
			case "IsEnabled":
			case "DeleteAction":
			case "UpdateAction":
			case "IsSystemNamed":
			case "IsNotForReplication":
			case "IsNotTrusted":
			case "Columns":
				return true;
			default:
				return base.OverrideIsPartSupported(partName);
		}
	}

	protected internal override bool OverrideIsPartAvailable(string partName) {
		switch(partName) {
			case "IsEnabled":
				return _IsEnabled.HasValue;
			case "DeleteAction":
				return _DeleteAction.HasValue;
			case "UpdateAction":
				return _UpdateAction.HasValue;
			case "IsSystemNamed":
				return _IsSystemNamed.HasValue;
			case "IsNotForReplication":
				return _IsNotForReplication.HasValue;
			case "IsNotTrusted":
				return _IsNotTrusted.HasValue;
			case "Columns":
				return _Columns != null;
			default:
				return base.OverrideIsPartAvailable(partName);
		}
	}

	/// <summary>
	/// Reads Value on the nullable fields, which throws InvalidOperationException while the part is
	/// unloaded, so callers check OverrideIsPartAvailable first.
	/// </summary>
	protected internal override object OverrideGetPart(string partName) {
		switch(partName) {
			case "IsEnabled":
				return _IsEnabled.Value;
			case "DeleteAction":
				return _DeleteAction.Value;
			case "UpdateAction":
				return _UpdateAction.Value;
			case "IsSystemNamed":
				return _IsSystemNamed.Value;
			case "IsNotForReplication":
				return _IsNotForReplication.Value;
			case "IsNotTrusted":
				return _IsNotTrusted.Value;
			case "Columns":
				return _Columns;
			default:
				return base.OverrideGetPart(partName);
		}
	}

	#endregion // Deferred Loading

}
