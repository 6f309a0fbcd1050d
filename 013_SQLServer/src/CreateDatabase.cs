using System;
using System.Text;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer.Actions;

/// <summary>
/// Creates a database, optionally choosing Azure or on-premise syntax at run time.
/// </summary>
internal sealed class CreateDatabase : ScriptAction
{
  private bool splitForAzure;

  internal CreateDatabase(SqlDatabase database)
    : base((IDbEntity) database)
  {
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.Statement;
    }
  }

  internal override PairSide Category
  {
    get
    {
      return PairSide.Source;
    }
  }

  internal bool SplitForAzure
  {
    get
    {
      return this.splitForAzure;
    }
    set
    {
      this.splitForAzure = value;
    }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext context)
  {
    bool isSquallOrHigher = SqlServerInstance.IsSquallOrHigher(context.Language.Version);
    if (!isSquallOrHigher)
      throw new NotImplementedException();
    Database database = (Database) this.Entity;
    // Both branches are written and the server's own Edition property picks one, so one script
    // works on either target.
    if (this.SplitForAzure)
    {
      output.Append("IF (CAST(SERVERPROPERTY('Edition') AS nvarchar(128)) LIKE '%Azure%')").Append(context.NewLine);
      output.Append(context.Indentation).Append(SqlServerBuilder.WrapInExec(this.GetCommandText(context, database, context.Language.Version, EditionValues.Azure))).Append(context.NewLine);
      output.Append("ELSE").Append(context.NewLine);
      output.Append(context.Indentation).Append(SqlServerBuilder.WrapInExec(this.GetCommandText(context, database, context.Language.Version, EditionValues.OnPremise)));
      return;
    }
    output.Append(this.GetCommandText(context, database, context.Language.Version, context.Language.Edition));
  }

  private string GetCommandText(ScriptContext context, SqlDatabase database, Version version, SqlServerEditions edition)
  {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append("CREATE DATABASE ").Append(context.QuoteIdentifier(((DbEntity) database).Name));
    // On Azure only EDITION and MAXSIZE go in parentheses; collation is used only off Azure.
    if (edition == EditionValues.Azure)
    {
      stringBuilder.Append(" (");
      bool flag;
      // The assignment records whether EDITION was written, so MAXSIZE knows whether it needs a
      // comma.
      if (flag = ((DbEntity) database).IsPartAvailable("Edition"))
        stringBuilder.Append("EDITION = ").Append(database.Edition == Edition.Web ? "'web'" : "'business'");
      if (((DbEntity) database).IsPartAvailable("MaxSize"))
      {
        if (flag)
          stringBuilder.Append(", ");
        stringBuilder.Append("MAXSIZE = ");
        SizeUnits maxSize = database.MaxSize;
        // A MaxSize outside the listed units writes no number, leaving "MAXSIZE =  GB".
        if (maxSize == SizeUnits.GB1)
          stringBuilder.Append("1");
        else if (maxSize == SizeUnits.GB5)
          stringBuilder.Append("5");
        else if (maxSize == SizeUnits.GB10)
          stringBuilder.Append("10");
        else if (maxSize == SizeUnits.GB20)
          stringBuilder.Append("20");
        else if (maxSize == SizeUnits.GB30)
          stringBuilder.Append("30");
        else if (maxSize == SizeUnits.GB40)
          stringBuilder.Append("40");
        else if (maxSize == SizeUnits.GB50)
          stringBuilder.Append("50");
        stringBuilder.Append(" GB");
      }
      stringBuilder.Append(")");
    }
    else if (((DbEntity) database).IsPartAvailable("CollationName"))
      stringBuilder.Append(" COLLATE ").Append(database.CollationName);
    return stringBuilder.ToString();
  }
}
