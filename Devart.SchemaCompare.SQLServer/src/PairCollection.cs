/*
 * Exposes the comparer's action list through a read-only wrapper. The wrapper reflects the same
 * list, so later changes to that list stay visible.
 */
using System.Collections.Generic;

public sealed class PairCollection
{
  private List<ScriptAction> _commands;
  private System.Collections.ObjectModel.ReadOnlyCollection<ScriptAction> _commandsRO;

  internal PairCollection(List<ScriptAction> commands)
  {
    this._commands = commands;
    this._commandsRO = new System.Collections.ObjectModel.ReadOnlyCollection<ScriptAction>(commands);
  }

  public IList<ScriptAction> Items
  {
    get{ return this._commandsRO; }
  }
}
