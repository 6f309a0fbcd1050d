/*
 * Represents a compared pair of SQL Server databases and owns one child mapping per kind of
 * database object, plus one for extended properties and one for permissions. Both constructors
 * build all twelve through InitializeMappings, using the owning mapping's OptionsStorage and this
 * pair as their parent. AddMappings reports the children in a fixed order of its own. ApplyTo
 * turns the pair into a drop and a create of the source database, followed by an authorization
 * change when an owner is known.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;

public sealed class DatabasePair : EntityPair<SqlDatabase>, ISyncPair
{
	private UsersMapping usersMapping;

	private DatabaseRoleMapping databaseRoleMapping;

	private SchemaMapping schemaMapping;

	private TablesMapping tablesMapping;

	private ViewsMapping viewsMapping;

	private FunctionMapping functionMapping;

	private ProcedureMapping procedureMapping;

	private DatabaseTriggerMapping databaseTriggerMapping;

	private TypesMapping typesMapping;

	private SynonymsMapping synonymsMapping;

	private ExtendedPropertyMapping extendedPropertyMapping;

	private PermissionsMapping permissionsMapping;

	[SpecialName]
	public DatabaseMapping Owner()
	{
		// Unlike the column and check constraint pairs, this reads the owner through the
		// IPair.Owner interface property and then casts it to DatabaseMapping.
		return (DatabaseMapping)((IPair)this).Owner;
	}

	[SpecialName]
	public UsersMapping GetUsersMapping()
	{
		return usersMapping;
	}

	[SpecialName]
	internal void SetUsersMapping(UsersMapping value)
	{
		// Each setter replaces one child mapping after construction. AddMappings reports whichever
		// instance is stored at the moment it runs.
		usersMapping = value;
	}

	[SpecialName]
	public DatabaseRoleMapping GetDatabaseRoleMapping()
	{
		return databaseRoleMapping;
	}

	[SpecialName]
	internal void SetDatabaseRoleMapping(DatabaseRoleMapping value)
	{
		databaseRoleMapping = value;
	}

	[SpecialName]
	public SchemaMapping GetSchemaMapping()
	{
		return schemaMapping;
	}

	[SpecialName]
	internal void SetSchemaMapping(SchemaMapping value)
	{
		schemaMapping = value;
	}

	[SpecialName]
	public TablesMapping GetTablesMapping()
	{
		return tablesMapping;
	}

	[SpecialName]
	internal void SetTablesMapping(TablesMapping value)
	{
		tablesMapping = value;
	}

	[SpecialName]
	public ViewsMapping GetViewsMapping()
	{
		return viewsMapping;
	}

	[SpecialName]
	internal void SetViewsMapping(ViewsMapping value)
	{
		viewsMapping = value;
	}

	[SpecialName]
	public FunctionMapping GetFunctionMapping()
	{
		return functionMapping;
	}

	[SpecialName]
	internal void SetFunctionMapping(FunctionMapping value)
	{
		functionMapping = value;
	}

	[SpecialName]
	public ProcedureMapping GetProcedureMapping()
	{
		return procedureMapping;
	}

	[SpecialName]
	internal void SetProcedureMapping(ProcedureMapping value)
	{
		procedureMapping = value;
	}

	[SpecialName]
	public DatabaseTriggerMapping GetDatabaseTriggerMapping()
	{
		return databaseTriggerMapping;
	}

	[SpecialName]
	internal void SetDatabaseTriggerMapping(DatabaseTriggerMapping value)
	{
		databaseTriggerMapping = value;
	}

	[SpecialName]
	public TypesMapping GetTypesMapping()
	{
		return typesMapping;
	}

	[SpecialName]
	internal void SetTypesMapping(TypesMapping value)
	{
		typesMapping = value;
	}

	[SpecialName]
	public SynonymsMapping GetSynonymsMapping()
	{
		return synonymsMapping;
	}

	[SpecialName]
	internal void SetSynonymsMapping(SynonymsMapping value)
	{
		synonymsMapping = value;
	}

	[SpecialName]
	public ExtendedPropertyMapping GetExtendedPropertyMapping()
	{
		return extendedPropertyMapping;
	}

	[SpecialName]
	internal void SetExtendedPropertyMapping(ExtendedPropertyMapping value)
	{
		extendedPropertyMapping = value;
	}

	[SpecialName]
	public PermissionsMapping GetPermissionsMapping()
	{
		return permissionsMapping;
	}

	[SpecialName]
	internal void SetPermissionsMapping(PermissionsMapping value)
	{
		permissionsMapping = value;
	}

	internal DatabasePair(DatabaseMapping mapping, SqlDatabase source, SqlDatabase target)
		: base((IMapping)mapping, source, target)
	{
		InitializeMappings(mapping);
	}

	internal DatabasePair(DatabaseMapping mapping, DatabasePair other)
		: base((IMapping)mapping, (EntityPair<SqlDatabase>)other)
	{
		InitializeMappings(mapping);
	}

	private void InitializeMappings(DatabaseMapping mapping)
	{
		// Every child shares the owning mapping's OptionsStorage and receives this pair as its
		// parent. AddMappings does not follow this creation order; it uses its own.
		usersMapping = new UsersMapping(mapping.OptionsStorage, this);
		databaseRoleMapping = new DatabaseRoleMapping(mapping.OptionsStorage, this);
		schemaMapping = new SchemaMapping(mapping.OptionsStorage, this);
		tablesMapping = new TablesMapping(mapping.OptionsStorage, this);
		viewsMapping = new ViewsMapping(mapping.OptionsStorage, this);
		functionMapping = new FunctionMapping(mapping.OptionsStorage, this);
		procedureMapping = new ProcedureMapping(mapping.OptionsStorage, this);
		databaseTriggerMapping = new DatabaseTriggerMapping(mapping.OptionsStorage, this);
		typesMapping = new TypesMapping(mapping.OptionsStorage, this);
		synonymsMapping = new SynonymsMapping(mapping.OptionsStorage, this);
		extendedPropertyMapping = new ExtendedPropertyMapping(mapping.OptionsStorage, this);
		permissionsMapping = new PermissionsMapping(mapping.OptionsStorage, this);
	}

	public override void AddMappings(IList<IMapping> mappings)
	{
		// The caller receives the children in this order: principals first, then types and
		// schemas, then functions and procedures ahead of tables and views, with extended
		// properties and permissions last. Reordering these lines changes the order seen by
		// whatever walks the list.
		mappings.Add((IMapping)usersMapping);
		mappings.Add((IMapping)databaseRoleMapping);
		mappings.Add((IMapping)typesMapping);
		mappings.Add((IMapping)schemaMapping);
		mappings.Add((IMapping)functionMapping);
		mappings.Add((IMapping)procedureMapping);
		mappings.Add((IMapping)tablesMapping);
		mappings.Add((IMapping)viewsMapping);
		mappings.Add((IMapping)databaseTriggerMapping);
		mappings.Add((IMapping)synonymsMapping);
		mappings.Add((IMapping)extendedPropertyMapping);
		mappings.Add((IMapping)permissionsMapping);
	}

	void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker tracker, EmptyMarker marker)
	{
		// Actions are appended as drop, then create, then authorization, so the owner change comes
		// after the database has been recreated.
		DropDatabase dropDatabase = new DropDatabase(base.Source);
		dropDatabase.WrapInExistenceCheck = true;
		dropDatabase.WithAzureBranch = true;
		dropDatabase.AzureOnly = true;
		actions.Add(dropDatabase);
		CreateDatabase createDatabase = new CreateDatabase(base.Source);
		createDatabase.SplitForAzure = true;
		actions.Add(createDatabase);
		// The owner is scripted only when the source has its Owner part available; otherwise the
		// create is the last action.
		if (((DbEntity)base.Source).IsPartAvailable("Owner"))
		{
			actions.Add(new AlterAuthorizationAction(base.Source, ((SqlObjectBase)base.Source).GetOwner()));
		}
	}
}
