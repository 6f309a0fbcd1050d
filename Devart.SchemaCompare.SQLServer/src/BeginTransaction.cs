/*
 * Script action with no entity that writes BEGIN TRANSACTION. It ignores the context;
 * CommitTransaction writes the matching COMMIT TRANSACTION.
 */
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

public sealed class BeginTransaction : ScriptAction
{
  internal BeginTransaction()
    : base((IDbEntity) null)
  {
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.Begin;
    }
  }

  internal override PairSide Category
  {
    get
    {
      return PairSide.None;
    }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext context)
  {
    output.Append("BEGIN TRANSACTION");
  }
}
