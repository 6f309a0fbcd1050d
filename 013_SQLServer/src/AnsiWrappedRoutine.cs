using System;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

/// <summary>
/// Same as for functions: procedure options from AnsiSettings, then the definition.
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
    bool isSquallOrHigher = SqlServerInstance.IsSquallOrHigher(context.Language.Version);
    if (!isSquallOrHigher)
      throw new NotImplementedException();
    Procedure procedure = (Procedure) this.Entity;
    // Both options take the one AnsiSettings flag and always share a state.
    SessionOption[] options = new SessionOption[2];
    options[0] = new SessionOption(SessionOptionNames.AnsiNulls, procedure.AnsiSettings);
    options[1] = new SessionOption(SessionOptionNames.QuotedIdentifier, procedure.AnsiSettings);
    SqlServerBuilder.AppendExecStatement(output, context, options);
    output.Append(procedure.Definition);
  }
}
