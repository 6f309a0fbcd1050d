/*
 * Pairs two tables under a TablesMapping and owns ten child mappings, one per kind of table
 * sub-object (columns, unique keys, indexes, foreign keys, default and check constraints,
 * statistics, triggers, extended properties, permissions). Each child is created from the owner's
 * OptionsStorage with this pair as its parent. Both constructors run Initialize, so a pair copied
 * from another gets its own children. AddMappings passes the children on in a fixed order that
 * differs from construction order. ApplyTo scripts the table, followed by its ownership and
 * storage options.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

public sealed class TablePair : EntityPair<SqlTable>, ISyncPair
{
	private ColumnMapping columns;

	private UniqueKeysMapping uniqueKeys;

	private IndexMapping indexes;

	private ForeignKeyMapping foreignKeys;

	private DefaultConstraintMapping defaultConstraints;

	private CheckConstraintMapping checkConstraints;

	private StatisticsMapping statistics;

	private TriggerMapping triggers;

	private ExtendedPropertyMapping extendedProperties;

	private PermissionsMapping permissions;

	/// <summary>
	/// Owner is overloaded: this form reads the base owner field as a TablesMapping, and the
	/// internal form taking a TablesMapping replaces it.
	/// </summary>
	public TablesMapping Owner()
	{
		return (TablesMapping)base.owner;
	}

	internal void Owner(TablesMapping owner)
	{
		base.owner = owner;
	}

	internal TablePair(TablesMapping owner, SqlTable source, SqlTable target) : base(owner, source, target)
	{
		this.Initialize(owner);
	}

	internal TablePair(TablesMapping owner, TablePair reference) : base(owner, reference)
	{
		this.Initialize(owner);
	}

	private void Initialize(TablesMapping owner)
	{
		this.columns = new ColumnMapping(owner.OptionsStorage, this);
		this.uniqueKeys = new UniqueKeysMapping(owner.OptionsStorage, this);
		this.indexes = new IndexMapping(owner.OptionsStorage, this);
		this.foreignKeys = new ForeignKeyMapping(owner.OptionsStorage, this);
		this.defaultConstraints = new DefaultConstraintMapping(owner.OptionsStorage, this);
		this.checkConstraints = new CheckConstraintMapping(owner.OptionsStorage, this);
		this.statistics = new StatisticsMapping(owner.OptionsStorage, this);
		this.triggers = new TriggerMapping(owner.OptionsStorage, this);
		this.extendedProperties = new ExtendedPropertyMapping(owner.OptionsStorage, this);
		this.permissions = new PermissionsMapping(owner.OptionsStorage, this);
	}

	/// <summary>
	/// Each call appends all ten mappings without clearing the list, so calling it twice on the
	/// same list adds every mapping twice.
	/// </summary>
	public override void AddMappings(IList<IMapping> mappings)
	{
		mappings.Add(this.columns);
		mappings.Add(this.defaultConstraints);
		mappings.Add(this.checkConstraints);
		mappings.Add(this.uniqueKeys);
		mappings.Add(this.foreignKeys);
		mappings.Add(this.indexes);
		mappings.Add(this.statistics);
		mappings.Add(this.triggers);
		mappings.Add(this.extendedProperties);
		mappings.Add(this.permissions);
	}

	public ColumnMapping Columns()
	{
		return this.columns;
	}

	public UniqueKeysMapping UniqueKeys()
	{
		return this.uniqueKeys;
	}

	public IndexMapping Indexes()
	{
		return this.indexes;
	}

	public ForeignKeyMapping ForeignKeys()
	{
		return this.foreignKeys;
	}

	/// <summary>
	/// Each accessor returns its field exactly as stored, as the return types show: Checks gives
	/// the DefaultConstraintMapping, Triggers the CheckConstraintMapping, Constraints the
	/// TriggerMapping, Synonyms the ExtendedPropertyMapping and Users the PermissionsMapping.
	/// </summary>
	public DefaultConstraintMapping Checks()
	{
		return this.defaultConstraints;
	}

	public CheckConstraintMapping Triggers()
	{
		return this.checkConstraints;
	}

	public StatisticsMapping Statistics()
	{
		return this.statistics;
	}

	public TriggerMapping Constraints()
	{
		return this.triggers;
	}

	public ExtendedPropertyMapping Synonyms()
	{
		return this.extendedProperties;
	}

	internal void Synonyms(ExtendedPropertyMapping mapping)
	{
		this.extendedProperties = mapping;
	}

	public PermissionsMapping Users()
	{
		return this.permissions;
	}

	internal void Users(PermissionsMapping mapping)
	{
		this.permissions = mapping;
	}

	/// <summary>
	/// Adds the TableScript first, then the optional actions. Each option needs both its part to be
	/// available and an enabling value, so a part that was not loaded never produces an action.
	/// </summary>
	void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker tracker, EmptyMarker marker)
	{
		actions.Add(new TableScript(base.Source));
		if (base.Source.IsPartAvailable("Owner"))
		{
			actions.Add(new AlterAuthorizationAction(base.Source, ((SqlObjectBase)base.Source).GetOwner()));
		}
		if (base.Source.IsPartAvailable("LockOnBulkLoad") && base.Source.LockOnBulkLoad)
		{
			actions.Add(new SetTableOptionAction(base.Source, SqlOptionNames.TableLockOnBulkLoad, FlagValues.EnabledValue));
		}
		// A positive limit is written as its decimal text; for example, 256 becomes "256". A limit
		// of 0 or less adds no action.
		if (base.Source.IsPartAvailable("TextInRowLimit") && base.Source.TextInRowLimit > 0)
		{
			actions.Add(new SetTableOptionAction(base.Source, SqlOptionNames.TextInRow, base.Source.TextInRowLimit.ToString()));
		}
		if (base.Source.IsPartAvailable("LargeValueTypesOutOfRow") && base.Source.LargeValueTypesOutOfRow)
		{
			actions.Add(new SetTableOptionAction(base.Source, SqlOptionNames.LargeValueTypesOutOfRow, FlagValues.EnabledValue));
		}
	}
}
