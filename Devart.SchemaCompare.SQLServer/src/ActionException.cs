/*
 * Exception that carries the script action that failed, exposed through FailedAction to whoever
 * catches it.
 */
using System;

internal sealed class ActionException : Exception
{
  private ScriptAction _action;

  internal ActionException(ScriptAction action, string message)
    : base(message)
  {
    this._action = action;
  }

  internal ScriptAction FailedAction
  {
    get
    {
      return this._action;
    }
  }
}
