/*
 * Scripts a source-side procedure: its two session settings go to SqlFormatter.ExecuteScript, and
 * then its stored definition text is appended unchanged.
 */
using System;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

/// <summary>
/// Same as for functions: ANSI_NULLS and QUOTED_IDENTIFIER from the procedure, then the definition.
/// </summary>
internal sealed class AnsiWrappedRoutine : ScriptAction
{
  internal AnsiWrappedRoutine(Procedure procedure)
    : base((IDbEntity) procedure)
  {
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.Options;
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
    // Only SQL Server 2005 or later is handled. An older server version makes this action throw
    // NotImplementedException before any text is written.
    bool isSquallOrHigher = SqlServerVersions.IsSql2005OrLater(context.ServerVersion.Version);
    if (!isSquallOrHigher)
      throw new NotImplementedException();
    Procedure procedure = (Procedure) this.Entity;
    // Both options are read from the procedure.
    SessionOption[] options = new SessionOption[2];
    // The bool constructor leaves Value null and maps true to ON and false to OFF.
    options[0] = new SessionOption(SessionOptionNames.AnsiNulls, procedure.UsesAnsiNulls);
    options[1] = new SessionOption(SessionOptionNames.QuotedIdentifier, procedure.UsesQuotedIdentifier);
    SqlFormatter.ExecuteScript(output, context, options);
    output.Append(procedure.Definition);
  }
}
