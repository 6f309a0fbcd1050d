/*
 * Writes USE with the quoted database name so that later statements run against it. The
 * ScriptTarget is exposed through Database but not used when writing.
 */
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

public sealed class UseDatabase : ScriptAction
{
  private ScriptTarget database;
  private string databaseName;

  internal UseDatabase(string databaseName, ScriptTarget database)
    : base((IDbEntity) null)
  {
    this.DatabaseName = databaseName;
    this.database = database;
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.Header;
    }
  }

  internal override PairSide Category
  {
    get
    {
      return PairSide.None;
    }
  }

  internal ScriptTarget Database
  {
    get
    {
      return this.database;
    }
  }

  public string DatabaseName
  {
    get
    {
      return this.databaseName;
    }
    private set
    {
      this.databaseName = value;
    }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext context)
  {
    // An Azure context gets no USE statement, so the action writes nothing there.
    if (context.ServerVersion.Edition == EditionValues.Azure)
      return;
    output.Append("USE ").Append(context.QuoteIdentifier(this.DatabaseName));
  }
}
