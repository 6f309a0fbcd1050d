/*
 * Links two script actions: a prerequisite (First) and the action that depends on it (Second),
 * tagged with a DependencyLink option. ScriptAction puts the same instance in First's dependents
 * and in Second's prerequisites. Chain merges repeated links between one pair into a
 * multi-dependency. That merged object keeps the pair, has a null Option and lists the merged
 * links in Dependencies.
 */
using System;
using System.Collections.Generic;

public sealed class ActionDependency
{
  /// <summary>
  /// Null for a plain link. For a merged link it holds the individual links in the order they were
  /// chained.
  /// </summary>
  private ActionDependency[] multiDependency;
  private ScriptAction _first;
  private ScriptAction _second;
  private DependencyLink _option;

  public ScriptAction First
  {
    get
    {
      return this._first;
    }
    private set
    {
      this._first = value;
    }
  }

  public ScriptAction Second
  {
    get
    {
      return this._second;
    }
    private set
    {
      this._second = value;
    }
  }

  internal DependencyLink Option
  {
    get
    {
      return this._option;
    }
    private set
    {
      this._option = value;
    }
  }

  public bool IsMultiDependency
  {
    get
    {
      return this.multiDependency != null;
    }
  }

  /// <summary>
  /// Null unless IsMultiDependency. It is the backing array itself, and a later Chain replaces it
  /// with a resized copy.
  /// </summary>
  public IList<ActionDependency> Dependencies
  {
    get
    {
      return (IList<ActionDependency>) this.multiDependency;
    }
  }

  internal ActionDependency(ScriptAction first, ScriptAction second, DependencyLink option)
  {
    this.First = first;
    this.Second = second;
    this.Option = option;
  }

  internal ActionDependency Chain(ActionDependency dependency)
  {
    if (dependency == null)
      throw new ArgumentNullException("dependency");
    if (dependency.First != this.First)
      throw new ArgumentException("The Action1 does not match.", "dependency");
    if (dependency.Second != this.Second)
      throw new ArgumentException("The Action2 does not match.", "dependency");
    if (dependency.IsMultiDependency)
      throw new ArgumentException("The dependency must not be multi-dependency.", "dependency");
    ActionDependency actionDependency;
    // The first merge wraps this link and the new one in a fresh object, so callers must keep the
    // return value. For example, chaining B onto A gives a new C holding [A, B], and chaining D
    // onto C grows C to [A, B, D] and returns C itself.
    if (this.multiDependency == null)
    {
      actionDependency = new ActionDependency(this.First, this.Second, null);
      actionDependency.multiDependency = new ActionDependency[2];
      actionDependency.multiDependency[0] = this;
      actionDependency.multiDependency[1] = dependency;
    }
    else
    {
      actionDependency = this;
      int length = this.multiDependency.Length;
      Array.Resize<ActionDependency>(ref this.multiDependency, length + 1);
      this.multiDependency[length] = dependency;
    }
    return actionDependency;
  }
}
