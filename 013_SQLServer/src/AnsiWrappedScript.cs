using System;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

/// <summary>
/// Sets ANSI_NULLS and QUOTED_IDENTIFIER from the function's AnsiSettings, then writes its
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
    bool isSquallOrHigher = SqlServerInstance.IsSquallOrHigher(context.Language.Version);
    if (!isSquallOrHigher)
      throw new NotImplementedException();
    Function function = (Function) this.Entity;
    // Both options follow the single AnsiSettings flag, so they always go on or off together.
    SessionOption[] options = new SessionOption[2];
    options[0] = new SessionOption(SessionOptionNames.AnsiNulls, function.AnsiSettings);
    options[1] = new SessionOption(SessionOptionNames.QuotedIdentifier, function.AnsiSettings);
    SqlServerBuilder.AppendExecStatement(output, context, options);
    output.Append(function.Definition);
  }
}
