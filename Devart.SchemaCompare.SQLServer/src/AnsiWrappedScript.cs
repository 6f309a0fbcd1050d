/*
 * Scripts a source-side function: its two session settings go to SqlFormatter.ExecuteScript, and
 * then the text returned by Definition() is appended.
 */
using System;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

/// <summary>
/// Sets ANSI_NULLS and QUOTED_IDENTIFIER from the function's settings, then writes its
/// definition.
/// </summary>
internal sealed class AnsiWrappedScript : ScriptAction
{
  internal AnsiWrappedScript(SqlFunction function)
    : base((IDbEntity) function)
  {
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.Signature;
    }
  }

  internal override PairSide Category
  {
    get
    {
      return PairSide.Source;
    }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext context)
  {
    // Servers older than SQL Server 2005 are rejected with NotImplementedException, so nothing is
    // written for them.
    bool isSquallOrHigher = SqlServerVersions.IsSql2005OrLater(context.ServerVersion.Version);
    if (!isSquallOrHigher)
      throw new NotImplementedException();
    SqlFunction function = (SqlFunction) this.Entity;
    // Both options are read from the function.
    SessionOption[] options = new SessionOption[2];
    // With the bool constructor each setting becomes ON or OFF with a null Value, matching what
    // the function reports.
    options[0] = new SessionOption(SessionOptionNames.AnsiNulls, function.UsesAnsiNulls());
    options[1] = new SessionOption(SessionOptionNames.QuotedIdentifier, function.UsesQuotedIdentifier());
    SqlFormatter.ExecuteScript(output, context, options);
    output.Append(function.Definition());
  }
}
