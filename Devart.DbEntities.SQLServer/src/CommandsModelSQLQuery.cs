/*
 * Three SQL Server data type entities (system or alias types, CLR user-defined types and table
 * types) follow one pattern on top of DataTypeBase. Each property getter passes its backing field
 * and a part name to the inherited GetPartValue. The three Override* methods answer the base
 * class's part protocol by name: OverrideIsPartSupported lists the names a type knows,
 * OverrideIsPartAvailable reports whether the field behind a name has been filled, and
 * OverrideGetPart returns that field boxed, with unknown names falling through to the base.
 * Internal setters let loading code fill the fields, and the table type forwards its parts to a
 * wrapped SqlTable.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents a system or alias data type.
/// </summary>
public class PrimitiveType : DataTypeBase
{
	/// <summary>
	/// Nullable backing fields: null means the part has not been filled, which is exactly what
	/// OverrideIsPartAvailable reports for each name.
	/// </summary>
	private bool? isNullable;
	private long? maxLength;
	private int? precision;
	private int? scale;
	private string collationName;
	private DefaultObject defaultObject;
	private Rule rule;
	/// <summary>
	/// Tri-state values: -1 means not yet known, 0 means none, and any positive value means
	/// present.
	/// </summary>
	private int ruleState = -1;
	private int defaultState = -1;

	public PrimitiveType()
	{
	}

	public override string EntityType
	{
		get
		{
			return "PrimitiveType";
		}
	}

	public sealed override ColumnRole GetTypeCategory()
	{
			return ColumnRole.Primitive;
	}

	public bool IsNullable
	{
		get
		{
			return GetPartValue<bool>(ref isNullable, "IsNullable");
		}
		internal set
		{
			isNullable = value;
		}
	}

	public long MaxLength
	{
		get
		{
			return GetPartValue<long>(ref maxLength, "MaxLength");
		}
		internal set
		{
			maxLength = value;
		}
	}

	public int Scale
	{
		get
		{
			return GetPartValue<int>(ref scale, "Scale");
		}
		internal set
		{
			scale = value;
		}
	}

	public int Precision
	{
		get
		{
			return GetPartValue<int>(ref precision, "Precision");
		}
		internal set
		{
			precision = value;
		}
	}

	public string CollationName
	{
		get
		{
			return GetPartValue<string>(collationName, "CollationName");
		}
		internal set
		{
			collationName = value;
		}
	}

	/// <summary>
	/// True when the value from GetSystemTypeId() differs from this entity's own ID, compared as
	/// int.
	/// </summary>
	public bool IsDifferentKind
	{
		get
		{
			return GetSystemTypeId() != (int)ID;
		}
	}

	public bool HasDefault
	{
		get
		{
			// Example: the initial state -1 throws PartNotAvailableException, 0 gives false, and 1
			// gives true.
			if (defaultState < 0)
				throw new PartNotAvailableException("HasDefault", this);
			return defaultState > 0;
		}
	}

	internal int GetDefaultState()
	{
		return defaultState;
	}

	internal void SetDefaultState(int value)
	{
		defaultState = value;
		// Clears the stored default object whenever the state changes, so an object from an
		// earlier state is not kept beside the new state.
		defaultObject = null;
	}

	public bool HasRule
	{
		get
		{
			if (ruleState < 0)
				throw new PartNotAvailableException("HasRule", this);
			return ruleState > 0;
		}
	}

	internal int GetRuleState()
	{
		return ruleState;
	}

	internal void SetRuleState(int value)
	{
		ruleState = value;
		// Same as SetDefaultState: the stored rule is dropped along with any state change.
		rule = null;
	}

	protected internal override bool OverrideIsPartSupported(string partName)
	{
		// These names must match the strings the getters pass to GetPartValue exactly, because the
		// switch compares them case-sensitively.
		switch (partName)
		{
			case "IsNullable":
			case "MaxLength":
			case "Scale":
			case "Precision":
			case "CollationName":
				return true;
		}
		return base.OverrideIsPartSupported(partName);
	}

	protected internal override bool OverrideIsPartAvailable(string partName)
	{
		switch (partName)
		{
			case "IsNullable":
				return isNullable.HasValue;
			case "MaxLength":
				return maxLength.HasValue;
			case "Scale":
				return scale.HasValue;
			case "Precision":
				return precision.HasValue;
			case "CollationName":
				return collationName != null;
		}
		return base.OverrideIsPartAvailable(partName);
	}

	protected internal override object OverrideGetPart(string partName)
	{
		switch (partName)
		{
			case "IsNullable":
				// Nullable.Value throws InvalidOperationException when the field is unset, so a
				// caller must first get true from OverrideIsPartAvailable for the same name.
				return isNullable.Value;
			case "MaxLength":
				return maxLength.Value;
			case "Scale":
				return scale.Value;
			case "Precision":
				return precision.Value;
			case "CollationName":
				return collationName;
		}
		return base.OverrideGetPart(partName);
	}
}

/// <summary>
/// Represents a CLR user-defined data type.
/// </summary>
public sealed class ClrType : DataTypeBase
{
	private long? maxLength;
	private bool? isFixedLength;
	private bool? isBinaryOrdered;
	private string typeFullName;
	private string typeQualifiedName;
	private string progId;
	private AssemblyEntity assembly;
	/// <summary>
	/// Same tri-state as in PrimitiveType: -1 unknown, 0 none, positive present; no public property
	/// here reads it.
	/// </summary>
	private int defaultState = -1;

	public ClrType()
	{
	}

	public override string EntityType
	{
		get
		{
			return "CLRType";
		}
	}

	public sealed override ColumnRole GetTypeCategory()
	{
			return ColumnRole.Clr;
	}

	/// <summary>
	/// Reports Sql2005Start as the lowest server version for this kind of entity.
	/// </summary>
	protected override Version GetMinServerVersion()
	{
			return SqlServerVersions.Sql2005Start;
	}

	public long MaxLength
	{
		get
		{
			return GetPartValue<long>(ref maxLength, "MaxLength");
		}
		internal set
		{
			maxLength = value;
		}
	}

	public bool IsFixedLength
	{
		get
		{
			return GetPartValue<bool>(ref isFixedLength, "IsFixedLength");
		}
		internal set
		{
			isFixedLength = value;
		}
	}

	public bool IsBinaryOrdered
	{
		get
		{
			return GetPartValue<bool>(ref isBinaryOrdered, "IsBinaryOrdered");
		}
		internal set
		{
			isBinaryOrdered = value;
		}
	}

	public string TypeFullName
	{
		get
		{
			return GetPartValue<string>(typeFullName, "TypeFullName");
		}
		internal set
		{
			typeFullName = value;
		}
	}

	public string TypeQualifiedName
	{
		get
		{
			return GetPartValue<string>(typeQualifiedName, "TypeQualifiedName");
		}
		internal set
		{
			typeQualifiedName = value;
		}
	}

	public string ProgId
	{
		get
		{
			// The part name is "ProgID", not the property's spelling, and the switches below must
			// use that same string.
			return GetPartValue<string>(progId, "ProgID");
		}
		internal set
		{
			progId = value;
		}
	}

	internal int GetDefaultState()
	{
		return defaultState;
	}

	internal void SetDefaultState(int value)
	{
		defaultState = value;
		// Changing the default state also clears the stored assembly reference.
		assembly = null;
	}

	protected internal override bool OverrideIsPartSupported(string partName)
	{
		switch (partName)
		{
			case "MaxLength":
			case "IsFixedLength":
			case "IsBinaryOrdered":
			case "TypeFullName":
			case "TypeQualifiedName":
			case "ProgID":
				return true;
		}
		return base.OverrideIsPartSupported(partName);
	}

	protected internal override bool OverrideIsPartAvailable(string partName)
	{
		switch (partName)
		{
			case "MaxLength":
				return maxLength.HasValue;
			case "IsFixedLength":
				return isFixedLength.HasValue;
			case "IsBinaryOrdered":
				return isBinaryOrdered.HasValue;
			case "TypeFullName":
				return typeFullName != null;
			case "TypeQualifiedName":
				return typeQualifiedName != null;
			case "ProgID":
				return progId != null;
		}
		return base.OverrideIsPartAvailable(partName);
	}

	protected internal override object OverrideGetPart(string partName)
	{
		switch (partName)
		{
			case "MaxLength":
				return maxLength.Value;
			case "IsFixedLength":
				return isFixedLength.Value;
			case "IsBinaryOrdered":
				return isBinaryOrdered.Value;
			case "TypeFullName":
				return typeFullName;
			case "TypeQualifiedName":
				return typeQualifiedName;
			case "ProgID":
				return progId;
		}
		return base.OverrideGetPart(partName);
	}
}

/// <summary>
/// Represents a user-defined table type.
/// </summary>
public sealed class TableType : DataTypeBase
{
	private SqlTable table;

	public TableType()
	{
		// The wrapped table is created up front with version info Sql2012Start and an unknown
		// edition, so the forwarding members have a table to use unless SetTable later receives
		// null.
		SqlTable table = new SqlTable();
		((ServerEntity)table).SetServerInfo(new SqlServerVersionInfo(SqlServerVersions.Sql2012Start, SqlServerEditions.Unknown));
		this.table = table;
	}

	public override string EntityType
	{
		get
		{
			return "TableType";
		}
	}

	public sealed override ColumnRole GetTypeCategory()
	{
			return ColumnRole.Table2;
	}

	protected override Version GetMinServerVersion()
	{
			return SqlServerVersions.Sql2008Start;
	}

	public IDbEntityCollection Columns
	{
		get
		{
			// Columns, CheckConstraints, Indexes and UniqueKeys all live on the wrapped table, and
			// each setter replaces its collection there through the matching Set* method.
			return GetPartValue<IDbEntityCollection>(table.Columns, "Columns");
		}
		internal set
		{
			table.SetColumns(value);
		}
	}

	public IDbEntityCollection CheckConstraints
	{
		get
		{
			return GetPartValue<IDbEntityCollection>(table.CheckConstraints, "CheckConstraints");
		}
		internal set
		{
			table.SetCheckConstraints(value);
		}
	}

	public IDbEntityCollection Indexes
	{
		get
		{
			return GetPartValue<IDbEntityCollection>(table.Indexes, "Indexes");
		}
		internal set
		{
			table.SetIndexes(value);
		}
	}

	public IDbEntityCollection UniqueKeys
	{
		get
		{
			return GetPartValue<IDbEntityCollection>(table.UniqueKeys, "UniqueKeys");
		}
		internal set
		{
			table.SetUniqueKeys(value);
		}
	}

	internal int Id
	{
		get
		{
			// The type's Id is the wrapped table's ID, narrowed to int when read.
			return (int)table.ID;
		}
		set
		{
			table.ID = value;
		}
	}

	internal SqlTable GetTable()
	{
		return table;
	}

	internal void SetTable(SqlTable value)
	{
		// Replacing the table changes every forwarded part at once, because all four collection
		// properties and Id read from this field.
		table = value;
	}

	protected internal override bool OverrideIsPartSupported(string partName)
	{
		switch (partName)
		{
			case "Columns":
			case "Indexes":
			case "UniqueKeys":
			case "CheckConstraints":
				return true;
		}
		return base.OverrideIsPartSupported(partName);
	}

	protected internal override bool OverrideIsPartAvailable(string partName)
	{
		switch (partName)
		{
			case "Columns":
			case "Indexes":
			case "UniqueKeys":
			case "CheckConstraints":
				// The wrapped table's own part methods supply both availability and values for the
				// four collections, so this type reports a part as available exactly when the
				// table does.
				return table.OverrideIsPartAvailable(partName);
		}
		return base.OverrideIsPartAvailable(partName);
	}

	protected internal override object OverrideGetPart(string partName)
	{
		switch (partName)
		{
			case "Columns":
			case "Indexes":
			case "UniqueKeys":
			case "CheckConstraints":
				return table.OverrideGetPart(partName);
		}
		return base.OverrideGetPart(partName);
	}
}
