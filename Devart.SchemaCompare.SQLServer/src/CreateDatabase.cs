/*
 * Writes CREATE DATABASE for a source database on SQL Server 2005 or later. WriteScript either
 * emits one statement built for the edition in the context, or, when SplitForAzure is set, emits
 * both an Azure and a non-Azure statement. In that case they sit inside an IF on
 * SERVERPROPERTY('Edition'), so the choice is made when the script runs. GetCommandText builds
 * each statement: the Azure form lists EDITION and MAXSIZE, and the other form adds COLLATE.
 */
using System;
using System.Text;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer.Actions;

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
    bool isSquallOrHigher = SqlServerVersions.IsSql2005OrLater(context.ServerVersion.Version);
    if (!isSquallOrHigher)
      throw new NotImplementedException();
    SqlDatabase database = (SqlDatabase) this.Entity;
    if (this.SplitForAzure)
    {
      output.Append("IF (CAST(SERVERPROPERTY('Edition') AS nvarchar(128)) LIKE '%Azure%')").Append(context.NewLine);
      // Each branch goes through SqlFormatter.ToExecSql and is indented with one tab under its IF
      // or ELSE line.
      output.Append(context.Indentation).Append(SqlFormatter.ToExecSql(this.GetCommandText(context, database, context.ServerVersion.Version, EditionValues.Azure))).Append(context.NewLine);
      output.Append("ELSE").Append(context.NewLine);
      output.Append(context.Indentation).Append(SqlFormatter.ToExecSql(this.GetCommandText(context, database, context.ServerVersion.Version, EditionValues.OnPremise)));
      return;
    }
    output.Append(this.GetCommandText(context, database, context.ServerVersion.Version, context.ServerVersion.Edition));
  }

  private string GetCommandText(ScriptContext context, SqlDatabase database, Version version, SqlServerEditions edition)
  {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append("CREATE DATABASE ").Append(context.QuoteIdentifier(((DbEntity) database).Name));
    // Collation is written only in the non-Azure form, which is also the form
    // EditionValues.OnPremise selects.
    if (edition == EditionValues.Azure)
    {
      stringBuilder.Append(" (");
      bool flag;
      // flag records whether EDITION was written, so MAXSIZE gets a leading comma only after it.
      // For example, Edition Off and MaxSize Views give (EDITION = 'web', MAXSIZE = 5 GB).
      if (flag = ((DbEntity) database).IsPartAvailable("Edition"))
        stringBuilder.Append("EDITION = ").Append(database.Edition == ToggleState.Off ? "'web'" : "'business'");
      if (((DbEntity) database).IsPartAvailable("MaxSize"))
      {
        if (flag)
          stringBuilder.Append(", ");
        stringBuilder.Append("MAXSIZE = ");
        CollectionKind maxSize = database.MaxSize;
        // The MaxSize enum value is mapped to the size number that comes before the GB unit.
        if (maxSize == CollectionKind.Tables)
          stringBuilder.Append("1");
        else if (maxSize == CollectionKind.Views)
          stringBuilder.Append("5");
        else if (maxSize == CollectionKind.Procedures)
          stringBuilder.Append("10");
        else if (maxSize == CollectionKind.Functions)
          stringBuilder.Append("20");
        else if (maxSize == CollectionKind.Triggers)
          stringBuilder.Append("30");
        else if (maxSize == CollectionKind.Indexes)
          stringBuilder.Append("40");
        else if (maxSize == CollectionKind.Constraints)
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
