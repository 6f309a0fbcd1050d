/*
 * Adapts the IScriptOutput interface to a set of abstract steps that concrete writers implement.
 * Each interface member is implemented explicitly and forwards to an abstract member, so writing
 * code reaches subclass behaviour only through an IScriptOutput reference. The interface's
 * BeginBatch and EndBatch are fixed sequences of statement and batch steps.
 */
using Devart.SchemaCompare.SQLServer.Actions;
using System;
using System.Collections.Generic;

/// <summary>
/// Maps the IScriptOutput batch calls onto the ordered abstract steps of the writer.
/// </summary>
internal abstract class ScriptWriter : IScriptOutput, IDisposable
{
    /// <summary>
    /// Receives the writer, the exception, the ScriptAction being processed and whether the error
    /// is fatal.
    /// </summary>
    public ErrorHandler ErrorHandler;

    public abstract void BeginSection(SqlServerVersionInfo sink, Action worker);
    public abstract void WriteActions(IList<ScriptAction> actions);
    public abstract void WriteAction(ScriptAction action);
    public abstract void BeginStatement();
    public abstract void EndBatch();
    public abstract void FlushBatch();
    public abstract void EndStatement();
    public abstract void CompleteStatement();
    /// <summary>
    /// Returns ScriptWriter so the explicit IScriptOutput.Append can return the same object as the
    /// interface type and keep call chaining.
    /// </summary>
    public abstract ScriptWriter Append(string text);
    public abstract ScriptWriter AppendChars(char[] buffer, int start, int count);
    public abstract int GetBatchLength();
    public abstract int GetStatementLength();
    public abstract void SetOffset(long offset);
    public abstract ScriptPosition CurrentBatch();
    public abstract void Cancel();
    public abstract void BeginBatch();
    public abstract void Dispose();
    public abstract bool IsCancelled { get; }

    int IScriptOutput.BatchLength
    {
        get
        {
            return this.GetBatchLength();
        }
    }

    int IScriptOutput.StatementLength
    {
        get
        {
            return this.GetStatementLength();
        }
    }

    IScriptOutput IScriptOutput.Append(string text)
    {
        return this.Append(text);
    }

    IScriptOutput IScriptOutput.AppendChars(char[] buffer, int start, int count)
    {
        return this.AppendChars(buffer, start, count);
    }

    /// <summary>
    /// Only completes and ends the pending statement; it does not call the abstract BeginBatch
    /// declared above.
    /// </summary>
    void IScriptOutput.BeginBatch()
    {
        this.CompleteStatement();
        this.EndStatement();
    }

    /// <summary>
    /// Closes the statement, flushes, ends the batch, then closes again; subclasses depend on this
    /// order.
    /// </summary>
    void IScriptOutput.EndBatch()
    {
        this.CompleteStatement();
        this.FlushBatch();
        this.EndBatch();
        this.EndStatement();
    }

    void IScriptOutput.SetOffset(long offset)
    {
        this.SetOffset(offset);
    }
}
