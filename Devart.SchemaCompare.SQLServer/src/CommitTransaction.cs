/*
 * Script action with no entity that writes COMMIT TRANSACTION whatever the server version or
 * edition, closing what BeginTransaction opens.
 */
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

public sealed class CommitTransaction : ScriptAction
{
  internal CommitTransaction()
    : base((IDbEntity) null)
  {
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.End;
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
    output.Append("COMMIT TRANSACTION");
  }
}
