/*
 * Turns a TableDescriptor into one SQL SELECT and runs it on a secondary connection borrowed from
 * an ISqlScriptTarget, returning the data reader. Setting Table composes the statement at once.
 * GetReader opens the connection, creates the command on first use, executes it and then retypes
 * XML data columns through XmlServices. Both steps refuse to run while an earlier reader is still
 * open, so a caller must close each reader before switching Table or reading again. Dispose
 * cancels, closes the command and reader, hands the connection back to the data source and clears
 * dataSource, which marks the object as disposed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{
    /// <summary>
    /// Builds and runs one SELECT for a TableDescriptor on a secondary connection, and can run it
    /// again with a new query once the last reader is closed.
    /// </summary>
    internal sealed class LiveDbSelectCommand : TableSourceBase
    {
        #region Member vars...

        /// <summary>
        /// Doubles as the disposed flag: Dispose sets it to null and CheckIfNotDisposed tests for
        /// that.
        /// </summary>
        private ISqlScriptTarget dataSource;
        private TableDescriptor query;
        private string selectStatement;

        private SqlConnection connection;
        private SqlCommand command;
        private SqlDataReader reader;

        /// <summary>
        /// Applied only when the SqlCommand is first created, and the command is then reused for
        /// each later query.
        /// </summary>
        private int commandTimeout;

        #endregion

        #region .ctors and Dispose...

        public LiveDbSelectCommand(ISqlScriptTarget dataSource, int commandTimeout)
        {
            this.dataSource = dataSource;
            this.commandTimeout = commandTimeout;
        }

        #endregion

        #region TableSourceBase methods...

        public override TableDescriptor Table
        {
            get { return query; }
            set
            {
                // A non-null value is composed into SQL here, so errors from
                // ComposeSelectStatement, such as an empty column list or an unsupported cast
                // type, are thrown by this setter rather than by GetReader.
                CheckIfNotDisposed();
                CheckIfReaderClosed();
                if (value != null)
                    selectStatement = ComposeSelectStatement(value);
                query = value;
            }
        }

        /// <summary>
        /// Whether the rows are read with SequentialAccess (each column once, in order, large values
        /// streamed), as the compare does. A reader that reads a row's values in another order or
        /// more than once turns it off; each row is then buffered whole.
        /// </summary>
        internal bool SequentialAccess = true;

        /// <summary>
        /// The statement built for the current Table.
        /// </summary>
        internal string SelectStatement
        {
            get { return selectStatement; }
        }

        public override IDataReader GetReader()
        {
            CheckIfNotDisposed();
            CheckIfReaderClosed();

            if (string.IsNullOrEmpty(selectStatement))
                throw new InvalidOperationException("The SELECT query is not specified, nothing to execute.");

            Open();

            // One command serves all queries on this object, and only its command type and text
            // change between calls.
            if (command == null)
            {
                command = connection.CreateCommand();
                command.CommandTimeout = commandTimeout;
            }

            command.CommandType = CommandType.Text;
            command.CommandText = selectStatement;

            try
            {
                // The SequentialAccess field is read at each call, so changing it affects only the
                // next reader.
                reader = command.ExecuteReader(SequentialAccess ? CommandBehavior.SequentialAccess : CommandBehavior.Default);
            }
            catch (Exception ex)
            {
                // The query text is appended to the message and the original exception is kept as
                // the inner one.
                string msg = string.Format("{0}\nQuery: {1}", ex.Message, command.CommandText);
                throw new InvalidOperationException(msg, ex);
            }

            // ComposeSelectStatement writes the columns in the order of query.Columns, so i is the
            // reader ordinal of the same column. Data columns must hold a SqlColumn, or the cast
            // below throws.
            for (int i = 0; i < query.Columns.Count; i++)
            {
                ColumnSortSpec column = query.Columns[i];
                if (column.Type == SelectColumnTypes.Data && ((SqlColumn)column.Column).DataType == SqlDataType.XML)
                {
                    XmlServices.TreatXmlAsVarBinaryMax(reader, i);
                }
            }

            return reader;
        }

        public override void Open()
        {
            // The first call borrows a connection from the data source, and later calls reopen
            // that same connection if it is not open.
            if (connection == null)
                connection = dataSource.GetSecondaryConnection();
            else if (connection.State != ConnectionState.Open)
                connection.Open();
        }

        public void Cancel()
        {
            if (command != null)
                command.Cancel();
        }

        #endregion

        #region IDisposable interface implementation

        public override void Dispose()
        {
            Cancel();
            if (command != null)
            {
                command.Clone();
                command.Dispose();
                command = null;
            }

            if (reader != null)
            {
                reader.Close();
                reader.Dispose();
                reader = null;
            }
            // FreeConnection needs dataSource to return the connection, so it has to run before
            // dataSource is cleared below.
            FreeConnection();

            query = null;
            selectStatement = null;
            dataSource = null;
        }

        private void FreeConnection()
        {
            if (connection != null)
            {
                dataSource.FreeSecondaryConnection(connection);
                connection = null;
            }
            // Only references are cleared here, because Dispose closes and disposes the reader and
            // command before calling this.
            reader = null;
            command = null;
        }

        #endregion

        #region Utilities...

        private void CheckIfNotDisposed()
        {
            if (dataSource == null)
                throw new ObjectDisposedException("LiveDbSelectCommand", "A command cannot be used when it's disposed.");
        }

        private void CheckIfReaderClosed()
        {
            // A reader that was never created or is already closed passes, but an open one blocks
            // both a new Table and a new GetReader.
            if (reader != null && !reader.IsClosed)
                throw new InvalidOperationException("A previously executed reader was not closed.");
        }

        /// <summary>
        /// Builds the statement from an optional USE line, a select list, FROM with NOLOCK, an
        /// optional WHERE and an optional ORDER BY. For example, column a ordered ascending, plain
        /// column b with no order and restriction x &gt; 1 give SELECT a, b FROM T WITH (NOLOCK)
        /// WHERE x &gt; 1 ORDER BY a ASC. On servers that are not Azure, this is preceded by USE
        /// and the quoted database name.
        /// </summary>
        private string ComposeSelectStatement(TableDescriptor query)
        {
            // Check if the query contains columns.
            if (query.Columns.Count == 0)
                throw new InvalidOperationException(
                    String.Format("The SELECT query must contain columns. Table name: '{0}'.", query.Table.Name));

            // Instantiate a string builder.
            StringBuilder sb = new StringBuilder();

            // Check if the server supports 'USE' statement.
            if (dataSource.ServerInfo.Edition != SqlServerEditions.Azure)
            {
                // The table's parent entity is taken as the database whose quoted name follows
                // USE.
                IDbEntity database = query.Table.Parent;
                sb.Append("USE ").Append(SqlIdentifier.Quote(database.Name)).AppendLine();
            }

            // Write 'SELECT' keyword.
            sb.Append("SELECT ");

            // Iterate through the query columns.
            StringBuilder sbOrder = new StringBuilder();
            for (int i = 0; i < query.Columns.Count; i++)
            {
                // Write comma if not the first item.
                if (i > 0)
                    sb.Append(", ");

                // Write the column expression and check attributes.
                ColumnSortSpec column = query.Columns[i];
                // The same expr is used in the select list and in ORDER BY, so sorting is always
                // on the stored column, even when the select list reads it through CAST or a size
                // function.
                string expr = column.QualifiedName;

                switch (column.Type)
                {
                    case 0: // Column value
                        if (column.ResultType != null)
                        {
                            sb.Append("CAST(");
                            sb.Append(expr);
                            sb.Append(" AS ");
                            sb.Append(GetResultTypeDefinition(column));
                            sb.Append(") ");
                        }
                        sb.Append(expr);
                        break;

                    case 8: // Filestream
                        sb.Append(expr);
                        sb.Append(".PathName()");
                        break;

                    case 1: // RawSize
                        sb.Append("LEN(");
                        // AppendSizeArgument writes the argument, cast or not, and the closing
                        // parenthesis for both LEN and DATALENGTH.
                        AppendSizeArgument(sb, column, expr);
                        break;

                    case 2: // RawSizeBytes
                        sb.Append("DATALENGTH(");
                        AppendSizeArgument(sb, column, expr);
                        break;

                    case 3: // BaseType
                        sb.Append("SQL_VARIANT_PROPERTY(");
                        sb.Append(expr);
                        sb.Append(",'BaseType')");
                        break;

                    case 4: // Precision
                        sb.Append("SQL_VARIANT_PROPERTY(");
                        sb.Append(expr);
                        sb.Append(",'Precision')");
                        break;

                    case 5: // Scale
                        sb.Append("SQL_VARIANT_PROPERTY(");
                        sb.Append(expr);
                        sb.Append(",'Scale')");
                        break;

                    case 6: // MaxLength
                        sb.Append("SQL_VARIANT_PROPERTY(");
                        sb.Append(expr);
                        sb.Append(",'MaxLength')");
                        break;

                    case 7: // Collation
                        sb.Append("SQL_VARIANT_PROPERTY(");
                        sb.Append(expr);
                        sb.Append(",'Collation')");
                        break;

                    default:
                        break;
                }

                // Process ORDER BY clause.
                if (column.Order != SortOrder.NotApplicable)
                {
                    // ORDER BY items are gathered in a separate builder in the order of
                    // query.Columns, so that order sets the sort priority.
                    if (sbOrder.Length > 0)
                        sbOrder.Append(", ");

                    sbOrder.Append(expr);

                    if (!string.IsNullOrEmpty(column.Collate))
                    {
                        sbOrder.Append(" COLLATE ");
                        sbOrder.Append(column.Collate);
                    }

                    // NotApplicable was excluded above, so every other order value yields DESC.
                    if (column.Order == SortOrder.Ascending)
                        sbOrder.Append(" ASC");
                    else
                        sbOrder.Append(" DESC");
                }
            }

            // Write 'FROM' keyword and table name.
            sb.Append(" FROM ");
            sb.Append(query.QualifiedName);
            // NOLOCK reads without taking shared locks, so rows that other sessions have changed
            // but not committed can be returned.
            sb.Append(" WITH (NOLOCK)");

            // Write the 'WHERE' keyword, if any.
            if (!string.IsNullOrEmpty(query.Restriction))
            {
                sb.Append(" WHERE ");
                // Restriction is used verbatim as the condition.
                sb.Append(query.Restriction);
            }

            // Write the 'ORDER BY' clause, if any.
            if (sbOrder.Length > 0)
            {
                sb.Append(" ORDER BY ");
                sb.Append(sbOrder.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// For column c with ResultType NVarChar and MaxLength 100, this appends CAST(c AS
        /// NVARCHAR(100)) ) after the function name and its opening parenthesis.
        /// </summary>
        private static void AppendSizeArgument(StringBuilder sb, ColumnSortSpec column, string expr)
        {
            if (column.ResultType != null)
            {
                sb.Append("CAST(");
                sb.Append(expr);
                sb.Append(" AS ");
                sb.Append(GetResultTypeDefinition(column));
                sb.Append(") ");
            }
            else
            {
                sb.Append(expr);
            }
            sb.Append(")");
        }

        /// <summary>
        /// Maps ResultType and MaxLength to a SQL type name. VarBinary above 8000 and NVarChar
        /// above 4000 become MAX, so 4000 gives NVARCHAR(4000) and 4001 gives NVARCHAR(MAX). Binary
        /// and NChar always use the length as given. Any type outside these five throws
        /// NotSupportedException, which surfaces when Table is set.
        /// </summary>
        private static string GetResultTypeDefinition(ColumnSortSpec column)
        {
            SqlDataType type = (SqlDataType)column.ResultType.Value;

            switch (type)
            {
                case SqlDataType.Binary:
                    return String.Format("BINARY({0})", column.MaxLength);
                case SqlDataType.VarBinary:
                    if (column.MaxLength > 8000)
                        return "VARBINARY(MAX)";
                    else
                        return String.Format("VARBINARY({0})", column.MaxLength);
                case SqlDataType.NVarChar:
                    if (column.MaxLength > 4000)
                        return "NVARCHAR(MAX)";
                    else
                        return String.Format("NVARCHAR({0})", column.MaxLength);
                case SqlDataType.NChar:
                    return String.Format("NCHAR({0})", column.MaxLength);
                case SqlDataType.NText:
                    return "NTEXT";
                default:
                    throw new NotSupportedException(String.Format("Conversion to data type {0} is not supported.", column.ResultType.Value));
            }
        }

        #endregion
    }
}
