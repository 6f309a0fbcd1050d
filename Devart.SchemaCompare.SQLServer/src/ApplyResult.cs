/*
 * Result types for applying a script. ComparisonReport holds the elapsed time, a list of issues
 * and a cancel flag; ReportIssue pairs an exception with a ScriptAction and a flag. Setters are
 * internal, so only this assembly fills them in.
 */
using System;
using System.Collections.Generic;

public sealed class ComparisonReport
{
  private System.TimeSpan _time;
  private IList<ReportIssue> _exceptions;
  private bool _cancelled;

  public TimeSpan Duration
  {
    get { return this._time; }
    internal set { this._time = value; }
  }

  public IList<ReportIssue> Errors
  {
    get { return this._exceptions; }
    internal set { this._exceptions = value; }
  }

  /// <summary>
  /// False when canceled even with no errors. This and HasErrors both read Errors.Count, so Errors
  /// must be assigned before either is read.
  /// </summary>
  public bool IsSuccessful
  {
    get { return !IsCanceled && this.Errors.Count == 0; }
  }

  public bool HasErrors
  {
    get { return this.Errors.Count != 0; }
  }

  public bool IsCanceled
  {
    get { return this._cancelled; }
    internal set { this._cancelled = value; }
  }
}

public sealed class ReportIssue
{
  private Exception _exception;
  private ScriptAction _command;
  private bool _commitAfter;

  public Exception Exception
  {
    get { return this._exception; }
    internal set { this._exception = value; }
  }

  public ScriptAction Item
  {
    get { return this._command; }
    internal set { this._command = value; }
  }

  public bool IsWarning
  {
    get { return this._commitAfter; }
    internal set { this._commitAfter = value; }
  }
}
