/*
 * Loads SQL Server metadata for views, XML schema collections and data types into a schema under
 * construction, and manages the single SqlConnection this source owns. Each loader opens a
 * connection, switches to the schema's database and picks a query by server version. It counts the
 * rows for progress reporting, then hands each row to a Read method that consumes columns strictly
 * by position. So the SELECT column order and the Read method's index steps must change together.
 * Results are frozen as read-only collections, set on LoadContext.Schema, and views are also
 * registered in the context's entity caches that LinkTableTypes searches later. Built-in types
 * come from a fixed version-gated list, and the connection members guard the open state and
 * compare connection strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using Devart.Parallel;

public partial class SqlServerDbSource : ISqlDbSourceInternal
{
    /// <summary>
    /// For each entity in the schema's Types whose EntityType is "TableType", looks up its Id in
    /// the Constraint-kind entity cache and attaches the found entity as its table. The cache must
    /// already hold every table type's internal table. The first missing Id throws
    /// DbEntityNotFoundException, and types linked before it stay linked. The found entity is cast
    /// to SqlTable, so a cache entry of any other type throws InvalidCastException.
    /// </summary>
    protected object LinkTableTypes(LoadTask task)
    {
        LoadContext context = LoadContext.GetContext(task);
        IDbEntityCollection dataTypes = context.Schema.Types;
        Dictionary<int, IDbEntity> tables = context.GetEntityCache(EntityKind.Constraint);
        // Locking the shared cache dictionary serializes this walk with any other code that locks
        // the same dictionary object.
        lock (tables)
        {
            foreach (IDbEntity entity in dataTypes)
            {
                if (entity.EntityType != "TableType")
                    continue;
                TableType tableType = (TableType)entity;
                IDbEntity table = null;
                if (tables.TryGetValue(tableType.Id, out table))
                    tableType.SetTable((SqlTable)table);
                else
                    throw new DbEntityNotFoundException(tableType.Id, string.Format("The internal table for table type with ID={0} could not be found.", tableType.Id));
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a data type from one catalog row, read by position. The first four columns are system
    /// type id, user type id, schema id and name. Rows that are not legacy carry three more columns
    /// before the type-specific ones. Legacy rows therefore always become PrimitiveType, because
    /// isAssemblyType and isTableType stay false.
    /// </summary>
    protected DataTypeBase ReadDataType(SqlDataReader reader, bool isLegacy, bool isUserDefined)
    {
        int index = 0;
        DataTypeBase dataType;
        int systemTypeId = Convert.ToInt32(reader.GetValue(index++));
        int userTypeId = Convert.ToInt32(reader.GetValue(index++));
        int schemaId = Convert.ToInt32(reader.GetValue(index++));
        string name = reader.GetString(index++);
        bool isAssemblyType = false;
        bool isTableType = false;
        if (!isLegacy)
        {
            if (!reader.IsDBNull(index))
                Convert.ToInt32(reader.GetValue(index));
            // The index advances past this column whether or not it is null, which keeps every
            // later column aligned.
            ++index;
            isAssemblyType = Convert.ToBoolean(reader.GetValue(index++));
            isTableType = Convert.ToBoolean(reader.GetValue(index++));
        }
        if (isAssemblyType)
        {
            ClrType clrType = new ClrType();
            dataType = clrType;
            // A null or negative reported length becomes int.MaxValue for CLR types. For example,
            // -1 is stored as 2147483647.
            long maxLength = -1L;
            if (!reader.IsDBNull(index))
                maxLength = Convert.ToInt64(reader.GetValue(index));
            ++index;
            if (maxLength < 0L)
                maxLength = int.MaxValue;
            clrType.MaxLength = maxLength;
            // Six positional columns are stepped over to reach the default-state column, so the
            // CLR branch depends on the exact query layout.
            index += 6;
            clrType.SetDefaultState(Convert.ToInt32(reader.GetValue(index++)));
            if (!reader.IsDBNull(index))
                clrType.TypeFullName = reader.GetString(index);
            ++index;
            if (!reader.IsDBNull(index))
                clrType.IsBinaryOrdered = Convert.ToBoolean(reader.GetValue(index));
            ++index;
            if (!reader.IsDBNull(index))
                clrType.IsFixedLength = Convert.ToBoolean(reader.GetValue(index));
            ++index;
        }
        else if (isTableType)
        {
            TableType tableType = new TableType();
            dataType = tableType;
            // After the seven leading columns, skipping eleven puts index at 18, which must be the
            // column holding the Id that LinkTableTypes looks up in the entity cache.
            index += 11;
            tableType.Id = Convert.ToInt32(reader.GetValue(index));
            ++index;
        }
        else
        {
            PrimitiveType builtInType = new PrimitiveType();
            dataType = builtInType;
            // For primitives, a null length stays 0 and a negative one becomes int.MaxValue.
            // System type ids 34, 35 and 99 are forced to int.MaxValue whatever length the row
            // reports.
            long maxLength = 0L;
            if (!reader.IsDBNull(index))
                maxLength = Convert.ToInt64(reader.GetValue(index));
            ++index;
            if (maxLength < 0L)
                maxLength = int.MaxValue;
            if (systemTypeId == 34 || systemTypeId == 35 || systemTypeId == 99)
                maxLength = int.MaxValue;
            builtInType.MaxLength = maxLength;
            int precision = 0;
            if (!reader.IsDBNull(index))
                precision = Convert.ToInt32(reader.GetValue(index));
            ++index;
            builtInType.Precision = precision;
            int scale = 0;
            if (!reader.IsDBNull(index))
                scale = Convert.ToInt32(reader.GetValue(index));
            ++index;
            builtInType.Scale = scale;
            // A null collation is stored as an empty string here. CreateDataType instead passes
            // null for non-character types.
            builtInType.CollationName = reader.IsDBNull(index) ? string.Empty : reader.GetString(index);
            ++index;
            builtInType.IsNullable = Convert.ToBoolean(reader.GetValue(index++));
            // A null default state is stored as 0, and the same applies to the rule state below.
            builtInType.SetDefaultState(reader.IsDBNull(index) ? 0 : Convert.ToInt32(reader.GetValue(index)));
            ++index;
            // The rule-state column exists only in rows that are not legacy, so legacy rows end
            // one column earlier.
            if (!isLegacy)
            {
                builtInType.SetRuleState(reader.IsDBNull(index) ? 0 : Convert.ToInt32(reader.GetValue(index)));
                ++index;
            }
        }
        // The fields common to every branch are set last. ID takes the user type id, while the
        // system type id is kept separately, so user-defined aliases keep their base type.
        dataType.SetServerInfo(this.Context);
        dataType.ID = userTypeId;
        dataType.SetSystemTypeId(systemTypeId);
        dataType.SetIsUserDefined(isUserDefined);
        dataType.Name = name;
        dataType.SetSchemaId(schemaId);
        return dataType;
    }

    /// <summary>
    /// Builds the fixed list of built-in types without querying the server, in alphabetical order
    /// by name. The list holds 26 types on every version. The 2008 check adds seven more and the
    /// 2005 check adds xml, so a server passing both checks gets 34. A null collation falls back to
    /// SQL_Latin1_General_CP1_CI_AS, and only the character types receive it.
    /// </summary>
    protected DbEntityCollection BuildSystemDataTypes(SqlServerVersionInfo serverInfo, string collation)
    {
        if (collation == null)
            collation = "SQL_Latin1_General_CP1_CI_AS";
        DbEntityCollection types = new DbEntityCollection();
        // The collection is made writable only while filling and is frozen again before it is
        // returned.
        types.IsReadOnly = false;
        types.Add(this.CreateDataType("bigint", SqlDataType.BigInt, SqlDataType.BigInt, 8, true, 19, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("binary", SqlDataType.Binary, SqlDataType.Binary, 8000, true, 0, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("bit", SqlDataType.Bit, SqlDataType.Bit, 1, true, 1, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("char", SqlDataType.Char, SqlDataType.Char, 8000, true, 0, 0, collation, serverInfo.Version));
        if (SqlServerVersions.IsSql2008OrLater(serverInfo.Version))
            types.Add(this.CreateDataType("date", SqlDataType.Date, SqlDataType.Date, 3, true, 10, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("datetime", SqlDataType.DateTime, SqlDataType.DateTime, 8, true, 23, 3, null, serverInfo.Version));
        if (SqlServerVersions.IsSql2008OrLater(serverInfo.Version))
            types.Add(this.CreateDataType("datetime2", SqlDataType.DateTime2, SqlDataType.DateTime2, 8, true, 27, 7, null, serverInfo.Version));
        if (SqlServerVersions.IsSql2008OrLater(serverInfo.Version))
            types.Add(this.CreateDataType("datetimeoffset", SqlDataType.DateTimeOffset, SqlDataType.DateTimeOffset, 10, true, 34, 7, null, serverInfo.Version));
        types.Add(this.CreateDataType("decimal", SqlDataType.Decimal, SqlDataType.Decimal, 17, true, 38, 38, null, serverInfo.Version));
        types.Add(this.CreateDataType("float", SqlDataType.Float, SqlDataType.Float, 8, true, 53, 0, null, serverInfo.Version));
        if (SqlServerVersions.IsSql2008OrLater(serverInfo.Version))
            types.Add(this.CreateDataType("geography", SqlDataType.Geography, SqlDataType.CLR, int.MaxValue, true, 0, 0, null, serverInfo.Version));
        if (SqlServerVersions.IsSql2008OrLater(serverInfo.Version))
            types.Add(this.CreateDataType("geometry", SqlDataType.Geometry, SqlDataType.CLR, int.MaxValue, true, 0, 0, null, serverInfo.Version));
        if (SqlServerVersions.IsSql2008OrLater(serverInfo.Version))
            types.Add(this.CreateDataType("hierarchyid", SqlDataType.HierarchyID, SqlDataType.CLR, 892, true, 0, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("image", SqlDataType.Image, SqlDataType.Image, int.MaxValue, true, 0, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("int", SqlDataType.Integer, SqlDataType.Integer, 4, true, 10, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("money", SqlDataType.Money, SqlDataType.Money, 8, true, 19, 4, null, serverInfo.Version));
        types.Add(this.CreateDataType("nchar", SqlDataType.NChar, SqlDataType.NChar, 8000, true, 0, 0, collation, serverInfo.Version));
        types.Add(this.CreateDataType("ntext", SqlDataType.NText, SqlDataType.NText, int.MaxValue, true, 0, 0, collation, serverInfo.Version));
        types.Add(this.CreateDataType("numeric", SqlDataType.Numeric, SqlDataType.Numeric, 17, true, 38, 38, null, serverInfo.Version));
        types.Add(this.CreateDataType("nvarchar", SqlDataType.NVarChar, SqlDataType.NVarChar, 8000, true, 0, 0, collation, serverInfo.Version));
        types.Add(this.CreateDataType("real", SqlDataType.Real, SqlDataType.Real, 4, true, 24, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("smalldatetime", SqlDataType.SmallDateTime, SqlDataType.SmallDateTime, 4, true, 16, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("smallint", SqlDataType.SmallInt, SqlDataType.SmallInt, 2, true, 5, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("smallmoney", SqlDataType.SmallMoney, SqlDataType.SmallMoney, 4, true, 10, 4, null, serverInfo.Version));
        types.Add(this.CreateDataType("sql_variant", SqlDataType.Variant, SqlDataType.Variant, 8016, true, 0, 0, null, serverInfo.Version));
        // sysname is the one entry whose ID (SysName) differs from its system type id (NVarChar).
        // It is also marked not nullable, with length 256.
        types.Add(this.CreateDataType("sysname", SqlDataType.SysName, SqlDataType.NVarChar, 256, false, 0, 0, collation, serverInfo.Version));
        types.Add(this.CreateDataType("text", SqlDataType.Text, SqlDataType.Text, int.MaxValue, true, 0, 0, collation, serverInfo.Version));
        if (SqlServerVersions.IsSql2008OrLater(serverInfo.Version))
            types.Add(this.CreateDataType("time", SqlDataType.Time, SqlDataType.Time, 5, true, 16, 7, null, serverInfo.Version));
        types.Add(this.CreateDataType("timestamp", SqlDataType.TimeStamp, SqlDataType.TimeStamp, 8, false, 0, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("tinyint", SqlDataType.TinyInt, SqlDataType.TinyInt, 1, true, 3, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("uniqueidentifier", SqlDataType.UniqueIdentifier, SqlDataType.UniqueIdentifier, 16, true, 0, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("varbinary", SqlDataType.VarBinary, SqlDataType.VarBinary, 8000, true, 0, 0, null, serverInfo.Version));
        types.Add(this.CreateDataType("varchar", SqlDataType.VarChar, SqlDataType.VarChar, 8000, true, 0, 0, collation, serverInfo.Version));
        if (SqlServerVersions.IsSql2005OrLater(serverInfo.Version))
            types.Add(this.CreateDataType("xml", SqlDataType.XML, SqlDataType.XML, int.MaxValue, true, 0, 0, null, serverInfo.Version));
        types.IsReadOnly = true;
        return types;
    }

    /// <summary>
    /// Creates one built-in type entry in schema id 4. ID is the SqlDataType value of type, and the
    /// system type id is that of baseType. For the three CLR types, the nullable, precision, scale
    /// and collation arguments are ignored.
    /// </summary>
    protected DataTypeBase CreateDataType(string name, SqlDataType type, SqlDataType baseType, int length, bool nullable, int precision, int scale, string collation, Version version)
    {
        DataTypeBase dataType;
        int schemaId = 4;
        bool isClrType = type == SqlDataType.HierarchyID || type == SqlDataType.Geometry || type == SqlDataType.Geography;
        if (isClrType)
        {
            ClrType clrType = new ClrType();
            dataType = clrType;
            string assemblyVersion = "10.0.0.0";
            if (SqlServerVersions.IsSql2012OrLater(version))
                assemblyVersion = "11.0.0.0";
            clrType.MaxLength = length;
            // CLR types get default state 1, while primitives get 0.
            clrType.SetDefaultState(1);
            if (type == SqlDataType.HierarchyID)
            {
                clrType.TypeQualifiedName = "Microsoft.SqlServer.Types.SqlHierarchyId, Microsoft.SqlServer.Types, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91";
                clrType.TypeFullName = "Microsoft.SqlServer.Types.SqlHierarchyId";
                // hierarchyid is the only one of the three marked binary-ordered. Geometry and
                // geography are not.
                clrType.IsBinaryOrdered = true;
            }
            else if (type == SqlDataType.Geometry)
            {
                clrType.TypeQualifiedName = "Microsoft.SqlServer.Types.SqlGeometry, Microsoft.SqlServer.Types, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91";
                clrType.TypeFullName = "Microsoft.SqlServer.Types.SqlGeometry";
                clrType.IsBinaryOrdered = false;
            }
            else if (type == SqlDataType.Geography)
            {
                clrType.TypeQualifiedName = "Microsoft.SqlServer.Types.SqlGeography, Microsoft.SqlServer.Types, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91";
                clrType.TypeFullName = "Microsoft.SqlServer.Types.SqlGeography";
                clrType.IsBinaryOrdered = false;
            }
            clrType.IsFixedLength = false;
        }
        else
        {
            PrimitiveType builtInType = new PrimitiveType();
            dataType = builtInType;
            builtInType.IsNullable = nullable;
            builtInType.MaxLength = length;
            builtInType.Precision = precision;
            builtInType.Scale = scale;
            builtInType.CollationName = collation;
            builtInType.SetDefaultState(0);
        }
        dataType.SetServerInfo(this.Context);
        dataType.ID = (long)type;
        dataType.SetSystemTypeId((int)baseType);
        dataType.SetIsUserDefined(false);
        dataType.Name = name;
        dataType.SetSchemaId(schemaId);
        return dataType;
    }

    /// <summary>
    /// Wraps LoadViews in an AsyncTask on this source's scheduler and attaches a progress tracker
    /// with the value 80. The XML schema collection task uses 25.
    /// </summary>
    protected LoadTask CreateViewsTask()
    {
        AsyncTask task = new AsyncTask(new Func<AsyncTask, object>(this.LoadViews), new Func<AsyncTask, object>(ProgressTracker.GetTrackerOf), this.Scheduler);
        ProgressTracker.Attach(task, 80f);
        return task;
    }

    /// <summary>
    /// Loads all views of the context's schema. Cancellation is checked after opening, after
    /// switching database, after counting and after each row. Any cancelled exit returns null
    /// without setting views on the schema, while the finally blocks still dispose the reader and
    /// command and release the connection.
    /// </summary>
    protected object LoadViews(LoadTask task)
    {
        LoadContext context = LoadContext.GetContext(task);
        DbEntityCollection views = new DbEntityCollection();
        SqlConnection sqlConnection = this.OpenConnection();
        try
        {
            if ((task.State == TaskState.Cancelled))
                return null;
            SqlCommand command = sqlConnection.CreateCommand();
            try
            {
                this.UseDatabase(context.Schema, command);
                if ((task.State == TaskState.Cancelled))
                    return null;
                // When both flags are false, the server is treated as later than 2005, and the
                // third query adds the is_tracked_by_cdc column.
                bool isSql2000 = SqlServerVersions.IsSql2000(this.serverInfo2.Version);
                bool isSql2005 = SqlServerVersions.IsSql2005(this.serverInfo2.Version);
                if (isSql2000)
                {
                    command.CommandText = "SELECT\r\n  u.uid,\r\n  o.id,\r\n  u.name,\r\n  o.name,\r\n  o.status\r\nFROM sysobjects o WITH(NOLOCK)\r\nJOIN sysusers u WITH(NOLOCK) ON o.uid = u.uid\r\nWHERE (o.status & 0x80000000) = 0 AND RTRIM(o.xtype) = 'V'\r\nORDER BY u.name ASC, o.name ASC";
                }
                else if (isSql2005)
                {
                    // sql_modules is joined with LEFT OUTER JOIN, so its four columns can be null,
                    // and ReadView guards them with IsDBNull.
                    command.CommandText = "SELECT\r\n  v.schema_id,\r\n  v.object_id,\r\n  s.name,\r\n  v.name,\r\n  v.principal_id,\r\n  v.create_date,\r\n  v.modify_date,\r\n  v.has_opaque_metadata,\r\n  v.with_check_option,\r\n  m.uses_ansi_nulls,\r\n  m.uses_quoted_identifier,\r\n  m.is_schema_bound,\r\n  m.uses_database_collation,\r\n  v.is_published,\r\n  v.is_schema_published,\r\n  v.is_replicated,\r\n  v.has_replication_filter,\r\n  v.has_unchecked_assembly_data\r\nFROM sys.views v WITH(NOLOCK)\r\nJOIN sys.schemas s WITH(NOLOCK)\r\n  ON v.schema_id = s.schema_id\r\nLEFT OUTER JOIN sys.sql_modules m WITH(NOLOCK)\r\n  ON v.object_id = m.object_id\r\nORDER BY s.name ASC, v.name ASC";
                }
                else
                {
                    command.CommandText = "SELECT\r\n  v.schema_id,\r\n  v.object_id,\r\n  s.name,\r\n  v.name,\r\n  v.principal_id,\r\n  v.create_date,\r\n  v.modify_date,\r\n  v.has_opaque_metadata,\r\n  v.with_check_option,\r\n  m.uses_ansi_nulls,\r\n  m.uses_quoted_identifier,\r\n  m.is_schema_bound,\r\n  m.uses_database_collation,\r\n  v.is_published,\r\n  v.is_schema_published,\r\n  v.is_replicated,\r\n  v.has_replication_filter,\r\n  v.has_unchecked_assembly_data,\r\n  v.is_tracked_by_cdc\r\nFROM sys.views v WITH(NOLOCK)\r\nJOIN sys.schemas s WITH(NOLOCK)\r\n  ON v.schema_id = s.schema_id\r\nLEFT OUTER JOIN sys.sql_modules m WITH(NOLOCK)\r\n  ON v.object_id = m.object_id\r\nORDER BY s.name ASC, v.name ASC";
                }
                // The rows are counted before the reader opens so that the progress fraction has a
                // known total. With zero rows an empty collection is set, and nothing is added to
                // the entity caches.
                int total = this.CountRows(command);
                if ((task.State == TaskState.Cancelled))
                    return null;
                if (total == 0)
                {
                    context.Schema.SetViews(views);
                    return null;
                }
                int done = 0;
                SqlDataReader reader = command.ExecuteReader();
                try
                {
                    if ((task.State == TaskState.Cancelled))
                    {
                        command.Dispose();
                        return null;
                    }
                    views.IsReadOnly = false;
                    while (reader.Read())
                    {
                        ViewEntity view = this.ReadView(reader, isSql2000, isSql2005);
                        view.Parent = context.Schema;
                        view.definition = context.Definitions;
                        views.Add(view);
                        // Progress is rows read divided by total. For example, the 3rd of 12 views
                        // reports 0.25.
                        ProgressTracker.SetProgress(task, (float)(++done) / (float)total);
                        if ((task.State == TaskState.Cancelled))
                        {
                            command.Dispose();
                            return null;
                        }
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }
        finally
        {
            this.ReleaseConnection(sqlConnection);
        }
        // Only after the connection is released is the collection frozen, set on the schema and
        // registered under both the Routine and Constraint kinds. The Constraint cache is the one
        // LinkTableTypes searches.
        views.IsReadOnly = true;
        context.Schema.SetViews(views);
        context.AddEntities(EntityKind.Routine, views);
        context.AddEntities(EntityKind.Constraint, views);
        return null;
    }

    /// <summary>
    /// Reads one view row in the column order of the query chosen in LoadViews. The flags must
    /// match that choice, because the 2000 layout has one status column where the later layouts
    /// have many separate columns.
    /// </summary>
    protected ViewEntity ReadView(SqlDataReader reader, bool isSql2000, bool isSql2005)
    {
        int index = 0;
        ViewEntity view = new ViewEntity();
        view.SetServerInfo(this.Context);
        view.SetSchemaId(Convert.ToInt32(reader.GetValue(index++)));
        view.ID = Convert.ToInt32(reader.GetValue(index++));
        view.SetSchemaName(reader.GetString(index++));
        view.Name = reader.GetString(index++);
        if (isSql2000)
        {
            int status = Convert.ToInt32(reader.GetValue(index++));
            // WithCheckOption is true when bit 524288 is clear, unlike the other two flags. For
            // example, status 32768 gives HasOpaqueMetadata true, WithCheckOption true and
            // IsSchemaBound false.
            view.HasOpaqueMetadata = (status & 32768) != 0;
            view.WithCheckOption = (status & 524288) == 0;
            view.IsSchemaBound = (status & 67108864) != 0;
        }
        else
        {
            if (!reader.IsDBNull(index))
                view.SetEntityId(Convert.ToInt32(reader.GetValue(index)));
            ++index;
            if (!reader.IsDBNull(index))
                view.SetCreateDate(Convert.ToDateTime(reader.GetValue(index)));
            ++index;
            if (!reader.IsDBNull(index))
                view.SetModifyDate(Convert.ToDateTime(reader.GetValue(index)));
            ++index;
            if (!reader.IsDBNull(index))
                view.HasOpaqueMetadata = Convert.ToBoolean(reader.GetValue(index));
            ++index;
            if (!reader.IsDBNull(index))
                view.WithCheckOption = Convert.ToBoolean(reader.GetValue(index));
            ++index;
            if (!reader.IsDBNull(index))
                view.UsesAnsiNulls = Convert.ToBoolean(reader.GetValue(index));
            ++index;
            if (!reader.IsDBNull(index))
                view.UsesQuotedIdentifier = Convert.ToBoolean(reader.GetValue(index));
            ++index;
            if (!reader.IsDBNull(index))
                view.IsSchemaBound = Convert.ToBoolean(reader.GetValue(index));
            ++index;
            if (!reader.IsDBNull(index))
                view.UsesDatabaseCollation = Convert.ToBoolean(reader.GetValue(index));
            ++index;
            // The publication and replication columns are read without a null check, so a null in
            // any of them would make Convert.ToBoolean return false rather than fail.
            view.IsPublished = Convert.ToBoolean(reader.GetValue(index++));
            view.IsSchemaPublished = Convert.ToBoolean(reader.GetValue(index++));
            view.IsReplicated = Convert.ToBoolean(reader.GetValue(index++));
            view.HasReplicationFilter = Convert.ToBoolean(reader.GetValue(index++));
            view.HasUncheckedAssemblyData = Convert.ToBoolean(reader.GetValue(index++));
            // The CDC column is present only in the post-2005 query, so reading it for 2005 would
            // run past the last column.
            if (!isSql2005)
                view.IsTrackedByCDC = Convert.ToBoolean(reader.GetValue(index++));
        }
        return view;
    }

    /// <summary>
    /// Queues the XML schema collection load only on 2005 or later, on editions other than Azure,
    /// and when the database does not already report the "XmlSchemaCollections" part as available.
    /// </summary>
    protected void LoadXmlSchemaCollectionsIfNeeded(TaskJob task, SqlDatabase database)
    {
        if (SqlServerVersions.IsSql2005OrLater(this.serverInfo2.Version) && this.serverInfo2.Edition != SqlServerEditions.Azure && !database.IsPartAvailable("XmlSchemaCollections"))
            task.AddTask(this.CreateXmlSchemaCollectionsTask());
    }

    protected LoadTask CreateXmlSchemaCollectionsTask()
    {
        AsyncTask task = new AsyncTask(new Func<AsyncTask, object>(this.LoadXmlSchemaCollections), new Func<AsyncTask, object>(ProgressTracker.GetTrackerOf), this.Scheduler);
        ProgressTracker.Attach(task, 25f);
        return task;
    }

    /// <summary>
    /// Follows the same open, switch, count and read pattern as LoadViews. The collection is set on
    /// the schema only after every row is read, and it is not added to any entity cache. A
    /// cancelled run leaves the schema's collections unset.
    /// </summary>
    protected object LoadXmlSchemaCollections(LoadTask task)
    {
        LoadContext context = LoadContext.GetContext(task);
        SqlConnection sqlConnection = this.OpenConnection();
        try
        {
            if ((task.State == TaskState.Cancelled))
                return null;
            SqlCommand command = sqlConnection.CreateCommand();
            try
            {
                this.UseDatabase(context.Schema, command);
                if ((task.State == TaskState.Cancelled))
                    return null;
                // Only ids above 0xFFFF are selected. COALESCE turns a null namespace into an
                // empty string before the checksum, so the sixth column is read without a null
                // check.
                command.CommandText = "SELECT\r\n  x.schema_id,\r\n  x.xml_collection_id,\r\n  s.name,\r\n  x.name,\r\n  x.principal_id,\r\n  BINARY_CHECKSUM(CAST(COALESCE(XML_SCHEMA_NAMESPACE(s.name, x.name), '') AS NVARCHAR(max)))\r\nFROM sys.xml_schema_collections x WITH(NOLOCK)\r\nJOIN sys.schemas s WITH(NOLOCK)\r\n  ON x.schema_id = s.schema_id\r\nWHERE\r\n  x.xml_collection_id > 0xFFFF\r\nORDER BY\r\n  s.name ASC,\r\n  x.name ASC";
                int total = this.CountRows(command);
                if ((task.State == TaskState.Cancelled))
                    return null;
                if (total == 0)
                {
                    context.Schema.SetXmlSchemaCollections(new DbEntityCollection());
                    return null;
                }
                int done = 0;
                SqlDataReader reader = command.ExecuteReader();
                try
                {
                    if ((task.State == TaskState.Cancelled))
                    {
                        command.Dispose();
                        return null;
                    }
                    DbEntityCollection collections = new DbEntityCollection();
                    collections.IsReadOnly = false;
                    while (reader.Read())
                    {
                        SqlXmlSchemaCollection collection = this.ReadXmlSchemaCollection(reader);
                        collection.Parent = context.Schema;
                        collection.definition = context.Definitions;
                        collections.Add(collection);
                        ProgressTracker.SetProgress(task, (float)(++done) / (float)total);
                        if ((task.State == TaskState.Cancelled))
                        {
                            command.Dispose();
                            return null;
                        }
                    }
                    // The collection is frozen and set inside the reader's try block, so an
                    // exception while reading leaves the schema without collections.
                    collections.IsReadOnly = true;
                    context.Schema.SetXmlSchemaCollections(collections);
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }
        finally
        {
            this.ReleaseConnection(sqlConnection);
        }
        return null;
    }

    /// <summary>
    /// Reads one row of the XML collection query. The nullable principal id is guarded, and the
    /// namespace checksum in the last column becomes the collection's sequence.
    /// </summary>
    protected SqlXmlSchemaCollection ReadXmlSchemaCollection(SqlDataReader reader)
    {
        int index = 0;
        SqlXmlSchemaCollection collection = new SqlXmlSchemaCollection();
        collection.SetServerInfo(this.Context);
        collection.SetSchemaId(Convert.ToInt32(reader.GetValue(index++)));
        collection.ID = Convert.ToInt32(reader.GetValue(index++));
        collection.SetSchemaName(reader.GetString(index++));
        collection.Name = reader.GetString(index++);
        if (!reader.IsDBNull(index))
            collection.SetEntityId(Convert.ToInt32(reader.GetValue(index)));
        ++index;
        collection.SetSequence(Convert.ToInt32(reader.GetValue(index++)));
        return collection;
    }

    /// <summary>
    /// Starts with default version info for the Express edition and one connection. OnStateChange
    /// is subscribed here, and Dispose removes that subscription.
    /// </summary>
    public SqlServerDbSource()
    {
        this.Context = new SqlServerVersionInfo(SqlServerVersions.DefaultVersion, SqlServerEditions.Express);
        this.connection = new SqlConnection();
        this.connection.StateChange += new StateChangeEventHandler(this.OnStateChange);
    }

    public Level Provider
    {
        get { return Level.Low; }
    }

    /// <summary>
    /// Setting the same value does nothing. Any change recomputes DatabaseName through
    /// BuildConnectionString(false).
    /// </summary>
    public bool IsEnabled
    {
        get { return this.IsAsync; }
        set
        {
            if (this.IsAsync == value)
                return;
            this.IsAsync = value;
            this.DatabaseName = this.BuildConnectionString(false);
        }
    }

    /// <summary>
    /// The getter returns DatabaseName rather than the stored string. The setter rejects null, and
    /// SqlConnectionStringBuilder throws on a malformed string. It always overrides ApplicationName
    /// and turns Pooling on.
    /// </summary>
    public string ConnectionString
    {
        get { return this.DatabaseName; }
        set
        {
            if (value == null)
                throw new ArgumentNullException("value");
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(value);
            builder.ApplicationName = "Devart Data Compare";
            builder.Pooling = true;
            this.connectionString = builder.ToString();
            // A data source that starts with "ADMIN:", in any case, marks the connection as an
            // admin connection.
            this.IsAdminConnection = builder.DataSource.StartsWith("ADMIN:", StringComparison.InvariantCultureIgnoreCase);
            // SqlConnection only accepts a new connection string while it is closed, so setting
            // this on an open connection throws.
            this.connection.ConnectionString = this.connectionString;
            this.DatabaseName = this.BuildConnectionString(false);
        }
    }

    public ConnectionState CurrentState
    {
        get { return this.connection.State; }
    }

    /// <summary>
    /// Returns early when the Open flag is set, so a second call neither reopens nor reapplies the
    /// session language. SetSessionLanguage runs only right after a fresh open.
    /// </summary>
    public void Connect()
    {
        if ((this.connection.State & ConnectionState.Open) == ConnectionState.Open)
            return;
        this.connection.Open();
        SetSessionLanguage(this.connection);
    }

    public void Disconnect()
    {
        if (this.connection.State != ConnectionState.Closed)
            this.connection.Close();
        // Because pooling is forced on, Close alone would return the physical connection to the
        // pool. ClearPool also empties that connection's pool.
        SqlConnection.ClearPool(this.connection);
    }

    /// <summary>
    /// Under a lock on this object, a completed task is first forgotten. A running task is then
    /// cancelled and forgotten, and only that case returns true, so the result reports whether a
    /// running task was cancelled.
    /// </summary>
    public bool IsConnected()
    {
        lock (this)
        {
            if (this.currentTask != null && this.currentTask.IsCompleted)
                this.currentTask = null;
            if (this.currentTask != null && this.currentTask.State == TaskState.Running)
            {
                this.currentTask.Cancel();
                this.currentTask = null;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The null check makes repeated calls return immediately. The first call disconnects, clears
    /// the pool, unsubscribes OnStateChange and drops the connection.
    /// </summary>
    public void Dispose()
    {
        if (this.connection == null)
            return;
        this.Disconnect();
        this.connection.StateChange -= new StateChangeEventHandler(this.OnStateChange);
        this.connection = null;
    }

    /// <summary>
    /// Treats two connection strings as the same target when both are empty, or when they agree on
    /// data source and initial catalog (ignoring case) and on integrated security. Without
    /// integrated security, the user id must also match ignoring case and the password must match
    /// exactly. Other keys are not compared, so strings that differ only in timeout or application
    /// name still match.
    /// </summary>
    bool ISqlDbSourceInternal.IsKnown(string value)
    {
        bool ownIsEmpty = string.IsNullOrEmpty(this.connectionString);
        bool otherIsEmpty = string.IsNullOrEmpty(value);
        if (ownIsEmpty != otherIsEmpty)
            return false;
        if (ownIsEmpty)
            return true;
        SqlConnectionStringBuilder own = new SqlConnectionStringBuilder(this.connectionString);
        SqlConnectionStringBuilder other = new SqlConnectionStringBuilder(value);
        if (!string.Equals(own.DataSource, other.DataSource, StringComparison.CurrentCultureIgnoreCase))
            return false;
        if (!string.Equals(own.InitialCatalog, other.InitialCatalog, StringComparison.CurrentCultureIgnoreCase))
            return false;
        if (own.IntegratedSecurity != other.IntegratedSecurity)
            return false;
        if (!own.IntegratedSecurity)
        {
            if (!string.Equals(own.UserID, other.UserID, StringComparison.CurrentCultureIgnoreCase))
                return false;
            if (!string.Equals(own.Password, other.Password))
                return false;
        }
        return true;
    }
}
