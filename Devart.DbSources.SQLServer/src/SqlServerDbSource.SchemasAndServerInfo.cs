/*
 * Loads SQL Server catalog metadata into entity objects. Row readers turn result columns, taken by
 * position, into index, index column, full-text and sequence entities. Load tasks fill a
 * database's schemas and sequences and a server's version, properties and collations. LoadSchemas,
 * LoadSequences and LoadCollationNames first run CountRows, which rewrites the SELECT into a
 * COUNT(*) form, to get a total for progress; they then read rows, check for cancellation after
 * each step and release the connection in a finally block. LoadServerInfo has to run before the
 * rest, because it sets serverInfo2 and Context, which the readers stamp on each entity and the
 * version checks read, and it replaces Scheduler with one sized to the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using Devart.Parallel;

public partial class SqlServerDbSource : ISqlDbSourceInternal
{
  /// <summary>
  /// Maps one index row by column position, so the SELECT feeding it must list columns in exactly
  /// the order read here, which differs by server format. Type 1 or 2 gives an IndexEntity, 3 an
  /// XmlIndexEntity, and 5 or 6 a ColumnStoreIndex. Any other type throws. id gets the row's first
  /// column and bloomFilter is set on every path.
  /// </summary>
  protected SqlIndex ReadIndex(SqlDataReader reader, bool isSqlServer2000, out int id, out bool bloomFilter)
  {
    // ordinal advances after every read, including reads guarded by IsDBNull, so each column's
    // position depends on all the reads before it; both formats share the first three columns.
    int ordinal = 0;
    id = Convert.ToInt32(reader.GetValue(ordinal++));
    int parentId = Convert.ToInt32(reader.GetValue(ordinal++));
    string name = reader.GetString(ordinal++);

    int typeOrdinal;
    bool isPrimaryKey, isUniqueConstraint, isUnique, isPadded, ignoreDupKey, hasFilter;
    string filterDefinition;
    bool isEnabled;
    int fillFactor;
    bool allowRowLocks, allowPageLocks, noRecompute;
    int dataSpaceId;
    if (isSqlServer2000)
    {
      // The older format packs most properties into one integer, and each flag is tested by its
      // bit. For example, flags = 18 (16 + 2) gives typeOrdinal 1 and isUnique true, with every
      // other flag false. Properties this format lacks get fixed values: enabled, no filter, and
      // row and page locks allowed.
      int flags = Convert.ToInt32(reader.GetValue(ordinal++));
      typeOrdinal = (flags & 16) != 0 ? 1 : 2;
      ignoreDupKey = (flags & 1) != 0;
      isUnique = (flags & 2) != 0;
      isPadded = (flags & 256) != 0;
      isPrimaryKey = (flags & 2048) != 0;
      isUniqueConstraint = (flags & 4096) != 0;
      noRecompute = (flags & 16777216) != 0;
      bloomFilter = (flags & 33554432) != 0;
      isEnabled = true;
      hasFilter = false;
      filterDefinition = null;
      allowRowLocks = true;
      allowPageLocks = true;
      fillFactor = Convert.ToInt32(reader.GetValue(ordinal++));
      dataSpaceId = Convert.ToInt32(reader.GetValue(ordinal++));
    }
    else
    {
      // In the newer format each property comes from its own column, in this order: type, primary
      // key, unique constraint, unique, disabled, one more column, fill factor, padded,
      // ignore-dup-key, row locks, page locks, has filter, filter text, data space, no-recompute.
      typeOrdinal = Convert.ToInt32(reader.GetValue(ordinal++));
      isPrimaryKey = Convert.ToBoolean(reader.GetValue(ordinal++));
      isUniqueConstraint = Convert.ToBoolean(reader.GetValue(ordinal++));
      isUnique = Convert.ToBoolean(reader.GetValue(ordinal++));
      // The column holds a disabled flag, so it is negated: a value of 1 gives isEnabled false.
      isEnabled = !Convert.ToBoolean(reader.GetValue(ordinal++));
      Convert.ToBoolean(reader.GetValue(ordinal++));
      fillFactor = Convert.ToInt32(reader.GetValue(ordinal++));
      isPadded = Convert.ToBoolean(reader.GetValue(ordinal++));
      ignoreDupKey = Convert.ToBoolean(reader.GetValue(ordinal++));
      allowRowLocks = Convert.ToBoolean(reader.GetValue(ordinal++));
      allowPageLocks = Convert.ToBoolean(reader.GetValue(ordinal++));
      hasFilter = Convert.ToBoolean(reader.GetValue(ordinal++));
      // A NULL filter text becomes null, and ordinal is advanced on its own line because the
      // IsDBNull branch does not read.
      filterDefinition = reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
      ordinal++;
      dataSpaceId = Convert.ToInt32(reader.GetValue(ordinal++));
      // A NULL no-recompute value counts as false. Only the older flags carry the bloom filter
      // bit, so bloomFilter is false here.
      noRecompute = !reader.IsDBNull(ordinal) && Convert.ToBoolean(reader.GetValue(ordinal));
      ordinal++;
      bloomFilter = false;
    }
    // Types 1 and 2 get the same full property set and differ only in clustering: type 1 sets
    // IsClustered.
    if (typeOrdinal == 1 || typeOrdinal == 2)
    {
      Index index = new Index();
      index.SetServerInfo(this.Context);
      index.ID = parentId;
      index.Name = name;

      index.SetIsEnabled(isEnabled);
      index.SetIsClustered(typeOrdinal == 1);
      index.SetIsUnique(isUnique);
      index.SetIsPrimaryKey(isPrimaryKey);
      index.SetIsUniqueKey(isUniqueConstraint);
      index.SetHasFilter(hasFilter);
      index.SetFilter(filterDefinition);
      index.SetFillFactor(fillFactor);
      index.SetIsPadded(isPadded);
      index.SetIgnoreDupKey(ignoreDupKey);
      index.SetAllowRowLocks(allowRowLocks);
      index.SetAllowPageLocks(allowPageLocks);
      index.SetStatisticsNoRecompute(noRecompute);
      index.SetFileGroupId(dataSpaceId);
      index.CreatePartitionWindow();

      // Key constraint columns follow the index columns in the same row and are read only for a
      // primary key or unique constraint, so such a row must carry them after the last index
      // column. The primary key test comes first, so an index flagged as both gets only a
      // PrimaryKey.
      if (isPrimaryKey)
      {
        UniqueKey constraint = new PrimaryKey();
        constraint.SetServerInfo(this.Context);
        // In the older format the constraint reuses the index name and takes its system-named
        // state from bit 4 of a second flags column. The newer format reads the ID, name and
        // system-named flag directly.
        if (isSqlServer2000)
        {
          constraint.ID = Convert.ToInt32(reader.GetValue(ordinal++));
          constraint.Name = index.Name;
          int constraintFlags = Convert.ToInt32(reader.GetValue(ordinal++));
          constraint.SetIsSystemNamed((constraintFlags & 4) != 0);
        }
        else
        {
          constraint.ID = Convert.ToInt32(reader.GetValue(ordinal++));
          constraint.Name = reader.GetString(ordinal++);
          constraint.SetIsSystemNamed(Convert.ToBoolean(reader.GetValue(ordinal++)));
        }
        // The index and the constraint reference each other, so either can be reached from the
        // other.
        constraint.SetIndexReference(index);
        index.SetKeyReference(constraint);
      }
      else if (isUniqueConstraint)
      {
        UniqueKey constraint = new UniqueKey();
        constraint.SetServerInfo(this.Context);
        if (isSqlServer2000)
        {
          constraint.ID = Convert.ToInt32(reader.GetValue(ordinal++));
          constraint.Name = index.Name;
          int constraintFlags = Convert.ToInt32(reader.GetValue(ordinal++));
          constraint.SetIsSystemNamed((constraintFlags & 4) != 0);
        }
        else
        {
          constraint.ID = Convert.ToInt32(reader.GetValue(ordinal++));
          constraint.Name = reader.GetString(ordinal++);
          constraint.SetIsSystemNamed(Convert.ToBoolean(reader.GetValue(ordinal++)));
        }
        constraint.SetIndexReference(index);
        index.SetKeyReference(constraint);
      }

      return index;
    }

    // XML and column-store indexes take only identity, name and enabled state from this row; any
    // columns after the shared ones are not read. ReadXmlIndex reads the fuller XML index row.
    if (typeOrdinal == 3)
    {
      XmlIndexEntity index = new XmlIndexEntity();
      index.SetServerInfo(this.Context);
      index.ID = parentId;
      index.Name = name;
      index.SetIsEnabled(isEnabled);

      return index;
    }

    if (typeOrdinal == 5 || typeOrdinal == 6)
    {
      ColumnStoreIndex index = new ColumnStoreIndex();
      index.SetServerInfo(this.Context);
      index.ID = parentId;
      index.Name = name;
      index.SetIsEnabled(isEnabled);
      // Type 5 is clustered, type 6 is not.
      index.SetIsClustered(typeOrdinal == 5);

      return index;
    }

    throw new InvalidOperationException("Unknown index type " + typeOrdinal + " in object with ID=" + id);
  }

  /// <summary>
  /// Reads an XML index row in this order: row id, index ID, name, secondary type code, primary
  /// index ID, disabled flag, fill factor, padded, row locks, page locks.
  /// </summary>
  protected XmlIndexEntity ReadXmlIndex(SqlDataReader reader, out int id)
  {
    int ordinal = 0;
    id = Convert.ToInt32(reader.GetValue(ordinal++));
    XmlIndexEntity index = new XmlIndexEntity();
    index.SetServerInfo(this.Context);
    index.ID = Convert.ToInt32(reader.GetValue(ordinal++));
    index.Name = reader.GetString(ordinal++);
    string secondaryIndexType = reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
    ordinal++;
    // A NULL code gives SourceKind.Unknown, and V, P and R map to Script, Metadata and Archive.
    // Any other code throws InvalidOperationException instead of being stored.
    if (secondaryIndexType == null)
      index.Type = SourceKind.Unknown;
    else if (secondaryIndexType == "V")
      index.Type = SourceKind.Script;
    else if (secondaryIndexType == "P")
      index.Type = SourceKind.Metadata;
    else if (secondaryIndexType == "R")
      index.Type = SourceKind.Archive;
    else
      throw new InvalidOperationException(string.Format("Unknown secondary XML index type of '{0}'.", secondaryIndexType));
    // PrimaryIndexId keeps its default when the column is NULL.
    if (!reader.IsDBNull(ordinal))
      index.PrimaryIndexId = Convert.ToInt32(reader.GetValue(ordinal));
    ordinal++;
    // The disabled flag is negated, as in ReadIndex.
    index.SetIsEnabled(!Convert.ToBoolean(reader.GetValue(ordinal++)));
    index.FillFactor = Convert.ToInt32(reader.GetValue(ordinal++));
    index.IsPadded = Convert.ToBoolean(reader.GetValue(ordinal++));
    index.AllowRowLocks = Convert.ToBoolean(reader.GetValue(ordinal++));
    index.AllowPageLocks = Convert.ToBoolean(reader.GetValue(ordinal++));

    return index;
  }

  /// <summary>
  /// Reads a spatial index row in this order: row id, index ID, name, spatial type, tessellation
  /// scheme, four nullable bounding-box values, four densities, cells per object, disabled, fill
  /// factor, padded, row locks, page locks, data space, no-recompute.
  /// </summary>
  protected SpatialIndex ReadSpatialIndex(SqlDataReader reader, out int id)
  {
    int ordinal = 0;
    id = Convert.ToInt32(reader.GetValue(ordinal++));
    SpatialIndex table = new SpatialIndex();
    table.SetServerInfo(this.Context);
    table.ID = Convert.ToInt32(reader.GetValue(ordinal++));
    table.Name = reader.GetString(ordinal++);
    table.SetSpatialType((EncryptionMode)Convert.ToInt32(reader.GetValue(ordinal++)));
    table.SetTesselationScheme(reader.GetString(ordinal++));
    // Each bounding-box bound is optional. A NULL leaves that bound unset, and ordinal moves on
    // either way so the density columns stay aligned.
    if (!reader.IsDBNull(ordinal))
      table.SetBBoxXMin(Convert.ToDouble(reader.GetValue(ordinal)));
    ordinal++;
    if (!reader.IsDBNull(ordinal))
      table.SetBBoxYMin(Convert.ToDouble(reader.GetValue(ordinal)));
    ordinal++;
    if (!reader.IsDBNull(ordinal))
      table.SetBBoxXMax(Convert.ToDouble(reader.GetValue(ordinal)));
    ordinal++;
    if (!reader.IsDBNull(ordinal))
      table.SetBBoxYMax(Convert.ToDouble(reader.GetValue(ordinal)));
    ordinal++;
    table.SetDensity1((DefinitionFlags)Convert.ToInt32(reader.GetValue(ordinal++)));
    table.SetDensity2((DefinitionFlags)Convert.ToInt32(reader.GetValue(ordinal++)));
    table.SetDensity3((DefinitionFlags)Convert.ToInt32(reader.GetValue(ordinal++)));
    table.SetDensity4((DefinitionFlags)Convert.ToInt32(reader.GetValue(ordinal++)));
    table.SetCellsPerObject(Convert.ToInt32(reader.GetValue(ordinal++)));
    table.SetIsEnabled(!Convert.ToBoolean(reader.GetValue(ordinal++)));
    table.SetFillFactor(Convert.ToInt32(reader.GetValue(ordinal++)));
    table.SetIsPadded(Convert.ToBoolean(reader.GetValue(ordinal++)));
    table.SetAllowRowLocks(Convert.ToBoolean(reader.GetValue(ordinal++)));
    table.SetAllowPageLocks(Convert.ToBoolean(reader.GetValue(ordinal++)));
    table.SetFileGroupId(Convert.ToInt32(reader.GetValue(ordinal++)));
    table.SetStatisticsNoRecompute(Convert.ToBoolean(reader.GetValue(ordinal++)));

    // Partitions are set up only on servers the version check reports as 2012 or
    // later.
    if (SqlServerVersions.IsSql2012OrLater(this.serverInfo2.Version))
      table.InitializePartitions();

    return table;
  }

  /// <summary>
  /// The older format returns only the first five columns and never marks a column as included.
  /// The newer format adds the included flag and partition ordinal. A NULL sort flag leaves SortOrder at
  /// its default.
  /// </summary>
  protected IndexColumn ReadIndexColumn(SqlDataReader reader, bool isSqlServer2000, out int id, out int indexId)
  {
    int ordinal = 0;
    IndexColumn ic = new IndexColumn();
    ic.SetServerInfo(this.Context);
    // The first two values go out through id and indexId rather than onto the entity, and ic.ID
    // takes the third column.
    id = Convert.ToInt32(reader.GetValue(ordinal++));
    indexId = Convert.ToInt32(reader.GetValue(ordinal++));
    ic.ID = Convert.ToInt32(reader.GetValue(ordinal++));
    ic.SetColumnId(Convert.ToInt32(reader.GetValue(ordinal++)));
    if (!reader.IsDBNull(ordinal))
      ic.SetSortOrder(Convert.ToBoolean(reader.GetValue(ordinal)) ? Devart.DbEntities.SortOrder.Descending : Devart.DbEntities.SortOrder.Ascending);
    ordinal++;
    if (isSqlServer2000)
    {
      ic.SetIsIncluded(false);
    }
    else
    {
      // A NULL included flag leaves IsIncluded at its default, whereas the older branch sets false
      // explicitly.
      if (!reader.IsDBNull(ordinal))
        ic.SetIsIncluded(Convert.ToBoolean(reader.GetValue(ordinal)));
      ordinal++;

      ic.SetSortOrderIndex(Convert.ToInt32(reader.GetValue(ordinal++)));
    }

    return ic;
  }

  /// <summary>
  /// Reads a full-text index row: row id, key index ID, enabled flag. Unlike the index readers,
  /// this flag is stored as read, not negated.
  /// </summary>
  protected FullTextIndex ReadFullTextIndex(SqlDataReader reader, out int id)
  {
    int ordinal = 0;
    FullTextIndex info = new FullTextIndex();
    info.SetServerInfo(this.Context);
    id = Convert.ToInt32(reader.GetValue(ordinal++));
    info.SetKeyIndexId(Convert.ToInt32(reader.GetValue(ordinal++)));
    info.SetIsEnabled(Convert.ToBoolean(reader.GetValue(ordinal++)));

    return info;
  }

  /// <summary>
  /// Column order: id, column ID, type column ID (may be NULL), language ID.
  /// </summary>
  protected FullTextColumn ReadFullTextColumn(SqlDataReader reader, out int id)
  {
    int ordinal = 0;
    FullTextColumn info = new FullTextColumn();
    info.SetServerInfo(this.Context);
    id = Convert.ToInt32(reader.GetValue(ordinal++));
    info.ID = Convert.ToInt32(reader.GetValue(ordinal++));
    // A NULL type column leaves TypeColumnId unset, and ordinal still advances so the language ID
    // comes from the fourth column.
    if (!reader.IsDBNull(ordinal))
      info.SetTypeColumnId(Convert.ToInt32(reader.GetValue(ordinal)));
    ordinal++;
    info.SetLanguageId(Convert.ToInt32(reader.GetValue(ordinal++)));

    return info;
  }

  /// <summary>
  /// Runs a COUNT(*) form of the command's query, then puts the original text back so the same
  /// command can run again for the real read. Every result row is added, so a UNION query whose
  /// rewrite returns count rows of 3 and 4 gives 7. A result with no row throws.
  /// </summary>
  protected int CountRows(SqlCommand command)
  {
    int count = 0;

    string commandText = command.CommandText;
    command.CommandText = RewriteAsCount(commandText);
    using (SqlDataReader reader = command.ExecuteReader())
    {
      if (!reader.Read())
        throw new InvalidOperationException("COUNT query failed");
      do
      {
        count += Convert.ToInt32(reader.GetValue(0));
      }
      while (reader.Read());
    }
    command.CommandText = commandText;

    return count;
  }

  /// <summary>
  /// Edits a copy of s while searching the unchanged s. Each SELECT list up to the next FROM
  /// becomes "SELECT COUNT(*) ", and an ORDER BY after that FROM is cut up to the next UNION or the
  /// end. correction holds the builder length minus the s length after each edit, so a position p
  /// in s sits at p + correction in the builder.
  /// </summary>
  string RewriteAsCount(string s)
  {
    StringBuilder stringBuilder = new StringBuilder(s);

    int selectPos;
    int LastConvertedPosition = 0;
    int correction = 0;
    while ((selectPos = s.IndexOf("SELECT", LastConvertedPosition, StringComparison.OrdinalIgnoreCase)) >= 0)
    {
      int fromPos = s.IndexOf("FROM", LastConvertedPosition, StringComparison.OrdinalIgnoreCase);
      int cor = -stringBuilder.Length;
      // Example: for "SELECT uid, name\r\nFROM ..." selectPos is 0 and fromPos is 18. Removing
      // those 18 characters and inserting the 16-character replacement makes cor, and so
      // correction, -2, so later s positions sit two characters earlier in the builder.
      stringBuilder.Remove(selectPos + correction, fromPos - selectPos);
      stringBuilder.Insert(selectPos + correction, "SELECT COUNT(*) ");
      cor += stringBuilder.Length;
      correction += cor;
      LastConvertedPosition = fromPos;

      int orderPos = s.IndexOf("ORDER BY", LastConvertedPosition, StringComparison.OrdinalIgnoreCase);
      int unionPos = s.IndexOf("UNION", LastConvertedPosition, StringComparison.OrdinalIgnoreCase);
      // An ORDER BY that lies after the next UNION belongs to a later part, so it is left for the
      // pass that handles that part.
      if (orderPos > 0 && (unionPos < 0 || orderPos < unionPos))
      {
        int end;
        if (unionPos < 0)
          end = s.Length;
        else
          end = unionPos;
        cor = -stringBuilder.Length;
        // For the schema query the ORDER BY runs to the end of s, so "ORDER BY name ASC" is cut.
        // The loop then ends because no SELECT is found from s.Length onward.
        stringBuilder.Remove(orderPos + correction, end - orderPos);
        cor += stringBuilder.Length;
        correction += cor;
        LastConvertedPosition = end;
      }

      // After a UNION the next pass starts at it, so the SELECT that follows is rewritten too.
      if (unionPos > 0)
        LastConvertedPosition = unionPos;
    }

    return stringBuilder.ToString();
  }

  /// <summary>
  /// The schema task is added only when the database's Schemas part is not yet available.
  /// </summary>
  protected void LoadSchemasIfMissing(TaskJob builder, SqlDatabase source)
  {
    if (!source.IsPartAvailable("Schemas"))
      builder.AddTask(CreateSchemaLoadTask());
  }

  protected LoadTask CreateSchemaLoadTask()
  {
    LoadTask task = new LoadTask(LoadSchemas, ProgressTracker.GetTrackerOf, this.Scheduler);
    ProgressTracker.Attach(task, 25f);
    return task;
  }

  /// <summary>
  /// This task runs ResolveReferences, which reads the schemas LoadSchemas sets, so it has to run
  /// after the schema load. It gets no ProgressTracker.Attach call.
  /// </summary>
  protected LoadTask CreateUserLoadTask()
  {
    LoadTask task = new LoadTask(ResolveReferences, ProgressTracker.GetTrackerOf, this.Scheduler);
    return task;
  }

  /// <summary>
  /// Links loaded objects to their DatabaseSchema: routines in the Routine entity cache and data
  /// types by schema ID, users and application roles by default schema name. Objects with schema ID
  /// -1, or with an ID not found in source.Schemas, are skipped and keep no schema.
  /// </summary>
  protected object ResolveReferences(LoadTask task)
  {
    LoadContext info = LoadContext.GetContext(task);
    SqlDatabase source = info.Schema;
    IDbEntityCollection schemas = source.Schemas;
    Dictionary<int, IDbEntity> dictionary = info.GetEntityCache(EntityKind.Routine);
    // The cache is locked for the whole pass, so other code that locks the same dictionary cannot
    // change it while its values are being enumerated.
    lock (dictionary)
    {
      foreach (IDbEntity entity in dictionary.Values)
      {
        SchemaObject element = entity as SchemaObject;
        if (element == null || element.GetSchemaId() == -1)
          continue;

        DatabaseSchema schema = schemas.GetEntityByID(element.GetSchemaId()) as DatabaseSchema;
        if (schema == null)
          continue;

        element.SetSchema(schema);
      }
    }

    if (source.IsPartAvailable("Types"))
    {
      foreach (DataTypeBase type in source.Types)
      {
        SchemaObject element = type;
        if (element == null || element.GetSchemaId() == -1)
          continue;

        DatabaseSchema schema = schemas.GetEntityByID(element.GetSchemaId()) as DatabaseSchema;
        if (schema == null)
          continue;
        element.SetSchema(schema);
      }
    }

    // Names become keys for the default-schema lookups below. Dictionary.Add throws
    // ArgumentException if two schemas share a name.
    Dictionary<string, DatabaseSchema> schemasByName = new Dictionary<string, DatabaseSchema>(((ICollection<IDbEntity>)schemas).Count);
    foreach (DatabaseSchema schema in schemas)
      schemasByName.Add(schema.Name, schema);

    if (source.IsPartAvailable("Users"))
    {
      foreach (DatabaseUser user in source.Users)
      {
        DatabaseSchema schema;
        // Each user with a known default schema gets it linked here.
        if (user.IsPartAvailable("DefaultSchema") && schemasByName.TryGetValue(user.DefaultSchema, out schema))
          user.SetDefaultSchemaRef(schema);
      }
    }

    if (source.IsPartAvailable("ApplicationRoles"))
    {
      foreach (ApplicationRole role in source.ApplicationRoles)
      {
        // A role with no loaded default schema, or whose name matches no schema, gets no
        // reference.
        if (role.IsPartAvailable("DefaultSchema"))
        {
          DatabaseSchema schema;
          if (schemasByName.TryGetValue(role.DefaultSchema, out schema))
            role.SetDefaultSchemaRef(schema);
        }
      }
    }

    return null;
  }

  /// <summary>
  /// Fills source's schema list. A cancellation seen at any check returns null before SetSchemas is
  /// called, so the part stays unset, and the finally block still releases the connection.
  /// </summary>
  protected object LoadSchemas(LoadTask task)
  {
    LoadContext taskInfo = LoadContext.GetContext(task);
    SqlDatabase source = taskInfo.Schema;

    SqlConnection connection = this.OpenConnection();
    try
    {
      if ((task.State == TaskState.Cancelled))
        return null;

      using (SqlCommand command = connection.CreateCommand())
      {
        this.UseDatabase(source, command);

        if ((task.State == TaskState.Cancelled))
          return null;

        // sys90 is true only when the version check reports 2012 or later, and only then are
        // sequence windows created for each schema.
        bool useSql2000Format = SqlServerVersions.IsSql2000(this.serverInfo2.Version);
        bool sys90 = SqlServerVersions.IsSql2012OrLater(this.serverInfo2.Version);

        // read the list of schemas

        command.CommandText = useSql2000Format
                              ? "SELECT uid, name\r\n" +
                                "FROM sysusers WITH(NOLOCK)\r\n" +
                                "WHERE uid <> 0 AND isaliased = 0\r\n" +
                                "ORDER BY name ASC"
                              :
                                "SELECT schema_id, name, principal_id\r\n" +
                                "FROM sys.schemas WITH(NOLOCK)\r\n" +
                                "ORDER BY name ASC";

        // The count drives the progress fraction. Zero rows store an empty collection and skip the
        // reader entirely.
        int count = this.CountRows(command);

        if ((task.State == TaskState.Cancelled))
          return null;

        if (count == 0)
        {
          source.SetSchemas(new DbEntityCollection());
          return null;
        }

        int progress = 0;
        using (SqlDataReader reader =
          command.ExecuteReader())
        {
          if ((task.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          // The collection stays writable only while it is filled and is made read-only before it
          // is handed to source.
          DbEntityCollection schemas = new DbEntityCollection();
          schemas.IsReadOnly = false;
          while (reader.Read())
          {
            DatabaseSchema schema = new DatabaseSchema();
            schema.SetServerInfo(this.Context);
            schema.Parent = source;
            // In the older format the first column is a uid from sysusers and there is no third
            // column, so SetEntityId is skipped.
            schema.ID = Convert.ToInt64(reader.GetValue(0));
            schema.Name = reader.GetString(1);
            if (!useSql2000Format)
              schema.SetEntityId(reader.GetInt32(2));

            schema.CreateTablesWindow();
            schema.CreateViewsWindow();

            if (sys90)
              schema.CreateSequencesWindow();

            schemas.Add(schema);

            // Progress is the share of counted rows read so far; for example, the 3rd of 12 rows
            // reports 0.25.
            ProgressTracker.SetProgress(task, ((float)++progress)/((float)count));

            if ((task.State == TaskState.Cancelled))
            {
              command.Dispose();
              return null;
            }
          }

          schemas.IsReadOnly = true;
          source.SetSchemas(schemas);
        }
      }
    }
    finally
    {
      this.ReleaseConnection(connection);
    }

    return null;
  }

  /// <summary>
  /// Sequences are loaded only when the version check reports 2012 or later. The database travels
  /// in task.Items[0], which LoadSequences casts back.
  /// </summary>
  protected void LoadSequencesIfMissing(TaskJob builder, SqlDatabase source)
  {
    if (SqlServerVersions.IsSql2012OrLater(this.serverInfo2.Version) && !source.IsPartAvailable("Sequences"))
    {
      LoadTask task = new LoadTask(LoadSequences, ProgressTracker.GetTrackerOf, this.Scheduler);
      ProgressTracker.Attach(task, 20f);
      task.Items[0] = source;
      builder.AddTask(task);
    }
  }

  /// <summary>
  /// Follows the same count, read, cancel and release steps as LoadSchemas. The SELECT lists its
  /// columns in the order ReadSequence reads them.
  /// </summary>
  protected object LoadSequences(LoadTask task)
  {
    SqlDatabase source = (SqlDatabase)task.Items[0];
    SqlConnection connection = this.OpenConnection();
    try
    {
      if ((task.State == TaskState.Cancelled))
        return null;

      using (SqlCommand command = connection.CreateCommand())
      {
        this.UseDatabase(source, command);

        command.CommandText =
          "SELECT\r\n" +
          "  o.schema_id,\r\n" +
          "  o.object_id,\r\n" +
          "  s.name,\r\n" +
          "  o.name,\r\n" +
          "  o.current_value,\r\n" +
          "  o.precision,\r\n" +
          "  o.system_type_id,\r\n" +
          "  o.user_type_id\r\n" +
          "FROM sys.sequences o WITH(NOLOCK)\r\n" +
          "JOIN sys.schemas s WITH(NOLOCK)\r\n" +
          "  ON o.schema_id = s.schema_id\r\n" +
          "WHERE o.is_ms_shipped = 0 AND RTRIM(o.type) = 'SO'\r\n" +
          "ORDER BY s.name ASC, o.name ASC";

        int count = this.CountRows(command);

        if ((task.State == TaskState.Cancelled))
          return null;

        if (count == 0)
        {
          source.SetSequences(new DbEntityCollection());
          return null;
        }

        int progress = 0;
        using (SqlDataReader reader =
          command.ExecuteReader())
        {
          if ((task.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          DbEntityCollection sequences = new DbEntityCollection();
          sequences.IsReadOnly = false;
          while (reader.Read())
          {
            Sequence sequence = ReadSequence(reader);
            sequence.Parent = source;
            sequences.Add(sequence);

            ProgressTracker.SetProgress(task, ((float)++progress)/((float)count));

            if ((task.State == TaskState.Cancelled))
            {
              command.Dispose();
              return null;
            }
          }

          sequences.IsReadOnly = true;
          source.SetSequences(sequences);
        }
      }
    }
    finally
    {
      this.ReleaseConnection(connection);
    }

    return null;
  }

  /// <summary>
  /// Reads by fixed index 0 to 7: schema ID, object ID, schema name, name, current value,
  /// precision, system type ID, user type ID. The current value goes through ReadDecimal.
  /// </summary>
  protected Sequence ReadSequence(SqlDataReader reader)
  {
    Sequence sequence = new Sequence();
    sequence.SetServerInfo(this.Context);
    sequence.SetSchemaId(Convert.ToInt32(reader.GetValue(0)));
    sequence.ID = Convert.ToInt32(reader.GetValue(1));
    sequence.SetSchemaName(reader.GetString(2));
    sequence.Name = reader.GetString(3);
    sequence.CurValue = this.ReadDecimal(reader, 4);
    sequence.Precision = Convert.ToInt32(reader.GetValue(5));
    sequence.TypeCode = Convert.ToInt32(reader.GetValue(6));
    sequence.TypeId = Convert.ToInt32(reader.GetValue(7));
    return sequence;
  }

  #region SqlServerVersionInfo

  /// <summary>
  /// Returns the field as it stands, without loading, so it can be null when no server information
  /// has been loaded yet.
  /// </summary>
  internal SqlServerInfo GetServerInfoField()
  {
    return this.serverInfo;
  }

  /// <summary>
  /// Loads on first use: it starts a server info task, blocks until that completes, and wraps the
  /// task's error when it faulted. A cancelled load leaves serverInfo null, so null is returned in
  /// that case.
  /// </summary>
  public SqlServerInfo GetInfo()
  {
    if (this.serverInfo == null)
    {
      IAsyncTask operation = GetLoadTask();
      if (!((IAsyncResult)operation).IsCompleted)
        ((IAsyncResult)operation).AsyncWaitHandle.WaitOne();
      if (operation.State == TaskState.Faulted)
        throw new InvalidOperationException("Failed read server.", operation.Error);
    }

    return this.serverInfo;
  }

  /// <summary>
  /// Holds a lock on this instance while it calls EnsureNoConcurrentRead, records the new task in
  /// currentTask and starts it.
  /// </summary>
  public IAsyncTask GetLoadTask()
  {
    lock (this)
    {
      this.EnsureNoConcurrentRead();

      LoadTask operation = this.CreateServerInfoTask();
      this.currentTask = operation;

      operation.Start();
      return operation;
    }
  }

  /// <summary>
  /// Editions other than Azure queue a query task. For Azure the set is filled at once from
  /// SqlCollations for the server version, with no query.
  /// </summary>
  protected void LoadCollationsIfMissing(TaskJob builder, SqlServerInfo source)
  {
    if (source.IsPartAvailable("SupportedCollations"))
      return;

    if (this.serverInfo2.Edition != SqlServerEditions.Azure)
    {
      builder.AddTask(CreateCollationTask());
      return;
    }

    HashSet<string> collations = new HashSet<string>();
    foreach (string collation in SqlCollations.GetCollations(this.serverInfo2.Version))
      collations.Add(collation);
    source.SetSupportedCollations(collations);
  }

  /// <summary>
  /// No backup directory task is ever queued for the Azure edition.
  /// </summary>
  protected void LoadBackupDirectoryIfMissing(TaskJob builder, SqlServerInfo source)
  {
    if (!source.IsPartAvailable("BackupDirectory") && this.serverInfo2.Edition != SqlServerEditions.Azure)
      builder.AddTask(CreateBackupDirectoryTask());
  }

  protected LoadTask CreateServerInfoTask()
  {
    // Falls back to the core scheduler because LoadServerInfo is what assigns Scheduler, so it can
    // still be null before the first load.
    AsyncTask task = new AsyncTask(new Func<AsyncTask, object>(this.LoadServerInfo), ProgressTracker.GetTrackerOf, this.Scheduler ?? TaskScheduler.GetCoreScheduler());
    return task;
  }

  protected LoadTask CreateCollationTask()
  {
    AsyncTask task = new AsyncTask(LoadCollationNames, ProgressTracker.GetTrackerOf, this.Scheduler ?? TaskScheduler.GetCoreScheduler());
    ProgressTracker.Attach(task, 10f);
    return task;
  }

  protected LoadTask CreateBackupDirectoryTask()
  {
    AsyncTask task = new AsyncTask(ReadBackupDirectory, ProgressTracker.GetTrackerOf, this.Scheduler ?? TaskScheduler.GetCoreScheduler());
    ProgressTracker.Attach(task, 10f);
    return task;
  }

  /// <summary>
  /// Reads version and edition first, and sets serverInfo2 and Context before the edition chooses
  /// between the server property queries and values derived for Azure. serverInfo is assigned only
  /// after every query succeeds, so a cancellation or an error leaves the field unchanged.
  /// </summary>
  protected object LoadServerInfo(LoadTask task)
  {
    SqlServerInfo serverInfo = new SqlServerInfo();
    bool isSingleUser;
    int maxConnections;

    SqlConnection connection = this.OpenConnection();
    try
    {
      if ((task.State == TaskState.Cancelled))
        return null;

      SqlCommand command = connection.CreateCommand();
      try
      {
        command.CommandText =
          "SELECT " +
          "SERVERPROPERTY('ProductVersion'), " +
          "SERVERPROPERTY('Edition')" ;

        SqlDataReader versionReader = command.ExecuteReader();
        try
        {
          if ((task.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          if (!versionReader.Read())
            throw new InvalidOperationException("Could not read server version.");

          // System.Version throws FormatException when the product version string does not parse.
          Version version = new Version(versionReader.GetString(0));
          SqlServerEditions serverEdition = SqlServerVersionInfo.ParseEdition(versionReader.GetString(1));
          this.serverInfo2 = new SqlServerVersionInfo(version, serverEdition);
          this.Context = this.serverInfo2;
          serverInfo.SetServerInfo(this.serverInfo2);
        }
        finally
        {
          versionReader.Dispose();
        }

        ProgressTracker.SetProgress(task, 0.2f);

        if (this.serverInfo2.Edition != SqlServerEditions.Azure)
        {
          command.CommandText = "SELECT " +
                                "SERVERPROPERTY('Collation'), " +
                                "SERVERPROPERTY('MachineName'), " +
                                "SERVERPROPERTY('InstanceName'), " +
                                "SERVERPROPERTY('IsSingleUser'), " +
                                "@@MAX_CONNECTIONS";

          SqlDataReader reader = command.ExecuteReader();
          try
          {
            if ((task.State == TaskState.Cancelled))
            {
              command.Dispose();
              return null;
            }

            if (!reader.Read())
              throw new InvalidOperationException("Could not read server information.");

            // NULL properties become empty strings. A NULL IsSingleUser counts as false, and a
            // NULL @@MAX_CONNECTIONS as 32767.
            serverInfo.SetCollationName(reader.IsDBNull(0) ? string.Empty : reader.GetString(0));
            serverInfo.SetMachineName(reader.IsDBNull(1) ? string.Empty : reader.GetString(1));
            serverInfo.SetInstanceName(reader.IsDBNull(2) ? string.Empty : reader.GetString(2));
            isSingleUser = !reader.IsDBNull(3) && Convert.ToBoolean(reader.GetValue(3));
            maxConnections = reader.IsDBNull(4) ? 32767 : Convert.ToInt32(reader.GetValue(4));
          }
          finally
          {
            reader.Dispose();
          }

          ProgressTracker.SetProgress(task, 0.4f);

          // The same command is reused to run xp_msver as a stored procedure. Only the
          // ProcessorCount and PhysicalMemory rows are kept, taken from Internal_Value, and all
          // other rows are passed over.
          command.CommandText = "master.dbo.xp_msver";
          command.CommandType = CommandType.StoredProcedure;

          SqlDataReader xpReader = command.ExecuteReader();
          try
          {
            if ((task.State == TaskState.Cancelled))
            {
              command.Dispose();
              return null;
            }

            int nameOrdinal = xpReader.GetOrdinal("Name");
            int valueOrdinal = xpReader.GetOrdinal("Internal_Value");

            while (xpReader.Read())
            {
              string name = xpReader.GetString(nameOrdinal);
              switch (name)
              {
                case "ProcessorCount":
                  serverInfo.SetProcessorCount(Convert.ToInt32(xpReader.GetValue(valueOrdinal)));
                  break;
                case "PhysicalMemory":
                  serverInfo.SetPhysicalMemory(Convert.ToInt32(xpReader.GetValue(valueOrdinal)));
                  break;
              }

              if ((task.State == TaskState.Cancelled))
              {
                command.Dispose();
                return null;
              }
            }
          }
          finally
          {
            xpReader.Dispose();
          }
        }
        else
        {
          // For Azure, the instance and machine names come from the data source split at its first
          // dot, so "a.b.c" gives instance "a" and machine "b.c". The collation name is fixed, the
          // processor count is 1, memory is -1 and one connection is assumed.
          string hostname = this.connection.DataSource;
          int j = hostname.IndexOf('.');

          serverInfo.SetCollationName("SQL_Latin1_General_CP1_CI_AS");
          serverInfo.SetMachineName(hostname.Substring(j + 1));
          serverInfo.SetInstanceName(hostname.Substring(0, j));
          serverInfo.SetProcessorCount(1);
          serverInfo.SetPhysicalMemory(-1);

          maxConnections = 1;
          isSingleUser = false;
        }

        ProgressTracker.SetProgress(task, 1.0f);
      }
      finally
      {
        command.Dispose();
      }
    }
    finally
    {
      this.ReleaseConnection(connection);
    }

    this.serverInfo = serverInfo;

    // Parallel tasks are limited to processors, one over the default thread maximum, and the
    // connection limit. For example, 4 processors, 8 threads and 32767 connections give min(9, 4)
    // = 4. A single-user server or the IsAdminConnection case uses 1.
    int recommendedConcurrentTaskLimit;
    if (this.IsAdminConnection || isSingleUser)
      recommendedConcurrentTaskLimit = 1;
    else
    {
      recommendedConcurrentTaskLimit = Math.Min(TaskScheduler.GetCoreScheduler().ThreadCount + 1, serverInfo.ProcessorCount);
      if (recommendedConcurrentTaskLimit > maxConnections)
        recommendedConcurrentTaskLimit = maxConnections;
    }

    // The new scheduler replaces the previous one, so tasks built from this.Scheduler afterwards
    // run under the computed limit.
    this.Scheduler = new TaskScheduler(recommendedConcurrentTaskLimit);

    return null;
  }

  /// <summary>
  /// Reads every collation name into a set stored on serverInfo, so serverInfo must already be
  /// loaded. Zero rows store an empty set.
  /// </summary>
  protected object LoadCollationNames(LoadTask task)
  {
    SqlConnection connection = this.OpenConnection();
    try
    {
      if ((task.State == TaskState.Cancelled))
        return null;

      SqlCommand command = connection.CreateCommand();
      try
      {
        command.CommandText = "SELECT name FROM ::fn_helpcollations()";
        var count = this.CountRows(command);

        if ((task.State == TaskState.Cancelled))
        {
          command.Dispose();
          return null;
        }

        if (count == 0)
        {
          this.serverInfo.SetSupportedCollations(new HashSet<string>());
          return null;
        }

        int progress = 0;
        using (SqlDataReader reader =
          command.ExecuteReader())
        {
          if ((task.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          var collations = new HashSet<string>();

          while (reader.Read())
          {
            var collation = reader.GetString(0);
            collations.Add(collation);

            ProgressTracker.SetProgress(task, ((float)++progress)/((float)count));

            if ((task.State == TaskState.Cancelled))
            {
              command.Dispose();
              return null;
            }
          }

          this.serverInfo.SetSupportedCollations(collations);
        }
      }
      finally
      {
        command.Dispose();
      }
    }
    finally
    {
      this.ReleaseConnection(connection);
    }

    return null;
  }

  #endregion
}
