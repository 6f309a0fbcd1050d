/*
 * Writes DROP DATABASE for a target database on SQL Server 2005 or later. Three flags shape the
 * text. WrapInExistenceCheck puts everything inside an IF EXISTS ... BEGIN ... END block on
 * sys.databases. WithAzureBranch first adds a call to msdb.dbo.sp_delete_database_backuphistory,
 * and AzureOnly makes that call conditional at run time.
 */
using System;
using Devart.SchemaCompare.SQLServer.Actions;

internal sealed class DropDatabase : ScriptAction
{
  private bool wrapInExistenceCheck;
  private bool withAzureBranch;
  private bool azureOnly;

  internal DropDatabase(SqlDatabase database)
    : base(database)
  {
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.Comment;
    }
  }

  internal override PairSide Category
  {
    get
    {
      return PairSide.Target;
    }
  }

  internal bool WrapInExistenceCheck
  {
    get
    {
      return this.wrapInExistenceCheck;
    }
    set
    {
      this.wrapInExistenceCheck = value;
    }
  }

  internal bool WithAzureBranch
  {
    get
    {
      return this.withAzureBranch;
    }
    set
    {
      this.withAzureBranch = value;
    }
  }

  internal bool AzureOnly
  {
    get
    {
      return this.azureOnly;
    }
    set
    {
      this.azureOnly = value;
    }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext context)
  {
    // isAzure reflects the edition known when the script is generated. It matters only when
    // WithAzureBranch is set and AzureOnly is not.
    bool isAzure = context.ServerVersion.Edition == EditionValues.Azure;
    bool isSquallOrHigher = SqlServerVersions.IsSql2005OrLater(context.ServerVersion.Version);
    if (!isSquallOrHigher)
      throw new NotImplementedException();
    string name = this.Entity.Name;
    if (this.WrapInExistenceCheck)
      output.Append("IF EXISTS (SELECT name FROM sys.databases WHERE name = ").Append(SqlFormatter.QuoteString(name)).Append(") BEGIN").Append(context.NewLine);
    if (this.WithAzureBranch)
    {
      // The run-time check lets the history deletion run only when SERVERPROPERTY('Edition') does
      // not contain Azure. Inside an existence check each line gets one extra tab.
      if (this.AzureOnly)
      {
        if (this.WrapInExistenceCheck)
          output.Append(context.Indentation);
        output.Append("IF (CAST(SERVERPROPERTY('Edition') AS nvarchar(128)) NOT LIKE '%Azure%')").Append(context.NewLine);
        if (this.WrapInExistenceCheck)
          output.Append(context.Indentation);
        output.Append(context.Indentation).Append(SqlFormatter.ToExecSql(this.GetDeleteHistoryText(name))).Append(context.NewLine);
      }
      else if (!isAzure)
      {
        // Reached only for a non-Azure context, so the deletion is written unguarded. An Azure
        // context gets no deletion at all.
        if (this.WrapInExistenceCheck)
          output.Append(context.Indentation);
        output.Append(this.GetDeleteHistoryText(name)).Append(context.NewLine);
      }
    }
    // Inside the BEGIN block the drop goes through SqlFormatter.ToExecSql. Without the check it is
    // appended as plain text.
    if (this.WrapInExistenceCheck)
    {
      output.Append(context.Indentation).Append(SqlFormatter.ToExecSql(this.GetDropText(name, context))).Append(context.NewLine);
      output.Append("END");
      return;
    }
    output.Append(this.GetDropText(name, context));
  }

  private string GetDeleteHistoryText(string name)
  {
    return "EXEC msdb.dbo.sp_delete_database_backuphistory " + SqlFormatter.QuoteString(name);
  }

  private string GetDropText(string name, ScriptContext context)
  {
    return "DROP DATABASE " + context.QuoteIdentifier(name);
  }
}
