/*
 * Holds metadata for a check constraint. Loaders fill it through internal setters, and readers use
 * public getters that pass the backing field and a part name to GetPartValue. The three part-name
 * switches at the end say whether a part is known, whether its field has been filled, and what its
 * boxed value is, and they pass any other name to the base class. The constrained column is kept
 * as a numeric ID and is resolved lazily against the parent entity's Columns part, and the
 * resolved column is cached until the ID changes.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents CheckConstraint metadata.
/// </summary>
public sealed class CheckConstraintEntity : SqlObjectBase {
	/// <summary>
	/// The flags and the expression stay null until set, and OverrideIsPartAvailable reports a part
	/// available exactly when its field is non-null.
	/// </summary>
	private Nullable<bool> isEnabled;
	private string expression;
	private Nullable<bool> isSystemNamed;
	private Nullable<bool> usesDatabaseCollation;
	private Nullable<bool> isNotForReplication;
	private Nullable<bool> isNotTrusted;
	/// <summary>
	/// -1 means the column reference has not been loaded, 0 marks a table-level constraint, and a
	/// positive value is the ID of the constrained column in the parent's Columns collection.
	/// </summary>
	private int columnId = -1;
	/// <summary>
	/// Cache for the resolved column. Assigning ColumnId clears it, so the next Column read
	/// resolves the new ID.
	/// </summary>
	private SqlColumn column;

	#region public string TypeName {get;}
	public override string EntityType {
		#region get
		get {
			return "CheckConstraint";
		}
		#endregion get
	}
	#endregion public string TypeName {get;}

	#region public bool IsScriptable {get;}
	public override bool IsScriptable {
		#region get
		get {
			return false;
		}
		#endregion get
	}
	#endregion public bool IsScriptable {get;}

	#region public bool IsTableLevel {get;}
	public bool IsTableLevel {
		#region get
		get {
			// Throws rather than guessing when no column ID was loaded. Once loaded, columnId 0
			// yields true and columnId 5 yields false.
			if (this.columnId < 0) {
				throw new PartNotAvailableException("IsTableLevel", this);
			}
			return (this.columnId == 0);
		}
		#endregion get
	}
	#endregion public bool IsTableLevel {get;}

	#region public bool IsEnabled {get;set;}
	public bool IsEnabled {
		#region get
		get {
			return this.GetPartValue<bool>(ref this.isEnabled, "IsEnabled");
		}
		#endregion get
		#region set
		internal set {
			this.isEnabled = value;
		}
		#endregion set
	}
	#endregion public bool IsEnabled {get;set;}

	#region public string Expression {get;set;}
	public string Expression {
		#region get
		get {
			return this.GetPartValue<string>(this.expression, "Expression");
		}
		#endregion get
		#region set
		internal set {
			this.expression = value;
		}
		#endregion set
	}
	#endregion public string Expression {get;set;}

	#region public bool IsSystemNamed {get;set;}
	public bool IsSystemNamed {
		#region get
		get {
			return this.GetPartValue<bool>(ref this.isSystemNamed, "IsSystemNamed");
		}
		#endregion get
		#region set
		internal set {
			this.isSystemNamed = value;
		}
		#endregion set
	}
	#endregion public bool IsSystemNamed {get;set;}

	#region public bool UsesDatabaseCollation {get;set;}
	public bool UsesDatabaseCollation {
		#region get
		get {
			return this.GetPartValue<bool>(ref this.usesDatabaseCollation, "UsesDatabaseCollation");
		}
		#endregion get
		#region set
		internal set {
			this.usesDatabaseCollation = value;
		}
		#endregion set
	}
	#endregion public bool UsesDatabaseCollation {get;set;}

	#region public bool IsNotForReplication {get;set;}
	public bool IsNotForReplication {
		#region get
		get {
			return this.GetPartValue<bool>(ref this.isNotForReplication, "IsNotForReplication");
		}
		#endregion get
		#region set
		internal set {
			this.isNotForReplication = value;
		}
		#endregion set
	}
	#endregion public bool IsNotForReplication {get;set;}

	#region public bool IsNotTrusted {get;set;}
	public bool IsNotTrusted {
		#region get
		get {
			return this.GetPartValue<bool>(ref this.isNotTrusted, "IsNotTrusted");
		}
		#endregion get
		#region set
		internal set {
			this.isNotTrusted = value;
		}
		#endregion set
	}
	#endregion public bool IsNotTrusted {get;set;}

	#region public SqlColumn Column {get;set;}
	public SqlColumn Column {
		#region get
		get {
			// A cached column, whether it came from the setter or from an earlier resolution, is
			// returned without consulting the parent.
			if (this.column != null) {
				return this.column;
			}
			// An unloaded ID is reported under the part name ColumnRef. A table-level constraint
			// (ID 0) has no column, so asking for one is an invalid operation.
			if (this.columnId < 0) {
				throw new PartNotAvailableException("ColumnRef", this);
			}
			if (this.columnId == 0) {
				throw new InvalidOperationException(SqlEntitiesSR.CheckConstraintTableLevel);
			}
			// With columnId 4, the parent's Columns part is searched for ID 4. A miss throws
			// DbEntityNotFoundException carrying 4, and a hit is cast to SqlColumn and cached.
			IDbEntity parent = this.Parent;
			IDbEntityCollection columns = (IDbEntityCollection)parent.GetPart("Columns");
			IDbEntity target = columns.GetEntityByID(this.columnId);
			if (target == null) {
				throw new DbEntityNotFoundException(this.columnId, string.Format(SqlEntitiesSR.EntityNotFoundByID, "Column", this.columnId));
			}
			this.column = (SqlColumn)target;
			return this.column;
		}
		#endregion get
		#region set
		internal set {
			// The column must already carry an ID, because the ID is what gets kept. Assigning
			// null clears only the cache and leaves columnId as it was.
			if (value != null) {
				if (!value.IsPartAvailable("ID")) {
					throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));
				}
				this.columnId = (int)value.ID;
			}
			this.column = value;
		}
		#endregion set
	}
	#endregion public SqlColumn Column {get;set;}

	#region internal int ColumnId {get;set;}
	internal int ColumnId {
		#region get
		get {
			return this.columnId;
		}
		#endregion get
		#region set
		// Changing the ID drops the cached column, so the next Column read resolves against the
		// new ID.
		set {
			this.columnId = value;
			this.column = null;
		}
		#endregion set
	}
	#endregion internal int ColumnId {get;set;}
	protected internal override bool OverrideIsPartSupported(string partName) {
		switch (partName) {
			case "IsEnabled":
			case "Expression":
			case "IsSystemNamed":
			case "UsesDatabaseCollation":
			case "IsNotForReplication":
			case "IsNotTrusted":
				return true;
			default:
				return base.OverrideIsPartSupported(partName);
		}
	}

	protected internal override bool OverrideIsPartAvailable(string partName) {
		switch (partName) {
			case "IsEnabled":
				return this.isEnabled != null;
			case "Expression":
				return this.expression != null;
			case "IsSystemNamed":
				return this.isSystemNamed != null;
			case "UsesDatabaseCollation":
				return this.usesDatabaseCollation != null;
			case "IsNotForReplication":
				return this.isNotForReplication != null;
			case "IsNotTrusted":
				return this.isNotTrusted != null;
			default:
				return base.OverrideIsPartAvailable(partName);
		}
	}

	/// <summary>
	/// Flag cases unwrap with .Value, which throws InvalidOperationException on a null field, so
	/// they rely on a prior availability check for the same name.
	/// </summary>
	protected internal override object OverrideGetPart(string partName) {
		switch (partName) {
			case "IsEnabled":
				return this.isEnabled.Value;
			case "Expression":
				return this.expression;
			case "IsSystemNamed":
				return this.isSystemNamed.Value;
			case "UsesDatabaseCollation":
				return this.usesDatabaseCollation.Value;
			case "IsNotForReplication":
				return this.isNotForReplication.Value;
			case "IsNotTrusted":
				return this.isNotTrusted.Value;
			default:
				return base.OverrideGetPart(partName);
		}
	}

}
