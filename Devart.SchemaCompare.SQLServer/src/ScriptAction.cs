/*
 * Base of every script step. Each subclass reports a Kind and a Category, writes its own text
 * through WriteScript, and may be tied to a database entity. Actions form a graph of
 * ActionDependency objects held in Dependents and Prerequisites, and the two-argument Add methods
 * keep both ends of a link in step.
 */
using System.Collections.Generic;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

public abstract class ScriptAction
{
  private IDbEntity _entity;
  /// <summary>
  /// Both lists stay null until the first link is added, so code that reads Dependents or
  /// Prerequisites must allow null.
  /// </summary>
  private List<ActionDependency> _dependents;
  private List<ActionDependency> _prerequisites;

  internal abstract ActionKind Kind { get; }

  internal abstract PairSide Category { get; }

  internal abstract void WriteScript(IScriptOutput output, ScriptContext context);

  protected ScriptAction(IDbEntity entity)
  {
    this._entity = entity;
  }

  internal virtual DefaultMode Level
  {
    get
    {
      return DefaultMode.Default;
    }
  }

  internal virtual bool IsDeferred
  {
    get
    {
      return false;
    }
  }

  internal IDbEntity Entity
  {
    get
    {
      return this._entity;
    }
  }

  internal virtual long Weight
  {
    get
    {
      return 1L;
    }
  }

  internal IList<ActionDependency> Dependents
  {
    get
    {
      return (IList<ActionDependency>) this._dependents;
    }
  }

  internal IList<ActionDependency> Prerequisites
  {
    get
    {
      return (IList<ActionDependency>) this._prerequisites;
    }
  }

  internal void AddDependent(ActionDependency dependency)
  {
    if (this._dependents == null)
      this._dependents = new List<ActionDependency>();
    this._dependents.Add(dependency);
  }

  /// <summary>
  /// Creates one ActionDependency with this action as First and registers that same instance on the
  /// other action through the single-argument AddPrerequisite. That overload does not link back, so
  /// there is no recursion.
  /// </summary>
  internal void AddDependent(ScriptAction action, DependencyLink link)
  {
    if (this._dependents == null)
      this._dependents = new List<ActionDependency>();
    ActionDependency actionDependency = new ActionDependency(this, action, link);
    this._dependents.Add(actionDependency);
    action.AddPrerequisite(actionDependency);
  }

  internal void AddPrerequisite(ActionDependency dependency)
  {
    if (this._prerequisites == null)
      this._prerequisites = new List<ActionDependency>();
    this._prerequisites.Add(dependency);
  }

  /// <summary>
  /// Mirror of the two-argument AddDependent: the other action becomes First and receives the
  /// shared instance in its dependents.
  /// </summary>
  internal void AddPrerequisite(ScriptAction action, DependencyLink link)
  {
    if (this._prerequisites == null)
      this._prerequisites = new List<ActionDependency>();
    ActionDependency actionDependency = new ActionDependency(action, this, link);
    this._prerequisites.Add(actionDependency);
    action.AddDependent(actionDependency);
  }
}
