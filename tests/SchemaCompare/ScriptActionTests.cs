/*
 * Writes single login and permission actions through FileScriptWriter under an Azure server
 * version and compares the exact text. It also checks how SqlFormatter names time types that have
 * a scale. Write builds a fresh writer and ScriptContext for each action, and Entity gives each
 * entity the same Azure version and a name.
 */
using System;
using System.IO;
using Devart.DbEntities.SQLServer;
using Xunit;

namespace Tests.SchemaCompare
{
  /// <summary>
  /// The login and permission statements of the schema script, written through FileScriptWriter.
  /// </summary>
  public class ScriptActionTests
  {
    /// <summary>
    /// Version 11.0 is not Azure by its number, so the edition alone marks this server as Azure.
    /// </summary>
    private static readonly SqlServerVersionInfo Azure = new SqlServerVersionInfo(new Version(11, 0, 2100), SqlServerEditions.Azure);

    private static string Write(ScriptAction action)
    {
      StringWriter text = new StringWriter();
      FileScriptWriter writer = new FileScriptWriter(text);
      ScriptContext context = new ScriptContext();
      context.ServerVersion = Azure;
      action.WriteScript(writer, context);
      writer.Dispose();
      return text.ToString();
    }

    private static T Entity<T>(T entity, string name) where T : ServerEntity
    {
      entity.SetServerInfo(Azure);
      entity.Name = name;
      return entity;
    }

    [Fact]
    public void AzureTakesOnlySqlServerLogins()
    {
      Login windowsLogin = Entity(new Login(), @"DOMAIN\user");
      // With login type ObjectCodeLetters.UserTable on Azure, CreateLoginAction throws
      // ActionException instead of writing anything.
      windowsLogin.SetLoginType(ObjectCodeLetters.UserTable);
      Assert.Throws<ActionException>(() => Write(new CreateLoginAction(windowsLogin)));

      Login sqlLogin = Entity(new Login(), "app");
      sqlLogin.SetLoginType(ObjectCodeLetters.SystemTable);
      // Login type ObjectCodeLetters.SystemTable gives a CREATE LOGIN with a password clause.
      Assert.Equal("CREATE LOGIN [app] WITH PASSWORD = 'p@ssw0rd'", Write(new CreateLoginAction(sqlLogin)));
    }

    [Fact]
    public void PermissionOnDatabaseHasNoOnClauseAndGrantOptionIsKept()
    {
      DatabaseUser user = Entity(new DatabaseUser(), "reader");
      SqlDatabase database = Entity(new SqlDatabase(), "SalesDb");
      Permission connect = Entity(new Permission(), "CONNECT");
      // The permission's entity is the database itself, so no ON clause is written. State
      // ConstraintCode.WriteObject adds WITH GRANT OPTION.
      connect.SetEntity(database);
      connect.SetGrantee(user);
      connect.SetState(ConstraintCode.WriteObject);
      Assert.Equal("GRANT CONNECT TO [reader] WITH GRANT OPTION", Write(new GrantPermissionAction(connect)));

      Permission revoke = Entity(new Permission(), "CONNECT");
      revoke.SetEntity(database);
      revoke.SetGrantee(user);
      // State ConstraintCode.RuleObject under RevokePermissionAction gives REVOKE with FROM in
      // place of TO.
      revoke.SetState(ConstraintCode.RuleObject);
      Assert.Equal("REVOKE CONNECT FROM [reader]", Write(new RevokePermissionAction(revoke)));
    }

    [Fact]
    public void TimeTypesKeepTheirScale()
    {
      Assert.Equal("DATETIME2(3)", SqlFormatter.GetSqlTypeName(SqlDataType.DateTime2, 23, 3, 8));
      // A scale of 0 is still written, as TIME(0), rather than left out.
      Assert.Equal("TIME(0)", SqlFormatter.GetSqlTypeName(SqlDataType.Time, 8, 0, 3));
    }
  }
}
