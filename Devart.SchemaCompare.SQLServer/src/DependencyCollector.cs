/*
 * Builds a flat list of DependencyLink records saying which SQL Server database objects depend on
 * which. The links come from an already loaded SqlDatabase model and, on SQL Server 2008 or later,
 * from the server's sys.sql_expression_dependencies view. CollectLinks resets the shared links
 * list and walks the model through the AddLink helpers. It then queries expression dependencies
 * over the connection and maps the returned object IDs back onto model entities. Each model walk
 * returns early when its part of the database is not available. Dispose closes the connection
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

internal sealed class DependencyCollector : IDisposable
{
	private const AccessFlags ReadWrite = AccessFlags.Read | AccessFlags.Write;

	private const AccessFlags NoAccess = AccessFlags.None;

	private SqlDatabase database;

	private SqlConnection connection;

	private List<DependencyLink> links;

	/// <summary>
	/// Stores the connection without opening it. CollectExpressionDependencies opens it only when
	/// it is closed and the server version qualifies, and Dispose closes it.
	/// </summary>
	internal DependencyCollector(SqlConnection connection, SqlDatabase database)
	{
		this.database = database;
		this.connection = connection;
	}

	internal IList<DependencyLink> CollectLinks()
	{
		// A new list is created on each call, so two calls return independent lists. The order of
		// the steps below is the order in which links appear in the result, with the server's
		// expression dependencies always last.
		links = new List<DependencyLink>();
		CollectPrincipals();
		CollectDatabaseTriggers();
		CollectSchemas();
		CollectSynonyms();
		CollectTypes();
		CollectFunctions();
		CollectProcedures();
		CollectViews();
		CollectTables();
		CollectExpressionDependencies();
		return links;
	}

	public void Dispose()
	{
		// Once connection is cleared the collector cannot collect again. Lists already returned by
		// CollectLinks stay with their callers.
		connection.Close();
		connection = null;
		database = null;
		links = null;
	}

	private void AddLink(IDbEntity source, IDbEntity target, AccessFlags flags, ObjectKind2 kind)
	{
		links.Add(new DependencyLink(source, target, flags, kind));
	}

	/// <summary>
	/// The target is the value of the named part of the source itself, such as a user's LoginRef.
	/// When that part is not available, no link is added and the part is not read.
	/// </summary>
	private void AddLink(IDbEntity source, string partName, AccessFlags flags, ObjectKind2 kind)
	{
		if (source.IsPartAvailable(partName))
		{
			links.Add(new DependencyLink(source, (IDbEntity)(object)source.GetPart(partName), flags, kind));
		}
	}

	private void AddOwnedEntityLinks(SqlObjectBase entity)
	{
		// Every owned entity gets a link to its parent with no access flags. The owner link is
		// added only when the Owner part is both supported and available, and the permission links
		// come after it.
		AddLink((IDbEntity)entity, ((DbEntity)entity).Parent, AccessFlags.None, ObjectKind2.View);
		if (((DbEntity)entity).IsPartSupportedAndAvailable("Owner"))
		{
			AddLink((IDbEntity)entity, "Owner", AccessFlags.None, ObjectKind2.Column);
		}
		AddPermissionLinks((IHasPermissions)entity);
	}

	private void AddSchemaObjectLinks(SchemaObject entity)
	{
		AddOwnedEntityLinks((SqlObjectBase)entity);
		// Schema-contained objects get the owned-entity links plus one link to their schema.
		AddLink((IDbEntity)entity, (IDbEntity)entity.GetSchema(), AccessFlags.None, ObjectKind2.Constraint);
	}

	private void AddPermissionLinks(IHasPermissions entity)
	{
		if (!((IDbEntity)entity).IsPartAvailable("Permissions"))
		{
			return;
		}
		// Each permission yields up to three links: to its grantee, its grantor and its secured
		// entity. Each is added only if that reference part is available. The grantee and entity
		// links carry Write; the grantor link carries no flags.
		foreach (Permission permission in (IEnumerable<IDbEntity>)entity.Permissions)
		{
			AddLink((IDbEntity)permission, "GranteeRef", AccessFlags.Write, ObjectKind2.Assembly);
			AddLink((IDbEntity)permission, "GrantorRef", AccessFlags.None, ObjectKind2.Rule);
			AddLink((IDbEntity)permission, "EntityRef", AccessFlags.Write, ObjectKind2.Default);
		}
	}

	private void AddParameterLinks(SqlObjectBase routine)
	{
		if (!((DbEntity)routine).IsPartAvailable("Parameters"))
		{
			return;
		}
		// Only parameters whose type is user-defined, or that carry an XML schema collection,
		// produce links. Those links start at the routine, not at the parameter.
		IDbEntityCollection parameters = (IDbEntityCollection)(object)((DbEntity)routine).GetPart("Parameters");
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)parameters)
		{
			ParameterEntity parameter = (ParameterEntity)item;
			if (((DbEntity)parameter).IsPartAvailable("TypeRef") && parameter.TypeRef.GetIsUserDefined())
			{
				AddLink((IDbEntity)routine, (IDbEntity)parameter.TypeRef, AccessFlags.None, ObjectKind2.Procedure);
			}
			if (((DbEntity)parameter).IsPartAvailable("XmlSchemaCollectionRef"))
			{
				AddLink((IDbEntity)routine, (IDbEntity)parameter.XmlSchemaCollectionRef, AccessFlags.None, ObjectKind2.Function);
			}
		}
	}

	private void AddIndexLinks(IDbTableEntity owner)
	{
		if (!((IDbEntity)owner).IsPartAvailable("Indexes"))
		{
			return;
		}
		IDbEntityCollection indexes = (IDbEntityCollection)(object)((IDbEntity)owner).GetPart("Indexes");
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)indexes)
		{
			SqlIndex index = (SqlIndex)item;
			// Only entities of type Index that are primary or unique keys are skipped; index
			// entities of any other type are always processed. Unique keys get their own links in
			// CollectTables.
			if (((DbEntity)index).EntityType == "Index")
			{
				Index definition = (Index)(object)index;
				if (definition.IsPrimaryKey || definition.IsUniqueKey)
				{
					continue;
				}
			}
			AddOwnedEntityLinks((SqlObjectBase)index);
			// Each indexed column yields a link from the index to that column.
			foreach (IndexColumn column in (IEnumerable<IDbEntity>)index.Columns)
			{
				AddLink((IDbEntity)index, (IDbEntity)column.Column, AccessFlags.None, ObjectKind2.Partition);
			}
		}
	}

	private void AddStatisticLinks(IDbTableEntity owner)
	{
		if (!((IDbEntity)owner).IsPartAvailable("Statistics"))
		{
			return;
		}
		IDbEntityCollection statistics = (IDbEntityCollection)(object)((IDbEntity)owner).GetPart("Statistics");
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)statistics)
		{
			Statistics statistic = (Statistics)item;
			// Statistics link only to their parent and their columns. Unlike indexes, they get no
			// owner or permission links.
			AddLink((IDbEntity)statistic, ((DbEntity)statistic).Parent, AccessFlags.None, ObjectKind2.View);
			foreach (IndexColumn column in (IEnumerable<IDbEntity>)statistic.Columns)
			{
				AddLink((IDbEntity)statistic, (IDbEntity)column.Column, AccessFlags.None, ObjectKind2.Partition);
			}
		}
	}

	private void AddTriggerLinks(IDbTableEntity owner)
	{
		if (!((IDbEntity)owner).IsPartAvailable("Triggers"))
		{
			return;
		}
		IDbEntityCollection triggers = (IDbEntityCollection)(object)((IDbEntity)owner).GetPart("Triggers");
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)triggers)
		{
			DmlTrigger trigger = (DmlTrigger)item;
			AddOwnedEntityLinks((SqlObjectBase)trigger);
			if (((DbEntity)trigger).IsPartAvailable("ExecuteAsPrincipalRef"))
			{
				AddLink((IDbEntity)trigger, (IDbEntity)((SqlModule)trigger).ExecuteAsPrincipal, AccessFlags.None, ObjectKind2.Trigger);
			}
		}
	}

	private void CollectDatabaseTriggers()
	{
		if (!((DbEntity)database).IsPartAvailable("Triggers"))
		{
			return;
		}
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.Triggers)
		{
			DdlTrigger trigger = (DdlTrigger)item;
			AddOwnedEntityLinks((SqlObjectBase)trigger);
			AddLink((IDbEntity)trigger, "ExecuteAsPrincipalRef", AccessFlags.None, ObjectKind2.Trigger);
		}
	}

	private void CollectPrincipals()
	{
		if (((DbEntity)database).IsPartAvailable("Users"))
		{
			foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.Users)
			{
				DatabaseUser user = (DatabaseUser)item;
				AddOwnedEntityLinks((SqlObjectBase)user);
				AddLink((IDbEntity)user, "LoginRef", AccessFlags.Write, ObjectKind2.Synonym);
				AddLink((IDbEntity)user, "DefaultSchemaRef", AccessFlags.Read | AccessFlags.Write, ObjectKind2.User);
			}
		}
		if (((DbEntity)database).IsPartAvailable("DatabaseRoles"))
		{
			foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.DatabaseRoles)
			{
				DatabaseRole role = (DatabaseRole)item;
				AddOwnedEntityLinks((SqlObjectBase)role);
				if (((DbEntity)role).IsPartAvailable("Members"))
				{
					foreach (IPrincipal member in (IEnumerable<IDbEntity>)role.Members)
					{
						// Membership links run from the member to the role, not from the role to
						// its members.
						AddLink((IDbEntity)member, (IDbEntity)role, AccessFlags.None, ObjectKind2.Sequence);
					}
				}
			}
		}
		if (!((DbEntity)database).IsPartAvailable("ApplicationRoles"))
		{
			return;
		}
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.ApplicationRoles)
		{
			ApplicationRole applicationRole = (ApplicationRole)item;
			AddOwnedEntityLinks((SqlObjectBase)applicationRole);
			AddLink((IDbEntity)applicationRole, "DefaultSchemaRef", AccessFlags.Read | AccessFlags.Write, ObjectKind2.Column);
		}
	}

	private void CollectSchemas()
	{
		if (!((DbEntity)database).IsPartAvailable("Schemas"))
		{
			return;
		}
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.Schemas)
		{
			DatabaseSchema schema = (DatabaseSchema)item;
			AddOwnedEntityLinks((SqlObjectBase)schema);
		}
	}

	private void CollectSynonyms()
	{
		if (!((DbEntity)database).IsPartAvailable("Synonyms"))
		{
			return;
		}
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.Synonyms)
		{
			Synonym synonym = (Synonym)item;
			AddSchemaObjectLinks((SchemaObject)synonym);
			// A synonym links to the object it names only when its EntityRef part is available.
			AddLink((IDbEntity)synonym, "EntityRef", AccessFlags.Read | AccessFlags.Write, ObjectKind2.Key);
		}
	}

	private void CollectTypes()
	{
		if (!((DbEntity)database).IsPartAvailable("Types"))
		{
			return;
		}
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.Types)
		{
			DataTypeBase userType = (DataTypeBase)item;
			AddSchemaObjectLinks((SchemaObject)userType);
		}
	}

	private void CollectFunctions()
	{
		if (!((DbEntity)database).IsPartAvailable("Functions"))
		{
			return;
		}
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.Functions)
		{
			SqlFunction function = (SqlFunction)item;
			AddSchemaObjectLinks((SchemaObject)function);
			// Functions and procedures are handled the same way: schema-object links, an optional
			// execute-as link, then parameter links.
			AddLink((IDbEntity)function, "ExecuteAsPrincipalRef", AccessFlags.None, ObjectKind2.Trigger);
			AddParameterLinks((SqlObjectBase)function);
		}
	}

	private void CollectProcedures()
	{
		if (!((DbEntity)database).IsPartAvailable("Proceures"))
		{
			return;
		}
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.Procedures)
		{
			Procedure procedure = (Procedure)item;
			AddSchemaObjectLinks((SchemaObject)procedure);
			AddLink((IDbEntity)procedure, "ExecuteAsPrincipalRef", AccessFlags.None, ObjectKind2.Trigger);
			AddParameterLinks((SqlObjectBase)procedure);
		}
	}

	private void CollectViews()
	{
		if (!((DbEntity)database).IsPartAvailable("Views"))
		{
			return;
		}
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.Views)
		{
			ViewEntity view = (ViewEntity)item;
			AddSchemaObjectLinks((SchemaObject)view);
			AddIndexLinks((IDbTableEntity)view);
			AddStatisticLinks((IDbTableEntity)view);
			AddTriggerLinks((IDbTableEntity)view);
			// View columns add permission links and, for user-defined types, a link from the view
			// itself rather than from the column. Unlike table columns, they get no owned-entity
			// links.
			if (!((DbEntity)view).IsPartAvailable("Columns"))
			{
				continue;
			}
			foreach (IDbEntity item2 in (IEnumerable<IDbEntity>)((IDbTableEntity)view).Columns)
			{
				SqlColumn column = (SqlColumn)item2;
				AddPermissionLinks((IHasPermissions)column);
				if (column.TypeRef.GetIsUserDefined())
				{
					AddLink((IDbEntity)view, (IDbEntity)column.TypeRef, AccessFlags.None, ObjectKind2.Schema);
				}
			}
		}
	}

	private void CollectTables()
	{
		if (!((DbEntity)database).IsPartAvailable("Tables"))
		{
			return;
		}
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)database.Tables)
		{
			SqlTable table = (SqlTable)item;
			AddSchemaObjectLinks((SchemaObject)table);
			AddIndexLinks((IDbTableEntity)table);
			AddStatisticLinks((IDbTableEntity)table);
			AddTriggerLinks((IDbTableEntity)table);
			if (((DbEntity)table).IsPartAvailable("UniqueKeys"))
			{
				foreach (IDbEntity item2 in (IEnumerable<IDbEntity>)table.UniqueKeys)
				{
					UniqueKey uniqueKey = (UniqueKey)item2;
					AddOwnedEntityLinks((SqlObjectBase)uniqueKey);
					// Unique key links point at the index columns of the key's IndexReference, not
					// at the table columns.
					foreach (IndexColumn indexColumn in (IEnumerable<IDbEntity>)((SqlIndex)uniqueKey.IndexReference).Columns)
					{
						AddLink((IDbEntity)uniqueKey, (IDbEntity)indexColumn, AccessFlags.None, ObjectKind2.Partition);
					}
				}
			}
			if (((DbEntity)table).IsPartAvailable("Columns"))
			{
				foreach (IDbEntity item3 in (IEnumerable<IDbEntity>)table.Columns)
				{
					SqlColumn column = (SqlColumn)item3;
					AddOwnedEntityLinks((SqlObjectBase)column);
					// For table columns the user-defined type link starts at the column itself.
					if (column.TypeRef.GetIsUserDefined())
					{
						AddLink((IDbEntity)column, (IDbEntity)column.TypeRef, AccessFlags.None, ObjectKind2.Schema);
					}
				}
			}
			if (((DbEntity)table).IsPartAvailable("ForeignKeys"))
			{
				foreach (IDbEntity item4 in (IEnumerable<IDbEntity>)table.ForeignKeys)
				{
					SqlForeignKey foreignKey = (SqlForeignKey)item4;
					AddOwnedEntityLinks((SqlObjectBase)foreignKey);
					Index referencedIndex = foreignKey.Index;
					// When the referenced index is a primary or unique key, the foreign key links
					// to that key through KeyReference; otherwise it links to the index itself.
					// For example, with IsPrimaryKey true the target is
					// referencedIndex.KeyReference.
					if (referencedIndex.IsPrimaryKey || referencedIndex.IsUniqueKey)
					{
						AddLink((IDbEntity)foreignKey, (IDbEntity)referencedIndex.KeyReference, AccessFlags.None, ObjectKind2.Database);
					}
					else
					{
						AddLink((IDbEntity)foreignKey, (IDbEntity)referencedIndex, AccessFlags.None, ObjectKind2.Database);
					}
					// Each foreign key column entity gets its own link from the foreign key.
					foreach (ForeignKeyColumn referencedColumn in (IEnumerable<IDbEntity>)foreignKey.Columns)
					{
						AddLink((IDbEntity)foreignKey, (IDbEntity)referencedColumn, AccessFlags.None, ObjectKind2.Login);
					}
				}
			}
			if (((DbEntity)table).IsPartAvailable("DefaultConstraints"))
			{
				foreach (IDbEntity item5 in (IEnumerable<IDbEntity>)table.DefaultConstraints)
				{
					DefaultConstraint defaultConstraint = (DefaultConstraint)item5;
					AddOwnedEntityLinks((SqlObjectBase)defaultConstraint);
					AddLink((IDbEntity)defaultConstraint, (IDbEntity)defaultConstraint.ColumnRef(), AccessFlags.None, ObjectKind2.Server);
				}
			}
			if (!((DbEntity)table).IsPartAvailable("CheckConstraints"))
			{
				continue;
			}
			foreach (IDbEntity item6 in (IEnumerable<IDbEntity>)table.CheckConstraints)
			{
				CheckConstraintEntity checkConstraint = (CheckConstraintEntity)item6;
				AddOwnedEntityLinks((SqlObjectBase)checkConstraint);
				// Only column-level check constraints are linked to their column here. The
				// expression pass later skips the same pair so the link is not added twice.
				if (!checkConstraint.IsTableLevel)
				{
					AddLink((IDbEntity)checkConstraint, (IDbEntity)checkConstraint.Column, AccessFlags.None, ObjectKind2.Script);
				}
			}
		}
	}

	private void CollectExpressionDependencies()
	{
		// Expression dependencies are read only on SQL Server 2008 or later. On older versions,
		// the links from the model walks are the whole result.
		if (!SqlServerVersions.IsSql2008OrLater(((ServerEntity)database).GetServerInfo().Version))
		{
			return;
		}
		// Opening only when closed lets the caller pass in a connection that is already open.
		if (connection.State == ConnectionState.Closed)
		{
			connection.Open();
		}
		using (SqlCommand command = connection.CreateCommand())
		{
			// Rows are limited to classes 1 and 12 on both sides, with a referenced ID present.
			// Class 1 IDs are resolved through the ID dictionary below, and class 12 IDs through
			// the database's Triggers collection.
			command.CommandText = "SELECT\r\n  referencing_class,\r\n  referencing_id,\r\n  referencing_minor_id,\r\n  referenced_class,\r\n  referenced_id,\r\n  referenced_minor_id,\r\n  referenced_server_name,\r\n  referenced_database_name,\r\n  referenced_schema_name,\r\n  referenced_entity_name,  \r\n  is_schema_bound_reference,\r\n  is_caller_dependent,\r\n  is_ambiguous  \r\nFROM sys.sql_expression_dependencies WITH (NOLOCK)\r\nWHERE (referencing_class IS NOT NULL) AND (referencing_class = 1 OR referencing_class = 12) AND (referenced_class IS NOT NULL) AND (referenced_class = 1 OR referenced_class = 12) AND (referenced_id IS NOT NULL)";
			using (SqlDataReader reader = command.ExecuteReader())
			{
				// With no rows, the ID dictionary is never built, which saves a full walk of the
				// model.
				if (!reader.HasRows)
				{
					return;
				}
				// Keyed by object ID. Tables also bring in their triggers and check and default
				// constraints, and views their triggers, so those can be found by ID like
				// top-level objects.
				Dictionary<long, IDbEntity> entities = new Dictionary<long, IDbEntity>();
				IndexEntities(entities, (IDbEntity)database, "Tables", "Triggers", "CheckConstraints", "DefaultConstraints");
				IndexEntities(entities, (IDbEntity)database, "Views", "Triggers");
				IndexEntities(entities, (IDbEntity)database, "Proceures");
				IndexEntities(entities, (IDbEntity)database, "Functions");
				IndexEntities(entities, (IDbEntity)database, "Synonyms");
				IndexEntities(entities, (IDbEntity)database, "Types");
				IndexEntities(entities, (IDbEntity)database, "XmlSchemaCollections");
				while (reader.Read())
				{
					// Ordinals follow the SELECT list: 0 to 5 are the class, ID and minor ID of
					// each side, and 10 is is_schema_bound_reference.
					byte referencingClass = reader.GetByte(0);
					int referencingId = reader.GetInt32(1);
					int referencingMinorId = reader.GetInt32(2);
					byte referencedClass = reader.GetByte(3);
					int referencedId = reader.GetInt32(4);
					int referencedMinorId = reader.GetInt32(5);
					bool isSchemaBound = reader.GetBoolean(10);
					IDbEntity referencing = null;
					switch (referencingClass)
					{
						case 1:
							entities.TryGetValue(referencingId, out referencing);
							break;
						case 12:
							referencing = database.Triggers.GetEntityByID(referencingId);
							break;
					}
					// Rows whose referencing object cannot be resolved in the model add no link.
					if (referencing == null)
					{
						continue;
					}
					IDbEntity referenced = null;
					switch (referencedClass)
					{
						case 1:
							entities.TryGetValue(referencedId, out referenced);
							// A positive minor ID on a table-like entity narrows the reference to
							// a column. For example, referenced ID of table T with minor ID 3
							// becomes the column of T whose ID is 3. If that lookup yields null,
							// the row is skipped below.
							if (referenced != null && referencedMinorId > 0)
							{
								IDbTableEntity tableEntity = referenced as IDbTableEntity;
								if (tableEntity != null)
								{
									referenced = tableEntity.Columns.GetEntityByID(referencedMinorId);
								}
							}
							break;
						case 12:
							referenced = database.Triggers.GetEntityByID(referencedId);
							break;
					}
					if (referenced == null)
					{
						continue;
					}
					// A referencing entity of any EntityType not listed here adds no link.
					switch (referencing.EntityType)
					{
						case "Table":
						{
							SqlTable table = (SqlTable)referencing;
							// For a table row, the link starts at the column whose ID equals the
							// referencing minor ID. If no column is found, no link is added.
							IDbEntity column = table.Columns.GetEntityByID(referencingMinorId);
							if (column != null)
							{
								AddLink(column, referenced, AccessFlags.None, ObjectKind2.Extension);
							}
							break;
						}
						case "CheckConstraint":
						{
							CheckConstraintEntity checkConstraint = (CheckConstraintEntity)referencing;
							// A column-level check constraint that references its own column is
							// skipped, because CollectTables already linked it to that column.
							if (!checkConstraint.IsTableLevel && ReferenceEquals(checkConstraint.Column, referenced))
							{
								break;
							}
							AddLink((IDbEntity)checkConstraint, referenced, AccessFlags.None, ObjectKind2.Comment);
							break;
						}
						case "DefaultConstraint":
						{
							DefaultConstraint defaultConstraint = (DefaultConstraint)referencing;
							AddLink((IDbEntity)defaultConstraint, referenced, AccessFlags.None, ObjectKind2.Comment);
							break;
						}
						case "View":
							// Schema-bound view references carry no access flags; all other view
							// references carry Write.
							AddLink(referencing, referenced, isSchemaBound ? AccessFlags.None : AccessFlags.Write, ObjectKind2.Role);
							break;
						case "Function":
						{
							SqlFunction function = (SqlFunction)referencing;
							// Schema-bound function references carry no flags. Otherwise the flags
							// are Write when FunctionType is View or Procedure, and Read and Write
							// for any other type. For example, a non-schema-bound function whose
							// FunctionType is Procedure gets Write.
							AccessFlags flags = isSchemaBound ? AccessFlags.None : ((function.FunctionType() == ObjectKind.View || function.FunctionType() == ObjectKind.Procedure) ? AccessFlags.Write : AccessFlags.Read | AccessFlags.Write);
							AddLink(referencing, referenced, flags, ObjectKind2.Role);
							break;
						}
						case "Procedure":
						case "DmlTrigger":
						case "DdlTrigger":
							// Procedures and both kinds of trigger always get Read and Write,
							// whether the reference is schema-bound or not.
							AddLink(referencing, referenced, AccessFlags.Read | AccessFlags.Write, ObjectKind2.Role);
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds each item of the named part to the ID map. For each newly added item it also adds all
	/// children from the listed child parts that are available. An item whose ID is already in the
	/// map is skipped along with its children, so the first indexed entity for an ID is kept. With
	/// no child part names, only the top-level items are indexed.
	/// </summary>
	private static void IndexEntities(Dictionary<long, IDbEntity> entities, IDbEntity owner, string partName, params string[] childPartNames)
	{
		if (!owner.IsPartAvailable(partName))
		{
			return;
		}
		IDbEntityCollection collection = (IDbEntityCollection)(object)owner.GetPart(partName);
		foreach (IDbEntity item in (IEnumerable<IDbEntity>)collection)
		{
			if (entities.ContainsKey(item.ID))
			{
				continue;
			}
			entities.Add(item.ID, item);
			if (childPartNames.Length <= 0)
			{
				continue;
			}
			foreach (string childPartName in childPartNames)
			{
				if (!item.IsPartAvailable(childPartName))
				{
					continue;
				}
				IDbEntityCollection children = (IDbEntityCollection)(object)item.GetPart(childPartName);
				foreach (IDbEntity child in (IEnumerable<IDbEntity>)children)
				{
					entities.Add(child.ID, child);
				}
			}
		}
	}
}
