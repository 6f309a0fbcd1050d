/*
 * Models a schema entity whose child collections (tables, views, synonyms, types, sequences) are
 * parts that loaders fill through the internal setters. Public getters read them through
 * GetPartValue, keyed by part name, and the three Override methods answer whether each name is
 * supported, available and retrievable; any other name goes to the base class. The entity needs at
 * least a 2005 server, and sequences need 2012 or later. The Create*Window methods replace a field
 * with a filtered view over the parent SqlDatabase collection, keeping items whose schema id
 * equals this entity's ID. Two static helpers classify schema names against a fixed list.
 */
using System;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents a database schema.
/// </summary>
public sealed class DatabaseSchema : SqlObjectBase
{
	/// <summary>
	/// Stays -1 until SetSchemaId is called; the window predicates compare against ID, not this
	/// field.
	/// </summary>
	private long schemaID = -1;

	private IDbEntityCollection tables;
	private IDbEntityCollection views;
	private IDbEntityCollection synonyms;
	private IDbEntityCollection dataTypes;
	private IDbEntityCollection sequences;

	public override string EntityType
	{
		get { return "Schema"; }
	}

	protected override Version GetMinServerVersion()
	{
			return SqlServerVersions.Sql2005Start;
	}

	/// <summary>
	/// Collection of tables existing within the schema. Read-only.
	/// </summary>
	public IDbEntityCollection Tables
	{
		get
		{
			// The part name passed here must equal the case label used in the Override switches,
			// so that the getter and the availability checks refer to the same field.
			return GetPartValue<IDbEntityCollection>(tables, "Tables");
		}
	}

	internal void SetTables(IDbEntityCollection value)
	{
		tables = value;
	}

	/// <summary>
	/// Collection of views existing within the schema. Read-only.
	/// </summary>
	public IDbEntityCollection Views
	{
		get
		{
			return GetPartValue<IDbEntityCollection>(views, "Views");
		}
	}

	internal void SetViews(IDbEntityCollection value)
	{
		views = value;
	}

	/// <summary>
	/// Collection of synonyms added within the schema. Read-only.
	/// </summary>
	public IDbEntityCollection Synonyms
	{
		get
		{
			return GetPartValue<IDbEntityCollection>(synonyms, "Synonyms");
		}
	}

	internal void SetSynonyms(IDbEntityCollection value)
	{
		synonyms = value;
	}

	/// <summary>
	/// Collection of user-defined data types.
	/// </summary>
	public IDbEntityCollection Types
	{
		get
		{
			return GetPartValue<IDbEntityCollection>(dataTypes, "Types");
		}
	}

	internal void SetTypes(IDbEntityCollection value)
	{
		dataTypes = value;
	}

	/// <summary>
	/// Collection of sequences added within the schema. Read-only.
	/// </summary>
	public IDbEntityCollection Sequences
	{
		get
		{
			return GetPartValue<IDbEntityCollection>(sequences, "Sequences");
		}
	}

	internal void SetSequences(IDbEntityCollection value)
	{
		sequences = value;
	}

	internal long SchemaId
	{
		get { return schemaID; }
	}

	internal void SetSchemaId(long value)
	{
		schemaID = value;
	}

	protected internal override bool OverrideIsPartSupported(string partName)
	{
		switch (partName)
		{
			case "Tables":
			case "Views":
			case "Synonyms":
			case "Types":
				return true;

			case "Sequences":
				// Even with a sequences collection assigned, the part is reported unsupported on
				// servers older than 2012.
				return SqlServerVersions.IsSql2012OrLater(this.GetServerInfo().Version);

			default:
				return base.OverrideIsPartSupported(partName);
		}
	}

	protected internal override bool OverrideIsPartAvailable(string partName)
	{
		switch (partName)
		{
			case "Tables":
				// A field never set by its setter or by a Create*Window method stays null.
				return IsEntityCollectionAvailable(tables);

			case "Views":
				return IsEntityCollectionAvailable(views);

			case "Synonyms":
				return IsEntityCollectionAvailable(synonyms);

			case "Types":
				return IsEntityCollectionAvailable(dataTypes);

			case "Sequences":
				return IsEntityCollectionAvailable(sequences);

			default:
				return base.OverrideIsPartAvailable(partName);
		}
	}

	protected internal override object OverrideGetPart(string partName)
	{
		switch (partName)
		{
			case "Tables":
				return tables;

			case "Views":
				return views;

			case "Synonyms":
				return synonyms;

			case "Types":
				return dataTypes;

			case "Sequences":
				return sequences;

			default:
				return base.OverrideGetPart(partName);
		}
	}

	public static bool IsUserRoleName(string name)
	{
		// Returns true for any name outside these twelve, compared with ordinal, case-sensitive
		// equality. For example, "Sales" and "SYS" give true, "sys" gives false, and a null name
		// gives true.
		return name != "db_accessadmin" && name != "db_backupoperator" && name != "db_datareader"
			&& name != "db_datawriter" && name != "db_ddladmin" && name != "db_denydatareader"
			&& name != "db_denydatawriter" && name != "db_owner" && name != "db_securityadmin"
			&& name != "public" && name != "sys" && name != "INFORMATION_SCHEMA";
	}

	public static bool IsSystemSchemaName(string name)
	{
		// "sys" gives true through the negated list, "dbo" and "guest" give true explicitly, and
		// "Sales" gives false.
		return !IsUserRoleName(name) || name == "dbo" || name == "guest";
	}

	internal void CreateTablesWindow()
	{
		// The first delegate supplies the base collection and the second filters it; both read
		// Parent and ID when invoked, and Parent must be a SqlDatabase for the cast to succeed.
		this.tables = new DbEntityCollectionWindow(
			delegate
			{
				return ((SqlDatabase)this.Parent).Tables;
			},
			delegate(IDbEntity entity)
			{
				return ((SqlTable)entity).GetSchemaId() == this.ID;
			});
	}

	internal void CreateViewsWindow()
	{
		this.views = new DbEntityCollectionWindow(
			delegate
			{
				return ((SqlDatabase)this.Parent).Views;
			},
			delegate(IDbEntity entity)
			{
				return ((ViewEntity)entity).GetSchemaId() == this.ID;
			});
	}

	internal void CreateSequencesWindow()
	{
		this.sequences = new DbEntityCollectionWindow(
			delegate
			{
				return ((SqlDatabase)this.Parent).Sequences;
			},
			delegate(IDbEntity entity)
			{
				return ((Sequence)entity).GetSchemaId() == this.ID;
			});
	}
}
