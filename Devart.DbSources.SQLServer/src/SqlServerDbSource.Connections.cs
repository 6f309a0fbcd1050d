/*
 * Manages the SQL Server connection behind this source and loads server and database security
 * metadata through background tasks. OpenConnection hands out the shared connection when its
 * monitor can be taken, or a cloned connection when it is busy. ReleaseConnection must receive
 * whatever OpenConnection returned: it unlocks the shared connection or closes a clone. Session
 * language setup runs whenever a connection is newly opened or the shared one is not yet
 * initialized, and IsInitialized is cleared by OnStateChange. The Create...Task methods wrap
 * loaders that count rows, read them, poll for cancellation, and publish read-only collections
 * onto serverInfo or the LoadContext's Schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.DbSources.SQLServer;
using Devart.Parallel;

public partial class SqlServerDbSource : ISqlDbSourceInternal
{
  /// <summary>
  /// Produces the stored connection string with the Application Name and Pooling keys removed. A
  /// non-empty password is dropped when IsEnabled is false, encrypted with StringCipher when
  /// encryptPassword is true, and otherwise kept as plain text. A null or empty stored string is
  /// returned unchanged.
  /// </summary>
  internal string BuildConnectionString(bool encryptPassword)
  {
    if (string.IsNullOrEmpty(connectionString))
      return connectionString;
    // SqlConnectionStringBuilder throws ArgumentException when the stored string has an invalid
    // format.
    SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
    connectionStringBuilder.Remove("Application Name");
    connectionStringBuilder.Remove("Pooling");
    if (!string.IsNullOrEmpty(connectionStringBuilder.Password))
    {
      if (!IsEnabled)
        connectionStringBuilder.Remove("Password");
      else if (encryptPassword)
        connectionStringBuilder.Password = StringCipher.Encrypt(connectionStringBuilder.Password);
    }
    return connectionStringBuilder.ToString();
  }

  /// <summary>
  /// Copies the shared server metadata and Scheduler from another source, but not its connection
  /// string or connection. A null source resets these fields instead. A source of any type other
  /// than SqlServerDbSource fails the cast with InvalidCastException.
  /// </summary>
  void ISqlDbSourceInternal.CopyFrom(ISqlDbSource source)
  {
    if (source == null)
    {
      ((ISqlDbSourceInternal)this).Reset();
      return;
    }
    SqlServerDbSource sqlDbSourceImpl = (SqlServerDbSource)source;
    serverInfo = sqlDbSourceImpl.serverInfo;
    Scheduler = sqlDbSourceImpl.Scheduler;
    serverInfo2 = sqlDbSourceImpl.serverInfo2;
  }

  /// <summary>
  /// Clears the fields that CopyFrom fills, so the source no longer holds server metadata or a
  /// scheduler.
  /// </summary>
  void ISqlDbSourceInternal.Reset()
  {
    serverInfo = null;
    Scheduler = null;
    serverInfo2 = null;
  }

  /// <summary>
  /// Builds the copy through CreateInstance, so an overriding subclass clones to its own type.
  /// Connection settings, IsAsync, Context and serverInfo2 are assigned to the copy, but serverInfo
  /// and Scheduler are not. The connection string is set both on the copy's field and on its
  /// connection object.
  /// </summary>
  public object Clone()
  {
    SqlServerDbSource sqlDbSourceImpl = CreateInstance();
    sqlDbSourceImpl.connectionString = connectionString;
    sqlDbSourceImpl.DatabaseName = DatabaseName;
    sqlDbSourceImpl.IsAdminConnection = IsAdminConnection;
    sqlDbSourceImpl.connection.ConnectionString = connectionString;
    sqlDbSourceImpl.IsAsync = IsAsync;
    sqlDbSourceImpl.serverInfo2 = serverInfo2;
    sqlDbSourceImpl.Context = Context;
    return sqlDbSourceImpl;
  }

  /// <summary>
  /// Override point used by Clone, which fills the returned instance afterwards.
  /// </summary>
  protected virtual SqlServerDbSource CreateInstance()
  {
    return new SqlServerDbSource();
  }

  /// <summary>
  /// Writes nothing when there is no connection string, which leaves ReadXml with no Connection
  /// element to read.
  /// </summary>
  void ISqlDbSourceInternal.WriteXml(XmlWriter xml)
  {
    if (string.IsNullOrEmpty(connectionString))
      return;
    // The password is written encrypted. ReadXml reverses this with StringCipher.Decrypt.
    xml.WriteElementString("Connection", BuildConnectionString(true));
  }

  /// <summary>
  /// Reads the child elements of the current element until that element's end tag. Only a
  /// Connection element is accepted, and any other element name throws. When the stored password
  /// decrypts, IsEnabled becomes true. The result is assigned through the ConnectionString
  /// property, not the field that BuildConnectionString reads.
  /// </summary>
  void ISqlDbSourceInternal.ReadXml(XmlReader xml)
  {
    // Returns the reader from an attribute to its owning element, so that IsEmptyElement describes
    // the element itself.
    xml.MoveToElement();
    // An empty element such as <X/> has no children and no end tag, so reading further would move
    // past it.
    if (!xml.IsEmptyElement)
    {
      while (MoveToNextElement(xml))
      {
        if (xml.NodeType == XmlNodeType.Element)
        {
          string localName = xml.LocalName;
          string connectionString;
          SqlConnectionStringBuilder builder;
          if (localName == "Connection")
          {
            connectionString = ReadTextValue(xml);
            builder = new SqlConnectionStringBuilder(connectionString);
            if (!string.IsNullOrEmpty(builder.Password))
            {
              // When Decrypt throws, the password stays exactly as stored and IsEnabled is left
              // unchanged.
              try
              {
                builder.Password = StringCipher.Decrypt(builder.Password);
                IsEnabled = true;
              }
              catch
              {
              }
            }
            ConnectionString = builder.ToString();
          }
          else
            throw new InvalidOperationException(string.Format("Unknown XML element '{0}'.", xml.LocalName));
        }
      }
    }
  }

  /// <summary>
  /// Moves through the content of the current element and returns the last Text node seen. Reading
  /// stops at that element's end tag. An empty element gives string.Empty, and a nested element
  /// throws.
  /// </summary>
  private static string ReadTextValue(XmlReader xml)
  {
    string text = string.Empty;
    if (!xml.IsEmptyElement)
    {
      while (xml.Read())
      {
        if (xml.NodeType == XmlNodeType.Text)
          text = xml.Value;
        else if (xml.NodeType == XmlNodeType.EndElement)
          break;
        else if (xml.NodeType == XmlNodeType.Element)
          throw new InvalidOperationException("");
      }
    }
    return text;
  }

  /// <summary>
  /// Reads forward to the next start element and returns true. It returns false on reaching an end
  /// tag, which in ReadXml is the parent's closing tag, or at the end of input. Because
  /// ReadTextValue consumes the child's own end tag, that tag does not stop this loop.
  /// </summary>
  private static bool MoveToNextElement(XmlReader xml)
  {
    while (xml.Read())
    {
      if (xml.NodeType == XmlNodeType.Element)
        return true;
      if (xml.NodeType == XmlNodeType.EndElement)
        break;
    }
    return false;
  }

  #region Work with connection objects

  /// <summary>
  /// Chooses a connection in three ways. It takes the shared connection if its monitor is free
  /// within 1 ms. An admin connection waits for the shared one without limit. Any other source gets
  /// an unlocked clone. For example, with two loaders running at once, the first locks the shared
  /// connection and the second gets a clone after the 1 ms wait. The flag records whether session
  /// setup must run.
  /// </summary>
  internal SqlConnection OpenConnection()
  {
    SqlConnection sqlConnection = null;
    bool flag = false;
    if (Monitor.TryEnter(connection, 1))
    {
      sqlConnection = connection;
      // A shared connection that is still open but was not initialized also gets session setup.
      flag = !IsInitialized;
    }
    else if (IsAdminConnection)
    {
      Monitor.Enter(connection);
      sqlConnection = connection;
      flag = !IsInitialized;
    }
    else
      sqlConnection = (SqlConnection)((ICloneable)connection).Clone();
    // A connection opened here, whether a clone or a closed shared connection, always runs session
    // setup.
    if ((sqlConnection.State & ConnectionState.Open) != ConnectionState.Open)
    {
      // A failed open gives the shared connection's lock back, as the caller never gets the
      // connection to release.
      try
      {
        sqlConnection.Open();
      }
      catch
      {
        ReleaseConnection(sqlConnection);
        throw;
      }
      flag = true;
    }
    if (flag)
    {
      // IsInitialized tracks only the shared connection. Each clone is a new object, so its setup
      // runs every time it is handed out.
      SetSessionLanguage(sqlConnection);
      if (ReferenceEquals(sqlConnection, connection))
        IsInitialized = true;
    }
    return sqlConnection;
  }

  /// <summary>
  /// Returns a new, unopened connection with the same settings but the initial catalog replaced.
  /// The caller must open and close it. It is not locked or set up with a session language.
  /// </summary>
  internal SqlConnection CreateConnectionForDatabase(string initialDatabase)
  {
    if (initialDatabase == null)
      throw new ArgumentNullException("initialDatabase");
    SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
    connectionStringBuilder.InitialCatalog = initialDatabase;
    SqlConnection sqlConnection = new SqlConnection(connectionStringBuilder.ToString());
    return sqlConnection;
  }

  internal void ReleaseConnection(SqlConnection sqlConnection)
  {
    // The shared connection was locked by OpenConnection and stays open for reuse. Any other
    // connection is owned by the caller and is closed here.
    if (ReferenceEquals(sqlConnection, connection))
    {
      Monitor.Exit(sqlConnection);
      return;
    }
    sqlConnection.Close();
  }

  private static void SetSessionLanguage(SqlConnection connection)
  {
    using (SqlCommand cmd = connection.CreateCommand())
    {
      string commandTextFormat;
      // ServerVersion can only be read from an open connection. OpenConnection calls this method
      // only after opening.
      Version version = new Version(connection.ServerVersion);
      // Older servers get master.dbo.syslanguages and TOP without parentheses. Newer servers read
      // sys.syslanguages.
      if (SqlServerVersions.IsSql2005OrLater(version))
        commandTextFormat = "DECLARE @lang sysname\r\nSELECT TOP(1) @lang = Alias FROM sys.syslanguages WHERE lcid = {0}\r\nIF @lang IS NOT NULL SET LANGUAGE @lang";
      else
        commandTextFormat = "DECLARE @lang sysname\r\nSELECT TOP 1 @lang = Alias FROM master.dbo.syslanguages WHERE lcid = {0}\r\nIF @lang IS NOT NULL SET LANGUAGE @lang";
      StringBuilder commandText = new StringBuilder();
      commandText.AppendLine("SET NOCOUNT ON");
      commandText.AppendLine(string.Format(commandTextFormat, CultureInfo.CurrentUICulture.LCID));
      cmd.CommandText = commandText.ToString();
      try
      {
        cmd.ExecuteNonQuery();
      }
      catch
      {
      }
    }
  }

  /// <summary>
  /// Points a command at the given database. On Azure, USE cannot switch databases. There the code
  /// only checks that the shared connection's database, treated as master when empty, has the
  /// requested name, and throws otherwise. On other editions it runs USE with the quoted name. That
  /// changes the database for every later command on the same connection. serverInfo must be set
  /// before this is called.
  /// </summary>
  internal void UseDatabase(SqlDatabase database, SqlCommand command)
  {
    if (database == null)
      throw new ArgumentNullException("database");
    if (command == null)
      throw new ArgumentNullException("command");
    if (serverInfo.Edition == SqlServerEditions.Azure)
    {
      string database2 = connection.Database;
      if (string.IsNullOrEmpty(database2))
        database2 = "master";
      if (database2 != database.Name)
        throw new InvalidOperationException("You cannot redefine the current database in SQL Azure.");
    }
    else
    {
      command.CommandText = "USE " + SqlIdentifier.Quote(database.Name);
      command.ExecuteNonQuery();
    }
  }
  #endregion

  #region SqlConnection event handler

  private void OnStateChange(object sender, StateChangeEventArgs e)
  {
    // Any transition out of Open forces session setup to run again on the next OpenConnection.
    if ((e.CurrentState & ConnectionState.Open) != ConnectionState.Open)
      IsInitialized = false;
  }
  #endregion

  #region Async loading
  /// <summary>
  /// Clears a finished task first, so only a task that is still running causes the exception.
  /// </summary>
  protected void EnsureNoConcurrentRead()
  {
    if ((currentTask != null) && ((IAsyncResult)currentTask).IsCompleted)
      currentTask = null;

    if (currentTask != null)
    {
      throw new InvalidOperationException("Concurrent entity reading is not allowed.");
    }
  }

  /// <summary>
  /// Wraps LoadLogins in an AsyncTask on Scheduler and registers it with ProgressTracker.
  /// SetProgress calls in the loader report through that registration. The sibling Create...Task
  /// methods follow the same pattern with other loaders.
  /// </summary>
  protected LoadTask CreateLoginsTask()
  {
    AsyncTask task = new AsyncTask(LoadLogins, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(task, 25);
    return task;
  }

  /// <summary>
  /// Loads every server login into serverInfo and always returns null, since the result is a side
  /// effect. A server for which IsSql2000 holds is rejected before any connection is made. On
  /// Azure, logins are read from master through a separate connection, because UseDatabase cannot
  /// switch there. After cancellation it returns without setting logins.
  /// </summary>
  private object LoadLogins(LoadTask task)
  {
    bool isLegacyServer = SqlServerVersions.IsSql2000(serverInfo2.Version);
    if (isLegacyServer) throw new NotImplementedException();

    bool isSQLAzure = serverInfo.Edition == SqlServerEditions.Azure;
    SqlConnection connection = isSQLAzure ? CreateConnectionForDatabase("master") : OpenConnection();

    try
    {

      if ((task.State == TaskState.Cancelled))
        return null;

      // The Azure connection is created closed, while connections from OpenConnection are already
      // open.
      if (connection.State == ConnectionState.Closed)
        connection.Open();


      SqlCommand command = connection.CreateCommand();

      try
      {


        // Azure reads sys.sql_logins directly. Other editions join sys.server_principals to
        // sys.sql_logins and leave out type 'R'. For principals with no sql_logins row, the
        // policy, expiration and hash columns come back NULL. The column order must match the
        // indexes in ReadLogin.
        command.CommandText = isSQLAzure
          ? "SELECT\r\n  name\r\n ,principal_id\r\n ,[sid]\r\n ,[type]\r\n ,is_disabled\r\n ,default_database_name\r\n ,default_language_name\r\n ,is_policy_checked\r\n ,is_expiration_checked\r\n ,password_hash\r\nFROM sys.sql_logins WITH (NOLOCK)\r\nORDER BY name"
          : "SELECT\r\n  sp.name\r\n ,sp.principal_id\r\n ,sp.[sid]\r\n ,sp.[type]\r\n ,sp.is_disabled\r\n ,sp.default_database_name\r\n ,sp.default_language_name\r\n ,sl.is_policy_checked\r\n ,sl.is_expiration_checked\r\n ,sl.password_hash\r\nFROM sys.server_principals sp WITH (NOLOCK)\r\nLEFT JOIN sys.sql_logins sl WITH (NOLOCK) ON sl.principal_id = sp.principal_id\r\nWHERE sp.type <> 'R'\r\nORDER BY sp.name";
        // The rows are counted before the reader runs, to give the progress denominator. With 40
        // logins, progress is 0.25 after the 10th row.
        int count = CountRows(command);

        if ((task.State == TaskState.Cancelled))
          return null;

        // With no rows, an empty collection is still set, so the Logins part counts as loaded.
        if (count == 0)
        {
          serverInfo.SetLogins(new DbEntityCollection());
          return null;
        }

        int loaded = 0;
        SqlDataReader reader = command.ExecuteReader();

        try
        {
          if ((task.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          DbEntityCollection entities = new DbEntityCollection();
          // The collection stays writable while it is filled and is made read-only before it is
          // published.
          entities.IsReadOnly = false;

          while (reader.Read())
          {
            Login login = ReadLogin(reader, isLegacyServer);
            login.Parent = serverInfo;
            entities.Add(login);
            ProgressTracker.SetProgress(task, (float)(++loaded) / (float)count);

            if ((task.State == TaskState.Cancelled))
            {
              command.Dispose();
              return null;
            }
          }

          entities.IsReadOnly = true;
          serverInfo.SetLogins(entities);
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
      // The Azure connection is not the shared one and holds no lock, so it is closed directly.
      if (isSQLAzure)
        connection.Close();
      else
        ReleaseConnection(connection);
    }

    return null;
  }

  /// <summary>
  /// Maps one row of the login query by column index. NULL columns are skipped, so the Login's
  /// defaults stay in place.
  /// </summary>
  private Login ReadLogin(SqlDataReader reader, bool isLegacyServer)
  {
    Login login = new Login();
    login.SetServerInfo(Context);

    login.Name = reader.GetString(0);
    login.ID = reader.GetInt32(1);

    if (!reader.IsDBNull(2))
      login.SetSid((byte[])reader[2]);

    // The first character of the type column is converted to ObjectCodeLetters through its char
    // code.
    login.SetLoginType((ObjectCodeLetters)reader.GetString(3)[0]);

    // The column holds is_disabled, so it is inverted: a value of 1 gives SetIsEnabled(false).
    if (!reader.IsDBNull(4))
      login.SetIsEnabled(!reader.GetBoolean(4));

    if (!reader.IsDBNull(5))
      login.SetDefaultDatabase(reader.GetString(5));

    if (!reader.IsDBNull(6))
      login.SetDefaultLanguage(reader.GetString(6));

    if (!reader.IsDBNull(7))
      login.SetCheckPolicy(reader.GetBoolean(7));

    if (!reader.IsDBNull(8))
      login.SetCheckExpiration(reader.GetBoolean(8));

    if (!reader.IsDBNull(9))
      login.SetPasswordHash((byte[])reader[9]);

    return login;
  }

  protected LoadTask CreateUsersTask()
  {
    AsyncTask task = new AsyncTask(LoadDatabasePrincipals, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(task, 25);
    return task;
  }

  protected LoadTask CreateLoginLinkTask()
  {
    AsyncTask task = new AsyncTask(LinkLogins, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(task, 25);
    return task;
  }

  protected LoadTask CreateRoleMembersTask()
  {
    AsyncTask task = new AsyncTask(LoadRoleMembers, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(task, 25);
    return task;
  }

  protected LoadTask CreateReferencesTask()
  {
    AsyncTask task = new AsyncTask(ResolveObjectReferences, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(task, 25);
    return task;
  }

  /// <summary>
  /// Sets owners and EXECUTE AS principals once principals are registered in the context. Each
  /// object in the listed parts gets the principal that LoadContext.GetPrincipal returns for its
  /// entity id. Parts that were not loaded are skipped. The context must hold a Dictionary&lt;int,
  /// SqlModule&gt; under "triggers".
  /// </summary>
  private object ResolveObjectReferences(LoadTask task)
  {
    LoadContext context = LoadContext.GetContext(task);
    SqlDatabase database = context.Schema;

    ResolveParts(context, "DatabaseRoles");
    ResolveParts(context, "Schemas");
    ResolveParts(context, "Tables");
    ResolveParts(context, "Views");
    ResolveParts(context, "Proceures");
    ResolveParts(context, "Functions");
    ResolveParts(context, "Types");
    ResolveParts(context, "Synonyms");
    ResolveParts(context, "XmlSchemaCollections");

    if (database.IsPartAvailable("Functions"))
    {
      foreach (SqlFunction routine in database.Functions)
      {
        // For functions and triggers, -1 means no principal id. For procedures the code tests 0
        // instead.
        if (routine.Ordinal() != -1)
          routine.SetExecuteAsPrincipal(context.GetPrincipal(routine.Ordinal()));
      }
    }

    if (database.IsPartAvailable("Proceures"))
    {
      foreach (Procedure procedure in database.Procedures)
      {
        if (procedure.ProcedureId != 0)
          procedure.ExecuteAsPrincipal = context.GetPrincipal(procedure.ProcedureId);
      }
    }

    var triggers = (Dictionary<int, SqlModule>)context["triggers"];
    foreach (SqlModule trigger in triggers.Values)
    {
      if (trigger.LocalId != -1)
        trigger.SetExecuteAsPrincipal(context.GetPrincipal(trigger.LocalId));
    }

    return null;
  }

  /// <summary>
  /// Sets the owner of each object in one named part, skipping the part when it was not loaded and
  /// skipping objects whose id is -1.
  /// </summary>
  private void ResolveParts(LoadContext context, string collectionName)
  {
    if (context.Schema.IsPartAvailable(collectionName))
    {
      foreach (SqlObjectBase schemaObject in (IDbEntityCollection)context.Schema.GetPart(collectionName))
      {
        if (schemaObject.GetEntityId() != -1)
          schemaObject.SetOwner(context.GetPrincipal(schemaObject.GetEntityId()));
      }
    }
  }

  /// <summary>
  /// Loads sys.database_principals for the context's database in a single query. Rows split by type
  /// character: 'A' becomes an application role, 'R' a database role, and every other type a user.
  /// The three collections are published together and then registered in the context as principals.
  /// Later tasks resolve principals by id from there. With no rows, the empty collections are set
  /// but nothing is registered.
  /// </summary>
  private object LoadDatabasePrincipals(LoadTask task)
  {
    bool isLegacyServer = SqlServerVersions.IsSql2000(serverInfo2.Version);
    if (isLegacyServer) throw new NotImplementedException();

    LoadContext context = LoadContext.GetContext(task);
    SqlDatabase database = context.Schema;
    SqlConnection connection = OpenConnection();

    try
    {

      if ((task.State == TaskState.Cancelled))
        return null;

      SqlCommand command = connection.CreateCommand();

      try
      {
        // sys.database_principals is per database, so the connection is pointed at the context's
        // database first.
        UseDatabase(context.Schema, command);
        command.CommandText = "SELECT\r\n  name\r\n ,principal_id\r\n ,[type]\r\n ,default_schema_name\r\n ,owning_principal_id\r\n ,is_fixed_role\r\n ,[sid]\r\nFROM sys.database_principals WITH (NOLOCK)\r\nORDER BY name";
        int count = CountRows(command);

        if ((task.State == TaskState.Cancelled))
          return null;

        if (count == 0)
        {
          database.SetUsers(new DbEntityCollection());
          database.SetDatabaseRoles(new DbEntityCollection());
          database.SetApplicationRoles(new DbEntityCollection());
          return null;
        }

        int loaded = 0;
        SqlDataReader reader = command.ExecuteReader();

        try
        {
          if ((task.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          // Owner ids are kept and resolved after all rows are read. Rows are ordered by name, so
          // an owner can appear after the role it owns.
          Dictionary<DatabaseRole, long> roleToOwnerId = null;
          DbEntityCollection users = new DbEntityCollection();
          DbEntityCollection roles = new DbEntityCollection();
          DbEntityCollection databaseRoles = new DbEntityCollection();

          users.IsReadOnly = false;
          roles.IsReadOnly = false;
          databaseRoles.IsReadOnly = false;

          while (reader.Read())
          {
            char principalType = reader.GetString(2)[0];

            if (principalType == 'A')
            {
              DatabaseUser role = ReadApplicationRole(reader, isLegacyServer);
              role.Parent = database;
              roles.Add(role);
            }
            else if (principalType == 'R')
            {
              long ownerId;
              DatabaseRole role = ReadDatabaseRole(reader, isLegacyServer, out ownerId);
              role.Parent = database;
              databaseRoles.Add(role);

              if (roleToOwnerId == null)
                roleToOwnerId = new Dictionary<DatabaseRole, long>();

              // Each role is a new object, so Dictionary.Add never meets a duplicate key here.
              roleToOwnerId.Add(role, ownerId);
            }
            else
            {
              DatabaseUser user = ReadDatabaseUser(reader, isLegacyServer);
              user.Parent = database;
              users.Add(user);
            }

            ProgressTracker.SetProgress(task, (float)(++loaded) / (float)count);

            if ((task.State == TaskState.Cancelled))
            {
              command.Dispose();
              return null;
            }
          }

          if (users.Count > 0)
          {
            foreach (KeyValuePair<DatabaseRole, long> pair in roleToOwnerId)
              pair.Key.SetOwner((IPrincipal)users.GetEntityByID(pair.Value));
          }

          users.IsReadOnly = true;
          roles.IsReadOnly = true;
          databaseRoles.IsReadOnly = true;

          database.SetUsers(users);
          database.SetApplicationRoles(roles);
          database.SetDatabaseRoles(databaseRoles);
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
      ReleaseConnection(connection);
    }

    // Registration happens only after the connection is released and only when loading was not
    // cancelled.
    context.AddEntities(EntityKind.Principal, database.Users);
    context.AddEntities(EntityKind.Principal, database.ApplicationRoles);
    context.AddEntities(EntityKind.Principal, database.DatabaseRoles);

    return null;
  }

  /// <summary>
  /// Only on Azure, and only when logins are loaded and not empty, links each database user to the
  /// server login whose SID hashes to the same value. Users without a SID part are left unlinked.
  /// Other editions do nothing here.
  /// </summary>
  private object LinkLogins(LoadTask task)
  {
    LoadContext context = LoadContext.GetContext(task);
    SqlDatabase database = context.Schema;

    if ((serverInfo.Edition == SqlServerEditions.Azure) && (serverInfo.IsPartAvailable("Logins")) && (((ICollection<IDbEntity>)serverInfo.Logins).Count > 0))
    {
      Dictionary<int, Login> ids = new Dictionary<int, Login>(((ICollection<IDbEntity>)serverInfo.Logins).Count);

      foreach (Login login in serverInfo.Logins)
      {
        ids.Add(HashHelper.ComputeHash(login.Sid), login);
      }

      Login match;
      foreach (DatabaseUser user in database.Users)
      {
        if (user.IsPartAvailable("SID") && ids.TryGetValue(HashHelper.ComputeHash(user.Sid), out match))
          user.SetLoginRef(match);
      }
    }

    return null;
  }

  /// <summary>
  /// Reads role and member id pairs for the context's database. Each member id is tried as a user,
  /// then as a database role, then as a server login. Rows that resolve to nothing are skipped but
  /// still count toward progress. Members are grouped by role id and set on the matching database
  /// role. Groups whose role id is not a loaded database role are dropped, and with no rows no
  /// role's members are touched.
  /// </summary>
  private object LoadRoleMembers(LoadTask task)
  {
    bool isLegacyServer = SqlServerVersions.IsSql2000(serverInfo2.Version);
    if (isLegacyServer) throw new NotImplementedException();

    LoadContext context = LoadContext.GetContext(task);
    SqlDatabase database = context.Schema;
    SqlConnection connection = OpenConnection();

    try
    {
      if ((task.State == TaskState.Cancelled))
        return null;

      SqlCommand command = connection.CreateCommand();

      try
      {
        UseDatabase(context.Schema, command);
        command.CommandText = "SELECT\r\n  role_principal_id\r\n ,member_principal_id\r\nFROM sys.database_role_members WITH (NOLOCK)";
        int count = CountRows(command);

        if ((task.State == TaskState.Cancelled))
          return null;

        if (count == 0)
          return null;

        int loaded = 0;
        SqlDataReader reader = command.ExecuteReader();

        try
        {
          if ((task.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          Dictionary<int, DbEntityCollection> membersMap = new Dictionary<int, DbEntityCollection>();

          while (reader.Read())
          {
            int roleId = reader.GetInt32(0);
            int memberId = reader.GetInt32(1);

            IPrincipal member = database.Users.GetEntityByID(memberId) as IPrincipal;
            if (member == null)
              member = database.DatabaseRoles.GetEntityByID(memberId) as IPrincipal;
            if (member == null)
              member = serverInfo.Logins.GetEntityByID(memberId) as IPrincipal;

            if (member != null)
            {
              DbEntityCollection memberOfList;

              if (!membersMap.TryGetValue(roleId, out memberOfList))
              {
                memberOfList = new DbEntityCollection();
                memberOfList.IsReadOnly = false;
                membersMap.Add(roleId, memberOfList);
              }

              memberOfList.Add((IDbEntity)member);
            }

            ProgressTracker.SetProgress(task, (float)(++loaded) / (float)count);

            if ((task.State == TaskState.Cancelled))
            {
              command.Dispose();
              return null;
            }
          }

          foreach (KeyValuePair<int, DbEntityCollection> pair in membersMap)
          {
            DatabaseRole role = database.DatabaseRoles.GetEntityByID(pair.Key) as DatabaseRole;

            if (role != null)
            {
              pair.Value.IsReadOnly = true;
              role.SetMembers(pair.Value);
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
      ReleaseConnection(connection);
    }

    return null;
  }

  /// <summary>
  /// Maps a user row using columns 0, 1, 2, 3 and 6. The built-in names dbo, guest, sys and
  /// information_schema are marked disabled in any letter case. For example, "DBO" lowers to "dbo"
  /// and is disabled.
  /// </summary>
  private DatabaseUser ReadDatabaseUser(SqlDataReader reader, bool isLegacyServer)
  {
    DatabaseUser schema = new DatabaseUser();
    schema.SetServerInfo(Context);

    schema.Name = reader.GetString(0);
    schema.ID = reader.GetInt32(1);
    schema.SetUserType((ObjectTypeCode)reader.GetString(2)[0]);

    if (!reader.IsDBNull(3))
      schema.SetDefaultSchema(reader.GetString(3));

    if (!reader.IsDBNull(6))
      schema.SetSid((byte[])reader[6]);

    string schemaName = schema.Name.ToLower();
    schema.SetIsDisabled((schemaName == "dbo") ||
                    (schemaName == "guest") ||
                    (schemaName == "sys") ||
                    (schemaName == "information_schema"));
    return schema;
  }

  /// <summary>
  /// The owning_principal_id column is returned through ownerId rather than resolved here, since
  /// its owner may not be read yet.
  /// </summary>
  private DatabaseRole ReadDatabaseRole(SqlDataReader reader, bool isLegacyServer, out long ownerId)
  {
    DatabaseRole role = new DatabaseRole();
    role.SetServerInfo(Context);

    role.Name = reader.GetString(0);
    role.ID = reader.GetInt32(1);
    ownerId = reader.GetInt32(4);
    role.SetIsFixed(reader.GetBoolean(5));

    return role;
  }

  /// <summary>
  /// Application roles are stored as DatabaseUser objects and take only the name, id and default
  /// schema.
  /// </summary>
  private DatabaseUser ReadApplicationRole(SqlDataReader reader, bool isLegacyServer)
  {
    DatabaseUser role = new DatabaseUser();
    role.SetServerInfo(Context);

    role.Name = reader.GetString(0);
    role.ID = reader.GetInt32(1);

    if (!reader.IsDBNull(3))
      role.SetDefaultSchema(reader.GetString(3));

    return role;
  }

  protected LoadTask CreatePermissionsTask()
  {
    AsyncTask task = new AsyncTask(LoadPermissions, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(task, 25);
    return task;
  }

  /// <summary>
  /// Loads the permissions of the context's database and attaches them to their securables. Grantee
  /// and grantor are looked up through context.GetPrincipal, so principals must be registered
  /// first. Rows whose securable is not found are skipped and do not advance progress. For example,
  /// with 100 rows and 10 skipped, progress ends at 0.9.
  /// </summary>
  private object LoadPermissions(LoadTask task)
  {
    bool isLegacyServer = SqlServerVersions.IsSql2000(serverInfo2.Version);
    if (isLegacyServer) throw new NotImplementedException();

    LoadContext context = LoadContext.GetContext(task);
    SqlConnection connection = OpenConnection();

    try
    {

      if ((task.State == TaskState.Cancelled))
        return null;

      SqlCommand command = connection.CreateCommand();

      try
      {

        UseDatabase(context.Schema, command);
        command.CommandText = "SELECT\r\n  class\r\n ,major_id\r\n ,minor_id\r\n ,grantee_principal_id\r\n ,grantor_principal_id\r\n ,permission_name\r\n ,[state]\r\nFROM sys.database_permissions WITH (NOLOCK)\r\nWHERE major_id >= 0";
        int count = CountRows(command);

        if ((task.State == TaskState.Cancelled))
          return null;

        if (count == 0)
          return null;


        int loaded = 0;
        SqlDataReader reader = command.ExecuteReader();

        try
        {
          if ((task.State == TaskState.Cancelled))
          {
            command.Dispose();
            return null;
          }

          // lastSecurable caches the previous row's list, so consecutive rows on one securable
          // skip the dictionary lookup. Rows that are not consecutive still find their existing
          // list through the dictionary.
          IHasPermissions lastSecurable = null;
          Dictionary<IHasPermissions, DbEntityCollection> permissionsMap = new Dictionary<IHasPermissions, DbEntityCollection>();
          DbEntityCollection permissionsList = null;

          while (reader.Read())
          {
            // The class column is a tinyint, read as a byte and cast to PermissionClass.
            PermissionClass permissionClass = (PermissionClass)reader.GetByte(0);
            IHasPermissions securable = FindPermissionTarget(context, permissionClass, reader.GetInt32(1), reader.GetInt32(2));

            if (securable != null)
            {
              if (!ReferenceEquals(securable, lastSecurable))
              {
                if (!permissionsMap.TryGetValue(securable, out permissionsList))
                {
                  permissionsMap[securable] = permissionsList = new DbEntityCollection();
                  permissionsList.IsReadOnly = false;
                }
                lastSecurable = securable;
              }

              Permission permission = new Permission();
              permission.SetClassOfObject((SqlTypeCode)permissionClass);
              permission.SetEntity((ServerEntity)securable);
              permission.SetGrantee(context.GetPrincipal(reader.GetInt32(3)));
              permission.SetGrantor(context.GetPrincipal(reader.GetInt32(4)));
              permission.Name = reader.GetString(5);
              // The first character of the state column is converted to ConstraintCode through its
              // char code.
              permission.SetState((ConstraintCode)reader.GetString(6)[0]);

              permissionsList.Add(permission);

              ProgressTracker.SetProgress(task, (float)(++loaded) / (float)count);

              if ((task.State == TaskState.Cancelled))
              {
                command.Dispose();
                return null;
              }
            }
          }

          foreach (KeyValuePair<IHasPermissions, DbEntityCollection> pair in permissionsMap)
          {
            pair.Key.SetPermissions(pair.Value);
            pair.Value.IsReadOnly = true;
          }
          // No list is made when every row is on a securable class that is not modelled.
          if (permissionsList != null)
            permissionsList.IsReadOnly = true;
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
      ReleaseConnection(connection);
    }

    return null;
  }

  /// <summary>
  /// Resolves only five classes: the whole database (both ids 0), database principals, objects or
  /// columns, schemas and types. Every other class returns null, so its rows are dropped by
  /// LoadPermissions.
  /// </summary>
  private static IHasPermissions FindPermissionTarget(LoadContext context, PermissionClass permissionClass, int majorId, int minorId)
  {
    SqlObjectBase target;
    switch (permissionClass)
    {
      case PermissionClass.Assembly:
        return null;
      case PermissionClass.AsymmetricKey:
        return null;
      case PermissionClass.Certificate:
        return null;
      case PermissionClass.Database:
        if ((majorId == 0) && (minorId == 0))
          return context.Schema;
        return null;
      case PermissionClass.DatabasePrincipal:
        return context.GetPrincipal(majorId) as IHasPermissions;
      case PermissionClass.FullTextCatalog:
        return null;
      case PermissionClass.MessageType:
        return null;
      case PermissionClass.ObjectOrColumn:
        // Objects are looked up among the context's Routine entities. A minor id above 0 narrows
        // the target to one of that object's columns.
        target = context.GetEntityByID<SqlObjectBase>(EntityKind.Routine, majorId);

        if ((target != null) && (minorId > 0))
        {
          if (target is SqlFunction)
            target = ((SqlFunction)target).OutputTable().Columns.GetEntityByID(minorId) as SqlObjectBase;

          target = ((IDbTableEntity)target).Columns.GetEntityByID(minorId) as SqlObjectBase;
        }
        return target;
      case PermissionClass.RemoteServiceBinding:
        return null;
      case PermissionClass.Route:
        return null;
      case PermissionClass.Schema:
        return context.Schema.Schemas.GetEntityByID(majorId) as IHasPermissions;
      case PermissionClass.Service:
        return null;
      case PermissionClass.ServiceContract:
        return null;
      case PermissionClass.SymmetricKey:
        return null;
      case PermissionClass.Type:
        return context.Schema.Types.GetEntityByID(majorId) as IHasPermissions;
      case PermissionClass.XmlSchemaCollection:
        return null;
      default:
        return null;
    }
  }

  protected LoadTask CreateRoutinesTask()
  {
    AsyncTask task = new AsyncTask(LoadRoutines, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(task, 25);
    return task;
  }

  protected LoadTask CreateParametersTask()
  {
    AsyncTask task = new AsyncTask(LoadParameters, ProgressTracker.GetTrackerOf, Scheduler);
    ProgressTracker.Attach(task, 25);
    return task;
  }

  /// <summary>
  /// Unlike the loading tasks, this task and the next are not registered with ProgressTracker.
  /// </summary>
  protected LoadTask CreateParameterLinkTask()
  {
    AsyncTask task = new AsyncTask(LinkParameters, ProgressTracker.GetTrackerOf, Scheduler);
    return task;
  }

  protected LoadTask CreateParameterTypesTask()
  {
    AsyncTask task = new AsyncTask(BindParameterTypes, ProgressTracker.GetTrackerOf, Scheduler);
    return task;
  }

  /// <summary>
  /// Runs on the core scheduler from TaskScheduler rather than this source's Scheduler.
  /// </summary>
  protected LoadTask CreateTableFunctionTablesTask()
  {
    AsyncTask task = new AsyncTask(BindTableFunctionTables, ProgressTracker.GetTrackerOf, TaskScheduler.GetCoreScheduler());
    ProgressTracker.Attach(task, 1);
    return task;
  }
  #endregion
}
